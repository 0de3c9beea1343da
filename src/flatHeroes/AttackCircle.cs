/*
 * Draws and runs a player's expanding melee ring. Input, read through PlayerController, starts a
 * countdown; when it expires, TriggerAttack starts the scale and radius interpolations. While the
 * ring grows, Update rebuilds the ring mesh from those interpolations every frame and keeps the
 * trigger collider on, and OnTriggerEnter settles hits against players, other rings, pickups,
 * balls, chunks and enemies. After the attack, a cooldown runs before input is read again, and a
 * one-shot recover cue plays once it has elapsed. Init must run before the first unfrozen Update,
 * which dereferences the interpolations it builds.
 */
using lemon;
using UnityEngine;
using Rewired;
using lemon.flat;

namespace flatHeroes {
public class AttackCircle : MonoBehaviour
{
	Mesh m_mesh ;
	/// <summary>
	/// Ring resolution. The triangle, UV and vertex code all size their arrays from this value, and
	/// it is paired with numDashes when the ring is split into dashes.
	/// </summary>
	int numSegments = 36 ;
	/// <summary>
	/// numSegments / numDashes uses integer division, so with 36 segments only divisors such as 6
	/// give even dashes. A value above numSegments makes the per-dash count 0, and the modulo in
	/// UpdateVertices then throws DivideByZeroException.
	/// </summary>
	public int numDashes = 6;
	public float percentageSpace = 0.45f;
	public float outsideRadius;
	public float insideRadius;

	public float growTime = 0.1f;
	public float recoverTime = 0.2f;
	public float growLimit = 3.5f;
	public float expansionFactor = 2.6f;
    public float delayFactor = 0.4f;
    Ease explosionInterpolation = Ease.Explosion;
    Ease explosionInInterpolation = Ease.Explosion;

	public float cooldown = 0.8f;
	/// <summary>
	/// While true, Update never ends the attack even after the scale interpolation has stopped, so
	/// the collider stays on and no cooldown starts.
	/// </summary>
	public bool holdAttack ;
	/// <summary>
	/// Cleared by TriggerAttack and set again the first idle frame with no cooldown and no input,
	/// so the recover cue plays once per attack.
	/// </summary>
	bool m_recovered = true; 
	public float extraRepelTime = 0.1f ;
	public float repelingForce = 10f ;
	public int enemiesKilledDuringLastAttack ;
	public int attackId { get; private set; }
	PlayerStats m_owner ;
	PlayerController m_playerController ;
	bool m_frozen ;
	bool m_attacking ;
	bool m_resetAttack ; // for versus mode
	public float timeAttacking ;
	float m_coolDownTimer ;
	int m_lastRepelId ;
	float m_repelTimer ;
	/// <summary>
	/// Countdown to a queued TriggerAttack. The huge start value keeps it from reaching zero until
	/// input copies attackDelay into it.
	/// </summary>
	float m_attackDelay = 1e+07f ;

	public float remainingCooldown {
		get {
			return m_coolDownTimer ;
		}
	}
	bool justFinish ;

    public FloatInterpolation m_circleInterpolationOutside {get; private set; }
	public FloatInterpolation m_circleInterpolationInside {get; private set; }
	float m_inactiveScale;
    ScaleInterpolation m_scaleInterpolation ;
    public DelayedAction m_secondaryCircleAction ;

    /// <summary>
    /// Static, so every ring instance dispatches on the same event on each attack.
    /// </summary>
    public static lemon.Event onTrigger = new lemon.Event() ;
	ActionList m_gamepadLightInterpolation ; 
	GamepadLightInterpolation m_gamepadLightInterpolationIn ;
	GamepadLightInterpolation m_gamepadLightInterpolationOut ;
	GamePadVibrateAction m_repelVibrate ;
	GamePadVibrateAction m_repelVibrateOther ;

    public float attackDelay ;
    public CameraManager cameraManager ;
    public float timeStampOfLastRepel { get; private set; }  

	QuadRoundedCornersContour m_recoverAttackCountour ;
    Shape m_recoverAttackCue ;
    ActionParallelList m_recoverAction ;
    ActionParallelList m_stopRecover ;
    Circle m_secondaryCircle ;

