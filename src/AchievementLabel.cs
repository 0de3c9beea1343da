/*
 * Shows achievement unlock notices one at a time as an animated label: a coloured circle expands
 * and fills, a shape grows from a point into a rounded box, and two texts fade in.
 * AddAchievementUnlocked pushes an entry and starts the unlock sequence if it is idle. The first
 * step of the show list, PrepareAnimation, pops the newest entry and applies its name and colour.
 * After the fill, the sequence waits for the game to unpause, hides, and CheckForMoreUnlocks
 * restarts it while entries remain. Init builds every part and must run before anything else.
 */
using System.Collections.Generic;
using flatHeroes;
using lemon;
using lemon.flat;
using UnityEngine;

public class AchievementLabel : LemonObject {
	
	public Shape m_pointToBox;
	QuadRoundedCornersContour m_labelContour;
	CircleContour m_pointContour;
	
	float animationTime = 0.4f;
	
	float previousAngleOffset;

	public TextObject unlockedText;
	public TextObject achievementNameText;

	public Circle c_circle;
	public Circle c_borderCircle;
	

	/// <summary>
	/// Entries are popped last-in-first-out, so an unlock added while another is showing is the
	/// next one shown, ahead of older waiting entries.
	/// </summary>
	Stack < UnlockInfo > m_unlockList;
	class UnlockInfo {
		public string achievementName;
		public UnityEngine.Color playerColor;
	}

	float showLabelTime = 1.2f;

	public float showPositionY = -0.52f;
	public float hidePositionY = -0.73f;
	float followFactor = 10;
		
	public ActionList m_unlockAnimation;

	public Action m_bodyAnimation;
	
	Transform objectTransfom;

	public Vector3 m_offset = Vector3.zero;
	
	/// <summary>
	/// The text is always scaled to a tenth of the label contour, so a label scale of (1,1,1) gives
	/// the text 0.1.
	/// </summary>
	public Vector3 labelScale {
		set {
			m_labelContour.transform.localScale = value;
			unlockedText.transform.localScale = value*0.1f;
		}
		get {
			return m_labelContour.transform.localScale;
		}
	}
	
	public Vector3 labelPositionOffset {
		set {
			// Moves the label and text by the change from m_offset, then stores the new offset.
			Vector3 localDelta = value - m_offset;
			m_labelContour.transform.localPosition += localDelta;
			unlockedText.transform.localPosition += localDelta;
			m_offset = value;
		}
		get {
			return m_offset;
		}
	}
	
	public Vector3 textLocalPosition {
		set {
			unlockedText.transform.localPosition = value;
		}
		get {
			return unlockedText.transform.localPosition;
		}
	}
	
