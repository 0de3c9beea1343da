/*
 * Shifts the camera's base position by position, treated as an offset, then runs the base class's
 * step with the same value.
 */
using lemon;
using UnityEngine;

namespace lemon {
	class SetPositionFromCameraAction : SetPositionAction {

		public SetPositionFromCameraAction(Transform target, Vector3 position, bool local)
			:base(target, position,local)
		{
			
		}

		protected override ActionStatus Step()
		{
			CameraManager.Get().SetCameraPosition(CameraManager.Get().GetCameraPosition() + position);
			return base.Step();
		}
	}
}
