/*
 * Builds a menu-state sequence. It slows time on the cross icon, stops the game, waits 0.2 s, then
 * shows the cross in real time and seven hold-mode stage buttons. OnStart sizes and places the
 * cross from the scenario area before the sequence runs. GenerateScreenClean fills m_rotateAction
 * with half-turn rotations about the vertical axis for the cross, the active enemies and the
 * platforms, each under its own pivot object.
 */
using UnityEngine;

using lemon;

using System.Collections.Generic;
using lemon.flat;
using flatHeroes;

namespace flatHeroes
{
	public class InGameScreen : ActionList
	{
		protected CrossIcon m_crossIcon;
		protected StageButtons m_stageButtons;

		private ActionParallelList m_rotateAction;
		private GameObject m_rotateNode0;
		private GameObject m_rotateNode1;
		private GameObject m_rotateNode2;

		InGameScreen() : base()
		{			
			// cross icon
			{
				m_crossIcon = CrossIcon.GenerateObject();
				m_crossIcon.Init();
				m_crossIcon.transform.position = new Vector3(0.0f, 0.0f, -3.385878f);
				m_crossIcon.SetColor(StyleManager.Get().GetSpecialColor());
			}

			m_stageButtons = new StageButtons(7);
			m_stageButtons.SetTimeMode(lemon.TimeMode.Real);
			m_stageButtons.SetMode(ButtonIcon.Mode.Hold);

			m_rotateAction = new ActionParallelList();

			// Order matters: menu state and time slowing come before the stop, and the icon
			// appears only after the 0.2 s wait.
			Add(new Game.SetStateAction(Game.State.Menu));
			Add(new MultiplyTimeAction(m_crossIcon, 0.2f));
			Add(Game.Get().GetStopGameAction());
			Add(new WaitAction(0.2f));
			Action a = m_crossIcon.Show();
			// Runs on real time, so game time scaling does not affect it.
			a.timeMode = TimeMode.Real;
			Add(a);
			Add(m_stageButtons.Show());
		}

		protected override void OnStart()
		{
			m_crossIcon.transform.position = Vector3.back * 0.1f;

			ScenarioArea scenarioArea = GameObject.FindObjectOfType(typeof(ScenarioArea)) as ScenarioArea;
			// For a 30 by 40 area the diagonal is 50, giving a length of 43.
			m_crossIcon.crossLenght = Mathf.Sqrt(scenarioArea.GetWidth() * scenarioArea.GetWidth() + scenarioArea.GetHeight() * scenarioArea.GetHeight()) * 0.86f; // the fraction at the end is a litty bit reduced, so we can see the margings and awe people a little more

			float cornerMarginSizeEvaluated = 0.1f; // in editor

			// Width is a tenth of the length, 4.3 in the example above. UpdateValues applies both
			// values.
			m_crossIcon.croosWidth = cornerMarginSizeEvaluated * m_crossIcon.crossLenght;
			m_crossIcon.UpdateValues();
			m_crossIcon.transform.rotation = Quaternion.identity;

			m_stageButtons.PlaceButtonsOnScreen();

			base.OnStart();
		}

		protected void GenerateScreenClean(bool rotateCross, bool rotateEnemies, bool rotatePlatforms)
		{
			float duration = 0.4f;
			float durationIncrement = 0.05f;
			// Clearing first makes each call replace the earlier rotations rather than add to
			// them.
			m_rotateAction.Clear();

			// Each enabled part gets a fresh pivot at the origin and a rotation 0.05 s longer than
			// the one before. With all three flags set, they last 0.4, 0.45 and 0.5 s.
			if (rotateCross)
			{
				m_rotateNode0 = new GameObject();
				m_rotateNode0.transform.position = Vector3.zero;
				m_rotateNode0.transform.rotation = Quaternion.identity;
				m_crossIcon.transform.parent = m_rotateNode0.transform;

				Action rotation = new RotationInterpolation(m_rotateNode0.transform, Vector3.up * 180.0f, duration, Ease.InSin);
				m_rotateAction.Add(rotation);
				duration += durationIncrement;
			}

			if (rotateEnemies)
			{
				m_rotateNode1 = new GameObject();
				m_rotateNode1.transform.position = Vector3.zero;
				m_rotateNode1.transform.rotation = Quaternion.identity;

				List<Enemy> enemies = EnemyManager.main.GetActiveEnemies();
				int count = enemies.Count;
				for(int i = 0; i < count; ++i)
				{
					// Reparenting makes the enemies turn with the pivot. Only enemies active at
					// this call are included.
					enemies[i].transform.parent = m_rotateNode1.transform;
				}

				Action rotation = new RotationInterpolation(m_rotateNode1.transform, Vector3.up * 180.0f, duration, Ease.InSin); 
				rotation.SetDelay(0.0f);
				m_rotateAction.Add(rotation);
				duration += durationIncrement;
			}

			if (rotatePlatforms)
			{
				m_rotateNode2 = new GameObject();
				m_rotateNode2.transform.position = Vector3.zero;
				m_rotateNode2.transform.rotation = Quaternion.identity;

				List<Platform> platforms = Game.Get().GetScenarioArea().c_scenarioPlatforms.GetPlatforms();
				int count = platforms.Count;
				for(int i = 0; i < count; ++i)
				{
					platforms[i].transform.parent = m_rotateNode2.transform;
					// Made kinematic so the rigidbodies follow the pivot's transform instead of
					// being driven by physics.
					platforms[i].GetComponent<Rigidbody>().isKinematic = true;
				}

				Action rotation = new RotationInterpolation(m_rotateNode2.transform, Vector3.up * 180.0f, duration, Ease.InSin); 
				rotation.SetDelay(0.0f);
				m_rotateAction.Add(rotation);
				duration += durationIncrement;
			}
		}
	}
}