	/// <summary>
	/// Caches the owner's controller, builds all interpolations, the recover cue, the secondary
	/// circle and the gamepad-light chain, then builds the mesh. Interpolation targets scale with
	/// the owner: growLimit 3.5 at parent scale 1 gives an end radius of 1.75.
	/// </summary>
	public void Init( PlayerStats player ){
		m_owner = player ;
		m_frozen = false ;
		justFinish = false ;
		m_playerController = m_owner.GetComponent(typeof(PlayerController)) as PlayerController ;
		m_playerController.RegisterInput (this) ;
		m_inactiveScale = transform.localScale.x;
		m_owner = transform.parent.gameObject.GetComponent( typeof(PlayerStats) ) as PlayerStats ;

        cameraManager = CameraManager.Get() ;

		float  parentScale = m_owner.transform.localScale.x;
		
		m_scaleInterpolation = new ScaleInterpolation( transform, new Vector3( growLimit, growLimit, growLimit ), growTime, explosionInterpolation );
			
		m_circleInterpolationOutside = new FloatInterpolation( 0, growLimit * 0.5f * parentScale, growTime, explosionInterpolation ) ;

		// The inner edge runs expansionFactor times longer (0.26 s with the defaults) and starts
		// growTime*delayFactor later (0.04 s). It trails the outer edge toward the same end
		// radius, so the ring thins out after the outer edge stops.
		m_circleInterpolationInside = new FloatInterpolation( 0, growLimit * 0.5f * parentScale, growTime * expansionFactor, explosionInInterpolation ) ;
		m_circleInterpolationInside.SetDelay( growTime * delayFactor );

        // Vibrations
        m_repelVibrate = new GamePadVibrateAction( m_owner.GetControllerIndex()-1, VibrateRotor.Weak, 1, 0.4f, 0.3f, Ease.OutCirc ) ;
		m_repelVibrateOther = new GamePadVibrateAction( m_owner.GetControllerIndex()-1, VibrateRotor.Weak, 1, 0.4f, 0.3f, Ease.OutCirc ) ; 
 
        // mustn't forget to init everything
        Shader shader = Shader.Find("Transparent/Diffuse");

        m_recoverAttackCountour = new QuadRoundedCornersContour() ;
        m_recoverAttackCountour.width  = 0.15f ;
        m_recoverAttackCountour.height = 0f  ;
        m_recoverAttackCountour.cornerRadius = 1f ;
        m_recoverAttackCountour.numSegmentsPerCorner = 4 ;
        m_recoverAttackCue = Shape.GenerateGameObject() ;
        m_recoverAttackCue.SetOutContour( m_recoverAttackCountour ) ;
        m_recoverAttackCue.name = "attack revocer cue";

        m_recoverAttackCue.material.shader = shader ;
        m_recoverAttackCue.color = StyleManager.Get().GetAttackColor(m_owner.GetPlayerIndex()) ;
        m_recoverAttackCue.transform.parent = this.m_owner.transform ;
        m_recoverAttackCue.transform.localPosition = -Vector3.forward * 0.01f ;
        m_recoverAttackCue.transform.localScale = Vector3.one ;
        m_recoverAction = new ActionParallelList() ;

        float recoverTime = 0.2f;
		float limitWidth = 1 ;
		
        // Recover cue animation: the rounded quad grows from zero to full size and relaxes its
        // corners to the player's roundness, fading out slightly later than the shape settles.
        m_recoverAction.Add( new QuadRoundedCornersContour.HeightInterpolation( m_recoverAttackCountour, 0, limitWidth, recoverTime, Ease.OutQuad ) ) ; 
        m_recoverAction.Add( new QuadRoundedCornersContour.WidthInterpolation( m_recoverAttackCountour, 0, limitWidth, recoverTime, Ease.OutQuad ) ) ;
        m_recoverAction.Add( new QuadRoundedCornersContour.CornerRadiusInterpolation( m_recoverAttackCountour, 1, StyleManager.Get().playerRoundness, recoverTime, Ease.OutQuad )) ;
        m_recoverAction.Add( new LemonObject.ColorAlphaObjectInterpolation( m_recoverAttackCue, 0.3f, 0, recoverTime * 1.2f, Ease.InQuintic ) ) ;
            
        m_stopRecover = new ActionParallelList() ;
        // Cancels a running recover animation before hiding the cue, so an attack started
        // mid-recover doesn't leave it animating.
        m_stopRecover.Add( new StopAction( m_recoverAction ) ) ;
        m_stopRecover.Add( new LemonObject.ColorAlphaObjectInterpolation( m_recoverAttackCue, 0, 0.05f, Ease.InQuintic ) ) ;

        m_secondaryCircle = Circle.GenerateGameObject();
        m_secondaryCircle.name = "attack secondary circle" ;
        m_secondaryCircle.numSegments = 32 ;
        m_secondaryCircle.inRadius = 0 ;
        m_secondaryCircle.outRadius = 0 ;
        m_secondaryCircle.Init();
        m_secondaryCircle.material.shader = shader ;
        m_secondaryCircle.transform.parent = this.m_owner.transform ;
        m_secondaryCircle.transform.localPosition = Vector3.zero ;
        Color attackCol = StyleManager.Get().GetAttackColor(m_owner.GetPlayerIndex()) ;
         
        m_secondaryCircle.color = new Color( attackCol.r, attackCol.g, attackCol.b, 0.15f ) ;
        // The zero-size expand is a placeholder; TriggerAttack swaps in the real expansion before
        // each execution, delayed by half of growTime.
        m_secondaryCircleAction = new DelayedAction( m_secondaryCircle.Expand( 0, 0, 0, 0, 0, 0, 0, Ease.Linear, Ease.Linear ), growTime * 0.5f ) ;

        m_gamepadLightInterpolationIn = new GamepadLightInterpolation( 0, StyleManager.currentPalette.attack, growTime, Ease.Linear ) ;
        m_gamepadLightInterpolationOut = new GamepadLightInterpolation( 0, StyleManager.currentPalette.attack, StyleManager.currentPalette.players[m_owner.GetPlayerIndex()], this.recoverTime, Ease.OutQuad ) ;
        // Runs sequentially: light to attack color over growTime, then back to the player color
        // over recoverTime.
        m_gamepadLightInterpolation = new ActionList() ;
        m_gamepadLightInterpolation.Add( m_gamepadLightInterpolationIn ) ;
        m_gamepadLightInterpolation.Add( m_gamepadLightInterpolationOut ) ;
        
        // A dying owner resets the ring through Restart.
        m_owner.c_dieAndRespawn.playerDie.Subscribe( OnPlayerDeath ) ;

		outsideRadius = 0.001f ;
		InitMesh() ;

        timeStampOfLastRepel = -1f ;
    }
	
