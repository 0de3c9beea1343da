/*
 * Runs a slide presentation built from lemon actions and steps through it with held buttons. Start
 * creates every text mesh off-screen, composes eight step lists (a logo intro, five text slides
 * and two playground objects) and stores them in presentationActions. Update executes the next
 * step once RB has been held for 0.3 seconds and records each executed step in generalList.
 * Holding LButtonP1 for a second plays the generated inverse of generalList, adds a closing
 * question-mark animation, and restarts from step 0. The left trigger speeds up that rewind while
 * it runs, and the camera controller is unblocked only while a playground is on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using lemon;
using Rewired;

public class PresentationOld : MonoBehaviour
{
	/// <summary>
	/// Accumulates every step executed since the last rewind; MainObjectBehavior also appends its
	/// playground lists here, so the rewind covers them too.
	/// </summary>
	public ActionList generalList;
	/// <summary>
	/// Holds the latest rewind so that Update can keep adjusting its speed while it reports active.
	/// </summary>
	public Action generalListInverted;

	public GameObject mainLogo;
	public MainObjectBehavior testExample0;
	public MainObjectBehavior testExample1;
	public CameraControl cameraController;

	TextMesh questions;

	/// <summary>
	/// The step that is running or last ran; Update waits for it to stop reporting active before
	/// advancing.
	/// </summary>
	public Action nextAction;

	ActionList hidePlayground0;
	ActionList hidePlayground1;
	public List<Action> presentationActions;
	/// <summary>
	/// Index into presentationActions of the next step to execute. It also decides when camera
	/// control is allowed, and a rewind sets it back to 0.
	/// </summary>
	public int nextActionIndex;

	/// <summary>
	/// Seconds the advance and rewind buttons have been held; each timer resets to zero on any
	/// frame where its button condition fails.
	/// </summary>
	public float nextHoldTime;
	public float prevHoldTime;

	void Start ()
	{
		presentationActions = new List<Action>();
		generalList = new ActionList ();

		float stay = 0.5f;

		// Both playground objects start inactive and are switched on only by the
		// ActivateGameObject actions in steps 4 and 6.
		testExample0.gameObject.SetActive (false);
		testExample1.gameObject.SetActive (false);
		testExample1.allowTimeControl = true;

		// Enables every controller map for each player returned by Rewired.
		var player = ReInput.players.GetPlayers (false);
		foreach (var item in player)
			item.controllers.maps.SetAllMapsEnabled(true);
		
		TextMesh textMeshObj;
		Object Textobj = Resources.Load ("simple3DTextLight", typeof(TextMesh));
		textMeshObj = Instantiate (Textobj) as TextMesh;
		// Starts about 10 units below its resting height; step 0 raises it to y -0.9561176.
		textMeshObj.transform.position = new Vector3 (0, -10.956118f, 0);
		textMeshObj.text = "finding the next generaction";

		// open actions - first slide
		TextMesh firstText0 = GenerateText ("Fucking Elsaza Coorporation", true);
		TextMesh firstText1 = GenerateText (" -polished games");
		TextMesh firstText2 = GenerateText (" -frenetic gameplay");
		TextMesh firstText3 = GenerateText (" -flat style pioneers");
		// open actions - second slide
		TextMesh secondText0 = GenerateText ("Actions Features", true);
		TextMesh secondText1 = GenerateText (" -quick to program");
		TextMesh secondText2 = GenerateText (" -reusable");
		TextMesh secondText3 = GenerateText (" -abstract");
		// open actions - third slide
		TextMesh thirdText0 = GenerateText ("Actions Execution", true);
		TextMesh thirdText1 = GenerateText (" -individually controled");
		TextMesh thirdText2 = GenerateText (" -predictable");
		TextMesh thirdText3 = GenerateText (" -own context");
		// open actions - fourth slide
		TextMesh forthText0 = GenerateText ("GenerateInverse()", true);
		TextMesh forthText1 = GenerateText (" -1 single line of code");
		TextMesh forthText2 = GenerateText (" -compatible with majority of actions");
		TextMesh forthText3 = GenerateText (" -as efficient as normal actions");
		// open actions - fifth slide
		TextMesh fifthText0 = GenerateText ("Time control", true);
		TextMesh fifthText1 = GenerateText (" -just use time factor or Seek())");
		TextMesh fifthText2 = GenerateText (" -compatible with majority of actions");
		TextMesh fifthText3 = GenerateText (" -default implementation");

		// The question mark is placed at the origin, turned 90 degrees about Y, then scaled to
		// zero. It stays invisible until the rewind's appended SetScaleAction sets its scale to
		// 0.1 and the appended rotation turns it back to zero.
		questions = GenerateText ("?", true);
		questions.transform.position = Vector3.zero;
		questions.transform.rotation = Quaternion.Euler (Vector3.up * 90);
		questions.transform.localScale = Vector3.one * 0.1f;
		questions.fontSize = 450;
		questions.transform.localScale = Vector3.zero;

		//0 - ixlemex
		//------------------------------------------------------------
		ActionList example0 = new ActionList ();
		// Step 0 flips the logo from 180 degrees about X back to zero and raises the subtitle
		// text.
		example0.Add (new RotationInterpolation (mainLogo.transform, Vector3.right * 180, Vector3.zero, 0.5f, Ease.OutSin));
		example0.Add (new PositionInterpolation (textMeshObj.transform, new Vector3 (0, -0.9561176f, 0), 0.5f, Ease.OutSin));

		//1 - first slide of prirabexCorporation
		//------------------------------------------------------------
		ActionList example1 = new ActionList ();
		ActionParallelList transitionGroup0 = new ActionParallelList ();			//ixlemex exit
		ActionParallelList featureGroup0 = new ActionParallelList ();				//text enter
		example1.Add (transitionGroup0);
		example1.Add (featureGroup0);

		// The logo and subtitle rise to y 13 together; this transition group is added to example1
		// before the group that brings in the first slide's lines.
		transitionGroup0.Add (new PositionInterpolation (mainLogo.transform, Vector3.up * 13, 0.5f, Ease.InSin));
		transitionGroup0.Add (new PositionInterpolation (textMeshObj.transform, new Vector3 (0, -0.9561176f, 0), Vector3.up * 13, 0.5f, Ease.InSin));

		// Slide lines move from y -10 to y 3, 2, 1 and 0, each delayed by its index times 0.1.
		// With stay at 0.5 the wrapper total is 0.8, so the trailing wait is 0.8 - 0.1*i - 0.5:
		// 0.3 for the title, down to 0 for the last line.
		featureGroup0.Add (SandwitchAction (new PositionInterpolation (firstText0.transform, new Vector3 (0, 3, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		featureGroup0.Add (SandwitchAction (new PositionInterpolation (firstText1.transform, new Vector3 (0, 2, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		featureGroup0.Add (SandwitchAction (new PositionInterpolation (firstText2.transform, new Vector3 (0, 1, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		featureGroup0.Add (SandwitchAction (new PositionInterpolation (firstText3.transform, new Vector3 (0, 0, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		//2 - exit first slide and enter second slide
		//------------------------------------------------------------
		ActionList example2 = new ActionList ();
		ActionParallelList transitionGroup1 = new ActionParallelList ();			//prirabexCorporation exiting
		ActionParallelList featureGroup1 = new ActionParallelList ();				//featureActions entering
		example2.Add (transitionGroup1);
		example2.Add (featureGroup1);

		// Exit transitions move the same lines from their slide heights up to y 15, with the same
		// staggered timing as the entry.
		transitionGroup1.Add (SandwitchAction (new PositionInterpolation (firstText0.transform, new Vector3 (0, 3, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		transitionGroup1.Add (SandwitchAction (new PositionInterpolation (firstText1.transform, new Vector3 (0, 2, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		transitionGroup1.Add (SandwitchAction (new PositionInterpolation (firstText2.transform, new Vector3 (0, 1, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		transitionGroup1.Add (SandwitchAction (new PositionInterpolation (firstText3.transform, new Vector3 (0, 0, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		featureGroup1.Add (SandwitchAction (new PositionInterpolation (secondText0.transform, new Vector3 (0, 3, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		featureGroup1.Add (SandwitchAction (new PositionInterpolation (secondText1.transform, new Vector3 (0, 2, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		featureGroup1.Add (SandwitchAction (new PositionInterpolation (secondText2.transform, new Vector3 (0, 1, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		featureGroup1.Add (SandwitchAction (new PositionInterpolation (secondText3.transform, new Vector3 (0, 0, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		//3 - exit second slide and enter third slide
		//------------------------------------------------------------
		ActionList example3 = new ActionList ();
		ActionParallelList transitionGroup2 = new ActionParallelList ();			//featureActions exiting
		ActionParallelList featureGroup2 = new ActionParallelList ();				//actions execution entering
		example3.Add (transitionGroup2);
		example3.Add (featureGroup2);

		transitionGroup2.Add (SandwitchAction (new PositionInterpolation (secondText0.transform, new Vector3 (0, 3, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		transitionGroup2.Add (SandwitchAction (new PositionInterpolation (secondText1.transform, new Vector3 (0, 2, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		transitionGroup2.Add (SandwitchAction (new PositionInterpolation (secondText2.transform, new Vector3 (0, 1, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		transitionGroup2.Add (SandwitchAction (new PositionInterpolation (secondText3.transform, new Vector3 (0, 0, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		featureGroup2.Add (SandwitchAction (new PositionInterpolation (thirdText0.transform, new Vector3 (0, 3, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		featureGroup2.Add (SandwitchAction (new PositionInterpolation (thirdText1.transform, new Vector3 (0, 2, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		featureGroup2.Add (SandwitchAction (new PositionInterpolation (thirdText2.transform, new Vector3 (0, 1, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		featureGroup2.Add (SandwitchAction (new PositionInterpolation (thirdText3.transform, new Vector3 (0, 0, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		//4 - exit third slide and enter playgorund for actions
		//------------------------------------------------------------
		ActionList example4 = new ActionList ();
		ActionParallelList transitionGroup3 = new ActionParallelList ();			//actions execution exiting
		ActionParallelList featureGroup3 = new ActionParallelList ();				//playground entering
		example4.Add (transitionGroup3);
		example4.Add (featureGroup3);

		transitionGroup3.Add (SandwitchAction (new PositionInterpolation (thirdText0.transform, new Vector3 (0, 3, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		transitionGroup3.Add (SandwitchAction (new PositionInterpolation (thirdText1.transform, new Vector3 (0, 2, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		transitionGroup3.Add (SandwitchAction (new PositionInterpolation (thirdText2.transform, new Vector3 (0, 1, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		transitionGroup3.Add (SandwitchAction (new PositionInterpolation (thirdText3.transform, new Vector3 (0, 0, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		// Entering a playground switches the camera background between the two colours and
		// activates the playground object; steps 5 and 7 reverse both.
		featureGroup3.Add (new ColorBackgrounInterpolation (Camera.main, new Color32 (63, 63, 63, 255), new Color32 (227, 205, 161, 255), 0.5f, Ease.InOutQuad));
		featureGroup3.Add (new ActivateGameObject (testExample0.gameObject, true));

		//5 - exit playground and enter fourth slide
		//------------------------------------------------------------
		ActionList example5 = new ActionList ();
		// hidePlayground0 fades the background before deactivating testExample0, whereas
		// hidePlayground1 deactivates testExample1 first and then fades.
		hidePlayground0 = new ActionList ();
		ActionParallelList featureGroup4 = new ActionParallelList ();				//generate inverse entering
		example5.Add (hidePlayground0);
		example5.Add (featureGroup4);

		hidePlayground0.Add (new ColorBackgrounInterpolation (Camera.main, new Color32 (227, 205, 161, 255), new Color32 (63, 63, 63, 255), 0.5f, Ease.InOutQuad));
		hidePlayground0.Add (new ActivateGameObject (testExample0.gameObject, false));

		featureGroup4.Add (SandwitchAction (new PositionInterpolation (forthText0.transform, new Vector3 (0, 3, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		featureGroup4.Add (SandwitchAction (new PositionInterpolation (forthText1.transform, new Vector3 (0, 2, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		featureGroup4.Add (SandwitchAction (new PositionInterpolation (forthText2.transform, new Vector3 (0, 1, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		featureGroup4.Add (SandwitchAction (new PositionInterpolation (forthText3.transform, new Vector3 (0, 0, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		//6 - exit fourth slide and enter playgorund for time
		//------------------------------------------------------------
		ActionList example6 = new ActionList ();
		ActionParallelList transitionGroup5 = new ActionParallelList ();			//generate inverse exiting
		ActionParallelList featureGroup5 = new ActionParallelList ();				//playground entering
		example6.Add (transitionGroup5);
		example6.Add (featureGroup5);

		transitionGroup5.Add (SandwitchAction (new PositionInterpolation (forthText0.transform, new Vector3 (0, 3, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		transitionGroup5.Add (SandwitchAction (new PositionInterpolation (forthText1.transform, new Vector3 (0, 2, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		transitionGroup5.Add (SandwitchAction (new PositionInterpolation (forthText2.transform, new Vector3 (0, 1, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		transitionGroup5.Add (SandwitchAction (new PositionInterpolation (forthText3.transform, new Vector3 (0, 0, 0), new Vector3 (0, 15, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		featureGroup5.Add (new ColorBackgrounInterpolation (Camera.main, new Color32 (63, 63, 63, 255), new Color32 (227, 205, 161, 255), 0.5f, Ease.InOutQuad));
		featureGroup5.Add (new ActivateGameObject (testExample1.gameObject, true));


		//7 - exit playground and enter fifth slide
		//------------------------------------------------------------
		ActionList example7 = new ActionList ();
		hidePlayground1 = new ActionList ();
		ActionParallelList featureGroup7 = new ActionParallelList ();				//time control entering
		example7.Add (hidePlayground1);
		example7.Add (featureGroup7);

		hidePlayground1.Add (new ActivateGameObject (testExample1.gameObject, false));
		hidePlayground1.Add (new ColorBackgrounInterpolation (Camera.main, new Color32 (227, 205, 161, 255), new Color32 (63, 63, 63, 255), 0.5f, Ease.InOutQuad));

		featureGroup7.Add (SandwitchAction (new PositionInterpolation (fifthText0.transform, new Vector3 (0, 3, 0), 0.5f, Ease.OutSin), 0 * 0.1f, stay, stay + 0.3f));
		featureGroup7.Add (SandwitchAction (new PositionInterpolation (fifthText1.transform, new Vector3 (0, 2, 0), 0.5f, Ease.OutSin), 1 * 0.1f, stay, stay + 0.3f));
		featureGroup7.Add (SandwitchAction (new PositionInterpolation (fifthText2.transform, new Vector3 (0, 1, 0), 0.5f, Ease.OutSin), 2 * 0.1f, stay, stay + 0.3f));
		featureGroup7.Add (SandwitchAction (new PositionInterpolation (fifthText3.transform, new Vector3 (0, 0, 0), 0.5f, Ease.OutSin), 3 * 0.1f, stay, stay + 0.3f));

		//------------------------------------------------------------
		nextAction = example0;
		// nextAction points at example0 without executing it, so the first RB hold passes the
		// IsActive check. Because the index starts at 0, that hold then runs
		// presentationActions[0], which is also example0.
		AddActionStep (example0);
		AddActionStep (example1);
		AddActionStep (example2);
		AddActionStep (example3);
		AddActionStep (example4);
		AddActionStep (example5);
		AddActionStep (example6);
		AddActionStep (example7);
	}

	/// <summary>
	/// Steps run in the order they are added, since Update indexes presentationActions by
	/// nextActionIndex.
	/// </summary>
	void AddActionStep(Action action)
	{
		presentationActions.Add(action);
	}

	/// <summary>
	/// Same wrapper as in MainObjectBehavior: the trailing wait is totalTime - delayTime -
	/// actionTime.
	/// </summary>
	ActionList SandwitchAction (Action action, float delayTime, float actionTime, float totalTime)
	{
		ActionList trigger = new ActionList ();
		trigger.Add (new WaitAction (delayTime));
		trigger.Add (action);
		trigger.Add (new WaitAction (totalTime - delayTime - actionTime));
		return trigger;
	}

	/// <summary>
	/// Produces body text: a clone of the simple3DTextLight resource at y -10, with font size 60
	/// and left alignment, matching the two-argument overload with title false.
	/// </summary>
	TextMesh GenerateText (string text)
	{
		TextMesh textMeshObj;
		Object Textobj = Resources.Load ("simple3DTextLight", typeof(TextMesh));
		textMeshObj = Instantiate (Textobj) as TextMesh;
		textMeshObj.transform.position = new Vector3 (0, -10, 0);
		textMeshObj.text = text;
		textMeshObj.fontSize = 60;
		textMeshObj.alignment = TextAlignment.Left;
		return textMeshObj;
	}

	/// <summary>
	/// With title true, the mesh gets font size 70 and a fixed colour and keeps the prefab's
	/// alignment; otherwise it matches the one-argument overload.
	/// </summary>
	TextMesh GenerateText (string text, bool title)
	{
		TextMesh textMeshObj;
		Object Textobj = Resources.Load ("simple3DTextLight", typeof(TextMesh));
		textMeshObj = Instantiate (Textobj) as TextMesh;
		textMeshObj.transform.position = new Vector3 (0, -10, 0);
		textMeshObj.text = text;

		if (title) {
			textMeshObj.fontSize = 70;
			textMeshObj.color = new Color32 (241, 243, 48, 255);
		} else {
			textMeshObj.fontSize = 60;
			textMeshObj.alignment = TextAlignment.Left;
		}
		return textMeshObj;
	}

	void Update ()
	{
		// Camera control is allowed only at index 5 or 7, the values nextActionIndex holds right
		// after step 4 or step 6 opens a playground; every other index sets block.
		bool canTimeControl = nextActionIndex == 5 || nextActionIndex == 7;
		cameraController.block = !canTimeControl;

		//check for next slide
		if (nextAction != null && nextAction.IsActive() == false && Input.GetButton("RB"))
		{
			// The hold timer grows only while the previous step is inactive and RB is held. Any
			// frame failing that resets it, so advancing needs 0.3 seconds of continuous holding
			// after the step ends.
			nextHoldTime += Time.deltaTime;

			// The timer is not cleared here; on the next frame, the IsActive check on the newly
			// executed step decides whether it resets. Once the index reaches
			// presentationActions.Count, holding RB does nothing.
			if(nextHoldTime >= 0.3f && presentationActions.Count > nextActionIndex)
			{
				nextAction = presentationActions[nextActionIndex++];

				nextAction.Execute();
				generalList.Add(nextAction);
			}
		}
		else
		{
			nextHoldTime = 0;
		}

		//check for previews slide
		if (Input.GetButton("LButtonP1"))
		{
			// After one second of holding LButtonP1 the rewind waits for generalList to report
			// inactive; the timer keeps growing meanwhile, so the rewind fires on the first later
			// frame where the list is idle.
			prevHoldTime += Time.deltaTime;
			if (prevHoldTime >= 1)
			{
				if (generalList == null ||  generalList.IsActive() == false)
				{
					prevHoldTime = 0;
				
					// The inverse is generated from every step since the last rewind. The
					// question-mark scaling and a 1.2 second rotation to zero are then appended to
					// the end of the inverted list.
					generalListInverted = generalList.GenerateInverse ();
					(generalListInverted as lemon.ActionList).Add(new SetScaleAction(questions.transform, Vector3.one * 0.1f));
					(generalListInverted as lemon.ActionList).Add(new RotationInterpolation(questions.transform, Vector3.zero, 1.2f, Ease.InSin));
					// Starts the rewind at double speed. The check at the end of Update replaces
					// this factor whenever the rewind reports active, on this frame too if it
					// already does.
					generalListInverted.timeFactor = 2;
					generalListInverted.Execute ();

					// Resetting the index and replacing generalList lets RB run the slides again
					// from example0, and keeps the rewound steps out of the next rewind.
					nextActionIndex = 0;
					generalList = new ActionList ();
				}
			}
		}
		else
		{
			prevHoldTime = 0;
		}

		// The left trigger scales rewind speed from 1 when released to 5 when fully pressed; a
		// trigger at 0.5 gives 1 + 0.5 * 4 = 3.
		if (generalListInverted != null && generalListInverted.IsActive ())
			generalListInverted.timeFactor = 1 + Input.GetAxis ("LTriggerP1") * 4;
	}
}
