/*
 * Drives a gamepad light's intensity from a start value to an end value over time. The float
 * interpolation base computes val, and both Step and OnFinish write val to the pad at
 * controllerIndex. The constructor without a start value passes 0 to the base and replaces it in
 * OnStart with the pad's live intensity.
 */
namespace lemon
{
    /// <summary>
    /// Interpolates the gamepad light intensity
    /// </summary>
    public class GamepadLightIntensityInterpolation : FloatInterpolation
    {
        public int controllerIndex;
        /// <summary>
        /// True only for the constructor that takes no start value.
        /// </summary>
        public bool useCurrentValueAsStart;

        public GamepadLightIntensityInterpolation(int controllerIndex,float end, float time, Ease style)
            :base(0,end,time,style)
        {
            useCurrentValueAsStart = true;
            this.controllerIndex = controllerIndex;
        }

        public GamepadLightIntensityInterpolation(int controllerIndex, float start, float end, float time, Ease style)
            : base(start, end, time, style)
        {
            useCurrentValueAsStart = false;
            this.controllerIndex = controllerIndex;
        }

        /// <summary>
        /// Reading the pad here means each start picks up whatever intensity the pad has at that
        /// moment.
        /// </summary>
        protected override void OnStart()
        {
            if(useCurrentValueAsStart)
                start = GamePad.GetLightIntensity(controllerIndex);
        }

        /// <summary>
        /// The base finish runs first and sets val to the end value, so the pad receives exactly
        /// that end value.
        /// </summary>
        protected override void OnFinish()
        {
            base.OnFinish();
            GamePad.SetLightIntensity(controllerIndex, val);
        }

        protected override ActionStatus Step()
        {
            ActionStatus state = base.Step();
            GamePad.SetLightIntensity(controllerIndex, val);
            return state;
        }

        /// <summary>
        /// Swaps start and end, takes the opposite ease and keeps the same duration. The inverse is
        /// built with the fixed-start constructor, so it does not read the pad when it starts.
        /// </summary>
        public override Action GenerateInverse()
        {
            Ease inverseEase = Easings.GetOpposite(m_ease);

            Action action = new GamepadLightIntensityInterpolation(controllerIndex, m_end, m_start, GetTime(), inverseEase);
            action.CopyAttributes(this);
            return action;
        }
    }
}