	/// <summary>
	/// Builds the index, UV and normal buffers once; later frames only replace vertex positions
	/// through UpdateVertices.
	/// </summary>
	void InitMesh(){
		m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
		m_mesh.Clear();
		GetComponent<Renderer>().material.color = StyleManager.Get().GetAttackColor(m_owner.GetPlayerIndex()) ;	

		UpdateVertices(false) ;
		
		int[] newTriangles = new int[numSegments * 2 * 3];
		int currentVert = 0;
		// Each pass spends 4 vertices (inner and outer at a segment's start angle, inner and outer
		// at its end angle) on two triangles forming one quad. With 36 segments that is 216
		// indices covering vertices 0 to 143.
		for( int i = 0; i < numSegments * 2 * 3; i += 6){
			newTriangles[i] = currentVert;
			newTriangles[i + 1] = currentVert + 1;
			newTriangles[i + 2] = currentVert + 2;
			
			currentVert++;
			newTriangles[i + 3] = currentVert + 2;
			newTriangles[i + 4] = currentVert + 1;
			newTriangles[i + 5] = currentVert;
			
			currentVert++;
			currentVert += 2;
		}
		m_mesh.triangles = newTriangles;
		
		int numVertices = m_mesh.vertices.Length;
		
		Vector2[] newUVs = new Vector2[numVertices];
		Vector3[] newNormals = new Vector3[numVertices];
		for( int i = 0; i < numVertices; i++ ){
			// u alternates 0 for inner and 1 for outer vertices; v steps per vertex pair, for
			// example vertex 5 gets v = 2/36.
			newUVs[i] = new Vector2( i % 2, 1 * (i/2) / (float) numSegments );
			newNormals[i] = new Vector3( 0, 0, -1 );
		}	
		m_mesh.uv = newUVs;
		m_mesh.normals = newNormals;
        m_mesh.RecalculateBounds();
	}

