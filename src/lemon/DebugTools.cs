/*
 * Debug hotkeys kept in a singleton. Create must run before Get returns an instance, and Update is
 * a plain method rather than a Unity message. They act only in a Development build: Tab toggles
 * slow motion through TimeManager, Shift+Tab toggles an extra per-frame load, F toggles the FPS
 * counter object, and holding G zeroes gravity.
 */
using UnityEngine;

using lemon;

using flatHeroes;

using Rewired;

namespace lemon
{
	public class DebugTools : Object
	{
		private static DebugTools ms_debugTools;

		private DebugTools()
		{
			
		}

		public static DebugTools Get()
		{
			return DebugTools.ms_debugTools;
		}

		public static void Create()
		{
			DebugTools.ms_debugTools = new DebugTools();
		}

		Vector3 m_originalGravity;

		bool m_isSlowmoOn;
		bool m_isLowFPSOn;

		public float slowMoTimeScale = 0.25f;
		
		public void Update()
		{
			if(Publishing.Get() != null && Publishing.Get().build == Publishing.Build.Development){

				if(Input.GetKeyDown(KeyCode.Tab)){
					if(Input.GetKey(KeyCode.LeftShift)){
						ToggleLowFPS();
					}else{
						ToggleSlowMo();
					}
				}

				// slow fps

				if(m_isLowFPSOn){
					// Repeats a full scene object search 20 times per frame only to spend CPU
					// time. The sum is never used.
					int counter = 0;

					for(int i=0;i<20;i++){
						counter += Object.FindObjectsOfType<GameObject>().Length;
					}
				}
				
				// toggle fps counter

				if(Input.GetKeyDown(KeyCode.F)){
					FPSCounter fps = FPSCounter.Get();
					if(fps != null){
						fps.gameObject.SetActive(!fps.gameObject.activeSelf);
					}
				}


				// zero gravity while held
				if(Input.GetKeyUp(KeyCode.G)){
					// The order of these checks matters. On the press frame gravity is only saved;
					// it is zeroed from the next held frame, and the saved value comes back on
					// release.
					Physics.gravity = m_originalGravity;
				}else if(Input.GetKeyDown(KeyCode.G)){
					m_originalGravity = Physics.gravity;
				}else if(Input.GetKey(KeyCode.G)){
					Physics.gravity = Vector3.zero;
				}
				

				Player player0 = ReInput.players.GetPlayer(0);
			}
		}

		public void ToggleSlowMo()
		{
			if(!m_isSlowmoOn){
				// Passes this object so the later FinishMultiplier call can name the same
				// multiplier.
				TimeManager.Get().MultiplyTime(this, slowMoTimeScale);
			}else{
				TimeManager.Get().FinishMultiplier(this);
			}

			m_isSlowmoOn = !m_isSlowmoOn;
		}

		public void ToggleLowFPS()
		{
			m_isLowFPSOn = !m_isLowFPSOn;
		}

		public static void AssertWarning(bool condition, string text) {}

		public static void Assert (bool condition, string text)	{}
	}
}
