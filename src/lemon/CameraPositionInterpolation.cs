/*
 * Interpolates the camera's base position toward a fixed end, pushing each interpolated value to
 * CameraManager on every step and the final value on finish.
 */
using lemon;
using UnityEngine;

namespace lemon
{
    public class CameraPositionInterpolation : Vector3Interpolation
    {
        bool m_takeCurrentValueAsStart;

        public CameraPositionInterpolation(Vector3 end, float time, Ease style)
        : base (Vector3.zero, end, time, style)
        {
            m_takeCurrentValueAsStart = true;
        }

        protected override void OnStart()
        {
            // The start is read from the camera each time the action starts, so a replay begins
            // wherever the camera currently is.
            if(m_takeCurrentValueAsStart)
            {
                m_start = CameraManager.Get().GetCameraPosition();
            }
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            CameraManager.Get().SetCameraPosition(val);            
        }

        protected override ActionStatus Step()
        {
            ActionStatus ret = base.Step();

            CameraManager.Get().SetCameraPosition(val);

            return ret;
        }
    }
}
