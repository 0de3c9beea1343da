/*
 * Draws a peace symbol from three thin quad strokes and a Circle ring, all parented to this
 * object, and registers their animations on the inherited show and hide lists. Init builds each
 * part and stores its Renderer in m_renderers, so SetColor and ActivateRenderer reach all four.
 * The show list starts with showFirst, which sets every stroke's scale to zero, so each show
 * starts from nothing. The strokes then grow while the circle's space is interpolated from 2π down
 * to 0. GenerateGameObject calls Init itself.
 */
using UnityEngine;

namespace lemon.flat
{
    public class PeaceIcon : LemonObject
    {
        private Renderer[] m_renderers;
        public float showAnimationTime = 1f;
        public float hideAnimationTime = 1f;

        /// <summary>
        /// This is the stroke thickness and also the ring width, in the local units of a symbol
        /// whose circle has radius 0.5.
        /// </summary>
        private float thickness = 0.018f;

        public PeaceIcon()
        {
        }

        public new static PeaceIcon GenerateGameObject()
        {
            var gObj = new GameObject();
            PeaceIcon sk = gObj.AddComponent <PeaceIcon>();
            sk.Init();

            Destroy(gObj.GetComponent<Collider>());


            return sk;
        }

        public void Init()
        {
            name = "peace symbol";

            m_renderers = new Renderer[4];


            // indexMat counts the filled slots: each part writes at indexMat and then advances it.
            // The main stroke, left, right and circle land in slots 0 to 3.
            int indexMat = 0;

            var showFirst = new ActionParallelList();

            m_show.Add(showFirst);


            // The side strokes are at 50+180 = 230 degrees for the left and -50 degrees for the
            // right.
            float sep = 50f;

            // An X scale of 0 keeps each stroke invisible at creation, and Y is the stroke
            // thickness. Hide actions that end at scaleQuad also end at zero length.
            var scaleQuad = new Vector3(0, thickness, 1f);

            //MAIN BRANCH
            var pivotMain = PrimitiveUtils.GeneratePivoted(PrimitiveType.Quad, Vector3.right * 0.5f);
            pivotMain.name = "main branch";
            pivotMain.transform.ResetLocal();
            pivotMain.transform.parent = this.transform;
            pivotMain.transform.localScale = scaleQuad;
            // The main stroke sits at the bottom of the radius-0.5 circle and is turned 90
            // degrees. At full X scale of 1 it matches the circle's diameter.
            pivotMain.transform.localPosition = Vector3.down*0.5f;
            pivotMain.transform.Rotate(Vector3.forward * 90);

            m_renderers[indexMat++] = pivotMain.GetComponentInChildren<Renderer>();
            m_renderers[indexMat - 1].material.shader = ShaderUtils.diffuse;

            // Show grows X from its current value to 1 over showAnimationTime; hide shrinks it
            // explicitly from 1 to 0.
            m_show.Add(new ScaleInterpolation(pivotMain.transform,new Vector3(1f, thickness, 1),showAnimationTime, Ease.OutQuad));
            m_hide.Add(new ScaleInterpolation(pivotMain.transform,new Vector3(1f, thickness, 1),new Vector3(0,thickness,1f),hideAnimationTime,Ease.OutQuad));
            showFirst.Add(new SetScaleAction(pivotMain.transform, Vector3.zero));

            //LEFT BRANCH
            var pivotLeft = PrimitiveUtils.GeneratePivoted(PrimitiveType.Quad, Vector3.right * 0.5f);
            pivotLeft.name = "left branch";
            pivotLeft.transform.ResetLocal();
            pivotLeft.transform.parent = this.transform;
            pivotLeft.transform.localScale = scaleQuad;
            pivotLeft.transform.localPosition = Vector3.zero;
            pivotLeft.transform.Rotate(Vector3.forward * (sep + 180));

            m_renderers[indexMat++] = pivotLeft.GetComponentInChildren<Renderer>();
            m_renderers[indexMat - 1].material.shader = ShaderUtils.diffuse;

            // Side strokes grow to 0.5, the circle's radius, over half the show time after a delay
            // of 0.3 of it. With showAnimationTime 1 they run from 0.3 s to 0.8 s.
            m_show.Add(new DelayedAction(new ScaleInterpolation(pivotLeft.transform, new Vector3(0.5f, thickness, 1f), showAnimationTime*0.5f, Ease.OutQuad),showAnimationTime*0.3f));
            // Hide ends at scaleQuad (X 0) over 0.3 of hideAnimationTime.
            m_hide.Add(new ScaleInterpolation(pivotLeft.transform, new Vector3(0.5f, thickness, 1f), scaleQuad, hideAnimationTime*0.3f, Ease.OutQuad));
            showFirst.Add(new SetScaleAction(pivotLeft.transform, Vector3.zero));


            //RIGHT BRANCH
            var pivotRight = PrimitiveUtils.GeneratePivoted(PrimitiveType.Quad, Vector3.right * 0.5f);
            pivotRight.name = "right branch";
            pivotRight.transform.ResetLocal();
            pivotRight.transform.parent = this.transform;
            pivotRight.transform.localScale = scaleQuad;
            pivotRight.transform.localPosition = Vector3.zero;
            pivotRight.transform.Rotate(Vector3.forward * -sep);

            m_renderers[indexMat++] = pivotRight.GetComponentInChildren<Renderer>();
            m_renderers[indexMat - 1].material.shader = ShaderUtils.diffuse;

            m_show.Add(new DelayedAction(new ScaleInterpolation(pivotRight.transform, new Vector3(0.5f, thickness, 1f), showAnimationTime*0.5f, Ease.OutQuad), showAnimationTime * 0.3f));
            m_hide.Add(new ScaleInterpolation(pivotRight.transform, new Vector3(0.5f, thickness, 1f), scaleQuad, hideAnimationTime * 0.3f, Ease.OutQuad));
            showFirst.Add(new SetScaleAction(pivotRight.transform, Vector3.zero));

            //Circle
            var circle = Circle.GenerateGameObject();
            // numSegments is assigned before the circle's Init is called.
            circle.numSegments = 90;
            circle.Init();
            circle.name = "circle";
            circle.transform.ResetLocal();
            circle.transform.parent = this.transform;
            circle.transform.Rotate(Vector3.forward * 180);
            // Space starts at 2π. Show interpolates it to 0, and hide from 0 back to 2π over 0.9
            // of hideAnimationTime.
            circle.space = Mathf.PI *2;
            
            circle.outRadius = 0.5f;
            // Outer radius 0.5 and inner 0.482 give a ring exactly one stroke thickness wide.
            circle.inRadius = 0.5f - thickness;

            // The circle's Renderer is on the circle object itself, whereas the strokes' renderers
            // are found in their children.
            m_renderers[indexMat++] = circle.GetComponent<Renderer>();

            m_show.Add(new Circle.SpaceInterpolation(circle, 0f, showAnimationTime, Ease.OutSin));
            m_hide.Add(new Circle.SpaceInterpolation(circle, 0, Mathf.PI * 2, hideAnimationTime*0.9f, Ease.OutSin));
        }

        public void SetPosition2D(float x, float y)
        {
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }
        public override void SetColor(Color color)
        {
            base.SetColor(color);

            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].material.color = color;
            }
        }
        /// <summary>
        /// Toggles all four stored renderers before passing the flag to the base class.
        /// </summary>
        public override void ActivateRenderer(bool active)
        {
            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].enabled = active;
            }
            base.ActivateRenderer(active);
        }
    }
} 
