/*
 * Draws an enter-key arrow from a vertical bar, a horizontal bar and a triangle head, and animates
 * the parts in sequence. GenerateGameObject only adds the component. Init builds the three parts,
 * stores their renderers, fills the inherited m_show and m_hide lists, and ends by coloring
 * everything cyan. SetColor and ActivateRenderer loop over the renderer array, so Init must have
 * run before either is called.
 */
using UnityEngine;



namespace lemon.flat
{
    public class EnterKeySymbol : LemonObject
    {

        /// <summary>
        /// Holds the vertical bar, horizontal bar and triangle renderers, in that order.
        /// </summary>
        Renderer[] m_renderers;
        public float showAnimationTime = 0.4f;
        public float hideAnimationTime = 0.4f;


        float thickness = 0.18f;
        float mainLineSize = 4;
        GameObject mainLine;
        PivotedObject verticalLine;
        PivotedObject horizontalLine;

        public static EnterKeySymbol GenerateGameObject()
        {
            var gameObject = new GameObject();
            var enterKeySymbol = gameObject.AddComponent<EnterKeySymbol>();

            // remove collider for button
            GameObject.Destroy(gameObject.GetComponent<Collider>());

            
            return enterKeySymbol;
        }

        public void Init()
        {
            this.name = "Enter Key Symbol";
            m_renderers = new Renderer[ 3 ];

            // With thickness 0.18 and mainLineSize 4, half is 0.09, and both bars sit at x = 2 -
            // 0.09 = 1.91.
            var half = thickness * 0.5f;

            verticalLine = PivotedObject.GenerateGameObjectQuad( new Vector3( thickness ,1, 1 ), new Vector3( 0 , -0.5f, 0 ) );
            verticalLine.transform.SetParentAndReset(this.transform);
            verticalLine.transform.localPosition = new Vector3(mainLineSize * 0.5f - half, 0.5f, 0);
            // A y scale of 0 hides the vertical bar until the show animation grows it.
            verticalLine.transform.localScale = new Vector3(1, 0, 1);
            GameObject.Destroy(verticalLine.GetComponent<Collider>());
            m_renderers[0] = verticalLine.target.GetComponent<Renderer>();
            m_renderers[0].material.shader = ShaderUtils.transparentDiffuse;


            // The horizontal quad is 3.82 long by 0.18 thick and starts with an x scale of 0, so
            // it is hidden at first.
            horizontalLine = PivotedObject.GenerateGameObjectQuad( new Vector3( mainLineSize - thickness, thickness, 1 ), new Vector3( -mainLineSize * 0.5f + half,0 ) );
            horizontalLine.transform.SetParentAndReset(this.transform);
            horizontalLine.transform.localPosition = new Vector3(mainLineSize * 0.5f - half, -0.5f + half, 0);
            horizontalLine.transform.localScale = new Vector3(0, 1, 1);
            GameObject.Destroy(horizontalLine.GetComponent<Collider>());
            m_renderers[1] = horizontalLine.target.GetComponent<Renderer>();
            m_renderers[1].material.shader = ShaderUtils.transparentDiffuse;


            var triangleResource = Resources.Load ("triangle", typeof(Triangle)) as Triangle;
            var triangle = GameObject.Instantiate(triangleResource);
            triangle.transform.SetParentAndReset(this.transform);
            triangle.Init();
            // This position is set in world space: (-1.2, -0.41, 0) with the default sizes.
            triangle.transform.position = new Vector3(-mainLineSize * 0.3f, -0.5f + half, 0 );
            triangle.transform.Rotate(Vector3.forward * 90);
            triangle.transform.localScale = Vector3.one * 5.78286f;
            triangle.topPos = 0f;
            triangle.downPos = 0f;
            triangle.overture = 0.9424779f;
            triangle.UpdateVertices();
            m_renderers[2] = triangle.GetComponent<Renderer>();
            m_renderers[2].material.shader = ShaderUtils.transparentDiffuse;


            var showParallel = new ActionParallelList();
            
            // With showAnimationTime 0.4, the vertical bar grows from 0 to 0.16 s, the horizontal
            // bar from 0.12 to 0.28 s, and the triangle top moves from 0.24 to 0.40 s.
            showParallel.Add( new ScaleInterpolation(verticalLine.transform, new Vector3(1, 0, 1), new Vector3(1, 1, 1), showAnimationTime * 0.4f, Ease.OutSin ));

            showParallel.AddWithDelay(new ScaleInterpolation(horizontalLine.transform, new Vector3(0, 1, 1), new Vector3(1, 1, 1), showAnimationTime * 0.4f, Ease.OutSin), showAnimationTime * 0.3f);
            showParallel.AddWithDelay( triangle.MoveTop( 0.21f , showAnimationTime * 0.4f, Ease.OutQuad ), showAnimationTime * 0.6f);
            



            m_show.Add(showParallel);

            var hideParallel = new ActionParallelList();
            // Hiding runs in roughly reverse order: the triangle top returns to 0 first, then the
            // horizontal bar's y scale shrinks, then the vertical bar's.
            hideParallel.Add(new Triangle.InterpolateEdgeAction(triangle, Vertical.Top, 0f, hideAnimationTime * 0.4f, Ease.OutQuad));
            hideParallel.AddWithDelay(new ScaleInterpolation(horizontalLine.transform, new Vector3(1, 1, 1), new Vector3(1, 0, 1), hideAnimationTime * 0.4f, Ease.OutSin), showAnimationTime * 0.3f);
            hideParallel.AddWithDelay(new ScaleInterpolation(verticalLine.transform, new Vector3(1, 1, 1), new Vector3(1, 0, 1), hideAnimationTime * 0.4f, Ease.OutSin), showAnimationTime * 0.6f);


            m_hide.Add(hideParallel);

            SetColor(Color.cyan);
        }

        public void SetPosition2D( float x, float y)
        {
            // Places the symbol at screen pixel (x, y), 2 world units in front of the main camera.
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2));
        }



        public override void SetColor( Color color)
        {
            base.SetColor(color);
            

            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].material.color = color;
            }

        }

        public override void ActivateRenderer( bool active)
        {
            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].enabled = active;
            }

            // The three part renderers are toggled before the base class handles its own.
            base.ActivateRenderer(active);
        }
    }
}
