/*
 * Draws one score HUD in each screen corner, parented to the main camera. Each TeamHUD slides in a
 * row of colored squares, one per team member, plus a score text. It reformats the score every
 * frame and slides back out through its hide list. GameHUD.Init rebuilds the four TeamHUDs,
 * creates four winner squares on the first call, and merges their hide actions into one parallel
 * deactivate action. UpdateActivePlayers must then supply the teams before Update runs. Update
 * attaches the winner square to the marked player's corner node.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes{
public class GameHUD : MonoBehaviour {


	/// <summary>
	/// Holds one corner's node, squares, text and animations; slot 0-3 fixes the corner.
	/// </summary>
	private class TeamHUD {


		/// <summary>
		/// GameHUD.Init casts the array index to this enum, so these numeric values tie each slot
		/// to a corner.
		/// </summary>
		public enum TeamHUDPosition{
			TOP_LEFT = 0,
			TOP_RIGHT = 1,
			BOT_LEFT = 2,
			BOT_RIGHT = 3
		}

		/// <summary>
		/// One-shot action that calls SetActive on its TeamHUD and stops within the same step; it
		/// ends the hide list.
		/// </summary>
		private class SetActiveAction : Action {

			private TeamHUD m_target;
			private bool m_active;

			public SetActiveAction(TeamHUD playerHUD, bool active) : base(){
				m_target = playerHUD;
				m_active = active;
			}

			protected override ActionStatus Step() {
				m_target.SetActive(m_active);
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// One-shot action that writes its color into the target's m_lastScoreColor; Set replaces
		/// the color it will write.
		/// </summary>
		private class SetNextColorAction : Action {

			private TeamHUD m_target;
			private Color m_color;

			public SetNextColorAction(TeamHUD hud, Color color) : base(){
				m_target = hud;
				m_color = color;
			}

			public void Set(Color color){
				m_color = color;
			}

			protected override ActionStatus Step() {
				m_target.m_lastScoreColor = m_color;
				return ActionStatus.Stopped;
			}
		}


		private GameHUD m_owner;
		/// <summary>
		/// Starts at -1 so that the first score read in Update differs from it, unless that score
		/// is itself -1.
		/// </summary>
		private float m_lastScore = -1;

		private GameMode.Team m_team;
		private bool m_isActive;
		private GameObject m_mainNode;
		private List<GameObject> m_squares;
		private TextMesh m_text;
		private TeamHUDPosition m_hudPos;

		private TextMeshColorInterpolation m_colorInterpolation;
		private TextMeshSetColor m_hideColorRestore;

		/// <summary>
		/// Sign of the direction away from the corner: y is +1 for bottom corners and -1 for top
		/// corners, so the squares stack inward.
		/// </summary>
		private Vector3 m_localizedAxis;

		private PositionInterpolation m_squarePositionAppear;

		private ActionList m_appearActionList;
		private ActionList m_hideActionList;
		private ActionList m_scoreActionPoint;
		private ActionList m_scoreActionActive;

		private Color m_lastScoreColor;
		private TextMeshColorInterpolation m_scoreColorAction;

		private FloatInterpolation m_restartInterpolation;

		/// <summary>
		/// World-space y of the hidden corner origin, used by Update as the base target height for
		/// the bottom-left and top-right nodes.
		/// </summary>
		private float m_initialPositionY;

		private static float m_squareSize = 0.1f;
		private static float m_margins = 0.1f;
		private static float m_squareSpacing = 0.115f;
		private static float m_textOffset = 0.1f;

		public TeamHUD(GameHUD owner, TeamHUDPosition pos) {
			m_owner = owner;
			m_isActive = false;
			m_mainNode = new GameObject("TeamHud Node");
			m_mainNode.transform.parent = Camera.main.transform;
			m_mainNode.transform.position = Vector3.one * 10;
			m_squares = new List<GameObject>(4);


			m_text = GamePrefabs.Get().GenerateTextMeshOpenSans();
			m_text.transform.parent = Camera.main.transform;
			m_text.transform.localScale = Vector3.one * 0.02f;
			m_text.color = new Color(0,0,0,0);
			m_text.text = string.Empty;
			m_hudPos = pos;

			switch(m_hudPos){
			case TeamHUDPosition.BOT_LEFT:
				m_localizedAxis = new Vector3(1,1);
				break;

			case TeamHUDPosition.BOT_RIGHT:
				m_localizedAxis = new Vector3(-1,1);
				break;

			case TeamHUDPosition.TOP_LEFT:
				m_localizedAxis = new Vector3(1,-1);
				break;

			case TeamHUDPosition.TOP_RIGHT:
				m_localizedAxis = new Vector3(-1,-1);
				break;

			}

			// aux = height/width makes the horizontal margin the same pixel size as the vertical
			// one: at 1920x1080, aux is 0.5625, so 0.05625 × 1920 = 108 px, and 0.1 × 1080 = 108
			// px.
			float aux = 1*(float)Screen.height/Screen.width;
			float xStart = 0;
			float xEnd = 0;
			float yMargin = 0;
			float textOffsetSign = 0;

			// xStart is the hidden x, just outside the screen edge, and xEnd is the shown x, the
			// same distance inside it; right corners mirror around 1.
			switch(m_hudPos){
			case TeamHUDPosition.BOT_LEFT:
				xStart = -m_margins * aux;
				xEnd = m_margins * aux;
				yMargin = m_margins;
				textOffsetSign = m_textOffset;
				m_text.anchor = TextAnchor.MiddleLeft;
				break;
				
			case TeamHUDPosition.BOT_RIGHT:
				xStart = 1 + m_margins * aux;
				xEnd = 1 - m_margins * aux;
				yMargin = m_margins;
				textOffsetSign = -m_textOffset;
				m_text.anchor = TextAnchor.MiddleRight;
				break;
				
			case TeamHUDPosition.TOP_LEFT:
				xStart = -m_margins * aux;
				xEnd = m_margins * aux;
				yMargin = 1 - m_margins;
				textOffsetSign = m_textOffset;
				m_text.anchor = TextAnchor.MiddleLeft;
				break;
				
			case TeamHUDPosition.TOP_RIGHT:
				xStart = 1 + m_margins * aux;
				xEnd = 1 - m_margins * aux;
				yMargin = 1 - m_margins;
				textOffsetSign = -m_textOffset;
				m_text.anchor = TextAnchor.MiddleRight;
				break;
				
			}



			// Both points are taken at depth 3 from the camera; subtracting the camera position
			// below turns them into offsets that are used as local positions of the
			// camera-parented node.
			Vector3 originPos = Camera.main.ScreenToWorldPoint(new Vector3(xStart*Screen.width,Screen.height*yMargin,3));
			Vector3 originPosAux = Camera.main.ScreenToWorldPoint(new Vector3(xEnd*Screen.width,Screen.height*yMargin,3));

			m_initialPositionY = originPos.y;

			Vector3 hiddenLocalPos = originPos - Camera.main.transform.position;
			Vector3 appearedLocalPos = originPosAux - Camera.main.transform.position;

			// The text sits 0.1 beside the square column, toward the screen center: positive for
			// left corners and negative for right ones.
			m_text.transform.localPosition = appearedLocalPos + Vector3.right * textOffsetSign;

			Color scoreColor = StyleManager.Get().GetSpecialColor();
			Color transparentScoreColor = new Color(scoreColor.r,scoreColor.g,scoreColor.b,0);

			m_appearActionList = new ActionList();
			m_squarePositionAppear = new PositionInterpolation(m_mainNode.transform,hiddenLocalPos,appearedLocalPos,0.5f,Ease.OutBack);



			// The text fades in over 0.5 s after a 0.2 s delay, next to the 0.5 s OutBack slide of
			// the squares.
			m_colorInterpolation = new TextMeshColorInterpolation(m_text,transparentScoreColor,scoreColor,0.5f,Ease.OutCirc);
			m_colorInterpolation.SetDelay(0.2f);

			m_appearActionList.Add(m_squarePositionAppear);
			m_appearActionList.Add(m_colorInterpolation);

			TextMeshColorAlphaInterpolation scoreColorHide = new TextMeshColorAlphaInterpolation(m_text,0,0.2f,Ease.OutCirc);
			scoreColorHide.useCurrentValueAsStart = true;
			PositionInterpolation squarePositionHide = new PositionInterpolation(m_mainNode.transform,appearedLocalPos,hiddenLocalPos,0.5f,Ease.OutBack);

			m_hideColorRestore = new TextMeshSetColor(m_text,transparentScoreColor);

			// Order matters: fade the text, slide out, force a transparent color, then
			// SetActive(false), which deactivates the node and blanks the text, and finally reset
			// the remembered score color.
			m_hideActionList = new ActionList();
			m_hideActionList.Add(scoreColorHide);
			m_hideActionList.Add(squarePositionHide);
			m_hideActionList.Add(m_hideColorRestore);
			m_hideActionList.Add(new SetActiveAction(this,false));
			m_hideActionList.Add(new DelegateAction(() => this.ResetColors()));

			// Point pulse: a quick 0.1 s scale to 1.2 from the current scale, followed by a 0.2 s
			// return to 1.
			ScaleInterpolation tapScaleOut = new ScaleInterpolation(m_mainNode.transform,Vector3.one * 1.2f ,0.1f, Ease.Explosion );			
			tapScaleOut.useCurrentValueAsStart = true;

			m_scoreActionPoint = new ActionList();
			m_scoreActionPoint.name = "score action";
			m_scoreActionPoint.Add(tapScaleOut);
			m_scoreActionPoint.Add(new ScaleInterpolation(m_mainNode.transform,Vector3.one * 1.2f, Vector3.one,0.2f, Ease.OutBack ));
			
			
			ScaleInterpolation scaleObjectUp = new ScaleInterpolation(m_mainNode.transform,Vector3.one* 1.05f,0.6f, Ease.InOutCirc );			
			scaleObjectUp.useCurrentValueAsStart = true;
			ScaleInterpolation scaleObjectReturn = new ScaleInterpolation(m_mainNode.transform,Vector3.one, 0.6f, Ease.InOutCirc );
			scaleObjectReturn.useCurrentValueAsStart = true;
			
			// Looping 1 to 1.05 breathing over 0.6 s per half; the Seconds mode turns looping off
			// when the score stops changing or the HUD is deactivated.
			m_scoreActionActive = new ActionList();
			m_scoreActionActive.name = "score action time";
			m_scoreActionActive.Add(scaleObjectUp);
			m_scoreActionActive.Add(scaleObjectReturn);
			m_scoreActionActive.SetLooped(true);


			// These endpoints are overwritten by Set in Reset before each run; Update reads val
			// while the interpolation is active.
			m_restartInterpolation = new FloatInterpolation(0,20,0.6f,Ease.OutCirc);
			// Its endpoints are set in Update, from the current text color to the new score color,
			// each time it runs.
			m_scoreColorAction = new TextMeshColorInterpolation(m_text,Color.white,Color.white,0.2f,Ease.InCubic);
		
			m_lastScoreColor = StyleManager.Get().GetSpecialColor();
		}

		/// <summary>
		/// Squares are destroyed and rebuilt only when the member count changes; otherwise they are
		/// just recolored. Every rebuild also registers a new shared contour with
		/// StyleManager.playerQuadrilaterals. An empty team ends with the HUD inactive.
		/// </summary>
		public void UpdateSquares(GameMode.Team team){

			m_team = team;

			if(m_squares.Count != m_team.Count){

				for(int i = 0 ; i < m_squares.Count; ++i){
					Destroy(m_squares[i]);
				}
				m_squares.Clear();

				QuadRoundedCornersContour squareContour = new QuadRoundedCornersContour();
				squareContour.width = 1;
				squareContour.height = 1;
				squareContour.cornerRadius = StyleManager.Get().playerRoundness;
				StyleManager.Get().playerQuadrilaterals.Add(squareContour);

				for(int i = 0, iC = m_team.Count ; i < iC ; ++i){

					Shape squareShape = Shape.GenerateGameObject();
					squareShape.SetOutContour(squareContour);
					GameObject square = squareShape.gameObject;
					square.name = "PlayerHUDSquare";
					square.transform.parent = m_mainNode.transform;
					// Square i sits at i × 0.115 along the stacking direction, so the third square
					// (i = 2) of a bottom corner is at local y 0.23.
					square.transform.localPosition = GetSquareRelativePosition(i,iC) * m_squareSpacing;
					square.transform.localScale = Vector3.one * m_squareSize;
					
					m_squares.Add(square);
				}
			}
			

			for(int i = 0 ; i < m_team.Count; ++i){
				Renderer squareRenderer = m_squares[i].GetComponent<Renderer>();
				squareRenderer.material.color = m_team[i].GetOriginalColor();
			}

			SetActive(m_team.Count != 0);
		}

		private Vector3 GetSquareRelativePosition(int squareId, int numSquares){
			return new Vector3(0,m_localizedAxis.y * squareId);
		}



		public Transform GetNodeTransform(){
			return m_mainNode.transform;
		}

		public Action DeactiveAction(){
			return m_hideActionList;
		}

		/// <summary>
		/// The appear list starts only on an inactive-to-active transition, so repeated
		/// SetActive(true) calls do not replay it.
		/// </summary>
		public void SetActive(bool active) {

			m_mainNode.SetActive (active);
			if (!m_isActive && active) {
					m_appearActionList.Start ();
			} else if (!active) {
					m_scoreActionActive.SetLooped(false);
					m_text.text = string.Empty;
			}
			m_isActive = active;
		}

		public void DestroyNodes(){
			Destroy(m_mainNode);
			Destroy(m_text.gameObject);
		}

		public void ResetColors(){
			m_lastScoreColor =  StyleManager.Get().GetSpecialColor();
		}

		public bool IsActive(){
			return m_isActive;
		}

		/// <summary>
		/// When resetScoreOnRestart is set, the text counts from the team's current score (held in
		/// initialScore) to its initial score (held in finalScore) over 0.6 s. The team's first
		/// member is used to look up the team score.
		/// </summary>
		public void Reset() {

			if (m_team.Count != 0) {							

				float initialScore = GameMode.current.GetTeamOfPlayerScore(m_team[0]);
				float finalScore = GameMode.current.GetInitialScore(m_team[0]);


				if(GameMode.current.resetScoreOnRestart){
					m_restartInterpolation.Set(initialScore, finalScore);
					m_restartInterpolation.Execute();
				}			
			}

			m_scoreActionActive.SetLooped(false);
		}
		

		/// <summary>
		/// Must not run before UpdateSquares has set m_team, because GetScoreColor reads
		/// m_team.Count even while the HUD is inactive.
		/// </summary>
		public void Update() {
				
				if(m_isActive){
					if (m_owner.mode != GameHUD.Mode.NoScore) {

					if (m_restartInterpolation.IsActive()) {

							if (m_owner.mode == GameHUD.Mode.Points) {
								int score = (int)m_restartInterpolation.val;
								m_text.text = score.ToString ();
								m_lastScore = score;
							} else if (m_owner.mode == GameHUD.Mode.Seconds) {
								float score = m_restartInterpolation.val;
								m_text.text = score.ToString("0.0");
								m_lastScore = score;
						}
							
						} else {
							// Points mode shows an integer and plays the pulse on each change.
							// Seconds mode shows one decimal and keeps the breathing loop running
							// while the value keeps changing. An unchanged score stops the loop.
							float newScore = GameMode.current.GetTeamOfPlayerScore(m_team[0]);
							if(m_lastScore != newScore){					
								if (m_owner.mode == GameHUD.Mode.Points) {
										m_text.text = ((int)newScore).ToString ();
										m_scoreActionPoint.ExecuteMolon ();
								} else if (m_owner.mode == GameHUD.Mode.Seconds) {
										m_scoreActionActive.SetLooped (true);
										if (!m_scoreActionActive.isActive) {
												m_scoreActionActive.Execute ();
										}						
										m_text.text = newScore.ToString ("0.0");
								}						
							} else {
								m_scoreActionActive.SetLooped(false);
								}
							
							m_lastScore = newScore;
						}
					} else {
						m_text.text = string.Empty;
					}
				}


				Color scoreColor = GetScoreColor();
				// Only RGB is compared, so the alpha fades of the appear and hide lists do not
				// retrigger the 0.2 s color tween.
				if(m_lastScoreColor.r != scoreColor.r
				   || m_lastScoreColor.g != scoreColor.g
				   || m_lastScoreColor.b != scoreColor.b){	
					m_scoreColorAction.Set(m_text.color,scoreColor);
					m_scoreColorAction.ExecuteMolon();
				}
				m_lastScoreColor = scoreColor;

				float hudPositionY = m_mainNode.transform.localPosition.y;

				// The appear list is started in SetActive but advanced here, once per frame.
				m_appearActionList.Update();


			if (m_isActive && m_hudPos == TeamHUDPosition.BOT_LEFT) {
				float targetPositionY = m_initialPositionY;

				if (FastForwardIconManager.Get().targetAction != null) {

					float forwardDistance = 0.03f;

					// During fast-forward the node rises by up to 0.03. Before easing, the factor
					// is min(timeFactor − 1, 0.7)/0.7, so a timeFactor of 1.35 gives 0.5, and 1.7
					// or more gives 1.
					float forwardInterpolationFactor = Mathf.Min (FastForwardIconManager.Get ().timeFactor - 1, 0.7f)/0.7f;
					forwardInterpolationFactor = Easings.OutQuad (forwardInterpolationFactor);

					targetPositionY += forwardInterpolationFactor * forwardDistance;


					if (targetPositionY < hudPositionY) {
						targetPositionY = Mathf.Lerp (targetPositionY, m_initialPositionY, Time.deltaTime * 14);
					}

				} else {

					if (targetPositionY < hudPositionY) {
						targetPositionY = Mathf.Lerp (targetPositionY, m_initialPositionY, Time.deltaTime * 0.2f);
					}
				}

				Vector3 currentLocalPos = m_mainNode.transform.localPosition;

				m_mainNode.transform.localPosition = new Vector3 (currentLocalPos.x, targetPositionY, currentLocalPos.z);

			}		

			// While the challenge total score is shown, this node eases toward 0.15 below its base
			// at a rate of 5 per unscaled second. Otherwise it eases back up if it is below the
			// base, or is set straight to the base.
			if (m_isActive && m_hudPos == TeamHUDPosition.TOP_RIGHT) {
				float offSet = 0;
				float targetPositionY = m_initialPositionY;

				if(Game.challengeMode.IsShowingTotalScore()){
					offSet = -0.15f;
					
					
					targetPositionY = Mathf.Lerp(hudPositionY,m_initialPositionY + offSet, Time.unscaledDeltaTime*5);
				}else if(hudPositionY < m_initialPositionY){
					targetPositionY = Mathf.Lerp(hudPositionY,m_initialPositionY, Time.unscaledDeltaTime*4.5f);
				}
				
				Vector3 currentLocalPos = m_mainNode.transform.localPosition;
				
				m_mainNode.transform.localPosition = new Vector3(currentLocalPos.x,targetPositionY,currentLocalPos.z);
				
			}
			
		}

		/// <summary>
		/// In Zones, DeathMatch, Runner and Catch the score turns to the attack color at or below
		/// 20% of the initial score, e.g. at 2 or less with an initial score of 10. An initial
		/// score of -1 disables this.
		/// </summary>
		public Color GetScoreColor(){

			Color finalColor = StyleManager.Get().GetSpecialColor();

			if(m_team.Count == 0){
				return finalColor;
			}

			switch(Game.Get().GetMode()){

			case Game.Mode.Zones:
			case Game.Mode.DeathMatch:
			case Game.Mode.Runner:
			case Game.Mode.Catch:{

					if((GameMode.current.GetTeamOfPlayerScore(m_team[0]) <= GameMode.current.GetInitialScore(m_team[0]) * 0.2f)
						&& GameMode.current.GetInitialScore(m_team[0]) != -1){

						finalColor = StyleManager.Get().GetAttackColor(-1);
					}
				}


				break;

			case Game.Mode.Challenges:
			case Game.Mode.TrialsSingle:
			case Game.Mode.Coop:
				break;

			default:
				Debug.LogWarning("Implement hud score");
				break;
			}


			return finalColor;
		}

		/// <summary>
		/// Relies on the square count matching the team count, as UpdateSquares keeps it. The text
		/// keeps its current alpha, and the appear and hide color endpoints are updated so later
		/// transitions use the new palette.
		/// </summary>
		public void OnPaleteChange(){			

			for(int i = 0 ; i < m_squares.Count; ++i){
				Renderer squareRenderer = m_squares[i].GetComponent<Renderer>();
				squareRenderer.material.color = m_team[i].GetOriginalColor();
			}

			Color scoreColor = StyleManager.Get().GetSpecialColor();
			Color transparentScoreColor = new Color(scoreColor.r,scoreColor.g,scoreColor.b,0);

			m_text.color = new Color(scoreColor.r,scoreColor.g,scoreColor.b,m_text.color.a);
			m_lastScoreColor = m_text.color;

			m_colorInterpolation.Set(transparentScoreColor,StyleManager.Get().GetSpecialColor(),0.5f,Ease.OutCirc);
			m_hideColorRestore.Set(transparentScoreColor);
		}

	}

	/// <summary>
	/// Selects the score format; NoScore blanks the score text and skips the winner mark.
	/// </summary>
	public enum Mode{
		Seconds,
		Points,
		NoScore
	}


	public Mode mode;

	private TeamHUD[] m_playerHuds;
	private lemon.ActionParallelList m_deactiveAction;

	private WinerSquare[] m_winnerSquares = new WinerSquare[4];

	/// <summary>
	/// The array is allocated here, but its entries stay null until Init fills them.
	/// </summary>
	public GameHUD() : base(){
		m_playerHuds = new TeamHUD[4];	
	}

	public void Init(PlayerStats[] players){

		// Winner squares are created only on the first call, detected by an empty slot 0, and are
		// reset on every call.
		bool needsToInit = m_winnerSquares[0] == null;
		if (needsToInit) {
			for(int i = 0 ; i < m_winnerSquares.Length; ++i){
				m_winnerSquares[i] = WinerSquare.GenerateGameObject();
				m_winnerSquares[i].attachedToTarget = true;
				m_winnerSquares[i].Init();
				m_winnerSquares[i].followPlayer = false;
				m_winnerSquares[i].SetTarget(null);
			}
		}
		for(int i = 0 ; i < m_winnerSquares.Length; ++i){
			m_winnerSquares[i].Reset();
		}
		
		m_deactiveAction = new ActionParallelList();
		for(int i = 0 ; i < m_playerHuds.Length; ++i){
			if(m_playerHuds[i] != null){
				m_playerHuds[i].DestroyNodes();
			}
			// Slot 0 is TOP_LEFT, 1 TOP_RIGHT, 2 BOT_LEFT and 3 BOT_RIGHT; any old nodes are
			// destroyed first.
			m_playerHuds[i] = new TeamHUD(this,(TeamHUD.TeamHUDPosition)i);	
			m_deactiveAction.Add(m_playerHuds[i].DeactiveAction());
		}


		for(int i = 0 ; i < m_winnerSquares.Length; ++i){			
			m_deactiveAction.Add(m_winnerSquares[i].Hide());
		}

	
	}

	/// <summary>
	/// teams must have at least four entries; teams[i] goes to corner slot i.
	/// </summary>
	public void UpdateActivePlayers(GameMode.Team[] teams) {

		for(int i = 0 ; i < m_playerHuds.Length; ++i){
			m_playerHuds[i].UpdateSquares(teams[i]);				
		}
	}

	public Action DeactiveAction(){
		return m_deactiveAction;
	}

	public void Restart(){
		for(int i = 0 ; i < m_playerHuds.Length; ++i){
			m_playerHuds[i].Reset();
		}	
	}
	
	public void Update() {

		for(int i = 0 ; i < m_playerHuds.Length; ++i){
			m_playerHuds[i].Update();	
		}

		int winnerPlayerIndex = -1;


		PlayerStats markedPlayer = GameMode.current.markedPlayer;
		
		if(markedPlayer != null && mode != Mode.NoScore){

			// The player index must be 0-3, as it indexes both four-element arrays.
			winnerPlayerIndex = markedPlayer.GetPlayerIndex();

			if(m_playerHuds[winnerPlayerIndex].IsActive()){		
				Transform target = m_playerHuds[markedPlayer.GetPlayerIndex()].GetNodeTransform();

				// The target is set only on the frame the square starts following, not again while
				// it keeps following.
				if(!m_winnerSquares[winnerPlayerIndex].followPlayer){
					m_winnerSquares[winnerPlayerIndex].SetTarget(target);
				}

				m_winnerSquares[winnerPlayerIndex].followPlayer = true;


				m_winnerSquares[winnerPlayerIndex].SetScale(0.35f);
			}
		}

		// Every other square stops following and is detached. The marked index is skipped even
		// when its HUD is inactive, so that square keeps its previous state.
		for(int i = 0 ; i < m_winnerSquares.Length; ++i){
			if(i != winnerPlayerIndex){
				m_winnerSquares[i].followPlayer = false;
				if(m_winnerSquares[i].m_target != null){
					m_winnerSquares[i].SetTarget(null);
				}
			}
		}
		
	}

	/// <summary>
	/// index must be 0-3; the action returned by AddKill is executed at once.
	/// </summary>
	public void AddKillWinnerMark(int index){
			m_winnerSquares[index].AddKill().Execute();			
	}

	public void OnPaleteChange(){
		for(int i = 0 ; i < m_playerHuds.Length; ++i){
			m_playerHuds[i].OnPaleteChange();	
		}
	}
}
}
