// Stand-in for the Unity engine's MonoBehaviour (UnityEngine): the base of the project's scripts.
// Coroutines run on the frame loop in game time (see Engine, Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, null);
			m_coroutines.Add(c);
			Engine.AddCoroutine(c);
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = Messages.Call(this, methodName, value == null ? Messages.NoArgs : new object[] { value }, true);
			if (!(r is IEnumerator e)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			Coroutine c = StartCoroutine(e);
			if (c != null) c.m_methodName = methodName;
			return c;
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
		}
	}
}
