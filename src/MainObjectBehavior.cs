/*
 * Drives one interactive cube and its three children through composed lemon actions. Start builds
 * m_startAnimation once. Update reads A, B and stick input only while none of the three tracked
 * actions reports active, so these inputs never start a new action on top of a running one. A
 * plays the start animation and opens m_currentAnimationPlayground. Stick moves append random
 * groups to that list, and B appends the list's generated inverse and hands the whole list to
 * presentation.generalList. While an action runs, the triggers set its timeFactor instead.
 */
using UnityEngine;
using UnityEngine.UI;
using lemon;
using Rewired;

public class MainObjectBehavior : MonoBehaviour
{
	public PresentationOld presentation;
	public GameObject c_cubeChild0;
	public GameObject c_cubeChild1;
	public GameObject c_cubeChild2;

	public ActionList m_startAnimation;
	public ActionList m_currentAnimationPlayground;
	public Action m_startAnimationInverse;
	public Action m_rotateChildAction;

	public bool allowTimeControl;

	/// <summary>
	/// True between an A press and the following B press; it gates the A, B and stick branches so
	/// that they alternate.
	/// </summary>
	bool m_isShowm;

	void Start ()
	{
		float totalLength = 0.9f;
		float totalBlendTime = 0.7f;

		ActionList cubeBlink = new ActionList ();
		float usedTime = 0;
		// usedTime sums the wait lengths, and the final padding wait below subtracts it.
		cubeBlink.Add (new WaitAction (totalLength * 1.0f / 1000)); usedTime += totalLength * 1.0f / 1000;
		cubeBlink.Add (new ActivateRenderer (GetComponent<Renderer> (), false));
		cubeBlink.Add (new ActivateRenderer (GetComponent<Renderer> (), true));

		cubeBlink.Add (new WaitAction (totalLength * 50.0f / 1000)); usedTime += totalLength * 5.0f / 1000;
		cubeBlink.Add (new ActivateRenderer (GetComponent<Renderer> (), false));
		cubeBlink.Add (new ActivateRenderer (GetComponent<Renderer> (), true));
		// Pads the blink sequence with totalLength minus the accumulated usedTime minus 0.2: with
		// totalLength 0.9 and usedTime 0.0009 + 0.0045 = 0.0054, this wait is 0.6946 seconds.
		cubeBlink.Add (new WaitAction (totalLength - usedTime - 0.2f));

		ActionParallelList appear = new ActionParallelList ();
		appear.Add (new ScaleInterpolation (transform, Vector3.zero, Vector3.one, totalLength, Ease.OutQuintic));
		appear.Add (new RotationInterpolation (transform, new Vector3 (-180, -120, -90), Vector3.zero, totalLength, Ease.OutQuartic));

		appear.Add (cubeBlink);

		// Each child starts at the origin and moves to an X of 0.8 and a Z of -0.4, with Y targets
		// of 0.8, 0.5 and 0.2 that stack the children; delays of 0, 0.2 and 0.4 stagger them.
		PositionInterpolation childsInterpolation0 = new PositionInterpolation (c_cubeChild0.transform, Vector3.zero, new Vector3 (0.8f, 0.8f, -0.4f), totalBlendTime, Ease.OutBackLight);
		PositionInterpolation childsInterpolation1 = new PositionInterpolation (c_cubeChild1.transform, Vector3.zero, new Vector3 (0.8f, 0.5f, -0.4f), totalBlendTime, Ease.OutBackLight);
		childsInterpolation1.SetDelay (0.2f);
		PositionInterpolation childsInterpolation2 = new PositionInterpolation (c_cubeChild2.transform, Vector3.zero, new Vector3 (0.8f, 0.2f, -0.4f), totalBlendTime, Ease.OutBackLight);
		childsInterpolation2.SetDelay (0.4f);

		ActionParallelList childsGroup = new ActionParallelList ();
		childsGroup.Add (childsInterpolation0);
		childsGroup.Add (childsInterpolation1);
		childsGroup.Add (childsInterpolation2);

		// appear is added before childsGroup; this list is what A executes and what is placed
		// first in each playground list.
		m_startAnimation = new ActionList ();
		m_startAnimation.Add (appear);
		m_startAnimation.Add (childsGroup);
	}

