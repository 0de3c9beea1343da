/*
 * Draws three thin rounded bars that appear and disappear with staggered width animations and can
 * morph between two layouts. GenerateGameObject creates the three children, and Init must run
 * after it. Init sizes and places the bars, fills the inherited m_show and m_hide lists, and
 * builds two parallel lists that move and rotate the bars. The play-layout list sends the bars to
 * fixed, unrotated positions; the options-layout list returns them to the pose they had when Init
 * ran. SetColor colors all three bars before the base class stores the color.
 */
using UnityEngine;

namespace lemon.flat
{
    public class ButtonOptionsToPlaySymbol : LemonObject
    {

        public Shape        m_lineA;
    	public Shape        m_lineB;
        public Shape        m_lineC;

        public QuadRoundedCornersContour m_lineContourA;
        public QuadRoundedCornersContour m_lineContourB;
        public QuadRoundedCornersContour m_lineContourC;

        /// <summary>
        /// Both morph lists are built in Init; the options list stores the bars' pose at Init time
        /// as its targets.
        /// </summary>
        ActionParallelList m_transformToPlayIcon;
        ActionParallelList m_transformToOptionsIcon;

        public float        showTime = 0.2f;
        public float        hideTime = 0.2f;

        public static ButtonOptionsToPlaySymbol GenerateGameObject()
        {
            var gameObject = new GameObject();

            // remove collider for button
            GameObject.Destroy(gameObject.GetComponent<Collider>());

            var buttonCrossSymbol = gameObject.AddComponent<ButtonOptionsToPlaySymbol>();
            buttonCrossSymbol.m_lineA = Shape.GenerateGameObject();
            buttonCrossSymbol.m_lineA.transform.SetParentAndReset( buttonCrossSymbol.transform );
            buttonCrossSymbol.m_lineB = Shape.GenerateGameObject();
            buttonCrossSymbol.m_lineB.transform.SetParentAndReset( buttonCrossSymbol.transform );
            buttonCrossSymbol.m_lineC = Shape.GenerateGameObject();
            buttonCrossSymbol.m_lineC.transform.SetParentAndReset( buttonCrossSymbol.transform );
            
            return buttonCrossSymbol;
        }


        public void Init()
        {

            // contour line A
            m_lineContourA = new QuadRoundedCornersContour();
            m_lineContourA.width = 0;
            m_lineContourA.height = 0.01f;
            // The bars are 0.01 tall with a 0.005 corner radius, so their ends are fully round;
            // width starts at 0, so they are hidden.
            m_lineContourA.cornerRadius = m_lineContourA.height * 0.5f;

            // contour line B
            m_lineContourB = new QuadRoundedCornersContour();
            m_lineContourB.width = m_lineContourA.width;
            m_lineContourB.height = m_lineContourA.height;
            m_lineContourB.cornerRadius = m_lineContourB.height * 0.5f;

            // contour line C
            m_lineContourC = new QuadRoundedCornersContour();
            m_lineContourC.width = m_lineContourA.width;
            m_lineContourC.height = m_lineContourA.height;
            m_lineContourC.cornerRadius = m_lineContourB.height * 0.5f;


            // set contour for line A
            m_lineA.SetOutContour(m_lineContourA);
            m_lineA.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            // Lines A and C are placed at y = 1 - 0.005 = 0.995; line B keeps the position it got
            // when it was parented.
            m_lineA.transform.localPosition = new Vector3(0, 1 - m_lineContourA.height * 0.5f,0);

            // set controu for line B
            m_lineB.SetOutContour(m_lineContourB);
            m_lineB.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

           
            // set contour for line C
            m_lineC.SetOutContour(m_lineContourC);
            m_lineC.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            m_lineC.transform.localPosition = new Vector3(0, 1 - m_lineContourA.height * 0.5f, 0);

            var divideByTwo = 0.02f;
            var finalWidth = 0.6f;

            m_show.Add(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourA, finalWidth, showTime, Ease.OutQuadCubic));
            // Stagger: A starts at 0, B after 0.02 s and C after 0.04 s, each widening to 0.6 over
            // showTime, so with 0.2 s the show ends at 0.24 s.
            m_show.AddWithDelay(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourB, finalWidth, showTime, Ease.OutQuadCubic), divideByTwo);
            m_show.AddWithDelay(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourC, finalWidth, showTime, Ease.OutQuadCubic), divideByTwo *2);

            
            var divideByTwoHide = 0.02f;
            // Hiding uses the same 0.02 s stagger and shrinks each bar back to width 0.
            m_hide.Add(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourA, 0, hideTime, Ease.OutQuadCubic));
            m_hide.AddWithDelay(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourB, 0, hideTime, Ease.OutQuadCubic), divideByTwoHide);
            m_hide.AddWithDelay(new QuadRoundedCornersContour.WidthInterpolation(m_lineContourC, 0, hideTime, Ease.OutQuadCubic), divideByTwoHide* 2);


            // transformations

            m_transformToPlayIcon = new ActionParallelList();
            m_transformToOptionsIcon = new ActionParallelList();

            // Each morph list starts with a StopAction given the opposite list.
            m_transformToPlayIcon.Add(new StopAction(m_transformToOptionsIcon));

            // normalize lines
            GeneratePositionInterpolationAndRotate( m_transformToPlayIcon, m_lineA.transform, new Vector3(0, 0.8f, 0), Quaternion.identity, 0.2f);
            GeneratePositionInterpolationAndRotate( m_transformToPlayIcon, m_lineB.transform, new Vector3(-0.5f, 0 ,0), Quaternion.identity, 0.2f);
            GeneratePositionInterpolationAndRotate( m_transformToPlayIcon, m_lineC.transform, new Vector3(0, 0.2f, 0 ), Quaternion.identity, 0.2f);

            m_transformToOptionsIcon.Add(new StopAction(m_transformToPlayIcon));

            // These calls read the bars' current local pose, so they must stay after the
            // positioning above; moving them would change the options layout.
            GeneratePositionInterpolationAndRotate( m_transformToOptionsIcon, m_lineA.transform, m_lineA.transform.localPosition, m_lineA.transform.localRotation, 0.2f);
            GeneratePositionInterpolationAndRotate( m_transformToOptionsIcon, m_lineB.transform, m_lineB.transform.localPosition, m_lineB.transform.localRotation, 0.2f);
            GeneratePositionInterpolationAndRotate( m_transformToOptionsIcon, m_lineC.transform, m_lineC.transform.localPosition, m_lineC.transform.localRotation, 0.2f);
            
        }

        void GeneratePositionInterpolationAndRotate( ActionParallelList listToAdd, Transform targetTrasnform, Vector3 finalLocalPosition, Quaternion finalRotation, float time)
        {
            // Starting from the current value lets a morph begin partway through the other one
            // without a jump.
            var positionAction = new PositionInterpolation( targetTrasnform, finalLocalPosition, time, Ease.OutQuad );
            positionAction.useCurrentValueAsStart = true;
            listToAdd.Add(positionAction);

            var rotationAction = new RotationInterpolation(targetTrasnform, finalRotation, time, Ease.OutQuad);
            rotationAction.useCurrentValueAsStart = true;
            listToAdd.Add( rotationAction );
        }


        public override void SetColor( Color color )
        {
            m_lineA.color = color;
            m_lineB.color = color;
            m_lineC.color = color;

            base.SetColor(color);
        }
    }
}
