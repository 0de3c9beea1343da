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

		/// <summary>
		/// World position and rotation back to zero and identity, local scale back to one.
		/// </summary>
		public static void Reset(this Transform transform)
		{
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Takes the other transform's world pose and world scale, or its local values when local is
		/// true (for transforms that share a parent).
		/// </summary>
		public static void Copy(this Transform transform, Transform other, bool local = false)
		{
			if (local)
			{
				transform.localPosition = other.localPosition;
				transform.localRotation = other.localRotation;
				transform.localScale = other.localScale;
			}
			else
			{
				transform.position = other.position;
				transform.rotation = other.rotation;
				transform.localScale = other.lossyScale;
			}
		}
	}
}