	void Update ()
	{
		// The checks run in order, so when several report active the last one wins:
		// m_rotateChildAction first, then m_startAnimationInverse, then m_startAnimation.
		Action currentAction = null;
		if (m_startAnimation.IsActive ())
			currentAction = m_startAnimation;
		if (m_startAnimationInverse.IsActive ())
			currentAction = m_startAnimationInverse;
		if (m_rotateChildAction.IsActive ())
			currentAction = m_rotateChildAction;

		bool isActive = currentAction != null;

		if (isActive == false) {
			// Here and in the B check, any MenuInput.GetButtonDown result other than -1 counts as
			// a press.
			if (MenuInput.GetButtonDown ("A") != -1 && !m_isShowm) {
				m_isShowm = true;
				m_startAnimation.timeFactor = 1;

				// A fresh playground list is created on each A press, so a later GenerateInverse
				// builds only from the actions added since then.
				m_currentAnimationPlayground = new ActionList ();
				m_currentAnimationPlayground.Add (m_startAnimation);
				m_startAnimation.Execute ();
			}

			if (MenuInput.GetButtonDown ("B") != -1 && m_isShowm) {
				m_isShowm = false;
				// The inverse is generated before it is appended to the playground list. The full
				// list, inverse included, then goes to presentation.generalList, so the
				// presentation's own rewind also covers this playground.
				m_startAnimationInverse = m_currentAnimationPlayground.GenerateInverse ();
				m_startAnimationInverse.timeFactor = 1;

				m_currentAnimationPlayground.Add (m_startAnimationInverse);
				presentation.generalList.Add (m_currentAnimationPlayground);

				m_startAnimationInverse.Execute ();
			}

			if (m_isShowm) {
				float x = MenuInput.GetAxis ("LHorizontalP");
				// The vertical axis is negated, so a y below zero means a positive raw LVerticalP
				// value. Horizontal is tested first, so a stick pushed past 0.8 on both axes takes
				// only the horizontal branch.
				float y = -MenuInput.GetAxis ("LVerticalP");

				if (Mathf.Abs (x) > 0.8f) {
					ActionParallelList group = new ActionParallelList ();

					if (x < 0) {
						// Vector3.one times one random value shifts a child by the same amount,
						// within ±0.1, on all three axes; wrapper delays of 0, 0.1 and 0.2 stagger
						// the three children.
						group.Add (SandwitchAction (new PositionInterpolation (c_cubeChild0.transform, c_cubeChild0.transform.position + Vector3.one * UnityEngine.Random.Range (-0.1f, 0.1f), 0.7f, Ease.InOutQuad), 0, 0.7f, 0.9f));
						group.Add (SandwitchAction (new PositionInterpolation (c_cubeChild1.transform, c_cubeChild1.transform.position + Vector3.one * UnityEngine.Random.Range (-0.1f, 0.1f), 0.7f, Ease.InOutQuad), 0.1f, 0.7f, 0.9f));
						group.Add (SandwitchAction (new PositionInterpolation (c_cubeChild2.transform, c_cubeChild2.transform.position + Vector3.one * UnityEngine.Random.Range (-0.1f, 0.1f), 0.7f, Ease.InOutQuad), 0.2f, 0.7f, 0.9f));
					} else {
						// Rotations are reset to identity before the interpolations.
						// UnityEngine.Random.Range with integer bounds excludes the maximum, so
						// each child turns by 0, 90 or 180 degrees about its own axis.
						group.Add (new SetRotationAction (c_cubeChild0.transform, Quaternion.identity, false));
						group.Add (new SetRotationAction (c_cubeChild1.transform, Quaternion.identity, false));
						group.Add (new SetRotationAction (c_cubeChild2.transform, Quaternion.identity, false));
						group.Add (SandwitchAction (new RotationInterpolation (c_cubeChild0.transform, Vector3.zero, Vector3.right * 90 * UnityEngine.Random.Range (0, 3), 0.7f, Ease.InOutQuad), 0, 0.7f, 0.9f));
						group.Add (SandwitchAction (new RotationInterpolation (c_cubeChild1.transform, Vector3.zero, Vector3.up * 90 * UnityEngine.Random.Range (0, 3), 0.7f, Ease.InOutQuad), 0.1f, 0.7f, 0.9f));
						group.Add (SandwitchAction (new RotationInterpolation (c_cubeChild2.transform, Vector3.zero, Vector3.forward * 90 * UnityEngine.Random.Range (0, 3), 0.7f, Ease.InOutQuad), 0.2f, 0.7f, 0.9f));
					}

					m_currentAnimationPlayground.Add (group);
					m_rotateChildAction = group;
					m_rotateChildAction.Execute ();
				} else if (Mathf.Abs (y) > 0.8f) {
					ActionParallelList rotationGroup = new ActionParallelList ();

					if (y < 0) {
						float minScale = 0.1f;
						float maxScale = 0.3f;
						// Child 0 gets one uniform random scale between 0.1 and 0.3; children 1
						// and 2 get a separate random value for each axis.
						rotationGroup.Add (SandwitchAction (new ScaleInterpolation (c_cubeChild0.transform, Vector3.one * UnityEngine.Random.Range (minScale, maxScale), 0.7f, Ease.InOutQuad), 0, 0.7f, 0.9f));
						rotationGroup.Add (SandwitchAction (new ScaleInterpolation (c_cubeChild1.transform, new Vector3 (UnityEngine.Random.Range (minScale, maxScale), UnityEngine.Random.Range (minScale, maxScale), UnityEngine.Random.Range (minScale, maxScale)), 0.7f, Ease.InOutQuad), 0.1f, 0.7f, 0.9f));
						rotationGroup.Add (SandwitchAction (new ScaleInterpolation (c_cubeChild2.transform, new Vector3 (UnityEngine.Random.Range (minScale, maxScale), UnityEngine.Random.Range (minScale, maxScale), UnityEngine.Random.Range (minScale, maxScale)), 0.7f, Ease.InOutQuad), 0.2f, 0.7f, 0.9f));
					} else {
						int[] randomArray = new int[3];
						for (int i = 0; i < 3; i++)
							randomArray [i] = i;
						
						// Because randomArray holds 0, 1, 2 in order, colorArray[i] is child i's
						// current colour, read before any interpolation starts.
						Color[] colorArray = new Color[3];
						for (int i = 0; i < 3; i++) {
							if (randomArray [i] == 0)
								colorArray [i] = c_cubeChild0.GetComponent<Renderer> ().material.color;
							if (randomArray [i] == 1)
								colorArray [i] = c_cubeChild1.GetComponent<Renderer> ().material.color;
							if (randomArray [i] == 2)
								colorArray [i] = c_cubeChild2.GetComponent<Renderer> ().material.color;
						}
						// Each child fades to the next child's colour (0 takes 1's, 1 takes 2's, 2
						// takes 0's), so the three colours rotate.
						rotationGroup.Add (new ColorMaterialInterpolation (c_cubeChild0.GetComponent<Renderer> ().material, colorArray [1], 0.6f, Ease.OutQuintic));
						rotationGroup.Add (new ColorMaterialInterpolation (c_cubeChild1.GetComponent<Renderer> ().material, colorArray [2], 0.6f, Ease.OutQuintic));
						rotationGroup.Add (new ColorMaterialInterpolation (c_cubeChild2.GetComponent<Renderer> ().material, colorArray [0], 0.6f, Ease.OutQuintic));
					}

					m_currentAnimationPlayground.Add (rotationGroup);
					m_rotateChildAction = rotationGroup;
					m_rotateChildAction.Execute ();
				}
			}
		} else {
			// While AttackP is held, speed is the right trigger minus half the left: right 1 and
			// left 0 give 1, right 0 and left 1 give -0.5, and both released give 0. Releasing
			// AttackP restores 1.
			if(MenuInput.GetButton("AttackP") != -1)
				currentAction.timeFactor = MenuInput.GetAxis("RTriggerP") - MenuInput.GetAxis("LTriggerP") * 0.5f;
			else
				currentAction.timeFactor = 1;
		}
	}

	/// <summary>
	/// Wraps an action between a leading wait of delayTime and a trailing wait of totalTime -
	/// delayTime - actionTime. With delay 0.1, action 0.7 and total 0.9, the trailing wait is 0.1,
	/// so the waits plus actionTime add up to totalTime.
	/// </summary>
	ActionList SandwitchAction (Action action, float delayTime, float actionTime, float totalTime)
	{
		ActionList trigger = new ActionList ();
		trigger.Add (new WaitAction (delayTime));
		trigger.Add (action);
		trigger.Add (new WaitAction (totalTime - delayTime - actionTime));
		return trigger;
	}
}
