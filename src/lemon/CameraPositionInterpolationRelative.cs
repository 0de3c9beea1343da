/*
 * Interpolates an offset from zero to end and adds each step's change in that offset to the main
 * camera's current position, writing the result as the new base position.
 */
using lemon;
using UnityEngine;

namespace lemon
{
    public class CameraPositionInterpolationRelative : Vector3Interpolation
    {
        Vector3 m_previousStepPosition;

        public CameraPositionInterpolationRelative(Vector3 end, float time, Ease style)
            : base(Vector3.zero, end, time, style)
        {

        }

        protected override void OnStart()
        {
            m_previousStepPosition = Vector3.zero;
        }

        protected override void OnFinish()
        {
            base.OnFinish();

            Vector3 offset = Camera.main.transform.position - m_previousStepPosition + val;
            CameraManager.Get().SetCameraPosition(offset);
        }

        protected override ActionStatus Step()
        {
            ActionStatus ret = base.Step();

            // E.g. an offset going from (1,0,0) to (1.5,0,0) with the camera at (10,0,0) sets the
            // camera to (10.5,0,0).
            Vector3 offset = Camera.main.transform.position - m_previousStepPosition + val;
            CameraManager.Get().SetCameraPosition(offset);

            m_previousStepPosition = val;

            return ret;
        }
    }
}
