/*
 * Runs a boss enemy that sits beyond the right edge of the play area. It fires bullet formations
 * and thrown bombs, and loses layers of shield each time BombHit reports a hit. Init builds every
 * visual and physical piece once, and Reset restores them so a pooled instance can fight again.
 * DoUpdate drives a small state machine whose transitions mostly wait for m_actionAnimation to
 * finish. While outer rings remain, BombHit breaks one and pulls the boss closer. At the last hit
 * point it opens the main shield, which is the only state in which Die succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	/// <summary>
	/// Hit points count down from m_maxHitPoints. Each value above 1 has one intact outer ring left
	/// to break, and the value 1 leaves only the main shield, which must be opened before the boss
	/// can be killed.
	/// </summary>
	public class BomberBoss : EnemyBoss {

		/// <summary>
		/// Init starts an appear animation on the next DoUpdate. Appearing, OutterShieldBreaking,
		/// BrokenShield and Dying wait for m_actionAnimation to end. Bombing runs the attack loop.
		/// </summary>
		enum eState
		{
			Init,
			Bombing,
			Appearing,
			OutterShieldBreaking,
			BrokenShield,
			Dying,
		}

		int m_currentHitPoints;
		/// <summary>
		/// Three hit points give m_maxHitPoints-1 = 2 outer rings plus the main shield. The ring
		/// arrays in Init and Reset, and the ring index in BombHit, are all derived from this
		/// value.
		/// </summary>
		int m_maxHitPoints = 3;

		/// <summary>
		/// Outer radius of the main shield ring. The background disc and the shield's inner edge
		/// sit at m_size - m_shieldThickness = 14, and the outer rings start just beyond 15.
		/// </summary>
		float m_size = 15;
		public Circle c_circle;

		eState m_state;
		/// <summary>
		/// Seconds since the last bomb while bombing. ProcessBombing adds frame time, and
		/// SpawnBomb, BombHit and the exit from BrokenShield zero it.
		/// </summary>
		float m_timer;

		Circle m_circleShield;
		TriangleSplitter m_circleShieldSplitter;
		Circle[] m_outterShields;
		TriangleSplitter[] m_outterShieldSplitters;
		TriangleSplitter[] m_innerCircleSplitters;
		
		CirclePieced m_innerCirclePieced;

		Circle m_breakableShield;
		public CirclePieced m_shieldPieced;
		/// <summary>
		/// One ShatterOnCollision per shield piece rigidbody, filled in Init and toggled together
		/// in Reset, BombHit and DoDieAnimation.
		/// </summary>
		List<ShatterOnCollision> m_shatterOnCollisionShield;
		BomberBossShieldKillPlayer m_shieldKillPlayer;

		/// <summary>
		/// Single sequence shared by the appear, shield-break and death animations. Each new
		/// animation stops and clears it first, and DoUpdate polls isActive to leave the waiting
		/// states.
		/// </summary>
		ActionList m_actionAnimation = new ActionList();

		lemon.flat.Shape m_fakeWall;
		MeshSplitter m_breakableWall;
		float m_bombForce = 7;

		/// <summary>
		/// Static, so it is shared by every instance. It is dispatched from ActuallyDie once the
		/// boss is really dead.
		/// </summary>
		public static lemon.Event onBeaten = new lemon.Event();


		/// <summary>
		/// Built once in InitBreakableWall and replayed by both appear animations to shatter the
		/// wall in front of the boss.
		/// </summary>
		ActionList m_breakWall;

		/// <summary>
		/// Ring geometry: each outer ring is 0.5 thick, with a 0.1 gap before it.
		/// </summary>
		float m_outterShieldsThickness = .5f;
		float m_outterShieldsSpacing = .1f;

		int m_innerCircleNumRings = 20;

		/// <summary>
		/// In degrees. The main shield's space, the breakable arc, the cut range of the pieced
		/// shield and the kill trigger all use this 25.
		/// </summary>
		float m_shieldAngle = 25;
		float m_shieldThickness = 1;

		float m_bulletInitSpeed = 10;

		// Sets up all components. Assumes InstantiateAllObjects has been called, so all child gameObjects exist
		public override void Init() {
			// Init BG circle
			c_circle.numSegments = 128;
			// Requires c_circle to be assigned. Builds, in order, the background disc, the sliced
			// inner circle, the outer rings, the main shield, the breakable arc, the shield pieces
			// and the breakable wall, then calls base.Init. Every splitter's fragment parent
			// starts inactive and is only switched on by a break animation.
			c_circle.inRadius = 0;
			// 15 - 1 = 14, so the disc ends exactly where the main shield ring begins.
			c_circle.outRadius = m_size - m_shieldThickness;
			c_circle.space = 0;
			c_circle.THISISFUCKINGJOSE2 = true;
			c_circle.Init();

			// Init the inner pieced circle into a pizza
			GameObject go = new GameObject();
			Destroy(go.GetComponent<Collider>());
			m_innerCirclePieced = go.AddComponent<CirclePieced>();
			m_innerCirclePieced.name = "BomberBossInnerCirclePieced";
			m_innerCirclePieced.transform.parent = transform;

			// floor(128 * .7) = 89 segments.
			m_innerCirclePieced.numSegments = Mathf.FloorToInt(c_circle.numSegments*.7f);
			m_innerCirclePieced.inRadius = c_circle.inRadius;
			m_innerCirclePieced.outRadius = c_circle.outRadius;
			m_innerCirclePieced.space = c_circle.space;
			// The pieced circle is split into 20 rings, and each ring gets its own
			// TriangleSplitter below.
			m_innerCirclePieced.Init(m_innerCircleNumRings);            
            m_innerCirclePieced.color = StyleManager.currentPalette.special;
            m_innerCirclePieced.activateRenderers = true;
			m_innerCirclePieced.transform.ResetLocal();
			m_innerCirclePieced.Reconstruct();

			m_innerCircleSplitters = new TriangleSplitter[m_innerCircleNumRings];
			for(int i=0; i<m_innerCircleSplitters.Length; i++) {
				// The ring is updated before its piece is fetched, so the piece's segment count
				// reflects the current ring.
				m_innerCirclePieced.UpdateCircles(i);
				Circle c = m_innerCirclePieced.GetPiece(i, 0);
				// This if makes the split numSegments smaller for the inner part
				if(i <= c_circle.numSegments*.8f) {
					// Scales ring i by .8 + .00125*i, giving .8 for ring 0 and about .824 for ring
					// 19. The bound is 128*.8 = 102.4, so each of the 20 rings passes the check.
					c.numSegments = Mathf.FloorToInt(c.numSegments*(.8f+(.2f/c_circle.numSegments)*.8f*i));
				}
				c.UpdateVertices();
				m_innerCircleSplitters[i] = c.gameObject.AddComponent<TriangleSplitter>();
				int squares = 0;
				// Only the last two rings, 18 and 19 of 20, get squares = 1.
				if(i > m_innerCircleSplitters.Length-3) {
					squares = 1;
				}
                m_innerCircleSplitters[i].Init(c.gameObject, squares, 2);
                m_innerCircleSplitters[i].parent.transform.parent = c.transform;
				// The fragments stay hidden until DoDieAnimation activates each ring's parent.
				m_innerCircleSplitters[i].parent.SetActive(false);
			}
			// The pieced renderers are off, so the whole background disc c_circle is what shows
			// until death.
			m_innerCirclePieced.activateRenderers = false;

			// Init background outter circles
			m_outterShields = new Circle[m_maxHitPoints-1];
			// One ring and one splitter per hit point above 1, which is two with the default
			// values.
			m_outterShieldSplitters = new TriangleSplitter[m_maxHitPoints-1];
			for(int i=0; i<m_maxHitPoints-1; i++) {
				m_outterShields[i] = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
				m_outterShields[i].name = "BomberBossCircleOutterShield";
				m_outterShields[i].transform.position = transform.position;
				m_outterShields[i].transform.parent  = transform;
				// Ring 0 spans 15.1 to 15.6 and ring 1 spans 15.7 to 16.2.
				m_outterShields[i].inRadius = m_size+(m_outterShieldsThickness+m_outterShieldsSpacing)*i+m_outterShieldsSpacing;
				m_outterShields[i].outRadius = m_outterShields[i].inRadius+m_outterShieldsThickness;
				m_outterShields[i].space = 0;
				m_outterShields[i].numSegments = c_circle.numSegments;
				m_outterShields[i].THISISFUCKINGJOSE2 = true;
				m_outterShields[i].Init();

				m_outterShieldSplitters[i] = m_outterShields[i].gameObject.AddComponent<TriangleSplitter>();
                m_outterShieldSplitters[i].Init(m_outterShields[i].gameObject, 1, 2);
                m_outterShieldSplitters[i].parent.transform.parent = m_outterShields[i].transform;
				m_outterShieldSplitters[i].parent.SetActive(false);
			}


			// Init main circle shield
			m_circleShield = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
			m_circleShield.name = "BomberBossCircleShield";
			m_circleShield.transform.position = transform.position;
			m_circleShield.transform.parent  = transform;
			// Spans radii 14 to 15. Its space is 25 degrees in radians, and the breakable arc
			// below uses 335 degrees, so the two values add up to a full turn.
			m_circleShield.inRadius = m_size-m_shieldThickness;
			m_circleShield.outRadius = m_size;
			m_circleShield.space = Mathf.Deg2Rad*m_shieldAngle;
			m_circleShield.numSegments = c_circle.numSegments;
			m_circleShield.THISISFUCKINGJOSE2 = true;
			m_circleShield.Init();
			// Shares the boss's layer, so its trigger collider interacts like the boss itself.
			m_circleShield.gameObject.layer = gameObject.layer;

			m_circleShieldSplitter = m_circleShield.gameObject.AddComponent<TriangleSplitter>();
            m_circleShieldSplitter.Init(m_circleShield.gameObject, 1, 2);
            m_circleShieldSplitter.parent.transform.parent = m_circleShield.transform;
			m_circleShieldSplitter.parent.SetActive(false);

			// A trigger sphere of radius 15 carries BomberBossShieldKillPlayer, which receives the
			// same 25 degree angle. BrokenShield turns it on and the return to Bombing turns it
			// off.
			SphereCollider sphereCol = m_circleShield.gameObject.AddComponent<SphereCollider>();
			sphereCol.radius = m_size;
			sphereCol.isTrigger = true;
			m_shieldKillPlayer =  sphereCol.gameObject.AddComponent<BomberBossShieldKillPlayer>();
			m_shieldKillPlayer.shieldAngle = m_shieldAngle;

			// Init breakable shield
			m_breakableShield = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
			m_breakableShield.name = "BomberBossShield";
			m_breakableShield.transform.position = transform.position;
			m_breakableShield.transform.parent  = transform;
			m_breakableShield.inRadius = m_size-m_shieldThickness;
			m_breakableShield.outRadius = m_size;
			m_breakableShield.space = Mathf.Deg2Rad*(360-m_shieldAngle);
			// floor(128 * 25/335) = floor(9.55) = 9 segments.
			m_breakableShield.numSegments = Mathf.FloorToInt(c_circle.numSegments*(m_shieldAngle/(360-m_shieldAngle)));
			m_breakableShield.THISISFUCKINGJOSE2 = true;
			m_breakableShield.Init();
			
			// Init pieced shield
			go = new GameObject();
			Destroy(go.GetComponent<Collider>());
			m_shieldPieced = go.AddComponent<CirclePieced>();
			m_shieldPieced.name = "BomberBossShieldPieced";
			// Parented to the breakable arc, so rotating the arc in BombHit also rotates these
			// pieces.
			m_shieldPieced.transform.parent = m_breakableShield.transform;

			m_shieldPieced.numSegments = m_breakableShield.numSegments;
			m_shieldPieced.inRadius = m_breakableShield.inRadius;
			m_shieldPieced.outRadius = m_breakableShield.outRadius;
			m_shieldPieced.space = m_breakableShield.space;
			// Three rings for the shield pieces.
			m_shieldPieced.Init(3);

			int numDivisions = 8;
			for(int i=0; i<numDivisions; i++) {
				// Eight cuts per ring at 25*i/7 degrees (0, about 3.57, and so on up to 25), which
				// split each ring's arc into seven slices.
				m_shieldPieced.AddCut(0, Mathf.Deg2Rad*m_shieldAngle*i/(numDivisions-1));
				m_shieldPieced.AddCut(1, Mathf.Deg2Rad*m_shieldAngle*i/(numDivisions-1));
				m_shieldPieced.AddCut(2, Mathf.Deg2Rad*m_shieldAngle*i/(numDivisions-1));
			}
			m_shieldPieced.UpdateCircles(0);
			m_shieldPieced.UpdateCircles(1);
			m_shieldPieced.UpdateCircles(2);
			// Colliders come first and rigidbodies second; the loop below relies on those
			// rigidbodies existing.
			m_shieldPieced.CreateCollidersParallel().Execute();
			m_shieldPieced.AddRigidBodies();
			m_shieldPieced.color = color;
			m_shieldPieced.activateRenderers = false;
			// The pieces stay hidden and non-colliding until BombHit opens the shield.
			m_shieldPieced.ActivateColliders(false);
			m_shieldPieced.transform.ResetLocal();
			m_shieldPieced.Reconstruct();

			// We need to initialize shatter component after we create rigidbodies!!!!
			m_shatterOnCollisionShield = new List<ShatterOnCollision>();
			// Runs after AddRigidBodies because it enumerates the Rigidbody components, inactive
			// ones included, and attaches a ShatterOnCollision to each one.
			foreach(Rigidbody r in m_shieldPieced.GetComponentsInChildren<Rigidbody>(true)) {
				float distToCenter = ((r.transform.position-transform.position).sqrMagnitude);
				r.mass = 20;
				// distToCenter is a squared distance, so drag falls with the twelfth power of
				// distance. A body at squared distance 315 gets .8 to .9 times .03, about .024 to
				// .027, and closer bodies get far more.
				r.drag = Mathf.Pow(315/distToCenter, 6)*Random.Range(.8f, .9f)*.03f;
				r.angularDrag = 1;

				ShatterOnCollision shatter = r.gameObject.AddComponent<ShatterOnCollision>();
				// Shattering stays off until DoDieAnimation switches it on for the final fall.
				shatter.Init(5, 0, 2);
				shatter.shatteringActive = false;
				m_shatterOnCollisionShield.Add(shatter);
			}

			// Set up breakable wall
			InitBreakableWall();

			base.Init();
		}

		/// <summary>
		/// Builds a thin 0.1 by 20 quad whose top-right corner is rounded by the scenario
		/// roundness. It splits the quad with a VoronoiSplitter and prebuilds m_breakWall, the
		/// sequence that shows the fragments and blows them away.
		/// </summary>
		void InitBreakableWall() {
			// Create the contour
			lemon.flat.QuadRoundedCornersContour quadRoundedCornersContour = new lemon.flat.QuadRoundedCornersContour();
			quadRoundedCornersContour.width = .1f;
			quadRoundedCornersContour.height = 20;
			quadRoundedCornersContour.cornerRadius = 0;
			quadRoundedCornersContour.cornerTopRightRadius = StyleManager.scenarioRoundness;
			quadRoundedCornersContour.numSegmentsPerCorner = 6;

			m_fakeWall = lemon.flat.Shape.GenerateGameObject();
			m_fakeWall.SetOutContour(quadRoundedCornersContour);
			m_fakeWall.UpdateVertices();
			m_fakeWall.name = "Breakable wall (bomber boss)";

			VoronoiSplitter voronoiSplitter = m_fakeWall.gameObject.AddComponent<VoronoiSplitter>();
			voronoiSplitter.Init(m_fakeWall.gameObject, 50, 0, VoronoiSplitter.PointsComposition.linear, 6);
			m_breakableWall = voronoiSplitter;
			m_breakableWall.parent.transform.parent = m_fakeWall.transform;

			// Parented to the enemy manager rather than to the boss, so the wall stays put while
			// the boss moves; it sits at x = 10.
			m_fakeWall.transform.parent = m_enemyManager.transform;
			m_fakeWall.transform.position = new Vector3(10, .05f, .3f);

			// TWEEN BREAK WALL
			m_breakWall = new ActionList();

			// Fragments are pushed outward from a point 20 units to the right.
			ChunksExplodeOriginAction voroExplode = new ChunksExplodeOriginAction(m_breakableWall, Vector3.right*20, 300);
			voroExplode.randomSizes = true;
			ActionParallelList voroTween = new ActionParallelList();
			voroTween.Add(voroExplode);
			// Shrinking starts .01 s after the explosion and runs alongside it.
			voroTween.AddWithDelay(m_breakableWall.GenerateScaleInterpolation(new Vector3(.1f, .1f, 1), 0, 0, .5f, .6f, Ease.InCubic), .01f);

			ActionParallelList parallel = new ActionParallelList();
			parallel.Add(new ActivateGameObject(m_breakableWall.parent, true));
			parallel.Add(voroTween);
			m_breakWall.Add(parallel);
			// The fragments are deactivated only after the explosion and the scale-down have both
			// finished.
			m_breakWall.Add(new ActivateGameObject(m_breakableWall.parent, false));

			m_breakableWall.parent.SetActive(false);
			// The solid wall is never rendered; only its fragments are seen, and only while
			// m_breakWall runs.
			m_fakeWall.GetComponent<Renderer>().enabled = false;
		}

		/// <summary>
		/// Restores the pre-fight look and the counters so a pooled instance can fight again. The
		/// null checks let it run on an instance whose Init has not built those parts.
		/// </summary>
		public override void Reset() 
		{
			base.Reset();

			// The Init state makes the next DoUpdate play an appear animation.
			m_state = eState.Init;

			// Reset BG circle
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size-m_shieldThickness;
			c_circle.Init();

			GetComponent<Renderer>().enabled = true;
			GetComponent<Collider>().enabled = true;

			// Any running appear, break or death animation is halted before the parts it animates
			// are reset.
			m_actionAnimation.Stop();


			// if m_breakableShield is null, it means the BomberBoss was never inited properly, so we do nothing
			if(m_breakableShield != null) {
				m_breakableShield.GetComponent<Renderer>().enabled = true;
			}

			// Reset inner pieced circle
			if(m_innerCirclePieced != null) {
				m_innerCirclePieced.Reconstruct();
				m_innerCirclePieced.activateRenderers = false;
				for(int i=0; i<m_innerCircleSplitters.Length; i++) {
					m_innerCircleSplitters[i].Reconstruct();
					m_innerCircleSplitters[i].parent.SetActive(false);
				}
			}

			// Reset pieced shield
			if(m_shieldPieced != null) {
				// Shatter components are reset with shattering off, and the rigidbodies return to
				// the mass of 20 from Init with no gravity and no motion.
				for(int i=0; i<m_shatterOnCollisionShield.Count; i++) {
					m_shatterOnCollisionShield[i].Reset(true);
					m_shatterOnCollisionShield[i].shatteringActive = false;
				}
				foreach(Rigidbody r in m_shieldPieced.GetComponentsInChildren<Rigidbody>(true)) {
					r.mass = 20;
					r.useGravity = false;
					r.velocity = Vector3.zero;
					r.angularVelocity = Vector3.zero;
				}
				// Reassembles the pieces; they stay hidden and non-colliding until the next shield
				// break.
				m_shieldPieced.Reconstruct();
				m_shieldPieced.gameObject.SetActive(true);
				m_shieldPieced.ActivateColliders(false);
				m_shieldPieced.activateRenderers = false;
			}
			
			// 15 + 0.5*2 + 0.1 = 16.1, covering both outer rings at full hit points.
			GetComponent<SphereCollider>().radius = m_size+m_outterShieldsThickness*2+m_outterShieldsSpacing;

			m_currentHitPoints = m_maxHitPoints;

			m_timer = 0;

			c_circle.color = StyleManager.currentPalette.attack;

			if(m_circleShield != null) {
				m_circleShield.transform.ResetLocal();
				m_circleShield.color = StyleManager.currentPalette.attack;
				m_circleShield.GetComponent<Renderer>().enabled = true;
				
				m_circleShieldSplitter.Reconstruct();

				m_circleShieldSplitter.parent.SetActive(false);
			}

			if(m_outterShields != null) {
				// Reset outter shields
				for(int i=0; i<m_maxHitPoints-1; i++) {
					// Same radii as Init, so ring 0 is 15.1 to 15.6 and ring 1 is 15.7 to 16.2.
					m_outterShields[i].inRadius = m_size+(m_outterShieldsThickness+m_outterShieldsSpacing)*i+m_outterShieldsSpacing;
					m_outterShields[i].outRadius = m_outterShields[i].inRadius+m_outterShieldsThickness;
					m_outterShields[i].color = StyleManager.currentPalette.attack;
					m_outterShields[i].GetComponent<Renderer>().enabled = true;

					m_outterShieldSplitters[i].Reconstruct();
					m_outterShieldSplitters[i].parent.SetActive(false);
				}
			}

			// Reset breakable shield
			if(m_breakableShield != null) {
				m_breakableShield.color = StyleManager.currentPalette.attack;
			}

			// Reset breakable wall
			if(m_breakableWall != null) {
				// Reassembles the wall fragments so the next appear animation can break the wall
				// again.
				m_breakableWall.Reconstruct();
			}

			// Pending bullet spawns from the previous fight are dropped.
			m_spawnBulletsAction.Stop();
		}
		
		/// <summary>
		/// Parks the boss 1000 units to the right, out of view, until an appear animation slides it
		/// in.
		/// </summary>
		public override bool OnSpawn(float spawnedWithDelay) {
			transform.position = Vector3.right*1000;
			return base.OnSpawn(spawnedWithDelay);
		}

		/// <summary>
		/// Returns Action.dummy, so no appear sound plays; DoIntroductionAnimation plays its own
		/// sound.
		/// </summary>
		protected override Action GetAppearSoundAction() {
			return Action.dummy;
		}

		/// <summary>
		/// Setting Init makes the next DoUpdate replay an appear animation.
		/// </summary>
		void GetReadyForNextHitPoint()
		{
			m_state = eState.Init;
		}

		/// <summary>
		/// Per-frame step that is called from outside. It does nothing before initialization, and
		/// does only BasicUpdate while enemies are hiding.
		/// </summary>
		public void DoUpdate(){
			if (!initialized) return;
			
			BasicUpdate();

			if(EnemyManager.HideAllAction.s_areEnemiesHiding) return;

			switch(m_state) {
				case eState.Init:
					// The long intro (a 4 s wait, a pulse and a sound) plays only at full hit
					// points on the first play of the stage; otherwise a short slide-in plays.
					if(m_currentHitPoints == m_maxHitPoints && m_enemyManager.IsFirstTimeWePlayThisStage()) {
						DoIntroductionAnimation();
					} else {
						DoAppearAnimation();
					}
					// Set unconditionally, so the Init branch runs once per appearance.
					m_state = eState.Appearing;
					break;
				case eState.Appearing:
					if(!m_actionAnimation.isActive) {
						m_state = eState.Bombing;
					}
					break;
				case eState.OutterShieldBreaking:
					if(!m_actionAnimation.isActive) {
						m_state = eState.Bombing;
					}
					break;
				case eState.BrokenShield:
					if(!m_actionAnimation.isActive) {
						// Once the shield animation ends, the pieces are stilled, made heavier
						// (mass 50), reassembled and hidden. The main shield's rotation is reset
						// and the kill trigger is turned off before bombing resumes.
						foreach(Rigidbody r in m_shieldPieced.GetComponentsInChildren<Rigidbody>(true)) {
							r.mass = 50;
							r.velocity = Vector3.zero;
							r.angularVelocity = Vector3.zero;
						}
						m_circleShield.transform.localRotation = Quaternion.identity;
						m_shieldKillPlayer.currentlyActive = false;
						m_shieldPieced.Reconstruct();
						m_shieldPieced.ActivateColliders(false);
						m_shieldPieced.activateRenderers = false;
						m_shieldPieced.gameObject.SetActive(true);

						m_state = eState.Bombing;
						m_timer = 0;

						// Replaces any pending bullets with a 2 s wait, so ProcessBombing fires
						// nothing until the wait ends.
						m_spawnBulletsAction.Stop();
						m_spawnBulletsAction.Clear();
						m_spawnBulletsAction.Add(new WaitAction(2));
						m_spawnBulletsAction.Execute();
					}
					break;
				case eState.Bombing:
					ProcessBombing();
					break;
				case eState.Dying:
					if(!m_actionAnimation.isActive) {
						// The boss is removed and pooled only after the death animation has fully
						// ended.
						Remove();
					}
					break;
			}
		}

		/// <summary>
		/// The timer keeps running during bullet waits. Each time the bullet sequence is idle, a
		/// bomb is thrown if more than 3.5 s have passed; otherwise a new formation starts.
		/// Formations therefore repeat until an idle check finds the timer above 3.5.
		/// </summary>
		void ProcessBombing() {
			m_timer += Time.deltaTime;

			if(!m_spawnBulletsAction.isActive) {
				if(m_timer > 3.5f) {
					SpawnBomb();
					m_timer = 0;
				} else {
					SpawnBullets();
				}
			}
		}

		void SpawnPulse() {
			SpawnPulse(1, true);
		}

		/// <summary>
		/// Vibrates the controllers and takes a pulse from the pool at the boss position, nudged
		/// .01 along z, with the given force and platform flag.
		/// </summary>
		void SpawnPulse(float forceMultiplier, bool throwAtPlatforms) {
			VibrateAllActivePlayersController vibrateController = new VibrateAllActivePlayersController(VibrateRotor.Strong, 1, .2f, .2f, Ease.Linear);
			vibrateController.Execute();

			BomberBossWavePulse pulse = InstancePoolManager<BomberBossWavePulse>.Get().GetInstance();
			pulse.HasSpawnedForEnemyManager(m_gameManagersSet);
			pulse.transform.position = transform.position+Vector3.forward*0.01f;
			pulse.transform.rotation = Quaternion.identity;
			pulse.SetForceMultiplier(forceMultiplier);
			pulse.throwAtPlatforms = throwAtPlatforms;
			pulse.SetOwner(this);
		}

		/// <summary>
		/// Skipped during replays, because replayed spawns come from the replay manager's record.
		/// </summary>
		void SpawnBomb() {
			// We avoid spawning when in replay mode
			if(replayableEnemy != null && replayableEnemy.IsReplaying()) {
				return;
			}

			float scenarioWidthHalf = Game.Get().GetScenarioArea().GetWidth()*.5f;

			BomberBossBomb b = InstancePoolManager<BomberBossBomb>.Get().GetInstance();
			b.HasSpawnedForEnemyManager(m_gameManagersSet);
			// Spawns at x = 0.9 of half the scenario width, with y between 0 and 0.6 of it.
			b.transform.position = new Vector3(scenarioWidthHalf*.9f, Random.Range(0f, .6f)*scenarioWidthHalf, 0);
			b.transform.rotation = Quaternion.identity;
			// Velocity is (-0.7..-0.85, 0.2..0.5) * 7, so x runs from -4.9 to -5.95 and y from 1.4
			// to 3.5, with spin up to 3 rad/s either way.
			b.GetComponent<Rigidbody>().velocity = new Vector3(-Random.Range(.7f, .85f), Random.Range(.2f, .5f))*m_bombForce;
			b.GetComponent<Rigidbody>().angularVelocity = Vector3.forward*Random.Range(-3f, 3f);
			b.SetOwner(this);

			// The pause before the next bullets is 1.7 s at 3 hit points, 1.3 s at 2 and 0.9 s at
			// 1.
			float spawnBulletsWait = .5f+m_currentHitPoints*.4f;

			m_spawnBulletsAction.Stop();
			m_spawnBulletsAction.Clear();
			m_spawnBulletsAction.Add(new WaitAction(spawnBulletsWait));
			m_spawnBulletsAction.Execute();


			// Register the enemy spawn so that it's replayable
			ReplayableEnemyManager replayableEnemyManager = m_enemyManager.gameObject.GetComponent<ReplayableEnemyManager>();
			// Recorded with its position and up vector so a replay can respawn it.
			replayableEnemyManager.RegisterEnemySpawned(b, Enemy.Type.SUB_BomberBossBomb, b.transform.position, b.transform.up);
		}

		/// <summary>
		/// Returns w + d with d = sqrt(r^2 - w^2), where w is half the scenario width. This puts
		/// the centre where a circle of radius r passes through (w, w) and (w, -w). For example, w
		/// = 10 and r = 16.2 give d ≈ 12.75 and x ≈ 22.75. If r is below w, the square root gets a
		/// negative argument and yields NaN.
		/// </summary>
		Vector3 GetPositionForSize(float radius) {
			float scenarioWidthHalf = Game.Get().GetScenarioArea().GetWidth()*.5f;

			// We need the entire thing to reach halfway the level, so we'll solve the next equation:
			// x^2 + (y-r)^2 = r^2
			// (x+d)^2 + (y-r)^2 = r^2
			// where d is the distance to move the enemy to the right so that it reaches the other side.
			// Solving we get
			// d = r - (2*r - sqrt(4*r^2 - 4*x^2)) / 2; // assuming y = 0
			float otherR = 2*radius;
			// Together with the next line, this simplifies to d = sqrt(r^2 - w^2).
			float d = (otherR - Mathf.Sqrt(otherR*otherR-4*scenarioWidthHalf*scenarioWidthHalf))/2;
			d = radius-d;

			return Vector3.right*(scenarioWidthHalf+d);
		}

		/// <summary>
		/// Count is never drawn, because Random.Range's integer form excludes its maximum; only the
		/// three real formations can come up.
		/// </summary>
		enum BulletFormations
		{
			UpDown,
			DownUp,
			Together,
			Count,
		}
		/// <summary>
		/// Shared by bullets and bomb pauses. Bombs, hits, the exit from BrokenShield, Reset and
		/// the hide action all stop or replace it, and ProcessBombing treats it being active as
		/// busy.
		/// </summary>
		ActionList m_spawnBulletsAction = new ActionList();
		void SpawnBullets() {
			// We avoid spawning when in replay mode
			if(replayableEnemy != null && replayableEnemy.IsReplaying()) {
				return;
			}
			
			float scenarioWidthHalf = Game.Get().GetScenarioArea().GetWidth()*.5f;

			m_spawnBulletsAction.Stop();
			m_spawnBulletsAction.Clear();
			// Picks 0, 1 or 2 with equal odds.
			BulletFormations bulletFormation = (BulletFormations)Random.Range(0, (int)BulletFormations.Count);
			// Use a random wait to combat ramp up of bullet density caused by their spawning in rapid succession
			float waitGlobalFactor = 2.5f-.3f*m_currentHitPoints;
            // The global factor is 1.6, 1.9 or 2.2 at 3, 2 or 1 hit points, so fewer hit points
            // mean more bullets. waitSameFormation equals the hit points in seconds, so the gaps
            // also shrink.
            float waitSameFormation = m_currentHitPoints * 1f;
            switch (bulletFormation)
			{
				case BulletFormations.DownUp:
					// At 3 hit points, ceil(3..5 * 1.6) gives 5 to 8 bullets. Every formation has
					// at least 4 bullets for hit points 1 to 3, so numBullets - 1 is never zero.
					int numBullets = Mathf.CeilToInt(Random.Range(3f, 5f)*waitGlobalFactor);
					for(int i=0; i<numBullets; i++) {
						// Points are spread from 0 to 1 with ±0.05 jitter. y = (p - .5)*1.6*w
						// spans -0.8w to 0.8w, so DownUp starts at the bottom.
						float divisionPoint = i/(float)(numBullets-1)+Random.Range(-.05f, .05f);
						Vector3 position = new Vector3(scenarioWidthHalf*.9f, (divisionPoint-.5f)*1.6f*scenarioWidthHalf, 0);
						m_spawnBulletsAction.Add(new SpawnBulletAction(this, position));
						m_spawnBulletsAction.Add(new WaitAction(.1f*waitSameFormation));
					}
					m_spawnBulletsAction.Add(new WaitAction(waitSameFormation*.2f));
					break;
				case BulletFormations.UpDown:
					numBullets = Mathf.CeilToInt(Random.Range(3f, 5f)*waitGlobalFactor);
					for(int i=0; i<numBullets; i++) {
						float divisionPoint = i/(float)(numBullets-1)+Random.Range(-.05f, .05f);
						// The negated y makes this formation start at the top.
						Vector3 position = new Vector3(scenarioWidthHalf*.9f, -(divisionPoint-.5f)*1.6f*scenarioWidthHalf, 0);
						m_spawnBulletsAction.Add(new SpawnBulletAction(this, position));
						m_spawnBulletsAction.Add(new WaitAction(.1f*waitSameFormation));
					}
					m_spawnBulletsAction.Add(new WaitAction(waitSameFormation*.2f));
					break;
				case BulletFormations.Together:
					ActionParallelList parallelSpawn = new ActionParallelList();
					// All bullets spawn in the same step, so no per-bullet wait is added.
					int numBulletsAtOnce = Mathf.CeilToInt(Random.Range(2f, 4f)*waitGlobalFactor);
					for(int i=0; i<numBulletsAtOnce; i++) {
						float divisionPoint = i/(float)(numBulletsAtOnce-1)+Random.Range(-.05f, .05f);
						Vector3 position = new Vector3(scenarioWidthHalf*.9f, -(divisionPoint-.5f)*1.6f*scenarioWidthHalf, 0);
						parallelSpawn.Add(new SpawnBulletAction(this, position));
					}
					m_spawnBulletsAction.Add(parallelSpawn);
					// Waits .07 s per bullet, scaled by the hit points.
					m_spawnBulletsAction.Add(new WaitAction(numBulletsAtOnce*.07f*waitSameFormation));
					break;
			}
			
			// A trailing .3 s wait ends every formation.
			m_spawnBulletsAction.Add(new WaitAction(.3f));
			m_spawnBulletsAction.Execute();
		}

		/// <summary>
		/// Each of these actions does its work on its first Step and returns Stopped, so it fires
		/// exactly once inside a list.
		/// </summary>
		protected class SpawnBulletAction : Action {
			BomberBoss m_owner;
			Vector3 m_position;

			public SpawnBulletAction(BomberBoss owner, Vector3 position) {
				m_owner = owner;
				m_position = position;
			}

			override protected ActionStatus Step() {
				m_owner.SpawnBullet(m_position);

				return ActionStatus.Stopped;
			}
		}

		protected class SpawnPulseAction : Action {
			BomberBoss m_owner;
			float m_forceMultiplier = 1;
			bool m_throwAtPlatforms = true;

			public SpawnPulseAction(BomberBoss owner) {
				m_owner = owner;
			}

			public SpawnPulseAction(BomberBoss owner, float forceMultiplier, bool throwAtPlatforms) {
				m_owner = owner;
				m_forceMultiplier = forceMultiplier;
				m_throwAtPlatforms = throwAtPlatforms;
			}

			override protected ActionStatus Step() {
				m_owner.SpawnPulse(m_forceMultiplier, m_throwAtPlatforms);
				return ActionStatus.Stopped;
			}
		}
		
		protected class ActuallyDieAction : Action {
			BomberBoss m_owner;

			public ActuallyDieAction(BomberBoss owner) {
				m_owner = owner;
			}
			
			override protected ActionStatus Step() {
				m_owner.ActuallyDie();
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Fires at 10 units per second along the direction from the boss centre to the spawn
		/// point, and is skipped while enemies hide.
		/// </summary>
		void SpawnBullet(Vector3 position) {
			if(EnemyManager.HideAllAction.s_areEnemiesHiding) return;

			BomberBossBullet b = InstancePoolManager<BomberBossBullet>.Get().GetInstance();
			b.HasSpawnedForEnemyManager(m_gameManagersSet);

			b.transform.position = position;
			b.transform.rotation = Quaternion.identity;
			b.GetComponent<Rigidbody>().velocity = (position-transform.position).normalized*m_bulletInitSpeed;

			ReplayableEnemyManager replayableEnemyManager = m_enemyManager.gameObject.GetComponent<ReplayableEnemyManager>();
			replayableEnemyManager.RegisterEnemySpawned(b, Enemy.Type.SUB_BomberBossBullet, b.transform.position, b.transform.up);
		}

		/// <summary>
		/// Called with the world point of a bomb impact on the boss. Every hit fires a pulse,
		/// cancels pending bullets and restarts the bomb timer.
		/// </summary>
		public void BombHit(Vector3 hitPoint) {
			if(EnemyManager.HideAllAction.s_areEnemiesHiding) return;

			float maxDist = 4.5f;
			// Clamps y to ±4.5 so implode targets and shield rotation stay within that band.
			hitPoint = new Vector3(hitPoint.x, Mathf.Clamp(hitPoint.y, -maxDist, maxDist), hitPoint.z);
			
			m_timer = 0;
			SpawnPulse();

			m_spawnBulletsAction.Stop();

			// Hit points above 1 break an outer ring. Index hp - 2 picks ring 1 (15.7 to 16.2) at
			// 3 and ring 0 at 2, so the rings go from the outside in.
			if(m_currentHitPoints > 1) {
				// Save references
				Circle circle = m_outterShields[m_currentHitPoints-(m_maxHitPoints-1)];
				TriangleSplitter splitter = m_outterShieldSplitters[m_currentHitPoints-(m_maxHitPoints-1)];

				//Build the sequence of actions to make the fragmentation effect on the plateform
				
				ChunksImplodeAction implode = new ChunksImplodeAction(splitter, Vector3.Lerp(hitPoint, transform.position, .1f), 10, 30);
				ActionParallelList parallelImplodeScale = new ActionParallelList();
				parallelImplodeScale.Add(implode);
				parallelImplodeScale.Add(splitter.GenerateScaleInterpolation(new Vector3(.1f, .1f, 1), .5f, .7f, 1, 1.5f, Ease.InCubic));
				
				ActionList implodeActionList = new ActionList();
				implodeActionList.Add(new ActivateGameObject(splitter.parent, true));
				implodeActionList.Add(new ActivateRenderer(circle.GetComponent<Renderer>(), false));
				implodeActionList.Add(parallelImplodeScale);
				implodeActionList.Add(new ActivateGameObject(splitter.parent, false));

				ActionParallelList moveBoss = new ActionParallelList();

				
				
				// At 3 hit points the radius is 15.6, the outer edge of the ring that remains; at
				// 2 it is 15, the main shield's edge. The boss then moves left until that
				// outermost remaining layer passes the corners from GetPositionForSize.
				float delayMoveBoss = m_size;
				if(m_currentHitPoints == 3) {
					delayMoveBoss = m_size+m_outterShieldsSpacing+m_outterShieldsThickness;
				}
				float delayedStartMovingBoss = .2f;

				// The same .2 value is passed to the interpolation and used as the camera-shake
				// delay.
				moveBoss.Add(new PositionInterpolation(transform, GetPositionForSize(delayMoveBoss), delayedStartMovingBoss, Ease.InBack));
				moveBoss.Add(new DelayedAction(new ShakeCameraAction(.2f, 20, .1f), delayedStartMovingBoss));

				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				m_actionAnimation.Add(implodeActionList);
				m_actionAnimation.Add(moveBoss);
				
				m_actionAnimation.Execute();

				ActionParallelList p = new ActionParallelList();
				p.Add(new DelayedAction(new ShakeCameraAction(.2f, 20, .1f), .1f));
				// The min-time pair is left out when the TestSettings initial state is
				// TrailerBigger.
				if(TestSettings.Get().initialState != TestSettings.InitialState.TrailerBigger)
				{
					p.Add(new DelayedAction(new SetMinTimeAction(this, .2f), .1f));
					p.Add(new DelayedAction(new FinishMinTimeAction(this), .4f));
				}
				p.Execute();

				// The hit point is taken here. DoUpdate returns to Bombing when m_actionAnimation
				// ends.
				TriggerLoseHitPoint(null);
				m_state = eState.OutterShieldBreaking;
				return;
			}
			
			// At the final hit point no hit point is taken. The shield opens instead, and Die
			// accepts a kill only in this state.
			m_state = eState.BrokenShield;
			m_shieldKillPlayer.currentlyActive = true;
			
			Vector3 bossToHit = hitPoint-transform.position;
			// Points the main shield's up axis at the hit, then turns it by half the shield angle
			// (12.5 degrees). The breakable arc copies that rotation and turns back a full 25
			// degrees.
			m_circleShield.transform.rotation = Quaternion.LookRotation(Vector3.forward, bossToHit.normalized);
			m_circleShield.transform.Rotate(0, 0, m_shieldAngle*.5f, Space.Self);
			m_breakableShield.transform.rotation = m_circleShield.transform.rotation;
			m_breakableShield.transform.Rotate(0, 0, -m_shieldAngle, Space.Self);

			float scenarioWidthHalf = Game.Get().GetScenarioArea().GetWidth()*.5f;
			// The pieces are thrown toward a point 0.8 of half the width left of the origin.
			Vector3 castCenter = Vector3.left*scenarioWidthHalf*.8f;
            Vector3 castDir = castCenter - hitPoint;

			m_shieldPieced.ActivateColliders(true);
			m_shieldPieced.activateRenderers = true;

			
			m_breakableShield.GetComponent<Renderer>().enabled = false;
			float explosiveSpeed = 1.5f;
			foreach(Rigidbody r in m_shieldPieced.GetComponentsInChildren<Rigidbody>(true)) {
				// Speeds range from 1.35 to 1.5, with random spin.
				r.velocity = castDir.normalized*explosiveSpeed*Random.Range(.9f, 1f);
				r.angularVelocity = Vector3.forward*Random.Range(-360f, 360f);
			}

			// Trying new colors
			m_shieldPieced.color = StyleManager.currentPalette.attack;

			ActionParallelList changeColor = new ActionParallelList();
			// Both colour changes start after a .8 s delay and last 1 s.
			changeColor.Add(new DelayedAction(new LemonObject.ColorObjectInterpolation(m_shieldPieced, StyleManager.currentPalette.enemy, 1, Ease.InOutSin), .8f));
			changeColor.Add(new DelayedAction(new LemonObject.ColorObjectInterpolation(c_circle, StyleManager.currentPalette.special, 1, Ease.InOutSin), .8f));
            
			ActionParallelList p2 = new ActionParallelList();
			p2.Add(new ShakeCameraAction(.2f, 20, .1f));
			p2.Add(new SetMinTimeAction(this, .2f));
			p2.AddWithDelay(new FinishMinTimeAction(this), .5f);
			p2.Execute();

			// Timeline from the start of p3: at 12 s shattering is switched off and the pieces
			// reassemble over .6 s. Colour returns over .5 s from 12.1 s, and at 12.6 s a pulse
			// and a camera shake fire. BrokenShield lasts until this sequence ends.
			float shatterDelay = 12f;
			float reconstructDuration = .6f;
			float colorDuration = .5f;
			float totalReconstructDuration = shatterDelay+reconstructDuration;
			ActionParallelList p3 = new ActionParallelList();
			for(int i=0; i<m_shatterOnCollisionShield.Count; i++) {
				p3.AddWithDelay(new ShatterOnCollision.SetShatteringActive(m_shatterOnCollisionShield[i], false), shatterDelay);
			}
			p3.AddWithDelay(m_shieldPieced.GenerateReconstructInterpolation(reconstructDuration, 0, 0, Ease.InBackLight), shatterDelay);
			p3.AddWithDelay(new LemonObject.ColorObjectInterpolation(m_shieldPieced, StyleManager.currentPalette.attack, colorDuration, Ease.InOutSin), totalReconstructDuration-colorDuration);
			p3.AddWithDelay(new LemonObject.ColorObjectInterpolation(c_circle, StyleManager.currentPalette.attack, colorDuration, Ease.InOutSin), totalReconstructDuration-colorDuration);
			p3.AddWithDelay(new SpawnPulseAction(this), totalReconstructDuration);
			p3.AddWithDelay(new ShakeCameraAction(.25f, 20, .1f), totalReconstructDuration);

			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_actionAnimation.Add(changeColor);
			m_actionAnimation.Add(p3);

			m_actionAnimation.Execute();
		}

		/// <summary>
		/// Deals a third of the health through Hit and decrements the counter. The collider shrinks
		/// to 15.5 at 2 hit points and to 14, the disc's edge, otherwise.
		/// </summary>
		void TriggerLoseHitPoint(PlayerStats playerKiller) {
			if(EnemyManager.HideAllAction.s_areEnemiesHiding) return;

			Hit(1f/m_maxHitPoints, playerKiller, Enemy.DieCause.Unknown);

			m_currentHitPoints--;

			if(m_currentHitPoints == 2) {
				GetComponent<SphereCollider>().radius = m_size+m_outterShieldsThickness;
			} else {
				GetComponent<SphereCollider>().radius = m_size-m_shieldThickness;
			}
		}

		/// <summary>
		/// Waits 4 s, then slides in from 100 units right of the target over .5 s. It plays a sound
		/// and a 1.5 strength pulse not thrown at platforms, then waits 1.5 s.
		/// </summary>
		void DoIntroductionAnimation() {
			Wall endWall = m_gameManagersSet.scenarioArea.GetWall(1);
			// The fake wall takes the colour of wall 1, so its fragments match the wall they
			// replace.
			m_breakableWall.color = endWall.color;

			// Set up animation
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			// 15 + .6 + .1 + .5 = 16.2, the outer edge of ring 1.
			float finalRadius = m_size+(m_outterShieldsThickness+m_outterShieldsSpacing)+m_outterShieldsSpacing+m_outterShieldsThickness;
			Vector3 targetPos = GetPositionForSize(finalRadius);
			
			Vector3 translate = targetPos+Vector3.right*100;
			float waitBreakWall = 4;

			new MusicManager.ResumeMusicAction().Execute();
			
			m_actionAnimation.Add(new WaitAction(waitBreakWall));
			m_actionAnimation.Add(new PositionInterpolation(transform, translate, targetPos, .5f, Ease.InSin));
			m_actionAnimation.Add(new ExecuteAction(new SoundEffectPlayer.PlaySoundAction(m_gameManagersSet.soundEffectPlayer, SoundLibrary.EffectList.SuddenBombHit, gameObject)));
			m_actionAnimation.Add(new SpawnPulseAction(this, 1.5f, false));
			m_actionAnimation.Add(new WaitAction(1.5f));

			m_actionAnimation.Execute();

			// Set up actions that happen alongside
			ActionParallelList end = new ActionParallelList();

			// The order is important for making the corner contour noise look less awkward
			end.AddWithDelay(m_breakWall, waitBreakWall+.492f);
			// The wall breaks and the real wall's renderer is hidden at 4.492 s, just before the
			// slide ends at 4.5 s.
			end.AddWithDelay(new ActivateRenderer(endWall.c_model.GetComponent<Renderer>(), false), waitBreakWall+.492f);
			
			
			end.AddWithDelay(new SetMinTimeAction(m_breakableWall, .005f), waitBreakWall+.47f);
			end.AddWithDelay(new FinishMinTimeAction(m_breakableWall), waitBreakWall+.55f);
			end.AddWithDelay(new ShakeCameraAction(.5f, 50, .3f), waitBreakWall+.5f);
			end.AddWithDelay(new VibrateAllActivePlayersController(VibrateRotor.Strong, 1, 1, .5f, Ease.Linear), waitBreakWall+.5f);
			end.Execute();
		}

		/// <summary>
		/// Same slide as the intro but without the 4 s wait or the pulse. It resumes music inside
		/// the sequence and uses a lighter shake and vibration.
		/// </summary>
		void DoAppearAnimation() {
			Wall endWall = m_gameManagersSet.scenarioArea.GetWall(1);
			m_breakableWall.color = endWall.color;

			// Set up animation
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			float finalRadius = m_size+(m_outterShieldsThickness+m_outterShieldsSpacing)+m_outterShieldsSpacing+m_outterShieldsThickness;
			Vector3 targetPos = GetPositionForSize(finalRadius);
			
			Vector3 translate = targetPos+Vector3.right*100;


			m_actionAnimation.Add(new MusicManager.ResumeMusicAction());
			m_actionAnimation.Add(new PositionInterpolation(transform, translate, targetPos, .5f, Ease.InSin));

			m_actionAnimation.Execute();

			// Set up actions that happen alongside
			ActionParallelList end = new ActionParallelList();

			// The order is important for making the corner contour noise look less awkward
			end.AddWithDelay(m_breakWall, .492f);
			end.AddWithDelay(new ActivateRenderer(endWall.c_model.GetComponent<Renderer>(), false), .492f);
			
			
			end.AddWithDelay(new SetMinTimeAction(m_breakableWall, .2f), .47f);
			end.AddWithDelay(new FinishMinTimeAction(m_breakableWall), .55f);
			end.AddWithDelay(new ShakeCameraAction(.5f, 20, .2f), .5f);
			end.AddWithDelay(new VibrateAllActivePlayersController(VibrateRotor.Strong, .3f, .3f, .2f, Ease.Linear), .5f);
			end.Execute();
		}
		
		/// <summary>
		/// playerKiller must not be null, because its position is the implode target. Shield pieces
		/// fall with gravity, low mass and shattering on, while the inner rings and the main shield
		/// fragment.
		/// </summary>
		void DoDieAnimation(PlayerStats playerKiller) {
			m_shieldKillPlayer.currentlyActive = false;
			SpawnPulse();

			foreach(Rigidbody rb in m_shieldPieced.GetComponentsInChildren<Rigidbody>(true)) {
				rb.useGravity = true;
				rb.velocity += Vector3.down*Random.Range(5f, 10f);
				rb.mass = .5f;
			}
			for(int i=0; i<m_shatterOnCollisionShield.Count; i++) {
				m_shatterOnCollisionShield[i].shatteringActive = true;
			}

			// Set up animation
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			ActionParallelList actionTotal = new ActionParallelList();

			for(int i=0; i<m_innerCircleSplitters.Length; i++) {
				ActionParallelList scaleCircle = new ActionParallelList();
				// Ring i scales after (19 - i)*.1 + .5 s, so ring 19 starts at .5 s and ring 0 at
				// 2.4 s; the implode delays use .01 s steps.
				scaleCircle.AddWithDelay(m_innerCircleSplitters[i].GenerateScaleInterpolation(new Vector3(.01f, .01f, 1), .2f, .3f, .5f, .7f, Ease.InCubic), (m_innerCircleSplitters.Length-i-1)*.1f+.5f);
				scaleCircle.AddWithDelay(new ChunksImplodeAction(m_innerCircleSplitters[i], playerKiller.transform.position, 5, 20), (m_innerCircleSplitters.Length-i-1)*.01f);

				ActionList fragCircle = new ActionList();
				fragCircle.Add(new ActivateGameObject(m_innerCircleSplitters[i].parent, true));
				fragCircle.Add(new ActivateRenderer(c_circle.GetComponent<Renderer>(), false));
				fragCircle.Add(scaleCircle);
				fragCircle.Add(new ActivateGameObject(m_innerCircleSplitters[i].parent, false));

				actionTotal.Add(fragCircle);

			}

            ChunksImplodeAction implode = new ChunksImplodeAction(m_circleShieldSplitter, Vector3.Lerp(playerKiller.transform.position, transform.position, .1f), 7, 30);
			ActionParallelList parallelImplodeScale = new ActionParallelList();
			parallelImplodeScale.Add(implode);
			parallelImplodeScale.Add(m_circleShieldSplitter.GenerateScaleInterpolation(new Vector3(.1f, .1f, 1), .5f, .7f, .2f, .5f, Ease.InCubic));

			ActionList implodeActionList2 = new ActionList();
			implodeActionList2.Add(new ActivateGameObject(m_circleShieldSplitter.parent, true));
			implodeActionList2.Add(new ActivateRenderer(m_circleShield.GetComponent<Renderer>(), false));
			implodeActionList2.Add(parallelImplodeScale);
			implodeActionList2.Add(new ActivateGameObject(m_circleShieldSplitter.parent, false));

			actionTotal.Add(implodeActionList2);

			ActionParallelList end = new ActionParallelList();
			// Force the inner circle to wait a little bit before shattering (we don't want to sync with collider removal)
			end.AddWithDelay(new ActuallyDieAction(this), .6f);
			// Force the circle to wait a little bit before disappearing (give some time for shatter squares to dissapear)
            end.Add(new WaitAction(4));
			// end lasts at least 4 s because of the wait, so Dying holds until then. ActuallyDie
			// runs at .6 s.
			end.Add(actionTotal);
			end.Add(new ShakeCameraAction(.15f, 50, .2f));
			m_actionAnimation.Add(end);

			m_actionAnimation.Execute();
			
			// Sets a .05 min-time from 0 to .2 s and a .1 min-time from .25 s to 1 s, with a
			// camera shake at 4 s.
			ActionParallelList r = new ActionParallelList();
			r.Add(new SetMinTimeAction(this, .05f));
			r.AddWithDelay(new FinishMinTimeAction(this), .2f);
			r.AddWithDelay(new SetMinTimeAction(this, .1f), .25f);
			r.AddWithDelay(new FinishMinTimeAction(this), 1f);
			r.Add(new WaitAction(4));
			r.Add(new ShakeCameraAction(.15f, 50, .2f));
			r.Execute();
		}

		void OnCollisionEnter(UnityEngine.Collision collision)
		{
			// Contact kills a living player, except while the shield is broken or the boss is
			// dying.
			if(m_state == eState.BrokenShield || m_state == eState.Dying) return;

			if (collision.collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats playerStats = collision.collider.GetComponent<PlayerStats>();
				if (playerStats.IsAlive())
				{
					playerStats.Hit(PlayerStats.KillCause.Enemy);
				}
			}
		}
	
		/// <summary>
		/// Runs the base death, then dispatches onBeaten.
		/// </summary>
		void ActuallyDie() {
			base.Die(null, -1, Enemy.DieCause.Unknown);
			onBeaten.Dispatch();
		}

		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
		{
			if(EnemyManager.HideAllAction.s_areEnemiesHiding) return;
			// Ignored outside BrokenShield. BombHit enters that state only at 1 hit point, so a
			// call here always reaches DoDieAnimation.
			if(m_state != eState.BrokenShield) return;


			if(m_currentHitPoints <= 1) {
				DoDieAnimation(player);
				m_state = eState.Dying;
			} else {
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
		}

		/// <summary>
		/// Stops the current animation and returns the instance to the pool after the base removal.
		/// </summary>
		public override void Remove()
		{
			base.Remove();
			m_actionAnimation.Stop();
			InstancePoolManager<BomberBoss>.Get().AddInstanceToPool(this);
		}

		/// <summary>
		/// Stops bullets and animation first, then slides from the current position to 100 units
		/// right of the 16.2-radius spot over .5 s.
		/// </summary>
		protected override Action SetupHideAction()
		{
			ActionParallelList translateGoAway = new ActionParallelList();
			float finalRadius = m_size+(m_outterShieldsThickness+m_outterShieldsSpacing)+m_outterShieldsSpacing+m_outterShieldsThickness;
			Vector3 targetPos = GetPositionForSize(finalRadius)+Vector3.right*100;
			PositionInterpolation pInterp = new PositionInterpolation(transform, targetPos, .5f, Ease.InSin);
			pInterp.useCurrentValueAsStart = true;
			translateGoAway.Add(pInterp);

			ActionList tweenReset = new ActionList();
			tweenReset.Add(new StopAction(m_spawnBulletsAction));
			tweenReset.Add(new StopAction(m_actionAnimation));
			tweenReset.Add(translateGoAway);

			return tweenReset;
		}
	}
}
