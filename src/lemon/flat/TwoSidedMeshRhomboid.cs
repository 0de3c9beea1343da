/*
 * Builds a two-sided slanted quadrilateral: two Quadrilateral children with the same four vertices
 * under a new root, the second turned to face backwards, both drawing with one shared diffuse
 * material; returns the root's TwoSidedMeshRhomboid with renderers and contours set.
 */
using UnityEngine;

namespace lemon.flat
{
    public class TwoSidedMeshRhomboid : TwoSidedMeshControl
    {

        public Quadrilateral quadrilateralContourA;
        public Quadrilateral quadrilateralContourB;

        public static TwoSidedMeshRhomboid GenerateGameObject()
        {
            GameObject result = new GameObject();

            Material mat = new Material(ShaderUtils.diffuse);

            Quadrilateral quadA = Quadrilateral.GenerateGameObject();
            // These vertices form a parallelogram 0.5 wide and 1 tall centred on the origin: the
            // left edge runs from y 0.5 to 0 and the right from 0 to -0.5.
            quadA.vertices[0] = new Vector3(-0.25f, 0.5f);
            quadA.vertices[1] = new Vector3(-0.25f, 0);
            quadA.vertices[2] = new Vector3(0.25f, 0);
            quadA.vertices[3] = new Vector3(0.25f, -0.5f);
            quadA.Init();
            quadA.AddOffset(Vector3.zero);
            quadA.transform.parent = result.transform;
            quadA.transform.ResetLocal();

            Quadrilateral quadB = Quadrilateral.GenerateGameObject();
            quadB.vertices[0] = quadA.vertices[0];
            quadB.vertices[1] = quadA.vertices[1];
            quadB.vertices[2] = quadA.vertices[2];
            quadB.vertices[3] = quadA.vertices[3];
            quadB.Init();
            quadB.AddOffset(Vector3.zero);
            quadB.transform.parent = result.transform;
            quadB.transform.ResetLocal();
            // Turning 180 on Y flips the face to the back while keeping the outline in
            // place.
            quadB.transform.Rotate(new Vector3(0, -180, 0));


            TwoSidedMeshRhomboid res = result.AddComponent<TwoSidedMeshRhomboid>();
            res.renderA = quadA.GetComponent<Renderer>();
            res.renderB = quadB.GetComponent<Renderer>();
            // Both renderers get the same material instance, so changing its color shows on both
            // sides.
            res.renderA.material = mat;
            res.renderB.material = mat;
            res.quadrilateralContourA = quadA;
            res.quadrilateralContourB = quadB;

            return res;
        }

    }
}
