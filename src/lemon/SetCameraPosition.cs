/*
 * Sets the camera's base position on its first step and finishes at once by returning Stopped.
 */
using UnityEngine;

using lemon;

namespace lemon
{
    public class SetCameraPosition : Action
    {
        public Vector3 position;

        public SetCameraPosition(Vector3 position)
        {
            this.position = position;
        }

        protected override ActionStatus Step()
        {
            CameraManager.Get().SetCameraPosition(position);
            return ActionStatus.Stopped;
        }
    }
}
