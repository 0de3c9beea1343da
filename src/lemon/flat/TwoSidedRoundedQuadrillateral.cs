/*
 * Builds and drives a two-sided 1 by 1 rounded-corner quadrilateral. GenerateGameObject gives each
 * face its own contour with the same corner radius and segment count and wraps each in a Shape
 * child of a new root. It turns face B to the back and has both renderers share one material,
 * transparent or opaque by flag. The front and rear accessors pick contour A or B from the
 * inherited m_activeFaceA, and SetFrontColor also colors the front Shape.
 */
using UnityEngine;

namespace lemon.flat
{
    public class TwoSidedRoundedQuadrillateral : TwoSidedMeshControl
    {

        public QuadRoundedCornersContour roundedQuadrilateralContourA;
        public QuadRoundedCornersContour roundedQuadrilateralContourB;

        public static TwoSidedRoundedQuadrillateral GenerateGameObject(float cornerRadius, int numSegmentsPerCorner, bool canBeTransparent)
        {
            GameObject result = new GameObject("RoundedQuadrilateral");

            QuadRoundedCornersContour roundedquadA = new QuadRoundedCornersContour();
            roundedquadA.width = 1;
            roundedquadA.height = 1;
            roundedquadA.cornerRadius = cornerRadius;
            roundedquadA.numSegmentsPerCorner = numSegmentsPerCorner;

            Shape shapeA = Shape.GenerateGameObject();
            shapeA.name = "RoundedQuadrilateral (A)";
            shapeA.SetOutContour(roundedquadA);
            shapeA.transform.parent = result.transform;
            shapeA.transform.ResetLocal();
            
            QuadRoundedCornersContour roundedquadB = new QuadRoundedCornersContour();
            roundedquadB.width = 1;
            roundedquadB.height = 1;
            roundedquadB.cornerRadius = cornerRadius;
            roundedquadB.numSegmentsPerCorner = numSegmentsPerCorner;

            Shape shapeB = Shape.GenerateGameObject();
            shapeB.name = "RoundedQuadrilateral (B)";
            shapeB.SetOutContour(roundedquadB);
            shapeB.transform.parent = result.transform;
            shapeB.transform.ResetLocal();
            // A half turn on both Y and Z equals a half turn about X, so face B looks backwards
            // and is also upside down relative to face A.
            shapeB.transform.Rotate(new Vector3(0, -180, -180));

            TwoSidedRoundedQuadrillateral res = result.AddComponent<TwoSidedRoundedQuadrillateral>();
            res.renderA = shapeA.GetComponent<Renderer>();
            res.renderB = shapeB.GetComponent<Renderer>();

            if(canBeTransparent)
            {
                // One material per call serves both faces, so a color change on it affects both
                // sides.
                Material mat = new Material(ShaderUtils.transparentDiffuse);
                res.renderA.material = mat;
                res.renderB.material = mat;
            }
            else
            {
                Material mat = new Material(ShaderUtils.diffuse);
                res.renderA.material = mat;
                res.renderB.material = mat;
            }

            res.roundedQuadrilateralContourA = roundedquadA;
            res.roundedQuadrilateralContourB = roundedquadB;

            return res;
        }

        public QuadRoundedCornersContour GetFrontContour()
        {
            // A is front while m_activeFaceA is true and B otherwise; GetRearContour returns the
            // other one.
            return m_activeFaceA ? roundedQuadrilateralContourA : roundedQuadrilateralContourB;
        }

        public QuadRoundedCornersContour GetRearContour()
        {
            return m_activeFaceA ? roundedQuadrilateralContourB : roundedQuadrilateralContourA;
        }

        public Shape GetFrontShape()
        {
            return GetFrontContour().GetShape();
        }

        public Shape GetRearShape()
        {
            return GetRearContour().GetShape();
        }

        public override void SetFrontColor(Color color)
        {
            // The base change runs first, then the front Shape's own color is set as well.
            base.SetFrontColor(color);

            GetFrontShape().color = color;
        }

    }
}
