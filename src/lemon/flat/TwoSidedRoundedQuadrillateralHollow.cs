/*
 * Builds a two-sided hollow rounded quadrilateral with the same setup as the base class's factory,
 * except that each face's Shape also gets an inner 0.8 by 0.8 rounded contour. It declares its own
 * static GenerateGameObject with the same parameters, returning the hollow type. The inherited
 * front and rear accessors return only the outer contours; the inner ones are reached through the
 * two extra fields.
 */
using UnityEngine;

namespace lemon.flat
{
    public class TwoSidedRoundedQuadrillateralHollow : TwoSidedRoundedQuadrillateral
    {

        /// <summary>
        /// Inner contours per face, 0.8 of the outer 1 by 1 size, with the same corner radius and
        /// segment count.
        /// </summary>
        public QuadRoundedCornersContour roundedQuadrilateralInContourA;
        public QuadRoundedCornersContour roundedQuadrilateralInContourB;

        public static TwoSidedRoundedQuadrillateralHollow GenerateGameObject(float cornerRadius, int numSegmentsPerCorner, bool canBeTransparent)
        {
            GameObject result = new GameObject("RoundedQuadrilateral");

            QuadRoundedCornersContour roundedquadA = new QuadRoundedCornersContour();
            roundedquadA.width = 1;
            roundedquadA.height = 1;
            roundedquadA.cornerRadius = cornerRadius;
            roundedquadA.numSegmentsPerCorner = numSegmentsPerCorner;

            // Each face gets its own outer and inner contour objects, so none are shared between A
            // and B.
            QuadRoundedCornersContour roundedquadInA = new QuadRoundedCornersContour();
            roundedquadInA.width = 0.8f;
            roundedquadInA.height = 0.8f;
            roundedquadInA.cornerRadius = cornerRadius;
            roundedquadInA.numSegmentsPerCorner = numSegmentsPerCorner;

            Shape shapeA = Shape.GenerateGameObject();
            shapeA.name = "RoundedQuadrilateral (A)";
            shapeA.SetOutContour(roundedquadA);
            shapeA.SetInContour(roundedquadInA);
            shapeA.transform.parent = result.transform;
            shapeA.transform.ResetLocal();

            QuadRoundedCornersContour roundedquadB = new QuadRoundedCornersContour();
            roundedquadB.width = 1;
            roundedquadB.height = 1;
            roundedquadB.cornerRadius = cornerRadius;
            roundedquadB.numSegmentsPerCorner = numSegmentsPerCorner;

            QuadRoundedCornersContour roundedquadInB = new QuadRoundedCornersContour();
            roundedquadInB.width = 0.8f;
            roundedquadInB.height = 0.8f;
            roundedquadInB.cornerRadius = cornerRadius;
            roundedquadInB.numSegmentsPerCorner = numSegmentsPerCorner;

            Shape shapeB = Shape.GenerateGameObject();
            shapeB.name = "RoundedQuadrilateral (B)";
            shapeB.SetOutContour(roundedquadB);
            shapeB.SetInContour(roundedquadInB);
            shapeB.transform.parent = result.transform;
            shapeB.transform.ResetLocal();
            // A half turn on Y and Z together equals one about X, turning face B backwards and
            // upside down.
            shapeB.transform.Rotate(new Vector3(0, -180, -180));

            TwoSidedRoundedQuadrillateralHollow res = result.AddComponent<TwoSidedRoundedQuadrillateralHollow>();
            res.renderA = shapeA.GetComponent<Renderer>();
            res.renderB = shapeB.GetComponent<Renderer>();

            // Both renderers share the one material created here: transparent diffuse when
            // canBeTransparent is set, plain diffuse otherwise.
            if (canBeTransparent)
            {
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
            res.roundedQuadrilateralInContourA = roundedquadInA;
            res.roundedQuadrilateralContourB = roundedquadB;
            res.roundedQuadrilateralInContourB = roundedquadInB;

            return res;
        }

    }
}
