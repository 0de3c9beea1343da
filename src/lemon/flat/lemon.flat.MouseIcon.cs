/*
 * Builds a mouse-shaped icon from five RoundedQuad children (outline, wheel, left and right
 * buttons, and a wave that sits on the left button) and wires show, hide and left-press animations
 * for them. GenerateGameObject only creates the component, so Init must be called before anything
 * else. Init fills m_renderers and adds actions to the inherited m_show and m_hide lists. SetColor
 * and ActivateRenderer walk m_renderers, so they depend on Init having run. The press action shows
 * and grows the left button and starts a repeating wave; hide turns that repetition off and
 * deactivates the left button.
 */
using UnityEngine;
using lemon.anim;
using lemon.geometry;

namespace lemon.flat
{
    public class MouseIcon : LemonObject
    {
        /// <summary>
        /// Indexed border 0, wheel 1, left button 2, right button 3, wave 4; slot 4 is filled
        /// before slot 3 because the wave is built before the right button.
        /// </summary>
        Renderer[] m_renderers;
        RoundedQuad m_border;
        RoundedQuad m_wheel;
        RoundedQuad m_leftButton;
        RoundedQuad m_rightButton;
        RoundedQuad m_leftButtonWave;

        /// <summary>
        /// Built once in Init and handed out by PressLeftButtonAction, so every caller gets the
        /// same instance. The right-button field is never assigned here.
        /// </summary>
        ActionParallelList m_pressLeftButtonAction;
        ActionParallelList m_pressRightButtonAction;

        public float showAnimationTime = 0.4f;
        public float hideAnimationTime = 0.4f;
        /// <summary>
        /// Outline line thickness and outer width in local units; the outline's outer height is
        /// fixed at 1.
        /// </summary>
        float thickness = 0.08f;
        float width = 0.52f;

        /// <summary>
        /// Unlike the other icons' factories this one does not call Init, so the caller must do it.
        /// Any Collider found on the new object is destroyed.
        /// </summary>
        public static MouseIcon GenerateGameObject()
        {
            GameObject go = new GameObject();
            var script = go.AddComponent<MouseIcon>();

            GameObject.Destroy(go.GetComponent<Collider>());

            return script;
        }

