/*
 * Gates Unity's legacy Input queries per Behaviour. Each script registers itself, and its button
 * and axis reads return false or 0 while it is locked. A lock is either timed, counting down with
 * scaled time in Update, or held until UnlockInput. A script counts as locked while either kind
 * applies.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{

	public class PlayerInput : MonoBehaviour 
	{

		Dictionary<Behaviour, BehaviorInput> m_registeredInputs;

		void Awake()
		{
			m_registeredInputs = new Dictionary<Behaviour, BehaviorInput>();
		}

		/// <summary>
		/// Registering the same script twice only logs a warning and keeps the existing lock state.
		/// </summary>
		public void RegisterInput(Behaviour script)
		{
			if(m_registeredInputs.ContainsKey(script))
			{
				Debug.LogWarning("Adding registed input twice " + script);
			}
			else
			{
				m_registeredInputs.Add(script, new BehaviorInput(script));
			}
		}

		/// <summary>
		/// The lock and unlock methods ignore unregistered scripts.
		/// </summary>
		public void LockInput(Behaviour script, float time)
		{
			BehaviorInput input;
			m_registeredInputs.TryGetValue(script, out input);
			if(input != null)
			{
				input.LockInput(time);
			}
		}

		public void LockInput(Behaviour script)
		{
			BehaviorInput input;
			m_registeredInputs.TryGetValue(script, out input);
			if(input != null)
			{
				input.LockInput();
			}
		}

		public void UnlockInput(Behaviour script)
		{
			BehaviorInput input;
			m_registeredInputs.TryGetValue(script, out input);
			if(input != null)
			{
				input.UnlockInput();
			}
		}

		public bool GetButton(Behaviour scriptAsking, string inputName)
		{
			if(IsScriptLocked(scriptAsking))
				return false;

			return Input.GetButton(inputName);
		}
		
		public bool GetButtonDown(Behaviour scriptAsking, string inputName)
		{
			if(IsScriptLocked(scriptAsking))
				return false;
			
			return Input.GetButtonDown(inputName);
		}

		public bool GetButtonUp(Behaviour scriptAsking, string inputName)
		{
			if(IsScriptLocked(scriptAsking))
				return false;
			
			return Input.GetButtonUp(inputName);
		}
		
		public float GetAxis(Behaviour scriptAsking, string inputName)
		{
			if(IsScriptLocked(scriptAsking))
				return 0;
			
			return Input.GetAxis(inputName);
		}

		/// <summary>
		/// An unregistered script is treated as locked, so all its queries fail until it registers.
		/// </summary>
		public bool IsScriptLocked(Behaviour scriptAsking)
		{
			BehaviorInput input;
			m_registeredInputs.TryGetValue(scriptAsking, out input);
			if(input != null)
			{
				return input.isLocked();
			}
			else
			{
				Debug.Log("Input not registered! " + scriptAsking);
				return true;
			}
		}

		void Update () 
		{
			foreach(KeyValuePair<Behaviour, BehaviorInput> pair in m_registeredInputs)
			{
				pair.Value.Update();
			}
		}

		class BehaviorInput
		{
			Behaviour m_script;
			float m_lockedTime;
			bool m_locked;

			public BehaviorInput(Behaviour script)
			{
				m_script = script;
				m_lockedTime = 0.0f;
				m_locked = false;
			}

			public void Update()
			{
				// The timer keeps falling below zero after it expires; only its sign matters to
				// isLocked.
				m_lockedTime -= Time.deltaTime;
			}

			public bool isLocked()
			{
				return m_lockedTime > 0.0f || m_locked;
			}

			public void LockInput(float time)
			{
				// A timed lock clears the indefinite flag, so LockInput(0.5) after LockInput()
				// frees the script after 0.5 s.
				m_lockedTime = time;
				m_locked = false;
			}

			public void LockInput()
			{
				m_locked = true;
			}

			public void UnlockInput()
			{
				// Clears only the indefinite flag; a running timed lock still applies until it
				// runs out.
				m_locked = false;
			}

			public Behaviour GetScript()
			{
				return m_script;
			}
		}
	}
}