	public static AchievementLabel GenerateGameObject(FontType fontType) {
		GameObject labelObject = new GameObject("message label");
		UnityEngine.Object.Destroy(labelObject.GetComponent<UnityEngine.Collider>());

		AchievementLabel unlockLabel = labelObject.AddComponent<AchievementLabel>();
		unlockLabel.Init(fontType);
		
		return unlockLabel;
	}
	
	
	public void Init(FontType fontType) {
		m_unlockList = new Stack<UnlockInfo>(4);
		objectTransfom = transform;

		Vector3 textMovement = new Vector3(0.4f, 0, 0);
		unlockedText = TextObject.GenerateObject(fontType);
		unlockedText.text = "Achievement Unlocked";
		unlockedText.SetOpaqueColor(StyleManager.currentPalette.background);
		unlockedText.transform.localScale = Vector3.one * 0.032f;
		unlockedText.transform.parent = transform;
		unlockedText.transform.localPosition = new Vector3(+1.908f, 0, -0.1f);
		unlockedText.GenerateFadeMovementShow3(0.3f, 0.15f, Ease.OutCubic, Ease.OutCubic, textMovement);
		unlockedText.textMesh.anchor = TextAnchor.MiddleCenter;
		unlockedText.textMesh.alignment = TextAlignment.Center;

		achievementNameText = TextObject.GenerateObject(fontType);
		achievementNameText.SetOpaqueColor(StyleManager.currentPalette.background);
		achievementNameText.transform.localScale = Vector3.one * 0.032f;
		achievementNameText.transform.parent = transform;
		achievementNameText.transform.localPosition = new Vector3(+2.147f, +0.004f, -0.1f);
		achievementNameText.GenerateFadeMovementShow3(0.3f, 0.15f, Ease.OutCubic, Ease.OutCubic, textMovement);
		achievementNameText.textMesh.anchor = TextAnchor.MiddleCenter;
		achievementNameText.textMesh.alignment = TextAlignment.Center;

		c_circle = Circle.GenerateGameObject();
		c_circle.numSegments = 64;
		c_circle.outRadius = 0;
		c_circle.inRadius = 0;
		c_circle.Init();
		c_circle.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;
		c_circle.transform.SetParentAndReset(transform);
		
		float labelSize = 4.5f;
		
		m_pointContour = new CircleContour();
		m_pointContour.Init();
		m_pointContour.numSegments = 32;
		m_pointContour.radious = 1;
		m_pointContour.transform.Rotate(Vector3.forward * 45);
		m_pointContour.transform.localScale = Vector3.one * 0.25f;
		
		m_labelContour = new QuadRoundedCornersContour();
		m_labelContour.Init();
		m_labelContour.width = labelSize;
		m_labelContour.height = 1;
		m_labelContour.cornerRadius = 0.2f;
		// Shifts the box right by half its width minus half the point's unit size, so with
		// labelSize 4.5 its left edge starts at x = 0.25 - 0.5 … the box extends rightwards from
		// the point at 1.75.
		m_labelContour.transform.position = Vector3.right * (labelSize * 0.5f - 0.5f);
		
		m_pointToBox = Shape.GenerateGameObject();
		m_pointToBox.name = "label shape";
		m_pointToBox.SetOutContours(m_pointContour, m_labelContour);
		
		Vector3 labelPointOffset = new Vector3(0, 0.8f, 0);
		m_pointToBox.SetColor(StyleManager.Get().GetSpecialColor());
		// The shape starts almost zero-sized, so it stays invisible until the show list scales it
		// up to 1.
		m_pointToBox.transform.localScale = Vector3.one * 0.000001f;
		m_pointToBox.transform.parent = transform;
		// Starts the shape 0.8 below its rest spot; the show list moves it up by the same offset
		// and the hide list moves it back down.
		m_pointToBox.transform.position = -labelPointOffset;
		
		float delay = 0;
		// PrepareAnimation must be the first step so the popped entry's colour and name are
		// applied before anything becomes visible.
		m_show.Add(new DelegateAction(PrepareAnimation));
		m_show.Add(new ScaleInterpolation(m_pointToBox.transform, 0.00001f, 1, 0.4f, Ease.OutQuintic));
		m_show.Add(new PositionInterpolationRelative(m_pointToBox.transform, labelPointOffset, 0.4f, Ease.OutBackStrong));
		
		ActionList showState = new ActionList();
		showState.Add(unlockedText.Show());
		showState.Add(new WaitAction(0.4f));
		showState.Add(unlockedText.Hide());

		// Delays accumulate along the timeline: circle at 0.4 s, shape colour blend at 0.5 s, the
		// "Achievement Unlocked" text at 0.6 s. That text shows, waits 0.4 s and hides, and the
		// name text follows at 1.4 s.
		delay += 0.4f;
		m_show.AddWithDelay(c_circle.Expand(0, 0, 0.26f, 0.285f, 0.4f, 1, 0.2f, Ease.OutQuad, Ease.OutQuad), delay);
		delay += 0.1f;
		m_show.AddWithDelay(m_pointToBox.GenerateBlendInterpolation(1, animationTime, Ease.OutQuad), delay);
		delay += 0.1f;
		m_show.AddWithDelay(showState, delay);	
		delay += 0.8f;
		m_show.AddWithDelay(achievementNameText.Show(), delay);
		
		m_hide.Add(m_pointToBox.GenerateBlendInterpolation(0, animationTime*0.6f, Ease.OutQuad));
		m_hide.AddWithDelay(unlockedText.Hide(), 0.1f);
		m_hide.Add(achievementNameText.Hide());

		m_hide.AddWithDelay(new ScaleInterpolation(m_pointToBox.transform, 1, 0.00001f, 0.2f, Ease.InQuintic), animationTime*0.55f);
		m_hide.AddWithDelay(new PositionInterpolationRelative(m_pointToBox.transform, -labelPointOffset, 0.2f, Ease.InBack), animationTime*0.55f);
		
		// The circle fills a full turn (0 to 2π) over showLabelTime, which sets how long each
		// unlock stays on screen.
		m_bodyAnimation = c_circle.AutoFill(showLabelTime, 0, 2*Mathf.PI, Ease.OutCirc);
		
		m_unlockAnimation = new ActionList();
		// Runs on real time; the hide step still waits for WaitUntilGameUnPaused, so a notice that
		// finishes while paused stays up until play resumes.
		m_unlockAnimation.timeMode = TimeMode.Real;
		m_unlockAnimation.Add(m_show);
		m_unlockAnimation.Add(m_bodyAnimation);
		m_unlockAnimation.Add(new WaitUntilGameUnPaused());
		m_unlockAnimation.Add(m_hide);
		// Runs last so the sequence can restart itself while more entries are queued.
		m_unlockAnimation.Add(new DelegateAction(CheckForMoreUnlocks));
	}

