// Stand-in for the Unity engine's coroutine types (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds(Realtime),
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction. A Coroutine steps its
// IEnumerator (and the nested ones it yields) on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		/// <summary>
		/// No constructor takes the seconds in this stub, so Unity's new WaitForSeconds(seconds)
		/// does not compile here, and the parameterless instance waits zero seconds.
		/// </summary>
		internal float m_seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_until;
		public float waitTime { get; set; }
		/// <summary>
		/// The end time is fixed here at construction, so setting waitTime later changes nothing;
		/// Unity starts the wait from waitTime at the first keepWaiting check.
		/// </summary>
		public WaitForSecondsRealtime(float time) { waitTime = time; m_until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until - 1e-5f; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wake { Frame, Time, EndOfFrame, FixedUpdate, Until }

		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal string m_methodName;
		internal bool m_done;
		internal Wake m_wake;
		internal double m_wakeTime;
		internal Func<bool> m_ready;
		internal int m_lastFrame = -1;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_root = routine;
			m_methodName = methodName;
			m_stack.Push(routine);
		}

		internal void Stop()
		{
			m_done = true;
			m_stack.Clear();
			m_owner?.m_coroutines.Remove(this);
		}

		internal bool IsReady(Wake phase)
		{
			if (m_done || m_lastFrame == Time.frameCount) return false;
			switch (m_wake)
			{
				case Wake.Frame: return phase == Wake.Frame;
				case Wake.Time: return phase == Wake.Frame && Time.timeAsDouble >= m_wakeTime - 1e-6;
				case Wake.Until: return phase == Wake.Frame && m_ready();
				default: return phase == m_wake;
			}
		}

		// Runs the coroutine until its next yield; returns false once it has finished.
		internal void Resume()
		{
			m_lastFrame = Time.frameCount;
			while (!m_done)
			{
				if (m_owner != null && (m_owner.m_destroyed || m_owner.m_gameObject == null)) { Stop(); return; }
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (m_done) return;
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count == 0) { Stop(); return; }
					continue;
				}
				if (Schedule(top.Current)) return;
			}
		}

		// Sets what the coroutine waits for; false when it goes on at once (a nested IEnumerator was pushed).
		bool Schedule(object y)
		{
			m_ready = null;
			switch (y)
			{
				case null: m_wake = Wake.Frame; return true;
				case WaitForSeconds w: m_wake = Wake.Time; m_wakeTime = Time.timeAsDouble + w.m_seconds; return true;
				case WaitForEndOfFrame _: m_wake = Wake.EndOfFrame; return true;
				case WaitForFixedUpdate _: m_wake = Wake.FixedUpdate; return true;
				case Coroutine c:
					if (c.m_done) return false;
					m_wake = Wake.Until; m_ready = () => c.m_done; return true;
				case AsyncOperation op:
					if (op.isDone) return false;
					m_wake = Wake.Until; m_ready = () => op.isDone; return true;
				case CustomYieldInstruction cy:
					if (!cy.keepWaiting) { m_wake = Wake.Frame; return true; }
					m_wake = Wake.Until; m_ready = () => !cy.keepWaiting; return true;
				case IEnumerator e: m_stack.Push(e); return false;
				default: m_wake = Wake.Frame; return true;
			}
		}
	}
}