    /// <summary>
    /// With discontinued false, the gap share is 0 and each segment spans 2π/36 (10°), giving a
    /// closed ring. With true and the defaults, each segment spans 5.5° and a 27° gap opens every 6
    /// segments: 36×5.5° + 6×27° = 360°.
    /// </summary>
    private void UpdateVertices( bool discontinued )
    {
        Vector3[] newVertices = new Vector3[(numSegments + 1) * 4];

        int vIdx = 0;

        float spacePercentage = percentageSpace ;
        if( !discontinued )
        {
            spacePercentage = 0f;
        }
        float anglePos = 0;
        float anglePosSpace = 2 * Mathf.PI * (1f - spacePercentage ) / numSegments;
        float angleSpace = 2 * Mathf.PI * (spacePercentage) / numDashes;
        int numSegmentsPerDash = numSegments / numDashes;
        for (int i = 0; i < numSegments + 1; i++)
        {
            // The gap is added before the first segment too, so the first dash starts one gap past
            // angle 0.
            if (i % numSegmentsPerDash == 0)
                anglePos += angleSpace;

            // Sin feeds x and cos feeds y, so angle 0 points up and angles advance clockwise.
            float currX = Mathf.Sin(anglePos);
            float currY = Mathf.Cos(anglePos);

            newVertices[vIdx++] = new Vector3( insideRadius * currX, insideRadius * currY, 0);
            newVertices[vIdx++] = new Vector3( outsideRadius * currX, outsideRadius * currY, 0);
            anglePos += anglePosSpace;
            
            currX = Mathf.Sin(anglePos);
            currY = Mathf.Cos(anglePos);

            newVertices[vIdx++] = new Vector3( insideRadius * currX, insideRadius * currY, 0);
            newVertices[vIdx++] = new Vector3( outsideRadius * currX, outsideRadius * currY, 0);
        }
        m_mesh.vertices = newVertices;
    }

    /// <summary>
    /// Returns to the idle state, disabling the collider, stopping every interpolation and hiding
    /// the recover cue. The radii are zeroed before the vertex rebuild, so the ring collapses to a
    /// point.
    /// </summary>
    public void Restart()
    {
        m_coolDownTimer = 0 ;
        m_attacking = false ;
        holdAttack = false ;
        GetComponent<Collider>().enabled = false ;

        transform.localScale = Vector3.one * this.m_inactiveScale;
        m_scaleInterpolation.Stop() ;
        m_circleInterpolationOutside.Stop();
        m_circleInterpolationInside.Stop(); 
        m_stopRecover.Execute() ;
        m_secondaryCircleAction.Stop();
        new Circle.ExpandCircleAction( m_secondaryCircle, m_secondaryCircle.inRadius, m_secondaryCircle.outRadius, m_secondaryCircle.outRadius, 
                                       m_secondaryCircle.outRadius, 0.05f, 1f, 0f, Ease.InOutSin).Execute();
        outsideRadius = 0;
		insideRadius = 0;
		UpdateVertices(true);
    }

    /// <summary>
    /// Besides pausing the interpolations, m_frozen makes Update return at once, which halts the
    /// cooldown, attack delay and repel timers as well.
    /// </summary>
    public void Freeze()
    {
        m_frozen = true ;
        m_scaleInterpolation.Pause() ;
        m_circleInterpolationOutside.Pause() ;
        m_circleInterpolationInside.Pause() ;
    }

    public void UnFreeze()
    {
        m_frozen = false ;
        m_scaleInterpolation.Resume() ;
        m_circleInterpolationOutside.Resume() ;
        m_circleInterpolationInside.Resume() ;
    }

