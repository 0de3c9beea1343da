/*
 * Interpolates a ButtonIcon's color in RGB while leaving its alpha alone: every step and the
 * finish write the interpolated RGB with the icon's current alpha. The start color is read at
 * construction, or at start when useCurrentValue is set. GenerateInverse builds the reverse run
 * with the opposite easing.
 */
using UnityEngine;


namespace lemon.flat
{
    public class IconColorInterpolationAction : ColorInterpolation
	{
        ButtonIcon m_target;

        public bool useCurrentValue = false;

        public IconColorInterpolationAction( ButtonIcon buttonIcon, Color end, float time, Ease style )
            : base( buttonIcon.GetColor(), end, time, style )
        {
            m_target = buttonIcon;
        }

        protected override void OnStart()
		{
            base.OnStart();

            if( useCurrentValue )
                m_start = m_target.color;
        }
        
        protected override void OnFinish() {
            base.OnFinish();

            m_target.SetColor( new Color( val.r, val.g, val.b, m_target.color.a) );
        }

        protected override ActionStatus Step() {
            var status = base.Step();
            m_target.SetColor( new Color( val.r, val.g, val.b, m_target.color.a));
            return status;
        }

        public override Action GenerateInverse() {
            var inverseStyle = Easings.GetOpposite(m_ease);
            // The inverse swaps the endpoints: an action from red to blue yields one from blue to
            // red.
            var newAction = new IconColorInterpolationAction(m_target, m_start, GetTime(), inverseStyle);
            newAction.CopyAttributes(this);
            newAction.m_start = m_end;
            return newAction;
        }

    }
}
