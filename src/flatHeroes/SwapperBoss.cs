/*
 * Drives a pooled boss enemy as a state machine that the owner advances through DoUpdate. Its path
 * runs from Appearing to Following, where a player hit moves it to Damaged and Recovering. From
 * there it repeats a cycle of one random attack, then Targeting, Melee, Stunned and ComeBack,
 * until enough hits send it to Dying. Init builds reusable action sequences for each anger level,
 * and ParallelLoad builds the breakable square pieces and the 16-segment shield across several
 * frames. Die, ReactToHit and OnCollisionEnter turn player hits and wall impacts into state
 * changes, shield explosions and the final break-up, and FinalDie dispatches onBeaten.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class SwapperBoss : EnemyBoss
	{
		/// <summary>
		/// Its values are compared by number in SelectNextAttack, which treats AttackingSpawn
		/// through AttackingWaves as one contiguous range (5 to 7), so that block must stay in this
		/// order.
		/// </summary>
		enum State
		{
			Off,
			Appearing,
			Following,
			Damaged,
			Recovering,
			AttackingSpawn,
			AttackingLine,
			AttackingWaves,
			Resting,
			Targeting,
			Melee,
			Stunned,
			ComeBack,
			Dying
		};

		/// <summary>
		/// Used as an array index into the per-level attack tables; Count sizes those arrays. Happy
		/// has no entry in them.
		/// </summary>
		enum AngryLevel
		{
			Happy,
			Annoyed,
			Angry,
			Palmer,
			Count
		};

		/// <summary>
		/// Acceleration per second toward the target while Following.
		/// </summary>
		private float followFactor = 1.4f;
		/// <summary>
		/// Base lerp rate for sideways tracking in Targeting and, scaled by 0.8, for
		/// MoveToClosestSide.
		/// </summary>
		private float targetingFollowFactor = 3.6f;
		/// <summary>
		/// Speed at which the boss is knocked away from the player who hit it, in ReactToHit and on
		/// entering Dying.
		/// </summary>
		private float reactVelocityFactor = 25;

		private float damagedTime;
		/// <summary>
		/// damagedTime gets one of these two values on entering Damaged, chosen by m_hits at that
		/// moment.
		/// </summary>
		private float damagedTimeFirst = 2.2f;
		private float damagedTimeHit = 1.4f;
		private float recoverStrenght = 30;
		private State m_state;
		private AngryLevel m_angryLevel;

		/// <summary>
		/// With a value of 1, SelectNextAttack returns one attack and then Targeting, so its
		/// Resting branch is not reached.
		/// </summary>
		private int m_numAttacksPerRound = 1;

		private float m_targetedTime;
		private float m_accumStateTime;

		private PlayerStats m_currentTarget;

		private PlayerStats m_killer;

		/// <summary>
		/// The action started by the current state; DoUpdate polls its isActive to leave timed
		/// states, and OnHide stops it.
		/// </summary>
		private Action m_stateAction;
		private ActionParallelList m_appearAction;
		private ActionList m_recoverAction;
		private ActionList m_dieAction;
		private WaitAction m_maxDieDelay;
		private ActionParallelList m_comeBackAction;
		private AttractToPosition m_atractToPosition;
		/// <summary>
		/// Indexed by AngryLevel; the Happy slot stays null.
		/// </summary>
		private ActionList[] m_spawnAttacks;
		private ActionList[] m_meleeActions;
		private ActionParallelList m_hitWall;
		private ActionParallelList m_hitReaction;
		private PositionInterpolation[] m_meleeMovements;
		private LemonObject.ColorObjectInterpolation m_colorObjectInterpolation;

		private int m_numRoundAttacks = 0;
		private bool m_attackStarted;
		private Vector3 m_moveSideToSideDirection;
		private float m_nextLaunchGoal;
		private int m_attackCurrentWave;
		private float m_attackAccumRestTime;
		/// <summary>
		/// Off means no attack has been chosen in this life, which lets SelectNextAttack pick any
		/// of the three.
		/// </summary>
		private State m_lastAttack = State.Off;
		private float m_restTime;
		private State m_stateAfterRest;

		/// <summary>
		/// Per-level tuning: the A, B and C suffixes match Annoyed, Angry and Palmer in the
		/// switches and arrays below.
		/// </summary>
		private float m_spawnMoveTimeA = 0.8f;
		private float m_spawnLaunchTimeA = 0.8f;
		private int m_numEnemiesToSpawnA = 24;
		private float m_spawnMoveTimeB = 0.6f;
		private float m_spawnLaunchTimeB = 0.6f;
		private int m_numEnemiesToSpawnB = 28;
		private float m_spawnMoveTimeC = 0.5f;
		private float m_spawnLaunchTimeC = 0.5f;
		private int m_numEnemiesToSpawnC = 34;

		/// <summary>
		/// Left corner used by the spawn attack and as the recover target; its y also sets the
		/// height for the line and wave attacks.
		/// </summary>
		private Vector3 m_startAttackAPosition = new Vector3(-3.5f, 3.5f, 0);
		private float m_attackLinePosToBreak;
		private int m_attackLineCurrentBreaks;
		private float m_attackLineMoveSpeedA = 1.3f;
		private float m_attackLineBreakSizeA = 0.7f;
		private float m_attackLineMoveSpeedB = 1.6f;
		private float m_attackLineBreakSizeB = 0.5f;
		private float m_attackLineMoveSpeedC = 2.0f;
		private float m_attackLineBreakSizeC = 0.45f;
		private int m_attackLineBreaksPerLine = 2;
		private int m_attackLineNumLines = 2;

		private float m_attackWavesMoveSpeedA = 4.2f;
		private float m_attackwavesBreakSizeA = 2;
		private float m_attackWavesRestTimeA = 0.7f;
		private float m_attackWavesMoveSpeedB = 5.5f;
		private float m_attackwavesBreakSizeB = 2;
		private float m_attackWavesRestTimeB = 0.6f;
		private float m_attackWavesMoveSpeedC = 6f;
		private float m_attackwavesBreakSizeC = 2;
		private float m_attackWavesRestTimeC = 0.5f;
		private float m_attackWavesPosToBreak;
		private int m_attackWavesCurrentBreaks;
		/// <summary>
		/// Number of passes in the wave attack; each pass ends with a rest at a wall.
		/// </summary>
		private int m_attackWavesNumwavess = 3;

		/// <summary>
		/// Seconds the boss must stay within m_targetRange of the player's x before it starts
		/// Melee.
		/// </summary>
		private float m_targetTime = 0.4f;
		private float m_targetRange = 0.5f;
		/// <summary>
		/// World y that the melee dive ends at.
		/// </summary>
		private float m_meleheight = -2.9f;
		private float m_meleeTimeA = 0.8f;
		private float m_meleeTimeB = 0.6f;
		private float m_meleeTimeC = 0.4f;

		private float m_stunnedTimeA = 2.5f;
		private float m_stunnedTimeB = 1.8f;
		private float m_stunnedTimeC = 1.5f;
		private float m_stunnedGoal;

		private GamePadVibrateAction m_gamepadVibrateStrong;
		private GamePadVibrateAction m_gamepadVibrateWeak;
		private VibrateAllActivePlayersController m_gamepadVibrateAllStrong;
		private VibrateAllActivePlayersController m_gamepadVibrateAllWeak;

		private int m_hits;
		private int m_wallHits;
		/// <summary>
		/// Hit count checked in Die: once m_hits reaches m_hitsToDefeat - 1 while Stunned, the next
		/// hit kills.
		/// </summary>
		private int m_hitsToDefeat = 4;

		public static lemon.Event onBeaten = new lemon.Event();

		/// <summary>
		/// Drawn during Appearing; SwapByComposed hides its renderer once the square pieces and
		/// shield are ready.
		/// </summary>
		public Circle c_circle;
        private SquarePieces m_circleSquarePieces;
        private CirclePieced m_circleShield;
        private ActionParallelList[] m_shieldExplosions;
        private ChunksExplodeFromReferenceAction[] m_shieldExolodeActions;
        /// <summary>
        /// One flag per shield segment; DestroyShield skips a segment whose flag is set.
        /// </summary>
        private bool[] m_activatedExplosions;
        private TriangleSplitter[] m_shieldTriangleSpliters;
        private GameObject m_explosionsReferenceDummy;
        private float zPos = 0.01f;
        private float radius = 0.8f;
        /// <summary>
        /// The shield's segment count; each arc spans 360 / 16 = 22.5 degrees.
        /// </summary>
        private int m_shieldExplosionSegments = 16;

        /// <summary>
        /// Set when the circle has been replaced by the square pieces and shield; Reset clears it.
        /// </summary>
        public bool m_shapesSwaped;
        /// <summary>
        /// Set at the end of ParallelLoad; before that the pieces and shield are not built, so
        /// SwapByComposed does nothing.
        /// </summary>
        public bool m_readyToSwap;
        private bool m_loadComplete;


        /// <summary>
        /// Builds every reusable action once; later spawns reuse these instances, with state entry
        /// only updating their targets.
        /// </summary>
        public override void Init()
		{
			// The circle starts with zero radii so that the appear action can expand it from
			// nothing.
			c_circle.numSegments = 100;
			c_circle.inRadius = 0;
			c_circle.outRadius = 0;
			c_circle.THISISFUCKINGJOSE = true;
			c_circle.space = -Mathf.PI * 2;
			c_circle.Init();

			m_defaultColor= DefaultColor.Special;
			base.Init();

			//SequentialActions
			m_appearAction = new ActionParallelList();

			// The appear action runs the expand, auto-fill and music resume together; DoUpdate
			// moves on to Following once it is no longer active.
			m_appearAction.Add
			(
				 c_circle.Expand(0, radius, 0.8f, 0f, 0, Ease.InOutQuartic)
			);

			m_appearAction.Add(c_circle.AutoFill(1.2f, -Mathf.PI * 2));

			m_appearAction.Add(new MusicManager.ResumeMusicAction());

			m_atractToPosition = new AttractToPosition(transform, Vector3.zero, recoverStrenght);
			m_atractToPosition.minDrag = 0.75f;

			// This one list instance is shared by m_recoverAction and m_comeBackAction, so both
			// pull toward whatever end m_atractToPosition last had; only Recovering sets it.
			ActionParallelList targetPosition = new ActionParallelList();
			targetPosition.Add(m_atractToPosition);
			targetPosition.Add(new AttractToAngleZ(transform, 0, recoverStrenght*0.1f));
		
			// Shared by recover, come-back and stunned; each state sets its end color just before
			// executing it.
			m_colorObjectInterpolation = new LemonObject.ColorObjectInterpolation(this,
				StyleManager.currentPalette.enemy, 0.4f, Ease.InQuad);

			ActionParallelList poseAndColor = new ActionParallelList();
			poseAndColor.Add(new BuzzAction(transform, 0.8f, 8, Vector3.right, 0.5f, Ease.InQuad));
			poseAndColor.Add(m_colorObjectInterpolation);

			m_recoverAction = new ActionList();
			m_recoverAction.Add(targetPosition);
			m_recoverAction.Add(new WaitAction(0.4f));
			m_recoverAction.Add(poseAndColor);
			m_comeBackAction = new ActionParallelList();
			m_comeBackAction.Add(targetPosition);
			m_comeBackAction.Add(m_colorObjectInterpolation);

			// Mirror of the start corner: (3.5, 3.5, 0).
			Vector3 attackBPosition = new Vector3(-m_startAttackAPosition.x, m_startAttackAPosition.y, m_startAttackAPosition.z);
			Ease spawnEase = Ease.OutCubic;

			// The same go, return and spawn instances are added several times to one list, so each
			// step replays one object.
			PositionInterpolation spawnGoA = new PositionInterpolation(transform, m_startAttackAPosition, attackBPosition, m_spawnMoveTimeA, spawnEase);
			PositionInterpolation spawnRetA = new PositionInterpolation(transform, attackBPosition, m_startAttackAPosition, m_spawnMoveTimeA, spawnEase);
			// Each run of this step places a full ring of 24 swappers through
			// PlaceSwappersArround.
			DelegateActionInt spawnmoreA = new DelegateActionInt(PlaceSwappersArround, m_numEnemiesToSpawnA);
			m_spawnAttacks = new ActionList[(int)AngryLevel.Count];
			// Annoyed: move, then spawn a ring and wait, three times, for 3 rings of 24 = 72
			// swappers.
			ActionList spawnA = new ActionList();
			spawnA.Add(spawnGoA);
			spawnA.Add(spawnmoreA);
			spawnA.Add(new WaitAction(m_spawnLaunchTimeA));
			spawnA.Add(spawnRetA);
			spawnA.Add(spawnmoreA);
			spawnA.Add(new WaitAction(m_spawnLaunchTimeA));
			spawnA.Add(spawnGoA);
			spawnA.Add(spawnmoreA);
			spawnA.Add(new WaitAction(m_spawnLaunchTimeA));
			m_spawnAttacks[(int)AngryLevel.Annoyed] = spawnA;

			PositionInterpolation spawnGoB = new PositionInterpolation(transform, m_startAttackAPosition, attackBPosition, m_spawnMoveTimeB, spawnEase);
			PositionInterpolation spawnRetB = new PositionInterpolation(transform, attackBPosition, m_startAttackAPosition, m_spawnMoveTimeB, spawnEase);
			DelegateActionInt spawnmoreB = new DelegateActionInt(PlaceSwappersArround, m_numEnemiesToSpawnB);
			// Angry spawns a ring where it stands before moving, then repeats across three moves:
			// 4 rings of 28 = 112 swappers.
			ActionList spawnB = new ActionList();
			spawnB.Add(spawnmoreB);
			spawnB.Add(new WaitAction(m_spawnLaunchTimeB));
			spawnB.Add(spawnGoB);
			spawnB.Add(spawnmoreB);
			spawnB.Add(new WaitAction(m_spawnLaunchTimeB));
			spawnB.Add(spawnRetB);
			spawnB.Add(spawnmoreB);
			spawnB.Add(new WaitAction(m_spawnLaunchTimeB));
			spawnB.Add(spawnGoB);
			spawnB.Add(spawnmoreB);
			spawnB.Add(new WaitAction(m_spawnLaunchTimeB));
			m_spawnAttacks[(int)AngryLevel.Angry] = spawnB;

			PositionInterpolation spawnGoC = new PositionInterpolation(transform, m_startAttackAPosition, attackBPosition, m_spawnMoveTimeC, spawnEase);
			PositionInterpolation spawnRetC = new PositionInterpolation(transform, attackBPosition, m_startAttackAPosition, m_spawnMoveTimeC, spawnEase);
			DelegateActionInt spawnmoreC = new DelegateActionInt(PlaceSwappersArround, m_numEnemiesToSpawnC);		
			// Palmer: a ring in place plus four moves, for 5 rings of 34 = 170 swappers.
			ActionList spawnC = new ActionList();
			spawnC.Add(spawnmoreC);
			spawnC.Add(new WaitAction(m_spawnLaunchTimeC));
			spawnC.Add(spawnGoC);
			spawnC.Add(spawnmoreC);
			spawnC.Add(new WaitAction(m_spawnLaunchTimeC));
			spawnC.Add(spawnRetC);
			spawnC.Add(spawnmoreC);
			spawnC.Add(new WaitAction(m_spawnLaunchTimeC));
			spawnC.Add(spawnGoC);
			spawnC.Add(spawnmoreC);
			spawnC.Add(new WaitAction(m_spawnLaunchTimeC));
			spawnC.Add(spawnRetC);
			spawnC.Add(spawnmoreC);
			spawnC.Add(new WaitAction(m_spawnLaunchTimeC));
			m_spawnAttacks[(int)AngryLevel.Palmer] = spawnC;

			m_gamepadVibrateAllStrong = new VibrateAllActivePlayersController(VibrateRotor.Strong, 1, 1, 0.3f, Ease.Linear);
			m_gamepadVibrateAllStrong.timeMode = TimeMode.Real;

			m_hitWall = new ActionParallelList();
			m_hitWall.Add(new ShakeCameraAction(0.4f, 10, 0.14f));
			m_hitWall.Add(m_gamepadVibrateAllStrong);
			// Brief slow motion: time is scaled to 0.018 for the wait and then restored.
			ActionList slowMoAction = new ActionList();
			slowMoAction.Add(new MultiplyTimeAction(this, 0.018f));
			slowMoAction.Add(new WaitAction(0.03f));
			slowMoAction.Add(new FinishTimeMultiplierAction(this));
			// Pad index 0 is only a placeholder; ReactToHit and Dying set the hitting player's pad
			// before executing.
			m_gamepadVibrateStrong = new GamePadVibrateAction(0, VibrateRotor.Strong, 1, 0.6f, 0.05f, Ease.OutCirc);
			m_gamepadVibrateStrong.timeMode = TimeMode.Real;
			m_gamepadVibrateWeak = new GamePadVibrateAction(0, VibrateRotor.Weak, 1, 0.6f, 0.05f, Ease.OutCirc);
			m_gamepadVibrateWeak.timeMode = TimeMode.Real;
			m_hitReaction = new ActionParallelList();
			m_hitReaction.Add(slowMoAction);
			m_hitReaction.Add(m_gamepadVibrateStrong);
			m_hitReaction.Add(m_gamepadVibrateWeak);

			// Each melee dive starts from wherever the boss is; OnStateBegins sets its end to the
			// player's x at the melee height.
			PositionInterpolation meleeA = new PositionInterpolation(transform, Vector3.zero, m_meleeTimeA, Ease.InBackLight);
			meleeA.useCurrentValueAsStart = true;
			ShakeCameraAction shake3 = new ShakeCameraAction(0.3f, 10, 0.1f);
			// The bounce and shake instances are shared by all three melee lists.
			MakePlayersBounce bounce = new MakePlayersBounce(this.transform, 3);
			ActionList meleAActionList = new ActionList();
			meleAActionList.Add(meleeA);
			meleAActionList.Add(new ExecuteAction(bounce));
			meleAActionList.Add(new ExecuteAction(shake3));
			meleAActionList.Add(new ExecuteAction(m_gamepadVibrateAllStrong));
			meleAActionList.Add(new WaitAction(0.05f));
			PositionInterpolation meleeB = new PositionInterpolation(transform, Vector3.zero, m_meleeTimeB, Ease.InBackLight);
			meleeB.useCurrentValueAsStart = true;
			ActionList meleBActionList = new ActionList();
			meleBActionList.Add(meleeB);
			meleBActionList.Add(new ExecuteAction(bounce));
			meleBActionList.Add(new ExecuteAction(shake3));
			meleBActionList.Add(new ExecuteAction(m_gamepadVibrateAllStrong));
			meleBActionList.Add(new WaitAction(0.05f));
			PositionInterpolation meleeC = new PositionInterpolation(transform, Vector3.zero, m_meleeTimeC, Ease.InBackLight);
			meleeC.useCurrentValueAsStart = true;
			ActionList meleCActionList = new ActionList();
			meleCActionList.Add(meleeC);
			meleCActionList.Add(new ExecuteAction(bounce));
			meleCActionList.Add(new ExecuteAction(shake3));
			meleCActionList.Add(new ExecuteAction(m_gamepadVibrateAllStrong));
			meleCActionList.Add(new WaitAction(0.05f));

			m_meleeActions = new ActionList[(int) AngryLevel.Count];
			m_meleeActions[(int) AngryLevel.Annoyed] = meleAActionList;
			m_meleeActions[(int) AngryLevel.Angry] = meleBActionList;
			m_meleeActions[(int) AngryLevel.Palmer] = meleCActionList;

			// Kept apart from m_meleeActions so that Melee entry can set the end of the movement
			// inside the list it is about to run.
			m_meleeMovements = new PositionInterpolation[(int) AngryLevel.Count];
			m_meleeMovements[(int) AngryLevel.Annoyed] = meleeA;
			m_meleeMovements[(int) AngryLevel.Angry] = meleeB;
			m_meleeMovements[(int) AngryLevel.Palmer] = meleeC;

            m_activatedExplosions = new bool[m_shieldExplosionSegments];
            for (int i = 0; i < m_shieldExplosionSegments; i++)
            {
                m_activatedExplosions[i] = false;
            }

            //OnStateBegins
            SetState(State.Appearing);

            //Parallel load to avoid freezes at spawn time
            if (!m_loadComplete)
            {
                // Started only once per object: ParallelLoad sets m_loadComplete at its start, so
                // later Init calls skip it.
                StartCoroutine("ParallelLoad");
            }
        }

        //Parallel load to avoid freezes at spawn time
        private System.Collections.IEnumerator ParallelLoad() {
            m_loadComplete = true;
            //Squares
            if (m_circleSquarePieces == null)
            {
                // 18 rows give 16 inner cuts (i from 1 to 16) at (i+1)/19 along the height, eased
                // toward the edges; for example, i = 1 gives 2/19 ≈ 0.105, which InOutQuad maps to
                // about 0.022.
                int numRows = 18;
                List<float> cuts = new List<float>(numRows);
                for (int i = 1; i < numRows-1; i ++)
                {
                    float space = (i + 1) * (1.0f / (numRows + 1));
                    space = Easings.InOutQuad(space);
                    cuts.Add(space);
                }
                m_circleSquarePieces = SquarePieces.GenerateGameObject(SquarePieces.Shape.Circle, cuts);
                m_circleSquarePieces.name = "pieces";
                // Built hidden and without physics; SwapByComposed shows them later and
                // DieAnimation enables physics.
                m_circleSquarePieces.activateRenderers = false;
             
                m_circleSquarePieces.ActivateColliders(false);
                m_circleSquarePieces.ActivateRigidbodies(false);
                yield return null;
                m_circleSquarePieces.color = color;
                //up to down
                int halfRows = (numRows  - 2) / 2;
                for (int i = 0; i < numRows-2; i++)
                {
                    //simetric cut
                    int simetrinc = halfRows - Mathf.Abs(i - halfRows) + 1;
                    int numCuts = simetrinc;
                    for (int j = 0; j< numCuts; j ++)
                    {
                        m_circleSquarePieces.AddSubCut(i, (j + 1) / (numCuts + 1.0f));
                    }
                    m_circleSquarePieces.UpdateLayout(i);
                    yield return null;
                }
              
                m_circleSquarePieces.transform.parent = this.transform;
                // The square layout is scaled to 94% of the diameter: 1.6 * 0.94 = 1.504.
                float scale =(radius * 2) * 0.94f;
                m_circleSquarePieces.transform.localScale = new Vector3(scale,scale,1);
                m_circleSquarePieces.transform.localPosition = Vector3.zero;
            }

            //Shield
            if (m_circleShield == null)
            {
                // A ring from 0.72 to 0.8 radius, cut into 16 arcs of π/8 rad each.
                m_circleShield = CirclePieced.GenerateGameObject(1);
                m_circleShield.name = "shield";
                m_circleShield.numSegments = 4;
                m_circleShield.inRadius = radius * 0.9f;
                m_circleShield.outRadius = radius;
                m_circleShield.color = color;
                m_circleShield.activateRenderers = false;
                yield return null;

                float segmentSize = (Mathf.PI * 2)/ m_shieldExplosionSegments;
                for (int i = 0; i < m_shieldExplosionSegments; i ++)
                {
                    m_circleShield.AddCut(0, i * segmentSize);
                    yield return null;
                }
                m_circleShield.UpdateCircles(0);
                yield return null;
                int tesselationLevel = 0;
                float veloctiyExposionFactor = 0.1f;
                m_shieldExplosions = new ActionParallelList[m_shieldExplosionSegments];
                m_shieldExolodeActions = new ChunksExplodeFromReferenceAction[m_shieldExplosionSegments];
                m_shieldTriangleSpliters = new TriangleSplitter[m_shieldExplosionSegments];
                m_explosionsReferenceDummy = new GameObject("explosions reference dummy");
                m_explosionsReferenceDummy.SetActive(false);
                // Each arc gets its own splitter and explosion: hide the arc, show its triangle
                // copy, scale it, and throw the chunks away from a reference transform that
                // DestroyShield sets per hit.
                for (int i = 0; i < m_shieldExplosionSegments; i++)
                {
                    GameObject suareObject = m_circleShield.GetPiece(0, i).gameObject;
                    TriangleSplitter splitter = suareObject.AddComponent<TriangleSplitter>();
                    splitter.Init(suareObject, tesselationLevel, 2);
                    // The triangle copy is attached to the arc's grandparent, so it doesn't go
                    // inactive when the arc is deactivated.
                    splitter.parent.transform.parent = suareObject.transform.parent.parent;
                    splitter.parent.name = "hit " + i;
                    ChunksExplodeFromReferenceAction explode = new ChunksExplodeFromReferenceAction(splitter, transform, veloctiyExposionFactor, 7);
                    ActionParallelList explosionAction = new ActionParallelList();
                    explosionAction.Add(new ActivateGameObject(suareObject, false));
                    explosionAction.Add(new ActivateGameObject(splitter.parent, true));
                    explosionAction.Add(splitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f,1.0f), 0.4f, 0.6f, 1.2f, 1.2f, Ease.InQuintic));
                    explosionAction.Add(explode);
                    splitter.parent.SetActive(false);
                    m_shieldExolodeActions[i] = explode;
                    m_shieldExplosions[i] = explosionAction;
                    m_shieldTriangleSpliters[i] = splitter;
                }
                yield return null;
            }
            m_circleShield.transform.parent = this.transform;
            m_circleShield.transform.localRotation = Quaternion.identity;
            m_circleShield.transform.localPosition = Vector3.zero;
            
            // Swaps right away unless the boss is still Appearing; in that case Following entry
            // forces the swap.
            m_readyToSwap = true;
            SwapByComposed(false);

            //Continue particle
            m_circleSquarePieces.hasColliders = true;
            yield return null;

            // The pieces float freely in the XY plane: no gravity, near-zero mass, and position Z
            // and rotation X and Y frozen.
            m_circleSquarePieces.rigidBodySettings.useGravity = false;
            m_circleSquarePieces.rigidBodySettings.mass = 0.0001f;
            m_circleSquarePieces.rigidBodySettings.drag = 0.5f;
            m_circleSquarePieces.rigidBodySettings.angularDrag = 0.5f;
            m_circleSquarePieces.rigidBodySettings.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
            m_circleSquarePieces.hasRigidBodies = true;
            yield return null;
            m_circleSquarePieces.SetLayerName("EnemyCollidesWithEnemies");

            m_circleSquarePieces.GeneratePiecesTriangleSplitersRandomExplosions(0, 0.8f, 0.2f
                , new ShakeCameraAction(0.2f, 10, 0.05f)
            );
            yield return null;

            // Final blow: time is scaled to 0.13 for 0.6, restored, and the camera shakes; this
            // runs in parallel with the triangle split and FinalDie.
            ActionList finalHitSlowMo = new ActionList();
            finalHitSlowMo.Add(new MultiplyTimeAction(this, 0.13f));
            finalHitSlowMo.Add(new WaitAction(0.6f));
            finalHitSlowMo.Add(new FinishTimeMultiplierAction(this));
            finalHitSlowMo.Add(new ShakeCameraAction(0.2f, 10, 0.5f));
            ActionParallelList replaceForSplitedTriangesSlowMoAndDie = new ActionParallelList();
            replaceForSplitedTriangesSlowMoAndDie.Add(finalHitSlowMo);
            replaceForSplitedTriangesSlowMoAndDie.Add(m_circleSquarePieces.splitTriangles);
            replaceForSplitedTriangesSlowMoAndDie.Add(new DelegateAction(FinalDie));

            m_maxDieDelay = new WaitAction(1.2f);
            ActionParallelList explodeAction = new ActionParallelList();
            explodeAction.Add(new DelegateActionBool(m_circleSquarePieces.ActivateColliders, true));
            explodeAction.Add(new ActivateComponents(this.gameObject, false));
            explodeAction.Add(replaceForSplitedTriangesSlowMoAndDie);

            // Dying waits up to 1.2 s in m_maxDieDelay, then enables piece colliders, switches off
            // this object's components and runs the final explosion; DieAnimation cuts that wait
            // short on a wall impact.
            m_dieAction = new ActionList();
            m_dieAction.Add(m_maxDieDelay);
            m_dieAction.Add(explodeAction);
        }

		/// <summary>
		/// Replaces the plain circle with the square pieces and shield. It does nothing if the swap
		/// is already done or the pieces are not built, and also during Appearing unless force is
		/// set.
		/// </summary>
		public void SwapByComposed(bool force)
		{
			if(m_shapesSwaped || !m_readyToSwap || (m_state ==State.Appearing && !force))
			{
				return;
			}
			m_shapesSwaped = true;
			m_circleSquarePieces.activateRenderers = true;
			m_circleShield.activateRenderers = true;
			this.c_circle.GetComponent<Renderer>().enabled = false;
		}

        /// <summary>
        /// The target is refreshed on each spawn. Appearing is re-entered only for an object that
        /// Init has already run on, because the actions it uses exist only after Init.
        /// </summary>
        public override bool OnSpawn(float spawnedWithDelay) {
             m_currentTarget = FindClosestPlayer();

			if(initialized)
			{
				SetState(State.Appearing);
			}
			return base.OnSpawn(spawnedWithDelay);
		}

		override protected Action GetAppearSoundAction()
		{
			return Action.dummy;
		}

		/// <summary>
		/// Prepares a pooled instance for reuse: it clears hit counters and physics, shrinks the
		/// circle back to zero, and rebuilds every shield arc and square piece.
		/// </summary>
		public override void Reset ()
		{
			base.Reset ();
			m_hits = 0;
			m_wallHits = 0;

            transform.rotation = Quaternion.identity;

			GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            GetComponent<Rigidbody>().drag = 0.5f;
           
            GetComponent<Renderer>().enabled = true;
            GetComponent<Collider>().enabled = true;
			m_numRoundAttacks = 0;
			c_circle.inRadius = 0;
			c_circle.outRadius = 0;
			c_circle.cutAlpha = 1;
			m_lastAttack = State.Off;
			// With m_hits at 0 this sets the level to Happy.
			UpdateAngryLevel();
			m_shapesSwaped = false;

			// Before ParallelLoad has begun, the boss waits in Off instead of starting its appear
			// action.
			if(m_loadComplete)
			{
				SetState(State.Appearing);
			}
			else
			{
				SetState(State.Off);
			}
            if(m_shieldExplosions != null)
            {
                for (int i = 0; i < m_shieldExplosionSegments; i++)
                {
                    m_activatedExplosions[i] = false;
                }
            }
			// m_readyToSwap shows that the pieces and shield exist, so only then can they be
			// restored.
			if (m_readyToSwap)
			{
				m_circleShield.activateRenderers = false;
				for(int k = 0; k < m_shieldExplosionSegments; k ++)
				{
					m_circleShield.GetPiece(0,k).gameObject.SetActive(true);
					m_shieldTriangleSpliters[k].parent.SetActive(false);
					m_shieldTriangleSpliters[k].Reconstruct();
				}
				m_circleSquarePieces.ActivateRigidbodies(false);
				m_circleSquarePieces.ActivateColliders(false);
				m_circleSquarePieces.Reconstruct();
			}
		}

		protected override Action SetupHideAction ()
		{
			ActionParallelList hideActions = new ActionParallelList();
			hideActions.Add(new DelegateAction(OnHide));
			return hideActions;
		}

		/// <summary>
		/// Hides the composed pieces and shows the plain circle with a short cut animation, except
		/// while Dying, where the pieces stay in use.
		/// </summary>
		public void OnHide()
		{
			m_circleSquarePieces.activateRenderers = false;
			m_circleShield.activateRenderers = false;

			if(m_state != State.Dying)
			{
				this.c_circle.GetComponent<Renderer>().enabled = true;
				c_circle.GenerateCutInterpolation(1, -1, 0.2f, Ease.InQuad).Execute();
			}
			this.transform.rotation = Quaternion.identity;
			if(m_stateAction != null)
			{
				m_stateAction.Stop();
			}
		}

		/// <summary>
		/// OnStateBegins runs before m_state is assigned, so code in it still sees the previous
		/// state. Re-entering the current state does nothing, so a state's action is not restarted.
		/// </summary>
		private void SetState(State state)
		{
			if (state == m_state)
				return;

			OnStateLeft(m_state);
			OnStateBegins(state);
			m_state = state;
			m_accumStateTime = 0;
		}

		private void OnStateBegins(State state)
		{
			m_stateAction = null;

			switch(state)
			{
			case State.Appearing:
				GetComponent<Rigidbody>().transform.position = Vector3.forward * zPos;
				GetComponent<Rigidbody>().angularDrag = 0.2f;

				// A random spin of up to ±1.5 rad/s about z while appearing.
				GetComponent<Rigidbody>().angularVelocity = Vector3.forward * Random.Range(-1.5f, 1.5f);

				m_stateAction = m_appearAction;
				SetColor(m_enemyManager.palette.special);
				break;
			case State.Recovering:
				m_wallHits = 0;
				// Recovering always pulls back to the left attack corner at zPos. ComeBack reuses
				// the same attractor, so it heads for the same point.
				m_atractToPosition.end = new Vector3(-3.5f, 3.5f, zPos);
				m_colorObjectInterpolation.end = m_enemyManager.palette.enemy;
				m_stateAction = m_recoverAction;
				GetComponent<Rigidbody>().drag = 0.5f;
				break;
			
			
			case State.Damaged:		
				m_wallHits = 0;
				GetComponent<Rigidbody>().drag = 0.5f;
				// m_hits is read before ReactToHit increments it.
				if(m_hits == 1)
				{
					damagedTime = damagedTimeFirst;
				}
				else
				{
					damagedTime = damagedTimeHit;
				}
				break;
			case State.AttackingSpawn:
				ResetAttackCommon();
				// The array index comes from the current anger level; the Happy slot is null.
				m_stateAction = m_spawnAttacks[(int) m_angryLevel];
				break;
			case State.AttackingLine:
			case State.AttackingWaves:
				ResetAttackCommon();
				break;
			case State.Following:
				color = StyleManager.currentPalette.special;
				// Forced because m_state still reads Appearing here when coming from the appear
				// state.
				SwapByComposed(true);
				m_currentTarget = FindClosestPlayer();
				break;
			case State.Targeting:
				m_targetedTime = 0;
				this.m_currentTarget = FindClosestPlayer();
				break;
			case State.Melee:
				m_numRoundAttacks = 0;
				// The dive ends at the player's x at this moment and does not track them during
				// the dive.
				m_meleeMovements[(int)m_angryLevel].end = new Vector3(m_currentTarget.transform.position.x, m_meleheight, zPos);
				m_stateAction = m_meleeActions[(int) m_angryLevel];
				break;
			case State.Stunned:
				m_colorObjectInterpolation.end = StyleManager.currentPalette.special;
				m_stateAction = m_colorObjectInterpolation;
				GetComponent<Rigidbody>().drag = 5;
				// Stun length falls as anger rises: 2.5, 1.8, then 1.5 seconds. m_stunnedGoal is
				// left unchanged for Happy.
				switch(m_angryLevel)
				{
				case AngryLevel.Annoyed:
					m_stunnedGoal = m_stunnedTimeA;
					break;
				case AngryLevel.Angry:
					m_stunnedGoal = m_stunnedTimeB;
					break;
				case AngryLevel.Palmer:
					m_stunnedGoal = m_stunnedTimeC;
					break;
				}
				break;
			case State.ComeBack:
				m_colorObjectInterpolation.end = m_enemyManager.palette.enemy;
				m_stateAction = m_comeBackAction;
				break;
			case State.Dying:
				GetComponent<Rigidbody>().drag = 0.5f;
				// Needs m_killer, which Die sets just before entering Dying.
				Vector3 reactDirection = (transform.position - m_killer.transform.position).normalized;
				GetComponent<Rigidbody>().velocity = reactDirection * reactVelocityFactor;
				// GetControllerIndex seems 1-based, as one is taken off to form the pad index.
				m_gamepadVibrateStrong.SetGamePadIndex(m_killer.GetControllerIndex()-1);
				m_gamepadVibrateWeak.SetGamePadIndex(m_killer.GetControllerIndex()-1);
				m_hitReaction.Execute();
				m_dieAction.Execute();
				this.DestroyShield(transform);
				break;
			}

			if(m_stateAction != null)
			{
				m_stateAction.Execute();
			}
		}
       
        private void OnStateLeft(State state)
		{
		}

		/// <summary>
		/// Rolls an attack that differs from the last one. From Off, Random.Range(0, 3) gives 5, 6
		/// or 7; afterwards the offset is 1 or 2 and wraps past 7. For example, last = 7 with
		/// offset 1 gives 8, which wraps to 5, and offset 2 gives 9, which wraps to 6. Once the
		/// round's quota is used up, it returns Targeting.
		/// </summary>
		private State SelectNextAttack()
		{
			if(m_numRoundAttacks >= m_numAttacksPerRound)
			{
				return State.Targeting;
			}

			int minAttack = (int) State.AttackingSpawn;
			int maxAttack = (int) State.AttackingWaves;
			int numAttacksAvaiable = (maxAttack - minAttack);
			int randAttack = Random.Range(m_lastAttack == State.Off ? 0 : 1, numAttacksAvaiable + 1);
			int nextAttack = minAttack + randAttack;
			if(m_lastAttack != State.Off)
			{
				nextAttack = (int) m_lastAttack + randAttack;
			}
            if (nextAttack > maxAttack)
			{
				nextAttack = minAttack + (nextAttack - maxAttack-1);
			}
			m_numRoundAttacks++;
			m_lastAttack = (State) nextAttack;

			// The first attack of a round starts at once; later ones pass through Resting for 0.4
			// s.
			if(m_numRoundAttacks == 1)
				return m_lastAttack;

			m_stateAfterRest = m_lastAttack;
			m_restTime = 0.4f;
			return State.Resting;
		}

		/// <summary>
		/// Maps hits to a level as (int)(1 + 4*(hits-1)/3): 1 hit gives 1 (Annoyed), 2 hits give
		/// 2.33, so 2 (Angry), and 3 hits give 3.67, so 3 (Palmer).
		/// </summary>
		void UpdateAngryLevel()
		{
			if(m_hits == 0)
			{
				m_angryLevel = AngryLevel.Happy;
			}
			else
			{
				float rand = (m_hits-1) / (float) (m_hitsToDefeat-1);
				m_angryLevel = (AngryLevel) (int) (1 + (rand * 4));
			}
		}
       

		/// <summary>
		/// The owner calls this once per frame. While every enemy is hiding, the state timer pauses
		/// and no transitions happen.
		/// </summary>
		public void DoUpdate()
		{
			BasicUpdate();
			if(EnemyManager.HideAllAction.s_areEnemiesHiding)
			{
				return;
			}
			m_accumStateTime += Time.deltaTime;

			if(m_currentTarget == null)
			{
				m_currentTarget = FindClosestPlayer();
			}

			switch(m_state)
			{
			case State.Appearing:
				// The collider grows with the circle during the expand animation.
				GetComponent<SphereCollider>().radius =  c_circle.outRadius;
				if (!m_stateAction.isActive)
				{
					SetState(State.Following);
				}
				break;
			case State.Following:
				UpdateFollowing(m_currentTarget);
				break;
			case State.Recovering:
				if(!m_stateAction.isActive)
				{
					SetState(SelectNextAttack());
				}
				break;
			case State.Damaged:
				if(m_accumStateTime >= damagedTime)
				{
					SetState(State.Recovering);
				}
				break;
			case State.AttackingSpawn:
				if(!m_stateAction.isActive)
				{
					SetState(State.Targeting);
				}
				break;
			case State.AttackingWaves:
				UpdateAttackWaves();
				break;
			case State.AttackingLine:
				UpdateAttackLine();
				break;
			case State.Resting:
				if(m_accumStateTime > m_restTime)
				{
					SetState(m_stateAfterRest);
				}
				break;
			// Targeting waits 1.4 s before it starts to track the player.
			case State.Targeting:
				if(m_accumStateTime > 1.4f)
				{
					UpdateTargeting(m_currentTarget);
				}
				break;
			case State.Melee:
				if(!m_stateAction.isActive)
				{
					SetState(State.Stunned);
				}
				break;
			case State.Stunned:
				if(m_accumStateTime > m_stunnedGoal)
				{
					SetState(State.ComeBack);
				}
				break;
			case State.ComeBack:
				if(!m_stateAction.isActive)
				{
					SetState(SelectNextAttack());
				}
				break;
			case State.Dying:
				break;
			}
		}

		/// <summary>
		/// Spin grows by 0.2 rad/s each second up to 40, while velocity is pushed toward the player
		/// at followFactor per second.
		/// </summary>
		private void UpdateFollowing(PlayerStats player)
		{
			float angularVelocity = GetComponent<Rigidbody>().angularVelocity.z;
			angularVelocity += 0.2f * Time.deltaTime;
			angularVelocity = Mathf.Min(angularVelocity, 40);
			GetComponent<Rigidbody>().angularVelocity = Vector3.forward * angularVelocity;

			if(player != null)
			{
				GetComponent<Rigidbody>().velocity += (player.transform.position - transform.position).normalized * Time.deltaTime * followFactor;
			}
		}

		/// <summary>
		/// Slides only on x toward the player, clamped to 95% of the half-width less the radius.
		/// The lerp rate rises by 0.06 per second spent in the state. The boss dives only after
		/// staying within 0.5 of the player's x for more than 0.4 s in a row.
		/// </summary>
		private void UpdateTargeting(PlayerStats player)
		{
			float maxMoveX = Game.Get().GetScenarioArea().GetWidth() * 0.5f * 0.95f - radius;
			Vector3 targetPosition = new Vector3(
				Mathf.Clamp(player.transform.position.x, -maxMoveX, maxMoveX),
				transform.position.y,
				transform.position.z);

			float extraSpeedWhenNotTargeting = m_accumStateTime * 0.06f;
			transform.position = Vector3.Lerp(transform.position,
				targetPosition,
				Time.deltaTime * (targetingFollowFactor + extraSpeedWhenNotTargeting));

			if(Mathf.Abs(transform.position.x - player.transform.position.x) < m_targetRange)
			{
				m_targetedTime += Time.deltaTime;
			}
			else
			{
				m_targetedTime = 0;
			}

			if(m_targetedTime > m_targetTime && m_accumStateTime >0.8f)
			{
				SetState(State.Melee);
			}
		}

		/// <summary>
		/// Spaces swappers evenly around the boss from a random start angle, with x = sin and y =
		/// cos, so angle 0 points up. Each swapper is placed while parented so that the boss's
		/// transform applies, and then unparented, which keeps its world pose.
		/// </summary>
		private void PlaceSwappersArround(int numSwappers)
		{
			float angle = (Mathf.PI * 2) / numSwappers;
			float accumAngle = Random.Range(0, angle);
			float dist = radius * 1.3f;

			for (int i = 0; i < numSwappers; i++)
			{ 
				Swapper swapper = InstancePoolManager<Swapper>.Get().GetInstance();
				swapper.HasSpawnedForEnemyManager(m_gameManagersSet);
				swapper.extraEnemy = true;
				swapper.transform.parent = this.transform;
				float x = Mathf.Sin(accumAngle) * dist;
				float y = Mathf.Cos(accumAngle) * dist;
				Vector3 direction = new Vector3(x, y, 0);
				swapper.transform.localPosition = direction * dist;
				// Points each swapper's up axis outward from the boss.
				swapper.transform.rotation = Quaternion.LookRotation(Vector3.forward , direction);
				swapper.transform.parent = null;
				swapper.OnSpawn(0);
				swapper.SkipAnticipation();
				accumAngle += angle;
			}
		}

		/// <summary>
		/// Clears the spin and the per-attack progress that the line and wave updates read.
		/// </summary>
		private void ResetAttackCommon()
		{
			transform.rotation = Quaternion.identity;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			GetComponent<Rigidbody>().drag = 0.5f;
			m_attackStarted = false;
			m_attackCurrentWave = 0;
			m_attackAccumRestTime = 0;
		}

		/// <summary>
		/// Eases toward the wall on the side the boss is already on, at the corner height. It
		/// reports arrival when within about 0.03 (squared distance below 0.001). At x = 0
		/// Mathf.Sign returns 1, so the boss goes right.
		/// </summary>
		private bool MoveToClosestSide(float limitX)
		{
			Vector3 goal = new Vector3(limitX * Mathf.Sign(transform.position.x), m_startAttackAPosition.y, zPos);
			transform.position = Vector3.Lerp(transform.position, goal, Time.deltaTime * targetingFollowFactor * 0.8f);
			return Vector3.SqrMagnitude(transform.position - goal) < 0.001f;
		}

		/// <summary>
		/// Sweeps from wall to wall, dropping a swapper every 0.1 s of state time, except inside a
		/// gap of breakSize. There is one gap in each half of a pass, and the attack ends after
		/// m_attackLineNumLines passes.
		/// </summary>
		private void UpdateAttackLine()
		{
			// Usable half-width: half the arena less 1.24 (radius 0.8 plus 0.44). Gaps are placed
			// inside 80% of it.
			float maxWidth = Game.Get().GetScenarioArea().GetWidth() * 0.5f - (radius + 0.44f);
			float minWidth = maxWidth * 0.8f;

			float breakSize, breakLimitSize;
			float lineSpeed;
			switch(m_angryLevel)
			{
			default:
				breakSize = m_attackLineBreakSizeA;
				lineSpeed = m_attackLineMoveSpeedA;
				break;
			case AngryLevel.Angry:
				breakSize = m_attackLineBreakSizeB;
				lineSpeed = m_attackLineMoveSpeedB;
				break;
			case AngryLevel.Palmer:
				breakSize = m_attackLineBreakSizeC;
				lineSpeed = m_attackLineMoveSpeedC;
				break;
			}

			breakLimitSize = breakSize *1.2f;

			if(!m_attackStarted)
			{
				if(MoveToClosestSide(maxWidth))
				{
					m_attackStarted = true;
					// The boss moves away from the wall it arrived at: if it is at the right, the
					// direction is left.
					m_moveSideToSideDirection = Vector3.left * Mathf.Sign(transform.position.x);

					//bullet emitt
					m_nextLaunchGoal = m_accumStateTime;
					m_attackLineCurrentBreaks = 1;
					// The first gap is placed in the half the boss starts from: the sign is
					// opposite to the move direction.
					m_attackLinePosToBreak = Random.Range(breakLimitSize, minWidth -breakLimitSize)  * -m_moveSideToSideDirection.x;
				}
			}
			else
			{
				float side = m_moveSideToSideDirection.x;

				float releasInterval = 0.1f;

				// Emission stops only while x lies in [m_attackLinePosToBreak,
				// m_attackLinePosToBreak + breakSize].
				bool doEmit  =  transform.position.x < m_attackLinePosToBreak || transform.position.x > m_attackLinePosToBreak+breakSize;
				// Once the boss has passed the first gap, the second one is rolled in the half it
				// is heading into; breaksPerLine = 2 limits this to one extra.
				if(m_attackLineCurrentBreaks < m_attackLineBreaksPerLine)
				{
					if(side == 1)
					{
						if(transform.position.x > m_attackLinePosToBreak+breakSize)
						{
							m_attackLinePosToBreak = Random.Range(breakLimitSize, minWidth - breakLimitSize) * m_moveSideToSideDirection.x;
							m_attackLineCurrentBreaks ++;
						}
					}
					else
					{
						if(transform.position.x < m_attackLinePosToBreak)
						{
							m_attackLinePosToBreak = Random.Range(breakLimitSize, minWidth - breakLimitSize) * m_moveSideToSideDirection.x;
							m_attackLineCurrentBreaks ++;
						}
					}
				}
				if(m_accumStateTime >= m_nextLaunchGoal)
				{
					if(doEmit)
					{
						m_nextLaunchGoal += releasInterval;
						// The boss rotation is cleared for a moment so that the spawn point (0,
						// -1.04) lies straight below it whatever its roll.
						Quaternion auxRotation = transform.rotation;
						transform.rotation = Quaternion.identity;
						Swapper swapper = InstancePoolManager<Swapper>.Get().GetInstance();
						swapper.HasSpawnedForEnemyManager(m_gameManagersSet);
						swapper.extraEnemy = true;
						swapper.transform.parent = this.transform;
						swapper.transform.localPosition = new Vector3(0, -radius * 1.3f, 0);
						swapper.transform.rotation = Quaternion.LookRotation(Vector3.forward , Vector3.down);
						swapper.transform.parent = null;
						transform.rotation = auxRotation;
						swapper.OnSpawn(0);
						swapper.SkipAnticipation();
					}
					else
					{
						// Setting the goal to now keeps launches from bunching up to catch up
						// after a gap.
						m_nextLaunchGoal = m_accumStateTime;
					}
				}

				transform.position += m_moveSideToSideDirection * lineSpeed * Time.deltaTime;
				// Rolls without slipping: degrees = distance / (2πr) * 360. At speed 1.3, r = 0.8
				// and 1/60 s, that is 0.0217 / 5.03 * 360 ≈ 1.55°, negative (clockwise) when
				// moving right.
				float distControl =  - m_moveSideToSideDirection.x * lineSpeed * Time.deltaTime;
				float angle = (distControl / (radius*2*Mathf.PI))*(Mathf.PI * 2)*Mathf.Rad2Deg;
				transform.Rotate(Vector3.forward * angle);
				// On reaching the far wall, the boss turns back, rolls a fresh first gap and
				// counts one pass.
				if(transform.position.x * m_moveSideToSideDirection.x >= maxWidth)
				{
					m_moveSideToSideDirection = - m_moveSideToSideDirection;
					m_attackLineCurrentBreaks = 1;
					m_attackLinePosToBreak = Random.Range(breakLimitSize, minWidth - breakLimitSize) * -m_moveSideToSideDirection.x;
					m_attackCurrentWave ++;
					if(m_attackCurrentWave >= m_attackLineNumLines)
					{
						SetState(SelectNextAttack());
					}
				}
			}
		}

		/// <summary>
		/// Sweeps between walls, dropping swappers spaced 0.18 units apart along the path and going
		/// quiet within breakSize of the wall ahead. It pauses restTime at each wall, then turns,
		/// and ends after m_attackWavesNumwavess passes.
		/// </summary>
		private void UpdateAttackWaves()
		{
			float maxWidth = Game.Get().GetScenarioArea().GetWidth() * 0.5f - (radius + 0.44f);

			float breakSize, lineSpeed, restTime;
			switch(m_angryLevel)
			{
			default:
				breakSize = m_attackwavesBreakSizeA;
				lineSpeed = m_attackWavesMoveSpeedA;
				restTime = m_attackWavesRestTimeA;
				break;
			case AngryLevel.Angry:
				breakSize = m_attackwavesBreakSizeB;
				lineSpeed = m_attackWavesMoveSpeedB;
				restTime = m_attackWavesRestTimeB;
				break;
			case AngryLevel.Palmer:
				breakSize = m_attackwavesBreakSizeC;
				lineSpeed = m_attackWavesMoveSpeedC;
				restTime = m_attackWavesRestTimeC;
				break;
			}

			if(!m_attackStarted)
			{
				if(MoveToClosestSide(maxWidth))
				{
					m_attackStarted = true;
					m_moveSideToSideDirection = Vector3.left * Mathf.Sign(transform.position.x);

					//bullet emitt
					m_nextLaunchGoal = m_accumStateTime;
				}
			}
			else
			{
				// Spacing in time comes from speed: at 4.2 the interval is 0.18 / 4.2 ≈ 0.043 s.
				float releasInterval = 0.18f / lineSpeed;

				bool restHere = transform.position.x * m_moveSideToSideDirection.x > maxWidth - breakSize;

				if(m_accumStateTime >= m_nextLaunchGoal)
				{
					if(!restHere)
					{
						m_nextLaunchGoal += releasInterval;
						Swapper swapper = InstancePoolManager<Swapper>.Get().GetInstance();
						swapper.HasSpawnedForEnemyManager(m_gameManagersSet);
						swapper.extraEnemy = true;
						Quaternion auxRotation = transform.rotation;
						transform.rotation = Quaternion.identity;
						swapper.transform.parent = this.transform;
						swapper.transform.localPosition = new Vector3(0, -radius * 1.3f, 0);
						swapper.transform.rotation = Quaternion.LookRotation(Vector3.forward , Vector3.down);
						swapper.transform.parent = null;
						transform.rotation = auxRotation;
						swapper.OnSpawn(0);
						swapper.SkipAnticipation();
					}
					else
					{
						m_nextLaunchGoal = m_accumStateTime;
					}
				}

				// At the wall the boss stops moving and builds up rest time before it reverses.
				if(transform.position.x * m_moveSideToSideDirection.x >= maxWidth)
				{
					m_attackAccumRestTime += Time.deltaTime;
					if(m_attackAccumRestTime >= restTime)
					{
						m_moveSideToSideDirection = - m_moveSideToSideDirection;
						m_attackAccumRestTime = 0;
						m_attackCurrentWave ++;
						if(m_attackCurrentWave >= m_attackWavesNumwavess)
						{
							SetState(SelectNextAttack());
						}
					}
				}
				else
				{
					transform.position += m_moveSideToSideDirection * lineSpeed * Time.deltaTime;
					float distControl =  - m_moveSideToSideDirection.x * lineSpeed * Time.deltaTime;
					float angle = (distControl / (radius*2*Mathf.PI))*(Mathf.PI * 2)*Mathf.Rad2Deg;
					transform.Rotate(Vector3.forward * angle);
				}
			}
		}

		/// <summary>
		/// Contact with a player kills them during the attacking, targeting, melee and resting
		/// states; in Stunned, Following and Damaged it only pushes them away at 2, 5 or 6 units of
		/// added speed.
		/// </summary>
		private void OnCollisionEnter(Collision collision)
		{
			bool hitPlayer = 
					m_state != State.Following && 
					m_state != State.Appearing &&
					m_state != State.Damaged && 
					m_state != State.Stunned &&
					m_state != State.Recovering &&
					m_state != State.Dying &&
	                m_state != State.ComeBack;

            if (collision.collider.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats player = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
                if (player.IsAlive())
                {
                    if (hitPlayer)
                    {
                        player.Hit(PlayerStats.KillCause.Attack);
                    }
                    else if (m_state == State.Stunned)
                    {
                        player.GetComponent<Rigidbody>().velocity += (player.transform.position - transform.position).normalized * 2;
                    }
                    else if (m_state == State.Following)
                    {
                        player.GetComponent<Rigidbody>().velocity += (player.transform.position - transform.position).normalized * 5;
                    }
                    else if (m_state == State.Damaged)
                    {
                        player.GetComponent<Rigidbody>().velocity += (player.transform.position - transform.position).normalized * 6;
                    }
                }
            }

            if (collision.collider.CompareTag("Wall") || collision.collider.CompareTag("Platform"))
            {
                // m_wallHits is reset on entering Damaged and Recovering, so the test below limits
                // the wall effect to the first impact after being hit.
                m_wallHits++;

                switch (m_state)
                {
                    case State.Dying:
                        DieAnimation();
                        break;


                    case State.Damaged:
                        if (m_wallHits < 2)
                        {
                            GetComponent<Rigidbody>().drag = 1;

                            //compute impact direction
                            m_explosionsReferenceDummy.transform.position = transform.position - collision.contacts[0].normal*radius*1.5f;
                            DestroyShield(collision.contacts[0].normal, m_explosionsReferenceDummy.transform);

                            m_hitWall.Execute();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called from the parallel step of the die action; it reports the kill to the base class
        /// and raises onBeaten.
        /// </summary>
        public void FinalDie()
        {
            base.Die(m_killer, -1, DieCause.Unknown);
            onBeaten.Dispatch();
        }

        /// <summary>
        /// Players striking the boss arrive here. Only Following and Stunned respond; other states
        /// ignore the hit apart from refreshing the anger level.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause) {
            float damagedRate = 0.2f;

            // The first hit deals 0.2, and each later non-fatal hit deals 0.8 / 3 ≈ 0.267.
            float hitAmount = (1-damagedRate)/ (m_hitsToDefeat-1);
			switch(m_state)
			{
				case State.Stunned:
					// With hitsToDefeat 4, the hit that lands while m_hits is already 3 starts
					// Dying instead of dealing damage.
					if(m_hits >= m_hitsToDefeat -1)
					{
						m_killer = player;
						SetState(State.Dying);
					}
					else
					{
                        Hit(hitAmount, player, DieCause.Unknown);
						ReactToHit(player);
					}
					break;
				case State.Following:
                    Hit(damagedRate, player, DieCause.Unknown);
					ReactToHit(player);
                    break;
            }
			
			// Runs after ReactToHit has raised m_hits, so the next attack uses the new level.
			UpdateAngryLevel();
		}

		/// <summary>
		/// On a wall impact while Dying, the square pieces break off with physics on. Each piece
		/// gets the boss velocity times 1.5 to 2 plus a random sideways part and a random spin of
		/// up to ±1200 about z, and then the body stops and loses its collider.
		/// </summary>
		void DieAnimation()
		{
			m_maxDieDelay.Abort();

			m_circleSquarePieces.ActivateRigidbodies(true);
			m_circleSquarePieces.ActivateColliders(true);

            
			Vector3 velocity = GetComponent<Rigidbody>().velocity;
			for(int i = 0; i < m_circleSquarePieces.numRows ; i ++)
			{
				for( int j = 0; j < m_circleSquarePieces.GetNumPieces(i); j ++)
				{
					Vector3 perpendicular = Vector3.Cross(velocity, Vector3.forward);
					Vector3 particleVelo = velocity * UnityEngine.Random.Range(1.5f, 2) + perpendicular * Random.Range(-1.0f, 1.0f);
					Rigidbody rigid =  m_circleSquarePieces.GetPiece(i,j).GetComponent<Rigidbody>();
					rigid.velocity = particleVelo;
					rigid.angularVelocity = Vector3.forward * UnityEngine.Random.Range(-1.0f, 1.0f) *1200;
				}
			}

			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Collider>().enabled = false;
		}

		/// <summary>
		/// Knocks the boss away from the player, pops the shield arcs facing the impact and enters
		/// Damaged. The first hit only vibrates the pad; later hits add the slow-motion reaction.
		/// </summary>
		void ReactToHit(PlayerStats player)
		{
			Vector3 reactDirection = (transform.position - player.transform.position).normalized;

			this.DestroyShield(reactDirection, transform);
			m_gamepadVibrateStrong.SetGamePadIndex(player.GetControllerIndex()-1);
			m_gamepadVibrateWeak.SetGamePadIndex(player.GetControllerIndex()-1);

			GetComponent<Rigidbody>().velocity = reactDirection * reactVelocityFactor;
			SetState(State.Damaged);
			m_hits ++;
			if(m_hits > 1)
			{
				m_hitReaction.Execute();
			}
			else
			{
				m_gamepadVibrateStrong.Execute();
				m_gamepadVibrateWeak.Execute();
			}
		}

		/// <summary>
		/// Turns the impact direction into an arc index. The angle of -impactDirection is measured
		/// counterclockwise from up, the ship's roll is removed and the result is wrapped into 0 to
		/// 360, then divided by 22.5. For example, a reversed direction pointing left with no roll
		/// gives 90°, which is arc 4. A neighbour arc is popped too.
		/// </summary>
		public void DestroyShield(Vector3 impactDirection, Transform reference)
		{
			float shipAngle = transform.rotation.eulerAngles.z;
			float segmentAplitude = 360f / m_shieldExplosionSegments;
			float angle = Mathf.Rad2Deg * (Mathf.Acos(Vector3.Dot(-impactDirection, Vector3.up)));
			if(-impactDirection.x>0)
			{
				angle = 360 - angle;
			}
			angle -= shipAngle;

			if(angle<0)
				angle += 360;
			else if(angle >360)
				angle -= 360;
			
			int shieldToPop = (int)(angle / segmentAplitude);
			// Needed because an angle of exactly 360 gives index 16.
			shieldToPop %= m_shieldExplosionSegments;


            if (!m_activatedExplosions[shieldToPop])
            {
                m_shieldExolodeActions[shieldToPop].reference = reference;
                m_shieldExplosions[shieldToPop].Execute();
            }
            
			// At index 0 the neighbour is index 15 (wrapped); for any other index it is the next
			// one up.
			int otherSideNudge = -1;
			if(segmentAplitude * shieldToPop > 0.5f)
			{
				otherSideNudge = 1; 
			}

			shieldToPop += otherSideNudge;
			shieldToPop += m_shieldExplosionSegments;

			shieldToPop %= m_shieldExplosionSegments;


            if (!m_activatedExplosions[shieldToPop])
            {
                m_shieldExolodeActions[shieldToPop].reference = reference;
                m_shieldExplosions[shieldToPop].Execute();
            }
		}

		/// <summary>
		/// Pops all 16 arcs away from one reference; used when entering Dying.
		/// </summary>
		public void DestroyShield(Transform reference)
		{
			for(int i = 0; i < m_shieldExplosionSegments; i ++)
			{
				m_shieldExolodeActions[i].reference = reference;
				m_shieldExplosions[i].Execute();
			}

		}



		/// <summary>
		/// Keeps the square pieces and shield, which exist only after ParallelLoad, the same color
		/// as the body.
		/// </summary>
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			if(m_circleSquarePieces != null)
			{
				m_circleSquarePieces.color = color;
			}
			if(m_circleShield != null)
			{
				m_circleShield.color = color;
			}
			c_circle.color = color;
		}

		/// <summary>
		/// Returns this instance to the boss pool, where Reset and OnSpawn prepare it again.
		/// </summary>
		public override void Remove()
		{
			base.Remove();
			InstancePoolManager<SwapperBoss>.Get().AddInstanceToPool(this);
		}
	}
}