    /// <summary>
    /// Starts one attack; it is reached through the delayed countdown in Update.
    /// </summary>
    public void TriggerAttack() {
        m_stopRecover.Execute() ;

        timeAttacking = 0 ;
        enemiesKilledDuringLastAttack = 0 ;

        m_owner.c_replayablePlayer.RegisterAttack() ;
        // Frame-derived id shared by everything hit in this attack. For example, frame 100 and
        // player 2 give 502, so players with indices 0 to 4 get distinct ids in the same frame.
        attackId = Mathf.CeilToInt(Time.frameCount * 5f + m_owner.GetPlayerIndex());
        
        m_attacking = true ;
        
        var sfxPlayer = (m_owner.playerManager != null) ? m_owner.playerManager.gameManagersSet.soundEffectPlayer : SoundEffectPlayer.main ; 

        sfxPlayer.PlaySound( SoundLibrary.EffectList.MeleeAttackA, m_owner.gameObject );
        sfxPlayer.PlaySound( SoundLibrary.EffectList.MeleeAttackB, m_owner.gameObject );

        transform.localScale = new Vector3(m_inactiveScale, m_inactiveScale, m_inactiveScale) ;
        m_scaleInterpolation.Start() ;
        // One immediate step so the ring already has its starting scale on the trigger frame.
        m_scaleInterpolation.Update() ;
        m_circleInterpolationInside.Execute();
        m_circleInterpolationOutside.Execute();

        // The halo follows the ring's final radius: 1.75 and 1.2× that, 2.1, with the defaults.
        float triggeredSize =  m_circleInterpolationOutside.end ;
        float triggeredSize2 = triggeredSize * 1.2f ;
        m_secondaryCircle.UpdateVertices();
        m_secondaryCircleAction.SetAction( m_secondaryCircle.Expand(triggeredSize, triggeredSize , triggeredSize2, triggeredSize2, 0.2f, 1.2f, 0.2f, Ease.OutBack, Ease.InSin ) ) ;
        m_secondaryCircleAction.Execute() ;

        var gamepad = m_owner.c_playerController.GetDualShockExtension() ;
        if( gamepad != null )
        {
            m_gamepadLightInterpolationIn.controllerIndex = m_owner.GetControllerIndex()-1 ;
            m_gamepadLightInterpolationOut.controllerIndex = m_owner.GetControllerIndex()-1 ;
            m_gamepadLightInterpolation.Execute() ;
        }

        // Re-arms the one-shot recover cue that Update plays once the cooldown has elapsed.
        m_recovered = false ;

        onTrigger.Dispatch() ;
    }

    public void OnPlayerDeath( lemon.Event caller )
    {
        Restart();
    }

    public bool IsAttacking()
    {
        return m_attacking ;
    }

    public void ResetAttack()
    {
        m_resetAttack = true ;
    }

    /// <summary>
    /// Size advantage needs a margin of more than 1 in x scale: 3.5 against 2.4 wins, while 3.5
    /// against 2.6 does not.
    /// </summary>
    private bool AreYouGreaterThanThis( AttackCircle other )
    {
        return this.transform.localScale.x > other.transform.localScale.x + 1f;
    }