        public void Init()
        {
            name = "Mouse Icon";

            // Five slots: border, wheel, left button, right button and the left button wave, so
            // SetColor and ActivateRenderer reach every part.
            m_renderers = new Renderer[5];

            // Half the width on both ends makes the top and bottom fully round: 0.52 * 0.5 = 0.26.
            float lcr = width * 0.5f;
            float rcr = width * 0.5f;

            m_border = RoundedQuad.GenerateGameObject();
            m_border.name = "border";
            m_border.outHeight = 1f;
            m_border.inHeight = m_border.outHeight - thickness;
            m_border.outWidth = width;
            m_border.inWidth = m_border.outWidth - thickness;
            m_border.outTopLeftCornerRadius = lcr;
            // Inner radii shrink by inHeight / outHeight = 0.92 / 1, so 0.26 becomes 0.2392 and
            // the ring keeps its shape.
            m_border.inTopLeftCornerRadius = m_border.outTopLeftCornerRadius * m_border.inHeight / m_border.outHeight;
            m_border.outTopRightCornerRadius = lcr;
            m_border.inTopRightCornerRadius = m_border.outTopRightCornerRadius * m_border.inHeight / m_border.outHeight;
            m_border.outDownLeftCornerRadius = rcr;
            m_border.inDownLeftCornerRadius = m_border.outDownLeftCornerRadius * m_border.inHeight / m_border.outHeight;
            m_border.outDownRightCornerRadius = rcr;
            m_border.inDownRightCornerRadius = m_border.outDownRightCornerRadius * m_border.inHeight / m_border.outHeight;
            // 2π is the value the hide action returns to; the show action animates it down to 0.
            m_border.space = Mathf.PI * 2f;
            m_border.Init();
            m_renderers[0] = m_border.GetComponent<Renderer>();
            m_renderers[0].material.shader = ShaderUtils.transparentDiffuse;

            m_border.transform.SetParentAndReset(transform);

            m_wheel = RoundedQuad.GenerateGameObject();
            m_wheel.name = "wheel";
            m_wheel.outHeight = 0.15f;
            // An inner size of 0.001 leaves almost no inner outline, so the wheel draws as a
            // nearly solid pill.
            m_wheel.inHeight = 0.001f;
            m_wheel.outWidth = 0.03f;
            m_wheel.inWidth = 0.001f;
            m_wheel.outCornerRadius = m_wheel.outWidth * 0.5f;
            m_wheel.inCornerRadius = m_wheel.outWidth * 0.5f;
            m_wheel.Init();
            m_renderers[1] = m_wheel.GetComponent<Renderer>();
            m_renderers[1].material.shader = ShaderUtils.transparentDiffuse;

            m_wheel.transform.SetParentAndReset(transform);
            m_wheel.transform.localPosition = new Vector3(0f, 0.2f, 0f);
            // The wheel starts with zero Y scale. Show grows it to one, and hide flattens it back
            // to (1, 0, 1).
            m_wheel.transform.localScale = new Vector3(1f, 0f, 1f);

            m_leftButton = RoundedQuad.GenerateGameObject();
            m_leftButton.name = "left button";
            m_leftButton.outHeight = 0.29f;
            m_leftButton.outWidth = 0.18f;
            m_leftButton.inHeight = 0.001f;
            m_leftButton.inWidth = 0.001f;
            m_leftButton.outTopLeftCornerRadius = m_leftButton.outWidth;
            m_leftButton.outTopRightCornerRadius = 0f;
            m_leftButton.outDownLeftCornerRadius = 0.02f;
            m_leftButton.outDownRightCornerRadius = 0.02f;
            m_leftButton.inCornerRadius = 0f;
            m_leftButton.Init();
            m_renderers[2] = m_leftButton.GetComponent<Renderer>();
            m_renderers[2].material.shader = ShaderUtils.transparentDiffuse;

            m_leftButton.transform.SetParentAndReset(transform);
            m_leftButton.transform.localPosition = new Vector3(-0.118f, 0.277f, 0f);
            // Starts invisible, at zero scale and inactive; the press action activates it and
            // scales it from that zero up to one.
            m_leftButton.transform.localScale = new Vector3(0f, 0f, 0f);
            m_leftButton.gameObject.SetActive(false);

            // Although named as a time, 0.07 is used as a size. It is taken off the wave's outer
            // size to get the inner size: 0.18 - 0.07 = 0.11 wide, 0.29 - 0.07 = 0.22 high.
            float pressAnimationTime = 0.07f;
            {
                m_leftButtonWave = RoundedQuad.GenerateGameObject();
                m_leftButtonWave.name = "left button wave";
                m_leftButtonWave.outHeight = m_leftButton.outHeight;
                m_leftButtonWave.outWidth = m_leftButton.outWidth;
                m_leftButtonWave.inHeight = m_leftButtonWave.outHeight - pressAnimationTime;
                m_leftButtonWave.inWidth = m_leftButtonWave.outWidth - pressAnimationTime;
                m_leftButtonWave.outTopLeftCornerRadius = m_leftButtonWave.outWidth;
                m_leftButtonWave.outTopRightCornerRadius = 0f;
                m_leftButtonWave.outDownLeftCornerRadius = 0.02f;
                m_leftButtonWave.outDownRightCornerRadius = 0.02f;
                m_leftButtonWave.inTopLeftCornerRadius = m_leftButtonWave.outWidth * 0.8f;
                m_leftButtonWave.inTopRightCornerRadius = 0f;
                m_leftButtonWave.inDownLeftCornerRadius = 0.02f;
                m_leftButtonWave.inDownRightCornerRadius = 0.02f;
                m_leftButtonWave.Init();
                m_renderers[4] = m_leftButtonWave.GetComponent<Renderer>();
                m_renderers[4].material.shader = ShaderUtils.transparentDiffuse;

                m_leftButtonWave.transform.SetParentAndReset(transform);
                // The wave takes the left button's position, so it expands around the button.
                m_leftButtonWave.transform.localPosition = m_leftButton.transform.localPosition;
                m_leftButtonWave.gameObject.SetActive(false);
            }

            m_rightButton = RoundedQuad.GenerateGameObject();
            m_rightButton.name = "right button";
            m_rightButton.outHeight = 0.29f;
            m_rightButton.outWidth = 0.18f;
            m_rightButton.inHeight = 0.001f;
            m_rightButton.inWidth = 0.001f;
            m_rightButton.outTopRightCornerRadius = m_rightButton.outWidth;
            m_rightButton.outTopLeftCornerRadius = 0f;
            m_rightButton.outDownLeftCornerRadius = 0.02f;
            m_rightButton.outDownRightCornerRadius = 0.02f;
            m_rightButton.inCornerRadius = 0f;
            m_rightButton.Init();
            m_renderers[3] = m_rightButton.GetComponent<Renderer>();
            m_renderers[3].material.shader = ShaderUtils.transparentDiffuse;

            m_rightButton.transform.SetParentAndReset(transform);
            m_rightButton.transform.localPosition = new Vector3(0.118f, 0.277f, 0f);
            m_rightButton.transform.localScale = new Vector3(0f, 0f, 0f);
            m_rightButton.gameObject.SetActive(false);

            // useCurrentValueAsStart makes the wheel grow from whatever scale it has when show
            // starts, so an interrupted hide does not jump.
            var wheelScaleAction = new ScaleInterpolation(m_wheel.transform, Vector3.one, showAnimationTime, Ease.OutQuad);
            wheelScaleAction.useCurrentValueAsStart = true;

            m_show.Add(new RoundedQuad.SpaceInterpolation(m_border, 0f, showAnimationTime, Ease.OutCirc));
            m_show.Add(wheelScaleAction);

            // Used as a duration, not a size. It is how long the left button takes to scale up,
            // and also the delay before the wave sequence starts.
            float pressAnimationPlusSize = 0.1f;
            float pressWaveSizingFactor = 2.2f;
            // Both size pairs target 2.2 times the outer size (0.396 by 0.638) over 0.4 s. Because
            // inner and outer targets are equal, the ring ends with no thickness. Starting from
            // the set size, not the current one, makes each pass start afresh.
            var pressWaveAniamtion = m_leftButtonWave.GenerateResizeInterpolation(m_leftButtonWave.outWidth * pressWaveSizingFactor, m_leftButtonWave.outHeight * pressWaveSizingFactor, m_leftButtonWave.outWidth * pressWaveSizingFactor, m_leftButtonWave.outHeight * pressWaveSizingFactor, 0.4f, 0.02f, Ease.OutCubic);
            pressWaveAniamtion.useCurrentValueAsStart = false;
            pressWaveAniamtion.preserveCornerRadius = false;

            // One wave pass: activate, expand, then wait 1.2 s; the press action marks it looped,
            // so a pass repeats about every 1.6 s until hide clears the flag.
            ActionList notScaledPressWaveAnimation = new ActionList();
            notScaledPressWaveAnimation.Add(new ActivateGameObject(m_leftButtonWave.gameObject, true));
            notScaledPressWaveAnimation.Add(pressWaveAniamtion);
            notScaledPressWaveAnimation.Add(new WaitAction(1.2f));

            // Run in parallel with the button growth: marks the wave sequence looped, deactivates
            // the wave and puts it back to the sizes read here before any animation has changed
            // them.
            var pressWaveAndRestoreAnimation = new ActionParallelList();
            pressWaveAndRestoreAnimation.Add(new SetActionLoopedAction(notScaledPressWaveAnimation, true));
            pressWaveAndRestoreAnimation.Add(new ActivateGameObject(m_leftButtonWave.gameObject, false));
            pressWaveAndRestoreAnimation.Add(new RoundedQuad.SetSize(m_leftButtonWave, m_leftButtonWave.inWidth, m_leftButtonWave.inHeight, m_leftButtonWave.outHeight, m_leftButtonWave.outWidth));

            var leftButtonScaleAction = new ScaleInterpolation(m_leftButton.transform, Vector3.one, pressAnimationPlusSize, Ease.OutQuad);
            leftButtonScaleAction.useCurrentValueAsStart = true;
            // Activates the button and wave, grows the button in 0.1 s, runs the restore step, and
            // after that same 0.1 s starts the looping wave.
            m_pressLeftButtonAction = new ActionParallelList();
            m_pressLeftButtonAction.Add(new ActivateGameObject(m_leftButton.gameObject, true));
            m_pressLeftButtonAction.Add(new ActivateGameObject(m_leftButtonWave.gameObject, true));
            m_pressLeftButtonAction.Add(leftButtonScaleAction);
            m_pressLeftButtonAction.Add(pressWaveAndRestoreAnimation);
            m_pressLeftButtonAction.AddWithDelay(notScaledPressWaveAnimation, pressAnimationPlusSize);

            // Mirrors the show step with InQuad easing, flattening the wheel from its current
            // scale.
            var wheelUnscaleAction = new ScaleInterpolation(m_wheel.transform, new Vector3(1f, 0f, 1f), showAnimationTime, Ease.InQuad);
            wheelUnscaleAction.useCurrentValueAsStart = true;
            m_hide.Add(new RoundedQuad.SpaceInterpolation(m_border, Mathf.PI * 2f, hideAnimationTime, Ease.OutCirc));
            m_hide.Add(new ActivateGameObject(m_leftButton.gameObject, false));
            // Only clears the loop flag on the wave sequence; the right button is not deactivated
            // here.
            m_hide.Add(new SetActionLoopedAction(notScaledPressWaveAnimation, false));

            m_hide.Add(wheelUnscaleAction);
        }

        public Action PressLeftButtonAction()
        {
            return m_pressLeftButtonAction;
        }

        /// <summary>
        /// Treats x and y as screen pixels and places the icon 2 world units in front of
        /// Camera.main, which must exist or this throws.
        /// </summary>
        public void SetPosition2D(float x, float y)
        {
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }

        /// <summary>
        /// Reading .material gives each part its own material instance, so only this icon's parts
        /// change colour.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);

            for (int i = 0; i < m_renderers.Length; ++i)
                m_renderers[i].material.color = color;
        }

        public override void ActivateRenderer(bool active)
        {
            for (int i = 0; i < m_renderers.Length; ++i)
                m_renderers[i].enabled = active;

            base.ActivateRenderer(active);
        }
    }
}