	public Action UnlockAnimation() {
		return m_unlockAnimation;
	}

	public void PrepareAnimation() {
		// Relies on AddAchievementUnlocked having pushed an entry before the sequence runs.
		UnlockInfo newInfo = m_unlockList.Pop();
		c_circle.color = newInfo.playerColor;
		
		achievementNameText.text = newInfo.achievementName;

		achievementNameText.SetOpaqueColor(StyleManager.currentPalette.background);
		unlockedText.SetOpaqueColor(StyleManager.currentPalette.background);
		
		m_pointToBox.color = StyleManager.currentPalette.special;
	}

	void Update() {

		if ( !m_unlockAnimation.isActive )
			return;

		// By default the label sits at showPositionY. While the game is paused in play, the
		// player-height check below is skipped and this value is kept.
		float newPositionY = showPositionY;
		float gameTop = Game.Get().GetScenarioArea().GetHeight() * -0.5f;
		// Screen y grows upward here, so gameTop is negative. With an area height of 10, gameTop
		// is -5 and gameBottomLimit is -2.4.
		float gameBottomLimit = gameTop * 0.48f;
		bool paused = PauseManager.Get().isPaused;
		
		// Starts at 0 and only decreases, so only alive players whose bottom edge is below y = 0
		// affect the label.
		float highestPlayerPos = 0;
		List < PlayerStats > players = PlayerManager.main.activePlayers;
		int numPlayers = players.Count;
		
		if ( paused == false || Game.Get().GetState() != Game.State.InGame ) {
			for ( int i = 0 ; i < numPlayers ; i++ ) {
				PlayerStats playerStats = players[i];
				if ( playerStats.IsAlive() ) {
					highestPlayerPos = Mathf.Min(highestPlayerPos, playerStats.transform.localPosition.y - PlayerStats.defaultScale);
				}
			}

			// Mathf.Lerp clamps t to 0..1. With the numbers above, a player bottom at -2.4 or
			// higher gives showPositionY, and one at -5 gives delta 1 and hidePositionY, so the
			// label moves out of the way.
			float delta = (highestPlayerPos - gameBottomLimit) / (gameTop - gameBottomLimit);
			newPositionY = Mathf.Lerp(showPositionY, hidePositionY, delta);
		}

		Vector3 localPosition = objectTransfom.localPosition;
		// Eases toward the target with unscaled time, so it keeps moving while time is scaled. At
		// 60 fps it closes about 10/60 of the gap each frame.
		float lerpY = Mathf.Lerp(localPosition.y, newPositionY, Time.unscaledDeltaTime*followFactor);
		localPosition = new Vector3(localPosition.x, lerpY, localPosition.z);
		objectTransfom.localPosition = localPosition;

		
	}
	
	public void CheckForMoreUnlocks() {

		if ( m_unlockList.Count > 0 ) {
			// This runs as the sequence's own final step, so the list is stopped and re-executed
			// through a DelayedFrameAction rather than directly from inside itself.
			m_unlockAnimation.Stop();
			new DelayedFrameAction( new ExecuteAction(m_unlockAnimation) ).Execute();
		}
	}

	public void AddAchievementUnlocked(PlayerStats player, Achievement achievement) {
		UnlockInfo newInfo = new UnlockInfo();
		newInfo.achievementName = achievement.name;

		// Without a player, the circle uses the background colour.
		if ( player != null) {
			newInfo.playerColor = player.GetOriginalColor();
		} else {
			newInfo.playerColor = StyleManager.currentPalette.background;
		}
		
		m_unlockList.Push(newInfo);

		// If the sequence is already running, the pushed entry is picked up later by
		// CheckForMoreUnlocks.
		if ( m_unlockAnimation.isActive == false) {
			m_unlockAnimation.Execute();
		}
		
	}
	
	public void SetFollowObject(Transform objectTransform, Vector3 offset) {
		this.transform.parent = objectTransform;
		this.transform.localPosition = offset;
	}
	
	public override void SetColor(Color color) {
		base.SetColor(color);
		m_pointToBox.color = color;
		// The unlock text keeps the palette background colour whatever colour is applied to the
		// label.
		unlockedText.SetOpaqueColor(StyleManager.currentPalette.background);
	}

	public Action GenerateFadeOutAction(float time, Ease easing) {
		// Fades the shape and the unlock text to zero alpha at the same time.
		ActionParallelList actionList = new ActionParallelList();
		actionList.Add(new ColorAlphaObjectInterpolation(m_pointToBox, 0, time, easing));
		actionList.Add(new ColorAlphaObjectInterpolation(unlockedText, 0, time, easing));
		
		return actionList;
	}
}