    /// <summary>
    /// Acts only while the attack is growing, though the collider may stay enabled for
    /// extraRepelTime afterwards, during which hits are ignored.
    /// </summary>
    void OnTriggerEnter( Collider col )
    {
        if (m_attacking && m_owner.IsAlive()) {
            if (col.CompareTag(PlayerStats.playerTag)) {
                if (col.gameObject == m_owner)
                    return;

                PlayerStats player2 = col.GetComponent(typeof(PlayerStats)) as PlayerStats;

                if (player2.IsAlive()) {

                    // Team -1 counts as no team. Friendly or non-lethal contact only pushes the
                    // other player away.
                    if( !GameMode.current.playersKillPlayers || (m_owner.GetTeam() != -1 && player2.GetTeam() == m_owner.GetTeam()) ){
                        float minRadius = .5f ;

                        Vector3 dist = player2.transform.position - transform.position;   //hit direction
                        float sqrDist = dist.sqrMagnitude ;
                        if( sqrDist <  minRadius )  {
                            Rigidbody player2RB = player2.GetComponent<Rigidbody>() ;

                            // The push grows as players overlap more: a squared distance of 0.2
                            // gives a velocity change of (0.5 − 0.2) × 10 = 3.
                            float totalForce = minRadius - sqrDist  ;
                            player2RB.AddForce( dist.normalized * totalForce * 10f , ForceMode.VelocityChange );
                        }    
                    }else{
                        Shield shield = m_owner.c_shield;
                        Shield shield2 = player2.c_shield;
                        AttackCircle attackCircle2 = player2.c_attackCircle;

                        // The opponent is hittable when it isn't attacking, when this ring is more
                        // than 1 larger, or when it is dead. Otherwise two rings clash and may
                        // repel.
                        if (!attackCircle2.IsAttacking() || this.AreYouGreaterThanThis( attackCircle2 ) || !player2.IsAlive() ) {
                            
                            PlayerStats.KillCause cause = PlayerStats.KillCause.Attack ;
                            // The trailer-versus test state skips shields and game-mode rules and
                            // kills outright.
                            if( TestSettings.Get().initialState == TestSettings.InitialState.TrailerVersus )
                            {
                                player2.c_dieAndRespawn.Die( this.m_owner, cause ) ;
                                // A kill clears the upcoming cooldown, because Update zeroes it
                                // when the attack ends.
                                m_resetAttack=true;
                                m_owner.ResetDash();
                            }
                            else if( shield2.IsActive() )
                            {
                                shield2.TakeDamage( this );
                            }
                            else if( GameMode.current.EvaluateKill( m_owner.gameObject, player2.gameObject, cause ) )
                            {
                                enemiesKilledDuringLastAttack ++ ;
                                player2.c_dieAndRespawn.Die( this.m_owner, cause ) ;
                                m_resetAttack=true;
                                m_owner.ResetDash();
                                
                                new PlayerChunkExplosionReaction( player2, transform.position, 6, 2 ).Execute() ;
                            }
                        } else {
                            // In a clash, this side is repelled unless the opponent is clearly
                            // bigger. An active shield on this player still repels it.
                            if( !attackCircle2.AreYouGreaterThanThis( this ) || shield.IsActive() ){
                                Repel( col.transform.position );
                            }
                        }
                    }
                }
            }else if( col.CompareTag( "AttackCircle" ) ){
                if( GameMode.current.playersKillPlayers ){
                    // Ring-on-ring contact repels in kill modes; Repel's id check limits this to
                    // once per attack.
                    Repel( col.transform.position );
                }
            }else if( col.CompareTag( "PickUp")){
				// The collider sits on a child of the pickup, so the component is read from its
				// parent.
				PickUp pickUp = col.transform.parent.GetComponent(typeof(PickUp)) as PickUp;
                if (pickUp.status == PickUp.Status.Active || pickUp.status == PickUp.Status.UnSetIcon) {
                    if( GameMode.current.EvaluateKill( m_owner.gameObject, col.gameObject, PlayerStats.KillCause.Attack ) ){
					    pickUp.Use(m_owner);
                    }
				}
            }
            else if( col.CompareTag( "VolleyBall") ){
                VolleyBall volleyBall = col.GetComponent<VolleyBall>() ;
                Vector3 ballToPlayer = volleyBall.transform.position - transform.position;
                // Hitting straight along your movement gives 15; moving sideways clamps to 0.7,
                // giving 10.5. A dash adds 8, so a straight dashing hit gives 23.
                float forceMultiplier = 15f * Mathf.Clamp( Vector3.Dot( m_owner.GetComponent<Rigidbody>().velocity.normalized, ballToPlayer.normalized ), 0.7f,  1f );
                if( m_owner.c_playerMovement.GetDashProgress() > 0.01f ) {
                    forceMultiplier += 8f;
                }

                volleyBall.HitHard( m_owner, this.attackId, forceMultiplier );
                m_owner.c_playerMovement.StopDashing();
                // Knockback points away from the ball and grows with the distance between ring
                // center and ball.
                m_owner.GetComponent<Rigidbody>().velocity = -ballToPlayer * 5f ;
            }else if( col.CompareTag( "Chunk") ){
                Rigidbody chunkRB = col.GetComponent<Rigidbody>();
                chunkRB.velocity = (col.transform.position - this.transform.position).normalized * 10f;
            }else if( col.CompareTag( "Enemy") ){
                m_owner.ResetDash();

                Enemy enemy = col.GetComponent(typeof(Enemy)) as Enemy;
                if (enemy != null) {
                    enemy.Die( m_owner, attackId, Enemy.DieCause.PlayerAttack );
                    enemiesKilledDuringLastAttack++ ;
                }
			}else if( col.CompareTag( "SubEnemy") ){
                m_owner.ResetDash();

                SubEnemy enemy = col.GetComponent(typeof(SubEnemy)) as SubEnemy;
                if (enemy != null) {
                    enemy.Die( m_owner, Enemy.DieCause.PlayerAttack );
                    enemiesKilledDuringLastAttack++ ;
                }
			}
		}
	}

