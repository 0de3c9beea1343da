/*
 * Draws an animated X from two rounded bar shapes parented under one object. GenerateGameObject
 * builds the hierarchy, and Init must run after it, since Init writes contours into m_lineA and
 * m_lineB and fills the inherited m_show and m_hide lists. Showing grows both bars from zero to
 * full width while the whole symbol fades in; hiding shrinks the widths back to zero. SetColor
 * passes one color to both bars before the base class stores it.
 */
using UnityEngine;

namespace lemon.flat
{
    public class ButtonCrossSymbol : LemonObject
    {

        public Shape        m_lineA;
    	public Shape        m_lineB;

        public QuadRoundedCornersContour m_lineContourA;
        public QuadRoundedCornersContour m_lineContourB;

        public float        showTime = 0.2f;
        public float        hideTime = 0.2f;

        public static ButtonCrossSymbol GenerateGameObject()
        {
            var gameObject = new GameObject();
            gameObject.name = "Button Cross Symmbol";

            // remove collider for button
            GameObject.Destroy(gameObject.GetComponent<Collider>());

            // Both bars are children of this component's transform, so rotating or scaling the
            // symbol moves the whole cross.
            var buttonCrossSymbol = gameObject.AddComponent<ButtonCrossSymbol>();
            buttonCrossSymbol.m_lineA = Shape.GenerateGameObject();
            buttonCrossSymbol.m_lineA.transform.SetParentAndReset( buttonCrossSymbol.transform );
            buttonCrossSymbol.m_lineB = Shape.GenerateGameObject();
            buttonCrossSymbol.m_lineB.transform.SetParentAndReset( buttonCrossSymbol.transform );
            
            return buttonCrossSymbol;
        }


        public void Init()
        {

            m_lineContourA = new QuadRoundedCornersContour();
            // Width starts at 0, so the bars are invisible until the show interpolations widen
            // them.
            m_lineContourA.width = 0;
            m_lineContourA.height = 0.08f;
            // A corner radius of half the height makes each bar end fully round: a height of 0.08
            // gives a radius of 0.04.
            m_lineContourA.cornerRadius = m_lineContourA.height * 0.5f;

            m_lineContourB = new QuadRoundedCornersContour();
            m_lineContourB.width = m_lineContourA.width;
            m_lineContourB.height = m_lineContourA.height;
            m_lineContourB.cornerRadius = m_lineContourA.height * 0.5f;



            m_lineA.SetOutContour(m_lineContourA);
            m_lineA.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            // Opposite 45-degree turns about the view axis cross the two bars into an X.
            m_lineA.transform.Rotate(Vector3.forward * 45);

            m_lineB.SetOutContour(m_lineContourB);
            m_lineB.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            m_lineB.transform.Rotate(Vector3.back * 45);


            m_show.Add(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourA, 1f, showTime, Ease.OutQuadCubic));
            m_show.Add(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourB, 1f, showTime, Ease.OutQuadCubic));
            // Alpha reaches 1 after showTime * 0.6, which is 0.12 s with the default 0.2, before
            // the bars finish widening.
            m_show.Add(new LemonObject.ColorAlphaObjectInterpolation(this, 1f, showTime * 0.6f, Ease.OutQuad));
            
            
            // Hiding only animates width; no alpha interpolation is added here.
            m_hide.Add(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourA, 0, hideTime, Ease.OutQuadCubic));
            m_hide.Add(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourB, 0, hideTime, Ease.OutQuadCubic));
            
            

        }

        public override void SetColor( Color color )
        {
            m_lineA.color = color;
            m_lineB.color = color;

            base.SetColor(color);
        }
    }
}
