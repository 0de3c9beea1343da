using UnityEngine;

namespace lemon
{
	public static class TransformExtensionMethods
	{
		/// <summary>
		/// Local position and rotation back to zero and identity, local scale back to one.
		/// </summary>
		public static void ResetLocal(this Transform transform)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		public static void SetParentAndReset(this Transform transform, Transform parent)
		{
			transform.parent = parent;
			transform.ResetLocal();
		}
	}
}