    /// <summary>
    /// Order per frame: frozen bail-out, the attack or post-attack mesh updates, input and cooldown
    /// handling, then the delayed-trigger countdown.
    /// </summary>
    void Update ()
    {
        if( m_frozen )
        {
            return ;
        }

        if ( m_attacking ) {
			timeAttacking += Time.deltaTime ;
			// Kept at zero while attacking so the post-attack collider window always starts fresh.
			m_repelTimer = 0f;
			GetComponent<Collider>().enabled = true ;

			m_scaleInterpolation.Update() ;
			
			outsideRadius = m_circleInterpolationOutside.val;
			insideRadius = m_circleInterpolationInside.val;
			// The attack ends when the scale animation stops. Cooldown is 0.8 s normally, or 0 if
			// a kill or ResetAttack requested a reset.
			if (m_scaleInterpolation.Status() == ActionStatus.Stopped && !holdAttack ) {
				m_coolDownTimer = cooldown ;
				if( m_resetAttack ) {
					m_resetAttack = false ;
					m_coolDownTimer = 0 ;
				}
				m_attacking = false ;
			}

			UpdateVertices(false);
		} else {
			// The inner edge outlasts the outer one, so the mesh keeps updating after the attack
			// flag drops. The collider stays enabled only for extraRepelTime (0.1 s) of that tail.
			if( m_circleInterpolationInside.Status() != ActionStatus.Stopped ) {
				timeAttacking += Time.deltaTime ;
				outsideRadius = m_circleInterpolationOutside.val;
				insideRadius = m_circleInterpolationInside.val;
				UpdateVertices(false) ;
				justFinish = true ;

				if(m_repelTimer < extraRepelTime){
					m_repelTimer += Time.deltaTime ;
					if(m_repelTimer >= extraRepelTime){
						GetComponent<Collider>().enabled = false ;
					}
				}

			} else if( justFinish ) {
				timeAttacking = 0 ;
				justFinish = false ;
				UpdateVertices(false) ;
				Color c = GetComponent<Renderer>().material.color ;
				GetComponent<Renderer>().material.color = new Color( c.r, c.g, c.b, 0.3f );
			} else {
				GetComponent<Collider>().enabled = false ;
			}

            if( m_coolDownTimer <= 0f ){
                // Input during cooldown is not queued; it only plays a refusal sound. Input once
                // the cooldown has elapsed arms the countdown below.
                if( m_playerController.GetAttackDown(this)) {
                    m_attackDelay = attackDelay ;
                } else if( !m_recovered ) {
                    m_recovered = true ;
					m_recoverAction.Execute() ;
                }
            }else{
                m_coolDownTimer -= Time.deltaTime;
                if( m_playerController.GetAttackDown(this)){
                    var sfxPlayer = (m_owner.playerManager != null) ? m_owner.playerManager.gameManagersSet.soundEffectPlayer : SoundEffectPlayer.main ;
                    sfxPlayer.PlaySound( SoundLibrary.EffectList.CouldntAttackNow, m_owner.gameObject );
                }
            }
		}

        // With the default attackDelay of 0, TriggerAttack runs in the same frame the input is
        // read.
        if( m_attackDelay <= 0 ){
            m_attackDelay = 1000000000f ;
            TriggerAttack();
        }else{
            m_attackDelay -= Time.deltaTime;
        }

	}

