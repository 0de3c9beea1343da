/*
 * Draws a space-key bracket: a horizontal bottom bar made from a quad and two vertical end posts
 * made from PivotedObject quads, all children of this object. GenerateGameObject only adds the
 * component, so Init must be called before the renderers, the parts and the actions exist. Show
 * sets each material's alpha to 1, widens the bar from 0 to mainLineSize and, after 0.7 of
 * showAnimationTime, raises both posts. Hide lowers the posts and narrows the bar after a 0.2
 * delay. Init ends by coloring everything cyan.
 */
using lemon.flat;
using System;
using UnityEngine;

namespace lemon.flat
{
    public class SpaceKeySymbol : LemonObject
    {
        private Renderer[] m_renderers;

        GameObject mainLine;
        PivotedObject leftLine;
        PivotedObject rightLine;

        public float showAnimationTime = 0.4f;
        public float hideAnimationTime = 0.4f;

        /// <summary>
        /// The bar is 0.18 thick, and the half-thickness thick is used to inset the posts from the
        /// ends and edges.
        /// </summary>
        private float thickness = 0.18f;
        private float mainLineSize = 7f;

        public SpaceKeySymbol()
        {

        }
        public static SpaceKeySymbol GenerateGameObject()
        {
            var gObj = new GameObject();


            var skull = gObj.AddComponent<SpaceKeySymbol>();
            UnityEngine.Object.Destroy(gObj.GetComponent<Collider>());
            return skull;
        }

        public void Init()
        {
            name = "Space Key Symbol";

            m_renderers = new Renderer[3];

            var thick = thickness * 0.5f;

            mainLine = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Destroy(mainLine.GetComponent<Collider>());
            m_renderers[0] = mainLine.GetComponent<Renderer>();
            m_renderers[0].material.shader = ShaderUtils.transparentDiffuse;
            mainLine.transform.SetParentAndReset(this.transform);
            mainLine.transform.localScale = new Vector3(0, thickness, 1);
            // The bar's center is at y = -0.5 + 0.09 = -0.41, so its bottom edge lies at -0.5.
            mainLine.transform.localPosition = new Vector3(0, -0.5f + thick, 0f);
            


            // The post quad is created with size (thickness, 1 - thickness) and an inner offset of
            // (0, 0.5 - thickness), and its pivot's Y scale then sets its height.
            leftLine = (PivotedObject.GenerateGameObjectQuad(new Vector3(thickness, 1 - thickness, 1f),
                new Vector3(0f, 0.5f - thickness, 0f)));
            leftLine.transform.SetParentAndReset(this.transform);
            // The left post's x is -7/2 + 0.09 = -3.41, just inside the bar's end at -3.5. Its y
            // is -0.5 + 0.18 + 0.09 = -0.23, above the bar.
            leftLine.transform.localPosition = new Vector3(-mainLineSize * 0.5f + thick, -0.5f + thickness + thick, 0f);
            // The posts start with a Y scale of 0 so they appear only when the show raises them.
            leftLine.transform.localScale = new Vector3(1, 0f, 1);
            Destroy(leftLine.GetComponent<Collider>());
            // The visible quad is the PivotedObject's target, so the renderer is taken from there
            // and not from the pivot root.
            m_renderers[1] = leftLine.target.GetComponent<Renderer>();
            m_renderers[1].material.shader = ShaderUtils.transparentDiffuse;

            rightLine = (PivotedObject.GenerateGameObjectQuad(new Vector3(thickness, 1 - thickness, 1f),
                new Vector3(0f, 0.5f - thickness, 0f)));
            rightLine.transform.SetParentAndReset(this.transform);
            rightLine.transform.localPosition = new Vector3(mainLineSize * 0.5f - thick, -0.5f + thickness + thick);
            rightLine.transform.localScale = new Vector3(1, 0f, 1);
            Destroy(rightLine.GetComponent<Collider>());
            m_renderers[2] = rightLine.target.GetComponent<Renderer>();
            m_renderers[2].material.shader = ShaderUtils.transparentDiffuse;


            var matAlpha = new ActionParallelList();

            // Each of the three materials gets alpha 1 at the start of show.
            matAlpha.Add(new SetMaterialColorAlphaAction(m_renderers[0].material, 1));
            matAlpha.Add(new SetMaterialColorAlphaAction(m_renderers[1].material, 1));
            matAlpha.Add(new SetMaterialColorAlphaAction(m_renderers[2].material, 1));




            var showLeft = new ActionParallelList();

            

            showLeft.Add(new ScaleInterpolation(mainLine.transform, new Vector3(0f, thickness, 1),
            new Vector3(mainLineSize, thickness, 1), showAnimationTime * 0.8f, Ease.OutSin));

            // With a show time of 0.4, the bar widens over 0.32 s and each post grows over 0.12 s
            // starting at 0.28 s.
            showLeft.AddWithDelay(new ScaleInterpolation(leftLine.transform, new Vector3(1f, 0f, 1),
            new Vector3(1, 1, 1), showAnimationTime * 0.3f, Ease.OutSin), showAnimationTime * 0.7f);

            showLeft.AddWithDelay(new ScaleInterpolation(rightLine.transform, new Vector3(1, 0f, 1),
            new Vector3(1, 1, 1), showAnimationTime * 0.3f, Ease.OutSin), showAnimationTime * 0.7f);

            m_show.Add(matAlpha);
            m_show.Add(showLeft);

            var hideRight = new ActionParallelList();

            hideRight.Add(new ScaleInterpolation(leftLine.transform, new Vector3(1, 1, 1), new Vector3(1f, 0f, 1),
            showAnimationTime * 0.3f, Ease.OutSin));

            hideRight.Add(new ScaleInterpolation(rightLine.transform, new Vector3(1, 1, 1),
            new Vector3(1, 0f, 1), showAnimationTime * 0.3f, Ease.OutSin));

            // The bar narrows over 0.8 of hideAnimationTime, starting after 0.2 of it; with 0.4
            // that is 0.32 s after 0.08 s.
            hideRight.AddWithDelay(new ScaleInterpolation(mainLine.transform, new Vector3(mainLineSize, thickness, 1),
            new Vector3(0f, thickness, 1f),
            hideAnimationTime * 0.8f, Ease.OutSin), hideAnimationTime * 0.2f);

            m_hide.Add(hideRight);


            // SetColor walks m_renderers, so this call can only come after the three renderers are
            // stored.
            SetColor(Color.cyan);

            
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
        /// Toggles the three stored renderers before passing the flag to the base class.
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
