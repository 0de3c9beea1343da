/*
 * Keeps a scene-wide list of running actions and drives them from Unity's loop. Actions whose
 * timeMode is Fixed are updated in FixedUpdate and all others in Update. Stopped actions are
 * gathered during the pass and removed afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{
	public class ActionTaskManager : MonoBehaviour
	{
		static ActionTaskManager ms_instance = null;

		//Lista de actions activas
		public List<Action> m_activeActions = new List<Action>();
		List<Action> m_actionsToRemove = new List<Action>(32);
		List<Action> m_actionsToRemoveLate = new List<Action>(32);

		public ActionTaskManager()
		{

		}

		/// <summary>
		/// Returns null until some instance has run Awake; a later Awake replaces the instance.
		/// </summary>
		public static ActionTaskManager Get()
		{
			return ms_instance;
		}

		//-----------------------//
		//      MonoBehaviar     //
		//-----------------------//

		// Use this for initialization
		void Awake()
		{
			ms_instance = this;
		}

		//--------------//
		//     Metodos  //
		//-------------//

		//Executa uma action recorrendo ao executor
		public void ExecuteAction(Action action)
		{
			action.Start();
			m_activeActions.Add(action);
		}

		//Executa uma action recorrendo ao executor
		public void ExecuteActionNow(Action action)
		{
			action.Start();
			ActionStatus status = action.Update();
			if (status != ActionStatus.Stopped)
				m_activeActions.Add(action);
		}

		// Update is called once per frame
		void Update() {
			// The count is taken before the loop, so actions added during an update are first
			// updated next frame.
			int size = m_activeActions.Count;

			for (int i = 0; i < size; i++) {
				Action action = m_activeActions[i];

				if (action.timeMode != TimeMode.Fixed && action.Update() == ActionStatus.Stopped) {
					// Removal waits until after the loop so the list is not changed while it is
					// being walked.
					m_actionsToRemove.Add(action);
				}
			}

			size = m_actionsToRemove.Count;
			if (size > 0) {
				for (int i = 0; i < size; i++) {
					m_activeActions.Remove(m_actionsToRemove[i]);
				}
				m_actionsToRemove.Clear();
			}
		}

		public void FixedUpdate()
		{
			int size = m_activeActions.Count;

			// Mirrors Update for Fixed-mode actions only, with its own removal list.
			for (int i = 0; i < size; i++) {

				if (m_activeActions[i].timeMode == TimeMode.Fixed && m_activeActions[i].Update() == ActionStatus.Stopped) {
					m_actionsToRemoveLate.Add(m_activeActions[i]);
				}
			}

			size = m_actionsToRemoveLate.Count;
			if (size > 0) {
				for (int i = 0; i < size; i++) {
					m_activeActions.Remove(m_actionsToRemoveLate[i]);
				}
				m_actionsToRemoveLate.Clear();
			}
		}

	}
}
