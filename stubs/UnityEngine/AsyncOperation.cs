// Stand-in for the Unity engine's AsyncOperation (UnityEngine): a scene load's progress climbs to 0.9 over 30 frames,
// then waits for allowSceneActivation; the scene loads at the end of that frame and the operation is done.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal float m_progress;
		internal string m_sceneLoad;
		bool m_allow = true;

		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : m_progress; } }
		public event Action<AsyncOperation> completed;
		public bool allowSceneActivation { get { return m_allow; } set { m_allow = value; } }

		// Called at the end of each frame while the load is pending; true when the scene should load now.
		internal bool Advance()
		{
			m_progress = System.Math.Min(0.9f, m_progress + 0.9f / 30f);
			return m_allow && m_progress >= 0.9f;
		}
		internal void Finish()
		{
			m_done = true;
			m_progress = 1f;
			completed?.Invoke(this);
		}
	}
}
