// Stand-in for the Unity engine's Behaviour (UnityEngine): a component that can be enabled and disabled;
// turning it on or off sends OnEnable/OnDisable while its GameObject is active.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { if (m_enabled != value) { m_enabled = value; Engine.EnabledChanged(this); } }
		}
		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}
}