	public void Repel( Vector3 repelOrigin )
	{
		Repel(repelOrigin, 1f);
	}

	/// <summary>
	/// The result replaces the player's velocity, because subtracting the current velocity before
	/// the VelocityChange leaves exactly direction × repelingForce × multiplier, which is 10 by
	/// default.
	/// </summary>
	public void Repel( Vector3 repelOrigin, float forceMultiplier ) {
        // Only one repel per attack id, however many contacts occur.
        if( m_lastRepelId == attackId ){
            return ;
        }
		m_lastRepelId = attackId ;

		m_owner.c_playerMovement.SetInAirForJumping(false);
        m_owner.ResetDash() ;

		// Effects and sound are centred halfway between this ring and the contact.
		Vector3 repelCenter = ( transform.position + repelOrigin ) * 0.5f;
		
		SoundLibrary.Get().PlaySound( SoundLibrary.EffectList.Repel, repelCenter );
		WaveExpansionEffect wave = InstancePoolManager<WaveExpansionEffect>.Get().GetInstance();
		wave.expandSize = 2f;
		wave.expandTime = 0.4f;
		wave.Expand( repelCenter ).Execute();

		// Particles are throttled to one burst per 0.2 s. The −1 start stamp lets the first repel
		// always emit them.
		if( Time.time - timeStampOfLastRepel > 0.2f ){
			EmitAttackParticles( repelCenter );
		}

		Rigidbody playerRB = m_owner.GetComponent(typeof(Rigidbody)) as Rigidbody;
        playerRB.AddForce( (transform.position - repelOrigin).normalized * repelingForce * forceMultiplier - playerRB.velocity, ForceMode.VelocityChange ) ;

		PlayerMovement playerMovement = m_owner.c_playerMovement ;
		playerMovement.StopDashing ();

		if( cameraManager != null )
			cameraManager.ShakeCam( 0.2f, 10 , 0.2f );

		m_repelVibrate.Execute() ;

        timeStampOfLastRepel = Time.time ;

        // Multikill notification
		m_owner.c_multikillListener.NotifyRepel();
	}

	/// <summary>
	/// Two pooled emitters fire in opposite directions, perpendicular to the contact direction
	/// within the XY plane.
	/// </summary>
	private void EmitAttackParticles( Vector3 contactPoint ){
		Vector3 toContactReal = (contactPoint  - transform.position).normalized;
		Vector3 dir = Vector3.Cross(toContactReal, Vector3.forward) ;

		AttackRepelParticles dust = InstancePoolManager<AttackRepelParticles>.Get().GetInstance() ;
		dust.color = GetComponent<Renderer>().material.color ;
		dust.Setup( contactPoint, dir );
		dir = -Vector3.Cross(toContactReal, Vector3.forward) ;
		dust = InstancePoolManager<AttackRepelParticles>.Get().GetInstance() ;
		dust.color = GetComponent<Renderer>().material.color ;
		dust.Setup( contactPoint, dir );
	}

	public void OnPaletteChange()
	{
		ApplyPalette( StyleManager.currentPalette ) ;
	}

	/// <summary>
	/// Re-tints every colored part. The recover cue gets alpha 0, so it stays hidden until its
	/// animation runs. The light chain's shared attack color and its final player color are both
	/// updated.
	/// </summary>
	public void ApplyPalette( Palette palette )
	{
		GetComponent<Renderer>().material.color = palette.attack ;
        Color attackCol = palette.attack ;
        m_secondaryCircle.color = new Color( attackCol.r, attackCol.g, attackCol.b, 0.15f ) ;
        m_recoverAttackCue.color = new Color( attackCol.r, attackCol.g, attackCol.b, 0f ) ;

        m_gamepadLightInterpolationIn.end = attackCol ;
        m_gamepadLightInterpolationOut.start = attackCol ;
		m_gamepadLightInterpolationOut.end = palette.players[m_owner.GetPlayerIndex()] ; 
	}

}

}
