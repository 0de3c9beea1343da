// Stand-in for the Unity engine's joints (UnityEngine): Joint, SpringJoint, ConfigurableJoint and
// their limit structs. Plain: the values are kept, no joint solver runs.
namespace UnityEngine
{
	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public struct SoftJointLimit
	{
		public float limit;
		public float bounciness;
		public float contactDistance;
	}

	public struct SoftJointLimitSpring
	{
		public float spring;
		public float damper;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;
		public Vector3 connectedAnchor;
		public Vector3 axis = Vector3.right;
		/// <summary>
		/// In Unity, keeping this flag true makes the engine work out connectedAnchor from anchor;
		/// this stub only stores the flag and leaves connectedAnchor as set.
		/// </summary>
		public bool autoConfigureConnectedAnchor = true;
	}

	public class SpringJoint : Joint
	{
		public float spring = 10f;
		public float damper = 0.2f;
		public float minDistance;
		public float maxDistance;
	}

	public class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
		public SoftJointLimit linearLimit;
		public SoftJointLimitSpring linearLimitSpring;
	}
}
