/*
 * Interpolates a vector and hands each step's value to the camera manager.
 */
using UnityEngine;

namespace lemon
{
	public class CameraOffsetInterpolation : Vector3Interpolation {

		public CameraOffsetInterpolation ( Vector3 start, Vector3 end, float time, Ease style ) : base ( start, end, time, style ) 
		{

		}
			
		protected override ActionStatus Step ()
		{
			
			var result = base.Step ();

			// Called every step with the current value, including the final one.
			CameraManager.Get().AddCameraOffset( val );

			return result;

		}
	}
}
