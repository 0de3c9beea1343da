/*
 * Action that runs a cutscene. On start it shows its own world object and puts the CutsceneManager
 * into recording; on stop or finish it hides the world and ends recording. Each Step counts a
 * frame and collects the indices of keyframes whose times the accumulated time has reached,
 * exposed as currentKeyFrames for that frame only. Step always reports Started and ignores the
 * base result, so the action does not end itself here.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{
	[System.Serializable]
	public class CutsceneAction : WrapAction
	{
		public CutsceneManager cutsceneManager;
		public GameObject m_world;

		List<float> m_keyFrames;
		int m_lastKeyframe;
		int m_frameCount;
		List<int> m_currentKeyframes;

		public CutsceneAction(CutsceneManager cutsceneManager)
		{
			action = Action.dummy;

			this.cutsceneManager = cutsceneManager;
			m_world = new GameObject("cutscene world");

			m_keyFrames = new List<float>();
			m_currentKeyframes = new List<int>();
		}

		public int frameCount
		{
			get{return m_frameCount;}
		}

		public List<int> currentKeyFrames
		{
			get{return m_currentKeyframes;}
		}

		public Camera camera
		{
			get{return cutsceneManager.camera;}
		}

		public CameraManager cameraManager
		{
			get{return cutsceneManager.cameraManager;}
		}

		protected override void OnStart()
		{
			base.OnStart();

			DebugTools.AssertWarning(!cutsceneManager.recording, "Selected cutscene manager is recording already");

			m_world.SetActive(true);

			cutsceneManager.StartRecording();

			// Starts at -1 so the first Step brings frameCount to 0.
			m_frameCount = -1;
			// Only the scan position is reset, so the stored keyframes fire again when the action
			// restarts.
			m_lastKeyframe = 0;
		}

		protected override void OnStop()
		{
			base.OnStop();

			m_world.SetActive(false);

			cutsceneManager.FinishRecording();
		}

		protected override void OnFinish()
		{
			base.OnFinish();

			m_world.SetActive(false);

			cutsceneManager.FinishRecording();
		}

		protected void AddKeyFrame(float time)
		{
			if(m_keyFrames.Count > 0){
				DebugTools.AssertWarning(m_keyFrames[m_keyFrames.Count - 1] < time, 
					"Previous keyframe is later than new one");
			}

			m_keyFrames.Add(time);
		}

		protected void ClearKeyframes()
		{
			m_keyFrames.Clear();
		}

		protected override ActionStatus Step()
		{
			base.Step();

			m_frameCount++;
			m_currentKeyframes.Clear();

			// The scan stops at the first keyframe not yet reached, so times must be added in
			// ascending order. For example, with keyframes 0.5 and 1.0 and an accumulated time of
			// 1.2 on one step, both indices 0 and 1 are reported together.
			while(m_lastKeyframe < m_keyFrames.Count && m_keyFrames[m_lastKeyframe] <= m_acccumTime){
				m_currentKeyframes.Add(m_lastKeyframe++);
			}

			return ActionStatus.Started;
		}
	}
}
