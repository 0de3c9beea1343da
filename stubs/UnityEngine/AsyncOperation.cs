// Stand-in for the Unity engine's AsyncOperation (UnityEngine): a scene load waits for allowSceneActivation and
// is done at the end of the frame that loads the scene; a coroutine may yield it.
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
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;
		public bool allowSceneActivation { get { return m_allow; } set { m_allow = value; TryActivate(); } }

		internal void TryActivate()
		{
			if (m_sceneLoad == null || !m_allow || m_done) return;
			Engine.ms_queuedScene = m_sceneLoad;
			Engine.ms_queuedOp = this;
		}
		internal void Finish()
		{
			m_done = true;
			m_progress = 1f;
			completed?.Invoke(this);
		}
	}
}
