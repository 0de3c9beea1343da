/*
 * Abstract base for pooled enemies. It covers damage that adds up to a death, reporting each
 * death, per-attack combos, a timed injection that rides a player, a split-mesh explosion and a
 * spawn anticipation circle. HasSpawnedForEnemyManager supplies the managers. Init dereferences
 * m_gameManagersSet when defaultParent is unset, so in that case the managers must be set before
 * Start. Start runs Init, which runs Reset. Reset is also how a pooled instance is reused: it gets
 * a new uniqueID and any injection or explosion state is undone. The explosion, anticipation and
 * hide actions are built once and replayed on every life.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public abstract class Enemy : LemonObject {
		/// <summary>
		/// One value per spawnable kind. GetEnemyPool maps each to its pool. Count stays last,
		/// gives the number of kinds and sizes the combo table.
		/// </summary>
		public enum Type{
			Missle,
			Ghost,
			Swapper,
			Stomper,
			ShotgunMine,
			Ninja,
			SuperBomb,
			Javelin,
			Shooter,
			TargetSurround,
			MinigunSquared,
			Stretcher,
			Beamer,
			Jail,
			Targeter,
			SeekingMine,
			Flocker,
			PiercingArrows,
			Gridder,
			BubbleCell,
			MiniArrow,
			CeilingBall,
			// Bosses
			SwapperBoss,
			SuddenBombBoss,
			FollowerTrailBoss,
			BomberBoss,
			HangingBoss,
			DasherBoss,
			TierBoss,
			DashKnotBoss,
			BombermanBoss,
			BarsBoss,
			BounceJumper,
			PlatformTrap,
			Rotor,
			HookingClaw,
			// Trial Enemies
			TrialTarget,
			StandStillTarget,
			// SubEnemies
			SegmentMine,
			SUB_BomberBossBullet,
			SUB_BomberBossBomb,
			Count
		};

		/// <summary>
		/// Reason handed to Die. The injection path reports PlayerAttack and KillEnemy reports
		/// Unknown.
		/// </summary>
		public enum DieCause
		{
			Unknown,
			PlayerAttack,
			PlayerBullet,
			SuperBomb,
			Count
		}

		/// <summary>
		/// Shared by all enemies: onEnemyDamaged fires on every Hit, onEnemyDie on every Die, and
		/// onEnemyKilled only on a Die that names a player.
		/// </summary>
		public static Event onEnemyKilled = new Event();
		public static Event onEnemyDie = new Event();
		public static Event onEnemyDamaged = new Event();

		/// <summary>
		/// Delay, duration and ease of the pieces' scale animation. They are read only when
		/// InternalExplosionInit builds the action, so a subclass must set them before calling
		/// InitEnemyExplosion.
		/// </summary>
		protected float m_explosionScaleMinDelay;
		protected float m_explosionScaleMaxDelay;
		protected float m_explosionScaleMinTime = 0.5f;
		protected float m_explosionScaleMaxTime = 0.6f;
		protected Ease m_explosionScaleEase = Ease.InCubic;

		/// <summary>
		/// Per enemy class, maps an attack id to a counter. The first kill under that attack stores
		/// 0 and each later kill adds one. The table is created by the first Start and emptied by
		/// ResetCombos.
		/// </summary>
		static Dictionary<System.Type,Dictionary<int,int>> m_comboCounter=null;

		public bool shouldAutoExplodeIfAlone = false;

		/// <summary>
		/// Created lazily by Start or RemoveAction, so both share one instance; it is also the
		/// final step of m_hideAction.
		/// </summary>
		protected Action m_removeAction;
		
		public Transform defaultParent;
		/// <summary>
		/// When set, damage and deaths skip the manager's counters and GameStats. Reset clears it,
		/// but Init keeps the value across that Reset.
		/// </summary>
		public bool extraEnemy=false;
		protected ActionList m_hideAction = new ActionList();
		/// <summary>
		/// Seconds left in the current injection; only counts down while m_injectionTarget is set.
		/// </summary>
		float m_injectionTimer;
		/// <summary>
		/// The player being ridden, plus the parent, collider and kinematic states StartInjection
		/// saves for RestoreAfterInjection.
		/// </summary>
		private PlayerStats m_injectionTarget;
		private Transform m_previousParent;
		private bool m_previousColliderState;
		private bool m_previousKinematicState;
		protected bool m_fronzen=true;
		/// <summary>
		/// Damage summed since the last Reset or Die; reaching 1 kills.
		/// </summary>
		private float m_damageAdded=0f;
		protected float m_anticipationDuration = 0.9f;
		
		private MeshSplitter m_enemyExplosionTriangles;
		private ActionList m_enemyExplosionAction;
		private ChunksExplodeOriginAction m_chunksExplodeAction;

		private ActionParallelList m_anticipationAction;
		private Circle m_anticipationCircle;
		
		/// <summary>
		/// Taken from the static counter on every Reset, so a reused instance gets a new id each
		/// life. KillEnemy and RemoveEnemy compare against it to skip an instance that has been
		/// recycled.
		/// </summary>
		public int uniqueID=-1;
		static int currentID=0;

		public bool initialized = false;

		public float timeAlive = 0f;

		protected GameManagersSet m_gameManagersSet;
		protected EnemyManager m_enemyManager;
		public ReplayableEnemy replayableEnemy;
		/// <summary>
		/// Set only after the anticipation sequence is built; HasSpawnedForEnemyManager retargets
		/// it to the manager's transform.
		/// </summary>
		SetParentAction m_setAnticipationCircleParent;

		/// <summary>
		/// Chooses which palette colour HasSpawnedForEnemyManager applies.
		/// </summary>
		protected enum DefaultColor {
			Enemy,
			Attack,
			Special
		};
		protected DefaultColor m_defaultColor = DefaultColor.Enemy;
		/// <summary>
		/// Built in Init; run by Die when a player kill leaves the manager with everything killed.
		/// </summary>
		ActionParallelList m_lastEnemySlowmo;

		public Vector3 dieImpact;
		public Vector3 dieImpactOrigin;
		public float dieImpactPower;

		/// <summary>
		/// Appended as the last step of the anticipation sequence.
		/// </summary>
		protected abstract Action GetAppearSoundAction();

		/// <summary>
		/// Unity runs Start once per component, so the hide sequence (SetupHideAction, then
		/// removal) is assembled once even though the instance is reset and reused.
		/// </summary>
		private void Start()
		{
			Init();

			if( m_removeAction == null ) {
				m_removeAction = new RemoveEnemy(this);
			}

			m_hideAction.name = name + " hide action";			
			m_hideAction.Add(SetupHideAction());
			m_hideAction.Add(m_removeAction);

			if (m_comboCounter==null)
			{
				m_comboCounter = new Dictionary<System.Type,Dictionary<int,int>>((int)Type.Count);
			}
		}
	
		public virtual void Init(){
			// If the enemy has no parent, set Scenario Area as parent.
			if (defaultParent == null) {
				defaultParent = m_gameManagersSet.scenarioArea.transform;
			}

			// Reset clears extraEnemy, so the value set before Init is saved and restored.
			var extra = extraEnemy;
			Reset();
			extraEnemy = extra;
			// Set after Reset, so the very first Reset does not read the palette.
			initialized = true;
			
			if( TestSettings.Get().allowChangePaletteOnGame ) {
				RegisterToPalleteChange();
			}

			// Pairs SetMinTimeAction with FinishMinTimeAction 0.2 s later, both on the enemy
			// manager.
			m_lastEnemySlowmo = new ActionParallelList();
			m_lastEnemySlowmo.Add(new SetMinTimeAction(m_enemyManager, 0.2f));
			m_lastEnemySlowmo.AddWithDelay(new FinishMinTimeAction(m_enemyManager), 0.2f);
		}

		/// <summary>
		/// Returns an instance to a fresh state. It gets a new id and zero time and damage, and it
		/// goes back under defaultParent unless a replay drives it. Mesh pieces are rebuilt and
		/// hidden, and any running hide, explosion or injection is stopped or undone.
		/// </summary>
		public virtual void Reset()
		{
			uniqueID = currentID++;
			timeAlive = 0f;
			m_fronzen = false;
			extraEnemy = false;
			dieImpact = Vector3.zero;
			dieImpactOrigin = Vector3.zero;
			dieImpactPower = 0;
			if ( replayableEnemy == null || !replayableEnemy.IsReplaying() )  {
				transform.parent = defaultParent;
			}
			m_damageAdded = 0;
			if ( m_enemyExplosionTriangles != null ) {
				m_enemyExplosionTriangles.Reconstruct();
			}
			m_hideAction.Stop();
			
			// Undoes injection so an instance recycled mid-injection gets its parent, collider and
			// kinematic flag back.
			if ( m_injectionTarget != null ) {
				m_injectionTarget = null;
				RestoreAfterInjection();
			}

			if (m_enemyExplosionAction != null) {
				m_enemyExplosionAction.Stop();
			}
			
			if( m_enemyExplosionTriangles != null )
				m_enemyExplosionTriangles.parent.SetActive(false);

			if( initialized ) {
				color = m_enemyManager.palette.enemy;
			}
		}

		protected float m_explosionTimeForDeath = 0;

		/// <summary>
		/// Empties every per-type counter; caller is not read, and nothing happens before any enemy
		/// has run Start.
		/// </summary>
		public static void ResetCombos(Event caller)
		{
			if (m_comboCounter!=null)
			{
				m_comboCounter.Clear();
			}
		}

		public virtual void Freeze()
		{
			m_fronzen = true;
		}

		/// <summary>
		/// For the subclass to call each frame: it advances timeAlive and drives the injection
		/// countdown.
		/// </summary>
		public void BasicUpdate() {
			BasicUpdate(Time.deltaTime);
		}
		
		public void BasicUpdate(float myDeltaTime) {
			timeAlive += myDeltaTime;
			
			if( m_injectionTarget != null ) {
				// A deactivated enemy drops its target without restoring parent or collider state.
				if( !gameObject.activeInHierarchy ) {
					m_injectionTarget = null;
					return;
				}
				// Skip updating injection when it's a replaying enemy
				if ( replayableEnemy != null && replayableEnemy.IsReplaying() ) return;

				// A dead or attacking player ends the injection: the enemy is released and dies
				// with attack id -1, which skips the combo update.
				if( !m_injectionTarget.IsAlive() || m_injectionTarget.c_attackCircle.IsAttacking()) {
					// Saved first because RestoreAfterInjection clears m_injectionTarget.
					var injectedPlayer = m_injectionTarget;
					RestoreAfterInjection();
					Die(injectedPlayer, -1, DieCause.PlayerAttack); // can do this because it will auto-remove at the end of injection, it should destroy itself too
					return;
				}
				m_injectionTimer -= myDeltaTime;
				// Example: injectionTime 1.5 at 0.5 s per frame reaches 0 on the third frame. The
				// player is then hit and passed to OnInjectionEnd, using the reference saved
				// before the restore cleared it.
				if( m_injectionTimer <= 0 && !m_injectionTarget.c_attackCircle.IsAttacking() ) {
					var originalTarget = m_injectionTarget;
					RestoreAfterInjection();
					originalTarget.Hit(PlayerStats.KillCause.Enemy);
					OnInjectionEnd(originalTarget);
					return;
				}
			}
		}

		protected void InitEnemyExplosion(int tesselationLevel) {
			InitEnemyExplosion(gameObject,tesselationLevel,false);
		}
		
		protected void InitEnemyExplosionVoronoi(int numPieces, int relaxIterations, VoronoiSplitter.PointsComposition pointsComposition, bool addcollision)
		{
			InitEnemyExplosionVoronoi(gameObject,numPieces,relaxIterations,pointsComposition,addcollision);
		}

		/// <summary>
		/// Splits targetGameObject into Voronoi pieces once. addcollision only changes the final
		/// argument passed to the splitter's Init.
		/// </summary>
		protected void InitEnemyExplosionVoronoi(GameObject targetGameObject,int numPieces, int relaxIterations, VoronoiSplitter.PointsComposition pointsComposition, bool addcollision)
		{
			// A second call logs this but still adds another splitter and replaces the stored one.
			if ( m_enemyExplosionTriangles != null ) {
				Debug.LogError("InitEnemyExplosion called twice!");
			}

			VoronoiSplitter newTriangles = targetGameObject.AddComponent<VoronoiSplitter>();
			
			if ( addcollision )
			{
				newTriangles.Init(targetGameObject,numPieces,relaxIterations,pointsComposition, 6);
			}
			else
			{
				newTriangles.Init(targetGameObject,numPieces,relaxIterations,pointsComposition,2);
			}
			
			m_enemyExplosionTriangles = newTriangles;
			InternalExplosionInit(targetGameObject);
		}

		/// <summary>
		/// Same as the Voronoi variant, but with a TriangleSplitter at the given tesselation level.
		/// </summary>
		protected void InitEnemyExplosion(GameObject targetGameObject,int tesselationLevel, bool addcollision) {
			if ( m_enemyExplosionTriangles != null ) {
				Debug.LogError("InitEnemyExplosion called twice!");
			}

			TriangleSplitter newTriangles = targetGameObject.AddComponent<TriangleSplitter>();
			
			if ( addcollision )
			{
				newTriangles.Init(targetGameObject,tesselationLevel, 6);
			}
			else
			{
				newTriangles.Init(targetGameObject,tesselationLevel,2);
			}

			m_enemyExplosionTriangles = newTriangles;
			InternalExplosionInit(targetGameObject);
		}

		/// <summary>
		/// Builds the reusable explosion. The pieces are shown while the chunk burst and the scale
		/// animation run in parallel, then hidden again.
		/// </summary>
		void InternalExplosionInit(GameObject targetGameObject)
		{
			m_enemyExplosionTriangles.parent.transform.parent = targetGameObject.transform;

			m_chunksExplodeAction = new ChunksExplodeOriginAction(m_enemyExplosionTriangles, Vector3.zero, 0);
			m_chunksExplodeAction.randomSizes = true;

			ActionParallelList explosionAction = new ActionParallelList();
			explosionAction.Add(m_chunksExplodeAction);
			var explosionScaleInterpolation = m_enemyExplosionTriangles.GenerateScaleInterpolation(new Vector3(0.1f,0.1f,1f), m_explosionScaleMinDelay, m_explosionScaleMaxDelay, m_explosionScaleMinTime, m_explosionScaleMaxTime, m_explosionScaleEase);
			// The scale animation starts 0.01 s after the burst begins and overlaps it.
			explosionAction.AddWithDelay(explosionScaleInterpolation,0.01f);

			m_enemyExplosionAction = new ActionList();
			ActionParallelList early = new ActionParallelList();
			early.Add(new ActivateGameObject(m_enemyExplosionTriangles.parent, true));
			early.Add(explosionAction);
			m_enemyExplosionAction.Add(early);
			m_enemyExplosionAction.Add(new ActivateGameObject(m_enemyExplosionTriangles.parent, false));
			// Pieces stay hidden until the explosion's first step activates them.
			m_enemyExplosionTriangles.parent.SetActive(false); //disable black pieces since we haven't died
		}

		/// <summary>
		/// Both overloads re-aim the one shared chunk action and return the same list, so each call
		/// changes the action an earlier call returned.
		/// </summary>
		protected Action EnemyExplosionAction(Vector3 origin, float power, Vector3 extraVelocity)
		{
			m_chunksExplodeAction.Set(origin,power,extraVelocity);
			return m_enemyExplosionAction;
		}

		protected Action EnemyExplosionAction(Vector3 origin, float power)
		{
			m_chunksExplodeAction.Set(origin,power);
			return m_enemyExplosionAction;
		}

		public virtual bool OnSpawn(float spawnedWithDelay) {
			return true;
		}

		/// <summary>
		/// Stores the managers, registers with the enemy manager and applies the palette colour
		/// chosen by m_defaultColor.
		/// </summary>
		public void HasSpawnedForEnemyManager(EnemyManager enemyManager, GameManagersSet gameManagersSet)
		{
			m_gameManagersSet = gameManagersSet;
			m_enemyManager = enemyManager;

			// When the anticipation sequence already exists, its circle is parented to the
			// manager's transform instead of the scenario area.
			if( m_setAnticipationCircleParent != null ) {
				m_setAnticipationCircleParent.Set(m_enemyManager.transform);
			}
			m_enemyManager.NotifyEnemyCreated(this);

			switch( m_defaultColor ) {
			case DefaultColor.Enemy: {
					color = m_enemyManager.palette.enemy;
				}
				break;
			case DefaultColor.Attack: {
					color = m_enemyManager.palette.attack;
				}
				break;
			case DefaultColor.Special: {
					color = m_enemyManager.palette.special;
				}
				break;
			}
		}

		public void HasSpawnedForEnemyManager(GameManagersSet gameManagersSet)
		{
			HasSpawnedForEnemyManager(gameManagersSet.enemyManager, gameManagersSet);
		}

		/// <summary>
		/// Returns the list Start built: the hide motion followed by removal.
		/// </summary>
		public override Action Hide()
		{
			return m_hideAction;
		}
		
		public Action RemoveAction()
		{
			if( m_removeAction == null ) {
				m_removeAction = new RemoveEnemy(this);
			}
			return m_removeAction;
		}

		protected virtual Action SetupHideAction()
		{
			// Default hide: a 0.5 s hinge rotation toward Vector3.down.
			return new RotationInterpolationHingeVector(transform, Vector3.down, 0.5f, Ease.InOutSin);
		}

		/// <summary>
		/// With the default 0.9 s duration, the circle first follows the enemy. It scales 2.5 to 1
		/// over 0.63 s, fades in over 0.18 s and holds until 0.72 s. It then shrinks to 0 over 0.18
		/// s, is unparented and plays the appear sound.
		/// </summary>
		void SetupAnticipationAction()
		{
			m_anticipationCircle = Circle.GenerateGameObject();
			m_anticipationCircle.name = "anticipation circle";
			m_anticipationCircle.inRadius = 0f;
			m_anticipationCircle.outRadius = 0.07f;
			m_anticipationCircle.Init();
			m_anticipationCircle.transform.localScale = Vector3.zero;
			// 65% of the way from the enemy colour to the background colour; SetColor recomputes
			// the same mix.
			var color = Color.Lerp(StyleManager.Get().GetEnemyColour(),StyleManager.Get().GetBackgroundColour(),0.65f);

			m_anticipationCircle.color = color;
			m_anticipationCircle.material.shader = ShaderUtils.transparentDiffuse;

			var followAction = new CopyPositionAction(m_anticipationCircle.transform,transform,false);
			// Keeps the circle 0.01 units from the enemy along z.
			followAction.offset = Vector3.forward*0.01f;

			ActionParallelList anticipationStep = new ActionParallelList();
			anticipationStep.Add(followAction);
			anticipationStep.Add(new ScaleInterpolation(m_anticipationCircle.transform,
			                                            Vector3.one*2.5f,
			                                            Vector3.one,
			                                            m_anticipationDuration*0.7f,Ease.OutBack));
			anticipationStep.Add(new ColorAlphaObjectInterpolation(m_anticipationCircle,
			                                                       0,1,
			                                                       m_anticipationDuration*0.2f, Ease.InQuad));

			anticipationStep.Add(new WaitAction(m_anticipationDuration*0.8f));

			m_setAnticipationCircleParent = new SetParentAction(m_anticipationCircle.transform, Game.Get().GetScenarioArea().transform);
			anticipationStep.Add(m_setAnticipationCircleParent);

			ActionList anticipationAction = new ActionList();
			anticipationAction.Add(anticipationStep);
			anticipationAction.Add(new ScaleInterpolation(m_anticipationCircle.transform,
			                                              Vector3.one,
			                                              Vector3.zero,
			                                              m_anticipationDuration*0.2f, Ease.InBackLight));

			anticipationAction.Add(new SetParentAction(m_anticipationCircle.transform, null));
			anticipationAction.Add(GetAppearSoundAction());

			// The sequence runs beside a wait of the full m_anticipationDuration.
			m_anticipationAction = new ActionParallelList();
			m_anticipationAction.Add(new ExecuteAction(anticipationAction));
			m_anticipationAction.Add(new WaitAction(m_anticipationDuration));
		}

		/// <summary>
		/// Builds the anticipation sequence on first use and returns the same instance afterwards.
		/// </summary>
		protected Action GetAnticipationAction()
		{
			if( m_anticipationAction == null ) {
				SetupAnticipationAction();
			}
			return m_anticipationAction;
		}

		/// <summary>
		/// Returns null outside InGame or when no player qualifies. A player is skipped if dead, or
		/// if frozen unless it is being replayed. Distances are compared squared.
		/// </summary>
		public PlayerStats FindClosestPlayer()
		{
			if( Game.Get().GetState() != Game.State.InGame ) return null;
			float minDist = float.PositiveInfinity;
			PlayerStats target = null;
			var players = m_gameManagersSet.playerManager.activePlayers;
			for( int i=0; i<players.Count; i++ ) {
				PlayerStats player = players[i];
				if( !player.IsAlive() || (player.IsFrozen() && (player.c_replayablePlayer == null || !player.c_replayablePlayer.IsReplaying()))) continue;
				float dist = (transform.position - player.transform.position).sqrMagnitude;
				if(  dist < minDist ) {
					// 100 is a squared distance, so with that setting players beyond 10 units are
					// ignored.
					if(TestSettings.Get().trailerStageHowTo && dist > 100)
						continue;
					target = player;
					minDist = dist;
				}
			}
			return target;
		}
		
		/// <summary>
		/// Measures only the absolute difference on one axis. It skips dead players but, unlike
		/// FindClosestPlayer, does not skip frozen ones.
		/// </summary>
		protected PlayerStats FindClosestPlayerOnAxis(Axis axis)
		{
			if( Game.Get().GetState() != Game.State.InGame ) return null;
			float minDist = float.PositiveInfinity;
			PlayerStats target = null;
			var players = m_gameManagersSet.playerManager.activePlayers;
			foreach( PlayerStats player in players ) {
				if( !player.IsAlive() ) continue;

				float dist = 0;
				switch( axis ) {
				case Axis.X: dist = Mathf.Abs(transform.position.x - player.transform.position.x); break;
				case Axis.Y: dist = Mathf.Abs(transform.position.y - player.transform.position.y); break;
				case Axis.Z: dist = Mathf.Abs(transform.position.z - player.transform.position.z); break;
				}
				if(  dist < minDist ) {
					target = player;
					minDist = dist;
				}
			}
			return target;
		}

		/// <summary>
		/// Rides the player: the enemy is parented to the player and its collider is disabled.
		/// BasicUpdate then counts injectionTime down.
		/// </summary>
		protected void StartInjection(PlayerStats targetPlayer, float injectionTime)
		{
			m_injectionTarget = targetPlayer;
			m_injectionTimer = injectionTime;

			var rigidbody = GetComponent<Rigidbody>();
			if( rigidbody != null ) {
				m_previousKinematicState = GetComponent<Rigidbody>().isKinematic; // Force to kinematic to prevent collisions when parenting.
				rigidbody.isKinematic = true;
			}
			
			m_previousParent = transform.parent;
			transform.parent = m_injectionTarget.transform;
			
			// Requires a Collider component; its previous enabled state is saved for
			// RestoreAfterInjection.
			m_previousColliderState = GetComponent<Collider>().enabled;
			GetComponent<Collider>().enabled = false;
		}

		/// <summary>
		/// Puts back the kinematic flag, parent and collider state from StartInjection and clears
		/// the target.
		/// </summary>
		void RestoreAfterInjection()
		{
			var rigidbody = GetComponent<Rigidbody>();
			if( rigidbody != null ) {
				rigidbody.isKinematic = m_previousKinematicState;
			}
			transform.parent = m_previousParent;
			GetComponent<Collider>().enabled = m_previousColliderState;
			m_injectionTarget = null;
		}

		/// <summary>
		/// Called only from BasicUpdate after an injection runs out, once the player has already
		/// been hit.
		/// </summary>
		protected virtual void OnInjectionEnd(PlayerStats playerKilled)
		{

		}

		/// <summary>
		/// Example: hits of 0.4 leave 0.4 and then 0.8, each reported to the manager; the third
		/// gives 1.2 and calls Die.
		/// </summary>
		public virtual void Hit(float damage, PlayerStats player, DieCause dieCause) {
			DebugTools.Assert(damage<1f,"Hit damage have to be minor than 1.0");

			m_damageAdded += damage;
			// An extraEnemy still sums damage but never dies or reports from Hit.
			if( !extraEnemy )
			{
				// Approximately lets sums such as ten 0.1 steps, which fall just short of 1 in
				// float, count as 1.
				if( m_damageAdded > 1f || Mathf.Approximately(m_damageAdded, 1f) ) {
					// Uses the player's current attack id for the combo, so player must not be
					// null here.
					Die(player,player.c_attackCircle.attackId, dieCause);
				} else {
					// Damage reported here is removed again by Die through RemoveDamageEnemy.
					m_enemyManager.AddDamageEnemy(damage);
				}
			}

			onEnemyDamaged.Dispatch();
		}

		/// <summary>
		/// Uses the runtime class as key, so each subclass keeps its own counters; it expects the
		/// table already created by Start.
		/// </summary>
		public void UpdateCombo(int attackId)
		{
			var type = GetType();
			Dictionary<int,int> enemyCounter;

			if (!m_comboCounter.ContainsKey(type))
			{
				enemyCounter = new Dictionary<int,int>(32);
				m_comboCounter.Add(type,enemyCounter);
			}
			else
			{
				enemyCounter = m_comboCounter[type];
			}

			var combo = 0;

			if ( !enemyCounter.ContainsKey(attackId) )	{
				enemyCounter.Add(attackId,combo);
			}	else {
				// Post-increment: combo receives the value before the increase.
				combo = enemyCounter[attackId]++;
			}
		}
		
		public virtual void Die(PlayerStats player, int attackId, DieCause dieCause) {
			if( !extraEnemy ) {
				// Takes back the partial damage Hit reported, then counts one kill.
				m_enemyManager.RemoveDamageEnemy(m_damageAdded);
				m_enemyManager.AddKilledEnemy();
			}

			if (attackId!=-1)
			{
				UpdateCombo(attackId);
			}

			m_damageAdded = 0;
			onEnemyDie.Dispatch();

			if( player != null ) {
				onEnemyKilled.Dispatch();
			}
			
			if( !extraEnemy ) {
				int playerIndex = player!=null?player.GetPlayerIndex():-1;
				GameStats.OnEnemyDie(playerIndex);
			}

			if( replayableEnemy != null ) {
				replayableEnemy.RegisterDie(player);
			}

			// Only a player's kill that leaves nothing alive triggers the slow-motion.
			if( player != null && m_enemyManager.KilledAll() ) {
				m_lastEnemySlowmo.Execute();
			}
		}

		public override void SetColor(Color color) {
			base.SetColor(color);
			if ( m_anticipationCircle != null ) {
				// The circle's colour comes from StyleManager, not from the colour passed in.
				var c = Color.Lerp(StyleManager.Get().GetEnemyColour(), StyleManager.Get().GetBackgroundColour(), 0.65f);
				m_anticipationCircle.color = c;
			}
			
			if ( m_enemyExplosionTriangles != null ) {
				m_enemyExplosionTriangles.color = color;
			}
		}

		public virtual void Remove() {
			m_enemyManager.NotifyEnemyRemoved(this);
		}

		/// <summary>
		/// Adds each explosion piece's renderer to the shared swap list; only pieces that exist at
		/// call time are added.
		/// </summary>
		public virtual void RegisterToPalleteChange() {
			if( m_enemyExplosionTriangles != null ) {
				for( int i=0; i<m_enemyExplosionTriangles.numPieces; i++ ) {
					EnemyManager.enemiesSwapperBunch.Add(m_enemyExplosionTriangles.pieces[i].GetComponent<Renderer>());
				}
			}
		}

		/// <summary>
		/// 0.5 once the enemy has lived more than 2 seconds, else 0.
		/// </summary>
		public virtual float GetAwesomeScore() {
			if( timeAlive > 2 ) return 0.5f;
			return 0;
		}

		/// <summary>
		/// Every Type value has a case except Count, which, like any value outside the enum,
		/// returns null. A new Type needs a case here.
		/// </summary>
		public static InstancePoolManagerBase GetEnemyPool(Enemy.Type enemyType)
    	{
        	switch (enemyType)
        	{
            	case Enemy.Type.Missle: return InstancePoolManager<Missile>.Get();
            	case Enemy.Type.Ghost: return InstancePoolManager<Ghost>.Get();
            	case Enemy.Type.Swapper: return InstancePoolManager<Swapper>.Get();
            	case Enemy.Type.Rotor: return InstancePoolManager<Rotor>.Get();
            	case Enemy.Type.BounceJumper: return InstancePoolManager<BounceJumper>.Get();
            	case Enemy.Type.PlatformTrap: return InstancePoolManager<PlatformTrap>.Get();
            	case Enemy.Type.Stomper: return InstancePoolManager<Stomper>.Get();
            	case Enemy.Type.ShotgunMine: return InstancePoolManager<ShotgunMine>.Get();
            	case Enemy.Type.Ninja: return InstancePoolManager<Ninja>.Get();
            	case Enemy.Type.SuperBomb: return InstancePoolManager<SuperBomb>.Get();
            	case Enemy.Type.Javelin: return InstancePoolManager<Javelin>.Get();
            	case Enemy.Type.Shooter: return InstancePoolManager<Shooter>.Get();
            	case Enemy.Type.TargetSurround: return InstancePoolManager<TargetSurround>.Get();
            	case Enemy.Type.SegmentMine: return InstancePoolManager<SegmentMine>.Get();
            	case Enemy.Type.MinigunSquared: return InstancePoolManager<MinigunSquared>.Get();
            	case Enemy.Type.Stretcher: return InstancePoolManager<Stretcher>.Get();
            	case Enemy.Type.Beamer: return InstancePoolManager<Beamer>.Get();
            	case Enemy.Type.Jail: return InstancePoolManager<Jail>.Get();
            	case Enemy.Type.Targeter: return InstancePoolManager<Targeter>.Get();
            	case Enemy.Type.SeekingMine: return InstancePoolManager<SeekingMine>.Get();
            	case Enemy.Type.Flocker: return InstancePoolManager<Flocker>.Get();
            	case Enemy.Type.PiercingArrows: return InstancePoolManager<PiercingArrows>.Get();
            	case Enemy.Type.Gridder: return InstancePoolManager<Gridder>.Get();
            	case Enemy.Type.BubbleCell: return InstancePoolManager<BubbleCell>.Get();
            	case Enemy.Type.MiniArrow: return InstancePoolManager<MiniArrow>.Get();
            	case Enemy.Type.CeilingBall: return InstancePoolManager<CeilingBall>.Get();
            	case Enemy.Type.HookingClaw: return InstancePoolManager<HookingClaw>.Get();
            	case Enemy.Type.SwapperBoss: return InstancePoolManager<SwapperBoss>.Get();
            	case Enemy.Type.SuddenBombBoss: return InstancePoolManager<SuddenBombBoss>.Get();
            	case Enemy.Type.FollowerTrailBoss: return InstancePoolManager<FollowerTrailBoss>.Get();
            	case Enemy.Type.BomberBoss: return InstancePoolManager<BomberBoss>.Get();
            	case Enemy.Type.HangingBoss: return InstancePoolManager<HangingBoss>.Get();
            	case Enemy.Type.DasherBoss: return InstancePoolManager<DasherBoss>.Get();
            	case Enemy.Type.TierBoss: return InstancePoolManager<TierBoss>.Get();
            	case Enemy.Type.DashKnotBoss: return InstancePoolManager<DashKnotBoss>.Get();
            	case Enemy.Type.BombermanBoss: return InstancePoolManager<BombermanBoss>.Get();
            	case Enemy.Type.BarsBoss: return InstancePoolManager<BarsBoss>.Get();
            	case Enemy.Type.TrialTarget: return InstancePoolManager<TrialTarget>.Get();
            	case Enemy.Type.StandStillTarget: return InstancePoolManager<StandStillTarget>.Get();
            	case Enemy.Type.SUB_BomberBossBomb: return InstancePoolManager<BomberBossBomb>.Get();
            	case Enemy.Type.SUB_BomberBossBullet: return InstancePoolManager<BomberBossBullet>.Get();
        	}

        	return null;
    	}

   		/// <summary>
   		/// Returns null when the type has no pool.
   		/// </summary>
   		public static GameObject GetInstanceFromPool(Enemy.Type enemyType) {
        	InstancePoolManagerBase enemyPool= GetEnemyPool(enemyType);
        	if (enemyPool==null) {
            	return null;
        	}

        	return enemyPool.GetInstanceObject();
    	}
	}
}
