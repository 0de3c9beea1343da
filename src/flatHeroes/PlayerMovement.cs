/*
 * Drives one player's rigidbody movement: running, jumping with a short grace window after
 * contact, wall jumps, variable jump height, dashes, levitation and chained dashes. A Sticky mode
 * instead springs the player around an anchor point, and a ladder of presentation modes enables
 * mechanics and feedback one step at a time. Init must run first, because it caches the owner,
 * controller, colliders, dash circles and feedback actions that everything else uses. Collision
 * callbacks record the most floor-like contact, the per-frame methods turn it into a contact timer
 * and read jump and dash input, and the fixed-step methods apply forces and dash velocity.
 */
using UnityEngine;
using lemon;
using Rewired;
using Rewired.ControllerExtensions;
using lemon.flat;
using Event = lemon.Event;

namespace flatHeroes {
  public class PlayerMovement : MonoBehaviour {
    /// <summary>
    /// The numeric order of these values is relied on, because IsModeOrHigher, IsMovementMode and
    /// NumPresentationStates compare them as ints. Player is 0, Sticky 1, Off 2,
    /// PresentationSlideBase 3 and PresentationParticles 24, so each later presentation mode also
    /// gets the features gated on earlier ones. Inserting or reordering entries changes what every
    /// mode unlocks.
    /// </summary>
    public enum Mode {
      Player,
      Sticky,
      Off,
      PresentationSlideBase,
      PresentationSlideDrag,
      PresentationSlideJump,
      PresentationSlideAirControl,
      PresentationSlideVariableJump,
      PresentationSlideWallJump,
      PresentationSlideDash,
      PresentationLevitation,
      PresentationSlideTweakVariableJump,
      PresentationSlideTweakAirControl,
      PresentationDashAzp,
      PresentationStickToWall,
      PresentationVariableLevitation,
      PresentationGhostJump,
      Presentation200FPS,
      FinishedMovement,
      PresentationPhysics,
      PresentationSoundEffects,
      PresentationTrails,
      PresentationDashCircles,
      PresentationVibration,
      PresentationParticles,
    };
    /// <summary>
    /// When true, Update no longer drops presentation modes back to Player, and it switches Player
    /// mode to PresentationSlideBase after that frame's movement.
    /// </summary>
    public bool forcePresentationMode = false;
    public Mode mode = Mode.Off;
    /// <summary>
    /// Bounds of the presentation range, compared as ints by IsMovementMode and
    /// NumPresentationStates, so the presentation entries must stay contiguous between them.
    /// </summary>
    public static Mode s_firstPresentationMode = Mode.PresentationSlideBase;
    public static Mode s_lastMode = Mode.PresentationParticles;
    /// <summary>
    /// When true, the mode checks for sounds, particles, dash circles, levitation and the
    /// PresentationPhysics tuning pass whatever the current mode, and SetMode turns speed lines on
    /// for the modes that would otherwise turn them off.
    /// </summary>
    public static bool s_unlockAnimation = false;
    /// <summary>
    /// Static, so one event is shared by all players; before each dispatch, data is set to the
    /// dispatching owner's playerEventData so listeners can tell who dashed.
    /// </summary>
    public static Event onDash = new Event();
    public static Event onTripleDash = new Event();
    public static Event onDashAttack = new Event();
    /// <summary>
    /// Speed given to each Sticky player, in opposite directions, when the two touch in
    /// OnTriggerEnter.
    /// </summary>
    public static float impactFactor = 2f;
    
    public float noobLevel = 0f;
    
    PlayerStats m_owner = null;
    PlayerController m_playerController = null;    
    
    /// <summary>
    /// Horizontal acceleration, applied each fixed step as a velocity change while below
    /// m_speedMax. GameMovementPresentationFixed overwrites it with 23, 19.5 or 12, and the written
    /// value stays in use after the mode returns to Player.
    /// </summary>
    public float m_speedAcc = 23f;
    public float m_speedMax = 4f;
    
    /// <summary>
    /// Scale of the damping on upward speed while the jump button is not held; with a 0.02 s step,
    /// a jump rising at 6 loses 6 * 0.02 * 10 = 1.2 per step.
    /// </summary>
    float m_controllableJumpForce = 10f;
    /// <summary>
    /// Scale of the extra speed added along gravity when the stick is pushed that way in the air.
    /// </summary>
    float m_controllableFallForce = 5f;
        
    /// <summary>
    /// Speed added along the jump direction; MovePresentationSlide overwrites it with 6.4 or 6.
    /// </summary>
    public float m_jumpForce = 6f;
    /// <summary>
    /// Share of horizontal speed removed per second when not accelerating: at 4 units/s with a 0.02
    /// s step, 4 * 0.02 * 1.4 = 0.112 is lost per step. GameMovementPresentationFixed may overwrite
    /// it with 20, 1.4 or 0.2.
    /// </summary>
    public float m_friction = 1.4f;
    /// <summary>
    /// Weight of the against-gravity part of the jump direction: with 2, a jump off a wall normal
    /// of (1,0,0) goes along (1,2,0) normalized, about (0.45, 0.89).
    /// </summary>
    public float m_jumpY = 2;
    /// <summary>
    /// Dash speed in units per second; a dash that runs out keeps 10 percent of it.
    /// </summary>
    public float m_dashForce = 14;
    /// <summary>
    /// Length of a directional dash in seconds, and the time base for spacing circles and speed
    /// lines.
    /// </summary>
    public float m_dashTime = 0.08f;
    /// <summary>
    /// A released levitation stops at once only while more than this many seconds remain.
    /// </summary>
    public float m_minLevitationTime = 0.07f;
    /// <summary>
    /// Length of a levitation, which is a dash started with no direction.
    /// </summary>
    public float m_maxLevitationTime = 0.500f;
    /// <summary>
    /// Value the contact timer is refilled to on floor contact; since it counts down after leaving,
    /// a jump is still possible for up to 0.22 s after walking off a ledge.
    /// </summary>
    float m_timeToJumpAfterColliding = 0.22f;
    /// <summary>
    /// Smallest dot product of a contact normal with the gravity direction seen since the last
    /// frame update. A floor gives about -1, a wall about 0 and a ceiling about 1, while 2 is above
    /// any dot of unit vectors and so means no contact.
    /// </summary>
    float m_lowestCollisionDotThisFrame = 2f;
    /// <summary>
    /// While set, the per-frame movement methods still count their timers down but skip input, jump
    /// and dash handling.
    /// </summary>
    bool m_frozen = false;

    [HeaderAttribute("Vibration")]
    float landVibrationThreshold = 4.5f;
    /// <summary>
    /// These strengths and durations are copied into the vibration actions on every wall or
    /// platform contact, so changes take effect at the next contact.
    /// </summary>
    float startStepVibrationStrenght = 0.8f;
    float endStepVibrationStrenght = 0.4f;
    float vibrateStepTime = 0.09f;
    float startLandVibrationStrenght = 1.0f;
    float endLandVibrationStrenght = 1.0f;
    float vibrateLandTime = 0.16f;
    
    /// <summary>
    /// Signed contact clock: counts up from 0 while the contact timer is positive and down from 0
    /// while it is negative, snapping to 0 at each switch. A negative value means the player was
    /// airborne, which the landing vibration requires.
    /// </summary>
    public float timeColliding;
        
    /// <summary>
    /// Normal of the contact chosen in OnCollisionStay, or the reverse of the dash direction after
    /// a dash reaches a wall; it sets the jump direction and the floor test.
    /// </summary>
    Vector3 m_collidingNormal = Vector3.zero;
    public Vector3 collidingNormal { get { return m_collidingNormal; } }    
    
    /// <summary>
    /// Tag of the collider that supplied m_collidingNormal; a dash continues through a contact only
    /// when this is Enemy.
    /// </summary>
    string m_collidingTag;
    /// <summary>
    /// Contact timer in seconds. A positive value means the player counts as touching and may jump,
    /// a negative one means airborne and may dash. It drops by deltaTime each frame and is refilled
    /// from m_lowestCollisionDotThisFrame.
    /// </summary>
    float m_colliding = 0.0f;
    /// <summary>
    /// Seconds during which OnCollisionStay ignores contacts, so the surface just jumped from is
    /// not registered again; a jump sets it to 0.05.
    /// </summary>
    float m_justJumped = 0.0f;
    /// <summary>
    /// Set by a jump and cleared by contacts and dashes; it enables the variable-jump damping and
    /// changes the fast-fall condition.
    /// </summary>
    bool m_inAirForJumping = false;
    
    /// <summary>
    /// Seconds of dash or levitation left; zero or below means not dashing.
    /// </summary>
    float m_dashing = -1f;
    Vector3 m_dashingDirection;
    bool m_alreadyDashed = false;
    public bool alreadyDashed { get { return m_alreadyDashed; } }  
    
    /// <summary>
    /// Squared-length limit: a dash direction above it makes a directional dash, and one below it
    /// makes a levitation. It also decides whether the chaining window keeps its levitation slack.
    /// </summary>
    float m_levitationDeadZone = 0.1f;
    /// <summary>
    /// Chaining state: after a dash, a jump press within m_multiDashTimer seconds starts another.
    /// StartDashing sets the window to max(0.016, 0.06 - 0.02 * counter) + 0.02, giving 0.08, 0.06,
    /// 0.04 and then 0.036 s for the first four dashes. GameMovement resets m_dashCounter when a
    /// contact allows a jump.
    /// </summary>
    float m_multiDashTimer = 0f;
    float m_multiDashWindow = 0.06f;
    float m_multiDashWindowExtraLevitation = 0.02f;
    float m_multiDashWindowMultiplier = 0.02f;
    float m_multiDashWindowMin = 0.016f;
    int m_dashCounter = 0;
    
    public ParticleSystem dashParticles;
    
    /// <summary>
    /// Reusable ring effects; each dash places at most numDashCircles of them along its path.
    /// </summary>
    Circle[] m_dashCircles;
    public int numDashCircles = 3;
    public bool spawnCircles = true;
    public Vector3 m_dashCirclesAngleOffset = new Vector3(0f, 0f, 0.5f);   
    /// <summary>
    /// Remaining-dash-time thresholds and indices that pace circle and speed-line spawning in
    /// ProcessDashing; StartDashing sets their values.
    /// </summary>
    float m_dashGoalCircle = 0.0f;
    float m_dashCircleStep = 0.0f;
    int m_currentDashCircle = 0;
    
    int m_numSpeedLines = 5;
    float m_dashGoalSpeedLine = 0.0f;
    float m_dashSpeedLineStepMin = 0.0f;
    float m_dashSpeedLineStepMax = 0.0f;
    int m_currentDashSpeedLine = 0;
    
    public bool allowVerticalControl = false;
    /// <summary>
    /// Radius of the next dash circle. It is reset to expandRadius for each dash and shrunk by 10
    /// percent before each circle, so 0.2 gives 0.18, 0.162 and 0.1458.
    /// </summary>
    float currentRadius;
    public float expandRadius = 0.2f;
    public float expandTime = 0.1f;
    public float expandConcentricFactor = 1.2f;
    public float expandInDelay = 0.03f;
    public Ease expandInterpolation;
    /// <summary>
    /// Distance between successive circles, the dash speed times the circle step: 14 * 0.016 =
    /// 0.224 units.
    /// </summary>
    float m_dashCircleDistanceStep;
    /// <summary>
    /// Where the dash began; circles are placed from this point rather than from the moving player.
    /// </summary>
    Vector3 m_startDashPosition;

    /// <summary>
    /// Sticky state: m_stickySpeeed is the spring velocity, and m_stickyInnertia carries a share of
    /// each frame's motion into the edge clamp. m_lastStikyImpact is added to the motion once, then
    /// cleared by MoveStickUpdate.
    /// </summary>
    Vector3 m_stickySpeeed = Vector3.zero, m_stickyInnertia = Vector3.zero;
    public Vector3 m_lastStikyImpact = Vector3.zero;
    /// <summary>
    /// Sticky multipliers for stick speed, for the spring pull toward the anchor and for per-second
    /// damping, each further scaled by the transform's x scale.
    /// </summary>
    public float stickyFactor = 4f;
    public float stickyRangeFactor = 4500f;
    public float stickySpringFactor2 = 59f;
    float stickyInnertiaFactor = 0.3f;
    float stickyInnertiaDrag = 0.95f;
    /// <summary>
    /// Sticky anchor: a camera-local point while the player is parented to the main camera, and a
    /// world point once converted after a parent change.
    /// </summary>
    public Vector3 stickyOffset = Vector3.zero;
    Transform m_stickyPreviousParent = null;
    /// <summary>
    /// Seconds during which stick input is ignored in Sticky mode; a clap sets it to 0.7.
    /// </summary>
    float m_reactionUncontrol = 0f;
    
    /// <summary>
    /// Holds a layer index, which is compared with GameObject.layer, while the two fields below
    /// hold bit masks for raycasts.
    /// </summary>
    int m_layerIgnoreBullets;
    int m_wallLayer;
    int m_platformLayer;
    
    /// <summary>
    /// The two step vibrations are used in turn, one per wall or platform contact.
    /// </summary>
    GamePadVibrateAction[] m_stepVibrateArray;
    int m_stepIndex;
    GamePadVibrateAction m_landVibrate;
    
    /// <summary>
    /// Queued action that switches the target's mode; Step returns Stopped, so it applies once when
    /// the action runs.
    /// </summary>
    public class SetModeAction : Action {
      public Mode mode;
      public PlayerMovement target;
      public SetModeAction(PlayerMovement target, Mode mode) {
        this.mode = mode;
        this.target = target;
      }
      
      protected override ActionStatus Step() {
        target.SetMode(mode);
        Debug.Log("Mode: " + mode);
        return ActionStatus.Stopped;
      }
    }
  
    // Shape
    // ==========
    public enum Shape { Square, Circle };
    /// <summary>
    /// Tracks which collider is enabled, as switched by SetModeCircle and SetModeSquare.
    /// </summary>
    Shape m_movementShape;
      
    // Colliders for each movement shape
    // ======== 
    public FadeOutEmitter clap;
    /// <summary>
    /// The object's own collider is used for the square shape, and Init adds a disabled sphere
    /// collider for the circle shape.
    /// </summary>
    Collider m_boxCollider;
    Collider m_sphereCollider;
    
    // Dash feedback
    // ==========
    ActionList m_lightFeedback;
    /// <summary>
    /// Gamepad light pulse for dashes, built from two light-intensity interpolations in one
    /// ActionList and played only for controllers with a DualShock 4 extension.
    /// </summary>
    GamepadLightIntensityInterpolation m_lightFeedbackIn;
    GamepadLightIntensityInterpolation m_lightFeedbackOut;

    Vector3 m_previousVelocity;
    
    Rigidbody m_rigidBody;

    /// <summary>
    /// Must run before Update, FixedUpdate and the collision callbacks, which all use the owner,
    /// controller and rigidbody cached here. Each call adds another sphere collider, another set of
    /// circles and another death subscription.
    /// </summary>
    public void Init(PlayerStats player) {
      m_owner = player;
      m_frozen = false;
      
      // NameToLayer returns an index; shifting by it turns the wall and platform layers into masks
      // that can be ORed for Physics.Raycast.
      m_layerIgnoreBullets = LayerMask.NameToLayer("BulletIgnoreCollision");
      m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
      m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
      
      m_playerController = m_owner.GetComponent(typeof(PlayerController)) as PlayerController;
      m_playerController.RegisterInput(this);
      allowVerticalControl = false;
      
      // Shape
      // ==========
      m_movementShape = Shape.Square;
    
      // Colliders for each movement shape
      // ========        
      m_boxCollider = GetComponent<Collider>();
      // Added disabled, so the square collider is the only one active until SetModeCircle.
      m_sphereCollider = gameObject.AddComponent(typeof(SphereCollider)) as SphereCollider;
      m_sphereCollider.enabled = false;

      // One ring per circle slot, named by slot and player index and set to 32 segments before its
      // Init.
      Circle prefab = Resources.Load("circle", typeof(Circle)) as Circle;
      m_dashCircles = new Circle[numDashCircles];
      for(int i=0; i<numDashCircles; i++) {
        m_dashCircles[i] = Instantiate(prefab) as Circle;
        m_dashCircles[i].name = "Circle Dash" + i + " P" + m_owner.GetPlayerIndex();
        m_dashCircles[i].numSegments = 32;
        m_dashCircles[i].Init();
      }

      // A dying player stops any dash or levitation.
      m_owner.c_dieAndRespawn.playerDie.Subscribe(OnPlayerDeath);
      
      float magnitude = 0.5f;
      // The clap's colour is read again from the style on every clap.
      clap = new FadeOutEmitter(2, Vector3.right * magnitude, Vector3.left * magnitude, 0.1f, 0.3f);
      clap.color = StyleManager.Get().GetSpecialColor();
      clap.emitter.transform.localScale = Vector3.one * 0.32f;

      // Steps alternate between two actions on the weak rotor; landing uses its own action on the
      // strong rotor.
      m_stepVibrateArray = new GamePadVibrateAction[2];
      m_stepVibrateArray[0] = new GamePadVibrateAction(0, VibrateRotor.Weak, startStepVibrationStrenght, endStepVibrationStrenght, 0.1f, Ease.OutCubic);
      m_stepVibrateArray[1] = new GamePadVibrateAction(0, VibrateRotor.Weak, startStepVibrationStrenght, endStepVibrationStrenght, 0.1f, Ease.OutCubic);
      m_landVibrate = new GamePadVibrateAction(0, VibrateRotor.Strong, startLandVibrationStrenght, endLandVibrationStrenght, 0.15f, Ease.OutQuad);

      // Dash feedback
      // ==========
      m_lightFeedbackIn = new GamepadLightIntensityInterpolation(0, 0.6f, m_dashTime, Ease.Linear);
      m_lightFeedbackOut = new GamepadLightIntensityInterpolation(0, 0.6f, 0.2f, m_dashTime, Ease.OutQuad);
      // The controller index is filled in at dash time, just before the pulse runs.
      m_lightFeedback = new ActionList();
      m_lightFeedback.Add(m_lightFeedbackIn);
      m_lightFeedback.Add(m_lightFeedbackOut);

      m_rigidBody = GetComponent<Rigidbody>();

    }
    
    /// <summary>
    /// Only one collider is enabled at a time, so physics always uses the shape that is set.
    /// </summary>
    public void SetModeCircle() {
      m_movementShape = Shape.Circle;
      m_boxCollider.enabled = false;
      m_sphereCollider.enabled = true;
    }
    
    public void SetModeSquare() {
      m_movementShape = Shape.Square;
      m_boxCollider.enabled = true;
      m_sphereCollider.enabled = false;
    }
    
    public bool IsFrozen() {
      return m_frozen;
    }
    /// <summary>
    /// A kinematic body is not moved by physics; the per-frame methods also stop reading input
    /// while m_frozen is set.
    /// </summary>
    public void Freeze() {
      m_frozen = true;
      m_rigidBody.isKinematic = true;
    }
    /// <summary>
    /// Only Player and presentation modes get a dynamic body back, so in Sticky or Off the body
    /// stays kinematic.
    /// </summary>
    public void UnFreeze() {
      m_frozen = false;
      
      if(IsMovementMode()) {
        m_rigidBody.isKinematic = false;
      }
    }
    
    /// <summary>
    /// True for Player and for every value from s_firstPresentationMode to s_lastMode, so false for
    /// Sticky and Off.
    /// </summary>
    private bool IsMovementMode() {
      int modeInt = (int)mode;
      return modeInt == (int)Mode.Player || (modeInt >= (int)s_firstPresentationMode && modeInt <= (int)s_lastMode);
    }
    
    /// <summary>
    /// Compares enum positions. For a presentation mode X, it is true for X and every later
    /// presentation mode and false for Player, Sticky and Off, which is why callers add a separate
    /// Player check when Player should get the feature.
    /// </summary>
    public bool IsModeOrHigher(Mode reference) {
      return (int)mode >= (int)reference;
    }
    
    /// <summary>
    /// With the current bounds this is 24 - 3 + 1 = 22.
    /// </summary>
    public static int NumPresentationStates() {
      return (int)s_lastMode - (int)s_firstPresentationMode + 1;
    }
    
    /// <summary>
    /// Velocity is only written to a non-kinematic body; rotation and the dash state are reset
    /// either way.
    /// </summary>
    public void Restart() {
      if(!m_rigidBody.isKinematic) {
        m_rigidBody.velocity = Vector3.zero;
        m_rigidBody.angularVelocity = Vector3.zero;
      }
      
      transform.rotation = Quaternion.identity;
      StopDashing();
      ResetDash();
    }
    
    /// <summary>
    /// Stops the dash or levitation when the owner dies.
    /// </summary>
    public void OnPlayerDeath(Event caller) {
      StopDashing();
    }
    
    // Dash
    // =====
    public void StartDashing(Vector3 dashDirection) {
      // Called with a normalized stick direction. A unit vector starts a directional dash of
      // m_dashTime, and a zero vector starts a levitation of m_maxLevitationTime when the mode
      // allows it. Every call, even one that starts nothing, is recorded for replay and sets the
      // next chaining window. It also counts the dash, marks it used and restarts the particles
      // and effect pacing.
      m_owner.c_replayablePlayer.RegisterDash(dashDirection);
      m_dashingDirection = dashDirection;
      if(m_dashingDirection.sqrMagnitude > m_levitationDeadZone) {
        // Sounds go through the owner's game manager set when there is one, and through the global
        // effect player otherwise; the same pattern recurs below.
        if(IsModeOrHigher(Mode.PresentationSoundEffects) || (int)mode == (int)Mode.Player || s_unlockAnimation) {
          if(m_owner.playerManager != null) {
            m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.PlayerDash, m_owner.gameObject);
          } else {
            SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.PlayerDash, m_owner.gameObject);
          }
        }
        m_dashingDirection.Normalize();
        m_dashing = m_dashTime;
      } else {
        if(IsModeOrHigher(Mode.PresentationLevitation) || (int)mode == (int)Mode.Player || s_unlockAnimation) {
          if(IsModeOrHigher(Mode.PresentationSoundEffects) || (int)mode == (int)Mode.Player || s_unlockAnimation) {
            if(m_owner.playerManager != null) {
              m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.AirStop, m_owner.gameObject);
            } else {
              SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.AirStop, m_owner.gameObject);
            }
          }
          m_dashingDirection = Vector3.zero;
          // With a zero direction, ProcessDashing holds velocity at zero until the levitation runs
          // out or is released.
          m_dashing = m_maxLevitationTime;
        }
      }
      
      // Computed before m_dashCounter is incremented, so the first dash gets the widest window.
      m_multiDashTimer = Mathf.Max(m_multiDashWindowMin, m_multiDashWindow - m_multiDashWindowMultiplier * m_dashCounter) + m_multiDashWindowExtraLevitation;
      m_dashCounter++;
      
      // Fires on the third dash of a chain.
      if(m_dashCounter == 3) {
        onTripleDash.data = m_owner.playerEventData;
        onTripleDash.Dispatch();
      }

      m_alreadyDashed = true;
      m_inAirForJumping = false;
      // Simulate with a tiny time is called before Play; the particles take the player's colour
      // and are rotated from the transform's up vector.
      dashParticles.Simulate(0.005f, true);
      dashParticles.startColor = m_owner.GetColor();
      dashParticles.startRotation = Mathf.Atan2(-transform.up.y, transform.up.x);
      dashParticles.Play();
      
      // With a dash of 0.08 s and 3 circles, the step is 0.08 / 5 = 0.016 s. Circles appear when
      // 0.048, 0.032 and 0.016 s remain, 0.224 units apart.
      m_dashCircleStep = m_dashTime / (numDashCircles + 2);
      m_dashGoalCircle = m_dashTime - m_dashCircleStep * 2;
      m_dashCircleDistanceStep = m_dashForce * m_dashCircleStep;
      m_currentDashCircle = 0;
      // Starting the index at the circle count makes the spawn test in ProcessDashing fail, for
      // modes that do not show circles.
      if(!IsModeOrHigher(Mode.PresentationDashCircles) && (int)mode != (int)Mode.Player && !s_unlockAnimation) {
        m_currentDashCircle = numDashCircles; // avoid spawning circles
      }
      
      // Speed lines are spaced by a random step between 0.08 / 5 = 0.016 and 0.08 / 3 ≈ 0.027 s,
      // so the first may appear when 0.053 to 0.064 s remain. m_numSpeedLines must stay above 2
      // for the upper step to be defined.
      m_dashSpeedLineStepMin = m_dashTime / m_numSpeedLines;
      m_dashSpeedLineStepMax = m_dashTime / (m_numSpeedLines - 2);
      m_dashGoalSpeedLine = m_dashTime - Random.Range(m_dashSpeedLineStepMin, m_dashSpeedLineStepMax);
      m_currentDashSpeedLine = 0;
      
      // For a levitation both thresholds drop below zero; because ProcessDashing only runs while
      // m_dashing is positive, no circles or speed lines appear.
      if(m_dashingDirection.sqrMagnitude < 0.01f) {
        m_dashGoalCircle -= m_dashTime;
        m_dashGoalSpeedLine -= m_dashTime;
      }
      m_startDashPosition = transform.position;
      currentRadius = expandRadius;
      
      // The light actions get one less than GetControllerIndex, the same conversion used for
      // vibrations.
      DualShock4Extension dualShock4 = m_owner.c_playerController.GetDualShockExtension();
      if(dualShock4 != null) {
        m_lightFeedbackIn.controllerIndex = m_owner.GetControllerIndex() - 1;
        m_lightFeedbackOut.controllerIndex = m_owner.GetControllerIndex() - 1;
        m_lightFeedback.Execute();
      }
      
      // Dispatched last, so listeners see the dash state fully set up.
      onDash.data = m_owner.playerEventData;
      onDash.Dispatch();
    }
  
    /// <summary>
    /// Ends a dash or levitation at once and leaves velocity as it is; callers set velocity where
    /// they need it.
    /// </summary>
    public void StopDashing() {
      m_dashing = 0;
      dashParticles.Stop();
    }
  
    /// <summary>
    /// Lets the next jump press in the air start a dash again.
    /// </summary>
    public void ResetDash() {
      m_alreadyDashed = false;
    }
    
    /// <summary>
    /// In Sticky mode, two players touching clap, but only when neither player's clap is active.
    /// The clap plays midway between them, offset 0.1 toward negative z, pushes them apart and
    /// removes stick control for 0.7 s. Colliders with the player tag are expected to carry a
    /// PlayerMovement.
    /// </summary>
    void OnTriggerEnter(Collider other) {
      if(other.CompareTag(PlayerStats.playerTag) && mode == Mode.Sticky) {
        PlayerMovement otherMovement = other.GetComponent<PlayerMovement>();
        if(clap.IsActive() == false && otherMovement.clap.IsActive() == false) {
          clap.color = StyleManager.Get().GetSpecialColor();
          clap.emitter.transform.position = (m_owner.transform.position + other.transform.position) * 0.5f + Vector3.back * 0.1f;
          clap.Execute();
          // With impactFactor 2, each player gets speed 2 along the line between centres, in
          // opposite directions; MoveStickUpdate applies it at 0.05 times the scale per frame.
          Vector3 impactDir = (transform.position - otherMovement.transform.position).normalized;
          m_stickySpeeed = impactDir * impactFactor;
          otherMovement.m_stickySpeeed = -impactDir * impactFactor;
          m_reactionUncontrol = 0.7f;
          otherMovement.m_reactionUncontrol = m_reactionUncontrol;
        }
      }
    }
    
    /// <summary>
    /// Any new collision makes the dash available again. Wall and Platform contacts that are not
    /// active dangers give step feedback: a sound, a step vibration, a landing vibration on hard
    /// arrivals from the air, and particles at each contact point. An active danger only plays the
    /// kill sound at its position.
    /// </summary>
    void OnCollisionEnter(Collision col) {
      ResetDash();
      
      if(col.collider.CompareTag("Wall") || col.collider.CompareTag("Platform")) {
        DangerObject dangerObject = col.collider.GetComponent<DangerObject>();
        if(dangerObject == null || (dangerObject.m_active == false)) {
          Vector3 normal = col.contacts[0].normal;
          AudioSource audioEffectSource = null;
          if(IsModeOrHigher(Mode.PresentationSoundEffects) || (int)mode == (int)Mode.Player || s_unlockAnimation) {
            if(m_owner.playerManager != null) {
              audioEffectSource = m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.WalkStep, this.gameObject);
            } else {
              audioEffectSource = SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.WalkStep, this.gameObject);
            }
          }
          
          // Step actions are used in the order 0, 1, 0, 1 and so on.
          GamePadVibrateAction stepVibrate = m_stepVibrateArray[m_stepIndex];
          ++m_stepIndex;
          m_stepIndex %= m_stepVibrateArray.Length;
          stepVibrate.SetGamePadIndex(m_owner.GetControllerIndex() - 1);
          stepVibrate.start = startStepVibrationStrenght;
          stepVibrate.end = endStepVibrationStrenght;
          stepVibrate.time = vibrateStepTime;
          stepVibrate.ExecuteNow();
          
          // Landing test: |normal · velocity direction| times the relative speed must exceed 4.5 *
          // 0.25 = 1.125, and timeColliding must be negative. A straight landing at 3 units/s
          // gives 3 and vibrates, while a graze at 10 with a dot of 0.1 gives 1 and does not.
          float surfaceDot = Mathf.Abs(Vector3.Dot(normal, m_rigidBody.velocity.normalized));
          float correctionValue = 0.25f;
          if(surfaceDot * col.relativeVelocity.magnitude > landVibrationThreshold * correctionValue && timeColliding < 0) {
            m_landVibrate.SetGamePadIndex(m_owner.GetControllerIndex() - 1);
            m_landVibrate.start = startLandVibrationStrenght;
            m_landVibrate.end = endLandVibrationStrenght;
            m_landVibrate.time = vibrateLandTime;
            m_landVibrate.ExecuteNow();
          }
          
          // The step pitch follows relative velocity only when the library entry at index 3 uses
          // speed-based pitch and a sound actually played.
          SoundEffect effectDefinition = SoundLibrary.Get().soundEffects[3];
          if(effectDefinition.pitchModifier == SoundEffect.PitchModifier.basedOnSpeed && audioEffectSource != null) {
            audioEffectSource.pitch = effectDefinition.GetPitchBasedOnVelocity(col.relativeVelocity);
          }
          
          // One pooled particle burst per contact point. It takes the hit object's
          // TwoSidedMeshControl front colour, or else its renderer's material colour, or else
          // white.
          if(IsModeOrHigher(Mode.PresentationParticles) || (int)mode == (int)Mode.Player || s_unlockAnimation) {
            foreach(ContactPoint contact in col.contacts) {
              PlayerCollisionParticles particleSpawn = InstancePoolManager<PlayerCollisionParticles>.Get().GetInstance();
              Color color = Color.white;
              TwoSidedMeshControl paintController = col.collider.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
              if(paintController) {
                color = paintController.GetFrontColor();
              } else {
                Renderer renderer = col.collider.GetComponentInChildren(typeof(Renderer)) as Renderer;
                if(renderer) {
                  color = renderer.material.color;
                }
              }
              particleSpawn.color = color;
              particleSpawn.Setup(contact.point, contact.normal, col.relativeVelocity, m_alreadyDashed);
              if(m_owner.playerManager != null) {
                particleSpawn.transform.parent = m_owner.playerManager.gameManagersSet.scenarioArea.transform;
              }
            }
          }
        } else {
          if(IsModeOrHigher(Mode.PresentationSoundEffects) || (int)mode == (int)Mode.Player || s_unlockAnimation) {
            if(m_owner.playerManager != null) {
              m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.DangerWallKill, col.transform.position);
            } else {
              SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.DangerWallKill, col.transform.position);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Across all contacts reported since the last frame update, keeps the normal most opposed to
    /// gravity and clears the jump and used-dash flags with it. So a floor beats a wall, which
    /// beats a ceiling: touching a floor (dot -1) and a wall (dot 0) in one frame records the
    /// floor.
    /// </summary>
    void OnCollisionStay(Collision col) {
      // Objects on the bullet-ignore layer never count as contact.
      if(col.gameObject.layer != m_layerIgnoreBullets) {
        Rigidbody rigidBody = col.collider.GetComponent<Rigidbody>();
        // Bodies lighter than half the player's mass are not counted as something to stand or push
        // off on.
        if(rigidBody != null && rigidBody.mass < m_rigidBody.mass * 0.5f) {
          return;
        }
        // Skipped right after a jump, so the surface being left does not refill the contact timer.
        if(m_justJumped <= 0) {
          for(int i = 0; i < col.contacts.Length; ++i) {
            float newDot = Vector3.Dot(col.contacts[i].normal, Physics.gravity.normalized);
            if(newDot < m_lowestCollisionDotThisFrame) {
              m_lowestCollisionDotThisFrame = newDot;
              m_collidingTag = col.collider.tag;
              m_collidingNormal = col.contacts[i].normal;
              m_inAirForJumping = false;
              m_alreadyDashed = false;
            }
          }
        }
      }
    }
    
    public void SetInAirForJumping(bool newInAirForJumping) {
      m_inAirForJumping = newInAirForJumping;
    }
    
    public Vector2 GetMovementDirection() {
      return m_playerController.GetMovement(this);
    }
    
    /// <summary>
    /// Counts as floor when the timer is positive and the stored normal has a component against
    /// gravity.
    /// </summary>
    public bool OnFloor() {
      return m_colliding > 0 && Vector3.Dot(m_collidingNormal, Physics.gravity.normalized) < 0;
    }
    
    public bool IsColliding() {
      return m_colliding > 0;
    }

    /// <summary>
    /// Share of m_dashTime left: 1 at the start of a dash and falling to zero or below. A
    /// levitation starts at 0.5 / 0.08 = 6.25.
    /// </summary>
    public float GetDashProgress() {
      return m_dashing / m_dashTime;
    }
    
    public Vector3 GetDashDirection() {
      if(m_dashing > 0) {
        return m_dashingDirection;
      }
      else {
        return Vector3.zero;
      }
    }
    
    public float collidingTimer { get {return m_colliding;} }
    public bool inAirForJumping { get {return m_inAirForJumping;} }
    
    /// <summary>
    /// Sets the mode and the speed-line state. Speed lines are always on for PresentationTrails,
    /// PresentationVibration and PresentationParticles, follow s_unlockAnimation for the other
    /// listed modes, and are untouched for Sticky, Off, PresentationDashAzp, Presentation200FPS and
    /// PresentationDashCircles. The direct assignments in Update skip this.
    /// </summary>
    public void SetMode(Mode mode) {
      this.mode = mode;
      switch(mode) {
        case Mode.Player:
        case Mode.PresentationSlideBase:
        case Mode.PresentationSlideDrag:
        case Mode.PresentationSlideJump:
        case Mode.PresentationSlideAirControl:
        case Mode.PresentationSlideVariableJump:
        case Mode.PresentationSlideWallJump:
        case Mode.PresentationSlideDash:
        case Mode.PresentationLevitation:
        case Mode.PresentationSlideTweakVariableJump:
        case Mode.PresentationSlideTweakAirControl:
        case Mode.PresentationStickToWall:
        case Mode.PresentationVariableLevitation:
        case Mode.PresentationGhostJump:
        case Mode.FinishedMovement:
        case Mode.PresentationPhysics:
        case Mode.PresentationSoundEffects: {
          if(s_unlockAnimation) {
            m_owner.c_speedLines.TurnOn().Execute();
            m_owner.c_speedLines.enabled = true;
          } else {
            m_owner.c_speedLines.TurnOff().Execute();
            m_owner.c_speedLines.enabled = false;
          }
        } break;
        
        case Mode.PresentationTrails: {
          m_owner.c_speedLines.TurnOn().Execute();
          m_owner.c_speedLines.enabled = true;
        } break;
        
        case Mode.PresentationVibration: {
          m_owner.c_speedLines.TurnOn().Execute();
          m_owner.c_speedLines.enabled = true;
        } break;
        
        case Mode.PresentationParticles: {
          m_owner.c_speedLines.TurnOn().Execute();
          m_owner.c_speedLines.enabled = true;
        } break;
      }
    }
    
    /// <summary>
    /// Per-frame dispatch: Player runs GameMovement and every presentation mode runs
    /// MovePresentationSlide. Sticky runs MoveStickUpdate when not paused and either
    /// finishCatchWithLogo is off or the game shows results. Off does nothing.
    /// </summary>
    void Update() {
      switch (mode) {
        case Mode.Player:
        GameMovement();
        
        // Direct assignment, so SetMode's speed-line handling does not run.
        if(forcePresentationMode) {
          mode = PlayerMovement.Mode.PresentationSlideBase;
        }
        break;
        
        case Mode.Sticky: {
          if(!PauseManager.Get().isPaused && (!TestSettings.Get().finishCatchWithLogo || Game.Get().GetState() == Game.State.Results)) {
            MoveStickUpdate();
          }
          break;
        }
        
        case Mode.PresentationSlideBase:
        case Mode.PresentationSlideDrag:
        case Mode.PresentationSlideJump:
        case Mode.PresentationSlideAirControl:
        case Mode.PresentationSlideVariableJump:
        case Mode.PresentationSlideWallJump:
        case Mode.PresentationSlideDash:
        case Mode.PresentationLevitation:
        case Mode.PresentationSlideTweakVariableJump:
        case Mode.PresentationSlideTweakAirControl:
        case Mode.PresentationDashAzp:
        case Mode.PresentationStickToWall:
        case Mode.PresentationVariableLevitation:
        case Mode.PresentationGhostJump:
        case Mode.Presentation200FPS:
        case Mode.FinishedMovement :
        case Mode.PresentationPhysics:
        case Mode.PresentationSoundEffects:
        case Mode.PresentationTrails:
        case Mode.PresentationDashCircles:
        case Mode.PresentationVibration:
        case Mode.PresentationParticles:
          // Without forcePresentationMode, a presentation mode lasts one frame: it falls back to
          // Player here, after this frame's presentation update.
          if(!forcePresentationMode) {
            mode = Mode.Player;
          }
          MovePresentationSlide();
        break;
      }
    }
    
    /// <summary>
    /// Fixed-step dispatch matching Update: Player uses GameMovementFixed and presentation modes
    /// use GameMovementPresentationFixed, while Sticky and Off apply no forces here.
    /// </summary>
    void FixedUpdate() {
      switch(mode) {
        case Mode.Player:
        GameMovementFixed();
        break;
        case Mode.PresentationSlideBase:
        case Mode.PresentationSlideDrag:
        case Mode.PresentationSlideJump:
        case Mode.PresentationSlideAirControl:
        case Mode.PresentationSlideVariableJump:
        case Mode.PresentationSlideWallJump:
        case Mode.PresentationSlideDash:
        case Mode.PresentationLevitation:
        case Mode.PresentationSlideTweakVariableJump:
        case Mode.PresentationSlideTweakAirControl:
        case Mode.PresentationDashAzp:
        case Mode.PresentationStickToWall:
        case Mode.PresentationVariableLevitation:
        case Mode.PresentationGhostJump:
        case Mode.Presentation200FPS:
        case Mode.FinishedMovement:
        case Mode.PresentationPhysics:
        case Mode.PresentationSoundEffects:
        case Mode.PresentationTrails:
        case Mode.PresentationDashCircles:
        case Mode.PresentationVibration:
        case Mode.PresentationParticles:
          GameMovementPresentationFixed();
        break;
      }
    }
    
    /// <summary>
    /// Counts a dash or levitation down by deltaTime and sets velocity to direction times
    /// m_dashForce, so a dash moves at 14 units/s and a levitation holds still. Its two callers
    /// need opposite signs of m_colliding: the fixed step calls it while airborne, the frame update
    /// while touching an Enemy.
    /// </summary>
    void ProcessDashing() {
      m_dashing -= Time.deltaTime;
      // On expiry only 10 percent of the dash speed is kept: 1.4 units/s along the dash, or zero
      // after a levitation.
      if (m_dashing <= 0) {
        m_rigidBody.velocity = m_dashingDirection * m_dashForce * 0.1f;
        StopDashing();
      } else {
        // Dash released
        if(m_dashingDirection.sqrMagnitude < 0.001f && !m_playerController.GetJump(this) && m_dashing > m_minLevitationTime) {
          // A levitation, which has a zero direction, stops once the jump button is not held, but
          // only while more than m_minLevitationTime remains.
          StopDashing();
          return;
        }
        
        RaycastHit hit;
        // A wall or platform within 0.4 units ahead ends the dash early and counts as contact.
        // Speed is capped at 8, the normal points back along the dash and the timer is refilled,
        // so the player can jump off at once and dash again.
        if(Physics.Raycast(transform.position, m_dashingDirection, out hit, 0.4f, m_wallLayer | m_platformLayer)) {
          m_rigidBody.velocity = Vector3.ClampMagnitude(m_rigidBody.velocity, 8f);
          StopDashing();
          m_collidingNormal = -m_dashingDirection;
          m_colliding = m_timeToJumpAfterColliding;
          m_inAirForJumping = false;
          m_alreadyDashed = false;
          return;
        }
        
        // Circle spawning and increase
        // =========
        if(m_dashing < m_dashGoalCircle && m_currentDashCircle < numDashCircles && spawnCircles) {
          // Circles and their offsets along the path scale with the player's size relative to
          // PlayerStats.defaultScale.
          Vector3 playerScale = m_owner.transform.lossyScale / PlayerStats.defaultScale;
          m_dashCircles[m_currentDashCircle].transform.localScale = playerScale;
          Vector3 circleOffset = (m_dashingDirection * (m_dashCircleDistanceStep * (m_currentDashCircle+1)));
          circleOffset.Scale(playerScale);
          m_dashCircles[m_currentDashCircle].transform.position = m_startDashPosition + circleOffset;
          // Looking at a point past the circle along the dash, shifted by
          // m_dashCirclesAngleOffset, tilts the ring against the dash direction.
          m_dashCircles[m_currentDashCircle].transform.LookAt(m_dashCircles[m_currentDashCircle].transform.position + m_dashingDirection + m_dashCirclesAngleOffset);
          currentRadius *= 0.9f;
          m_dashCircles[m_currentDashCircle].Expand(currentRadius, expandTime, expandConcentricFactor, expandInDelay, expandInterpolation).Start();
          m_dashCircles[m_currentDashCircle].GetComponent<Renderer>().material.color = m_owner.GetColor();
          
          // In the TrailerBigger test state, circles and speed lines are parented under the
          // scenario area.
          if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger) {
            m_dashCircles[m_currentDashCircle].transform.parent = m_owner.playerManager.gameManagersSet.scenarioArea.transform;
          }
          m_dashGoalCircle -= m_dashCircleStep;
          m_currentDashCircle++;
        }
        
        // SpeedLines spawning and increase
        // =========
        if(m_dashing < m_dashGoalSpeedLine && m_currentDashSpeedLine < m_numSpeedLines && m_owner.c_attackCircle.IsAttacking()) {

          // Speed lines appear only while the owner's attack circle is attacking, and the first
          // one of a dash dispatches onDashAttack.
          if (m_currentDashSpeedLine == 0)
            {
              onDashAttack.data = m_owner.playerEventData;
              onDashAttack.Dispatch();
            }
          SpeedLine speedLine = InstancePoolManager<SpeedLine>.Get().GetInstance();
          speedLine.transform.localScale = new Vector3(0.012f, 0, 1);
          
          float rad = m_owner.c_attackCircle.insideRadius;
          // Each line starts at a random offset within a square of half-size insideRadius around
          // the player.
          Vector3 startPos = transform.position + new Vector3(Random.Range(-rad,rad), Random.Range(-rad,rad), 0);
          speedLine.Prepare(m_dashingDirection, 0.2f, startPos);
          speedLine.color = StyleManager.currentPalette.attack;
          speedLine.Show().Execute();
          
          if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger) {
            speedLine.transform.parent = m_owner.playerManager.gameManagersSet.scenarioArea.transform;
          }
          
          m_dashGoalSpeedLine -= Random.Range(m_dashSpeedLineStepMin, m_dashSpeedLineStepMax);
          m_currentDashSpeedLine++;
        }
        
        // Set again every step, so gravity and other forces do not bend the dash.
        m_rigidBody.velocity = m_dashingDirection * m_dashForce;
      }
    }
    
    /// <summary>
    /// Player fixed step: horizontal acceleration or friction, then vertical control or fast fall,
    /// then jump damping and dash motion. Time.deltaTime here is the fixed step.
    /// </summary>
    void GameMovementFixed() {
      
      Vector3 downVector = Physics.gravity.normalized;
      bool notGravity = Physics.gravity.sqrMagnitude < 0.01f;
      
      float movProg = m_playerController.GetMovement(this).x;

      // Accelerates only when pushing in a direction whose speed is under m_speedMax. Otherwise
      // friction applies, including with a neutral stick or when over the cap after a dash. Full
      // stick at 0.02 s adds 23 * 0.02 = 0.46, reaching 4 in about 9 steps.
      if(movProg > 0 && m_rigidBody.velocity.x < m_speedMax || movProg < 0 && m_rigidBody.velocity.x > -m_speedMax) {
        // In the AddNoob build, a random value in [-0.8 * m_speedAcc, 0], times noobLevel and
        // times CeilToInt(Time.time) % 3 (0, 1 or 2), is added to the acceleration.
        if(Publishing.Get().build == Publishing.Build.AddNoob) {
          m_rigidBody.AddForce(new Vector3((m_speedAcc + Random.Range(-m_speedAcc * 0.8f, 0f) * noobLevel * (Mathf.CeilToInt(Time.time) % 3)) * Time.deltaTime * movProg, 0, 0), ForceMode.VelocityChange);
        } else {
          m_rigidBody.AddForce(new Vector3((m_speedAcc) * Time.deltaTime * movProg, 0, 0), ForceMode.VelocityChange);
        }
      }
      else
      {
        m_rigidBody.AddForce(-new Vector3(m_rigidBody.velocity.x * Time.deltaTime * m_friction, 0, 0), ForceMode.VelocityChange);
      }
      
      // Vertical movement
      // =========
      if(allowVerticalControl) {
        // With vertical control, the y axis gets the same accelerate-or-friction handling as x.
        movProg = m_playerController.GetMovement(this).y;
        if(movProg > 0 && m_rigidBody.velocity.y < m_speedMax || movProg < 0 && m_rigidBody.velocity.y > -m_speedMax) {
          if(Publishing.Get().build == Publishing.Build.AddNoob) {
            m_rigidBody.AddForce(new Vector3(0, (m_speedAcc + Random.Range(-m_speedAcc, 0f) * noobLevel) * Time.deltaTime * movProg, 0), ForceMode.VelocityChange);
          } else {
            m_rigidBody.AddForce(new Vector3(0, (m_speedAcc) * Time.deltaTime * movProg, 0), ForceMode.VelocityChange);
          }
        }
        else
        {
          if(Publishing.Get().build == Publishing.Build.AddNoob) {
            m_rigidBody.AddForce(-new Vector3(0, m_rigidBody.velocity.y * Time.deltaTime * (m_friction + Random.Range(-m_friction, m_friction) * noobLevel), 0), ForceMode.VelocityChange);
          } else {
            m_rigidBody.AddForce(-new Vector3(0, m_rigidBody.velocity.y * Time.deltaTime * m_friction, 0), ForceMode.VelocityChange);
          }
        }
      } else {
        // Speed along gravity: negative while rising, positive while falling.
        float likeSlidingVelocity = Vector3.Dot(m_rigidBody.velocity, downVector);
        // Jump air control
        // =========
        if(!notGravity && m_colliding < 0) {
          // Fast fall: airborne past the grace window, and either not in a jump or not rising
          // faster than 1, with the stick mostly along gravity. Stick straight down at 0.02 s adds
          // 1 * 0.02 * 5 = 0.1 per step.
          if(!m_inAirForJumping || likeSlidingVelocity >= -1f) {
            Vector2 movement = m_playerController.GetMovement(this);
            float movementForce = Vector3.Dot(movement, downVector);
            if(movement.sqrMagnitude > 0.5f && movementForce > 0.6f) {
              m_rigidBody.AddForce(downVector * movementForce * Time.deltaTime * m_controllableFallForce, ForceMode.VelocityChange);
            }
          }
        }
      }

      // Variable jump (and break variable jump)
      // =========
      if(!notGravity && m_inAirForJumping) {
        // In a jump, with the button not held and still rising faster than 1, upward speed loses
        // 10 * step of itself each step. At 0.02 s a rise of 6 becomes 4.8, so an early release
        // gives a lower jump.
        bool releasedJump = m_playerController.GetJump(this);
        float likeSlidingVelocity = Vector3.Dot(m_rigidBody.velocity, downVector);
        if(releasedJump == false && likeSlidingVelocity < -1) {
          m_rigidBody.AddForce(-downVector * likeSlidingVelocity * Time.deltaTime * m_controllableJumpForce, ForceMode.VelocityChange);
        }
      }

      // Dash processing
      // =========
      if(m_colliding < 0 && m_dashing > 0) {
        // Dash motion runs here only while airborne; the frame update handles dashes through
        // contacts.
        ProcessDashing();
      }
    }
    
    // 2D movement update
    // ==========
    void GameMovement() {
      // Player frame update: turns the contact gathered since the last frame into the m_colliding
      // timer, then reads jump and dash input. WakeUp keeps the body simulated while still, and
      // both timers count down before the frozen check.
      m_rigidBody.WakeUp();
      m_colliding -= Time.deltaTime;
      m_justJumped -= Time.deltaTime;
      
      if(m_frozen)
        return;
      
      // Colliding timer update
      // =========
      if(m_lowestCollisionDotThisFrame < -0.5f) {
        // Floor-like contact (dot below -0.5) refills the timer to 0.22. Steep contact (below 0.2)
        // ramps it up from at least 0 by 3.2 * deltaTime, so a wall counts only after a short
        // slide. Ceiling-like contact below 1 sets 0.11, and no contact leaves it decaying. At
        // 1/60 s the wall ramp nets about 0.037 per frame.
        m_colliding = m_timeToJumpAfterColliding;
      } else if(m_lowestCollisionDotThisFrame < 0.2f) {
        m_colliding = Mathf.Clamp(m_colliding + Time.deltaTime * 3.2f, 0, m_timeToJumpAfterColliding);
      } else if(m_lowestCollisionDotThisFrame < 1f) {
        m_colliding = m_timeToJumpAfterColliding * 0.5f;
      }
      
      // Colliding in floor timer update
      // =========
      if(m_colliding < 0) {
        timeColliding = Mathf.Min(0, timeColliding - Time.deltaTime);
      } else {
        timeColliding = Mathf.Max(0, timeColliding + Time.deltaTime);
      }
      
      // Force colliding to false when hitting the ceiling while pressing down
      // =========
      Vector3 downVector = Physics.gravity.normalized;
      // Stick pushed along gravity while touching, with no wall or platform within 0.6 units
      // below, means the contact is not a floor. A side contact the stick does not push into makes
      // the player airborne at -0.01 so a dash is possible; any other contact keeps a bare 0.01.
      if(m_colliding > 0f) {
        Vector2 movement = m_playerController.GetMovement(this);
        float movementForce = Vector3.Dot(movement, downVector);
        RaycastHit hit;
        if(movement.sqrMagnitude > 0.7f && movementForce > 0.5f && !Physics.Raycast(transform.position, downVector, out hit, 0.6f, m_wallLayer | m_platformLayer)) {
          float downDot = Vector3.Dot(m_collidingNormal, downVector);
          float collidingFacingDir = Vector3.Dot(m_collidingNormal, movement);
          if(Mathf.Abs(downDot) < 0.5f && collidingFacingDir > -0.2f) {
            m_colliding = -0.01f;
          }
          else {
            m_colliding = 0.01f;
          }
        }
      }
      
      // Jump
      // =========
      bool notGravity = Physics.gravity.sqrMagnitude < 0.01f;
      // Jumping needs a positive timer and a normal that is not ceiling-like (dot below 0.5), or
      // no gravity, and such a contact also resets the dash chain count. From a floor the jump
      // adds 6 straight up, and off a wall about (2.7, 5.4).
      if(m_colliding > 0f) {
        if(Vector3.Dot(m_collidingNormal, downVector) < 0.5f || notGravity) {
          m_dashCounter = 0;
          if(m_playerController.GetJumpDown(this)) {
            if(m_owner.playerManager != null) {
              m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.Jump, m_owner.gameObject);
            } else {
              SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.Jump, m_owner.gameObject);
            }
            if(notGravity) {
              m_rigidBody.velocity += m_collidingNormal * m_jumpForce;
            } else {
              m_rigidBody.velocity += ((m_collidingNormal - downVector * m_jumpY).normalized * m_jumpForce);
            }
            // Clearing the timer and blocking contacts for 0.05 s keep the same surface from
            // granting another jump or dash at once.
            m_justJumped = 0.05f;
            m_colliding = 0f;
            m_inAirForJumping = true;
          }
        }
      }

      // Variable jump (and break variable jump)
      // =========
      if(!notGravity && m_inAirForJumping) {
        bool releasedJump = m_playerController.GetJump(this);
        if(Publishing.Get().build == Publishing.Build.AddNoob && Random.value * 10f < noobLevel) {
          releasedJump = !releasedJump;
        }
      }
      
      // Dashing
      // =========
      if(m_colliding < 0) {
        // Airborne, so jump presses drive dashes; with contact, only a dash through an Enemy
        // continues.
        if(m_dashing > 0) {
          // Dash recalculation
          // =========
          // recalculate direction while is still dashing or +
          if(m_dashingDirection.sqrMagnitude < 0.001f) {
            // A levitation becomes a directional dash as soon as the stick leaves zero, with the
            // full dash duration.
            Vector3 movement = m_playerController.GetMovement(this);
            if(movement.sqrMagnitude > 0.001f) {
              StartDashing(movement.normalized);
            }
          }
          
          // A jump press during a dash closes the chaining window, so a chain needs its press
          // after the dash ends.
          if(m_playerController.GetJumpDown(this)) {
            m_multiDashTimer = -1f;
          }
        }
        else {
          // Initiate Dashing
          // =========
          if(m_alreadyDashed == false && m_playerController.GetJumpDown(this)) {
            // One dash per contact, since m_alreadyDashed is cleared only by contacts, by wall
            // hits in ProcessDashing and by ResetDash.
            Vector3 movement = m_playerController.GetMovement(this);
            if(Publishing.Get().build == Publishing.Build.AddNoob) {
              movement += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * noobLevel;
            }
            StartDashing(movement.normalized);
          } else if(m_alreadyDashed && m_multiDashTimer > 0f) {
            Vector3 movement = m_playerController.GetMovement(this);
            // While the window is open, a jump press starts another dash. A stick held outside the
            // dead zone loses the 0.02 s levitation slack, so after a first dash a levitation
            // chain has 0.08 s and a directional one 0.06 s.
            float usedMultiDashTimer = m_multiDashTimer;
            if(movement.sqrMagnitude > m_levitationDeadZone) {
              usedMultiDashTimer -= m_multiDashWindowExtraLevitation;
            }
            m_multiDashTimer -= Time.deltaTime;
            if(usedMultiDashTimer > 0f && m_playerController.GetJumpDown(this)) {
              
              if(Publishing.Get().build == Publishing.Build.AddNoob) {
                movement += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * noobLevel;
              }
              StartDashing(movement.normalized);
            }
          }
        }
      } else {
        // Dash over enemies
        // =========
        if(m_dashing > 0) {
          // Dashes continue through contact only with an Enemy; any other contact ends the dash
          // with 10 percent of its speed.
          if(m_collidingTag == "Enemy") {
            ProcessDashing();
          } else {
            StopDashing();
            m_rigidBody.velocity = m_dashingDirection * m_dashForce * 0.1f;
          }
        }
      }
      
      // Cleared so the next round of OnCollisionStay calls starts from no contact.
      m_lowestCollisionDotThisFrame = 2f;
    }
    
    /// <summary>
    /// Sticky frame update: moves the transform directly with a spring toward an anchor and keeps
    /// it within 0.15 times the scale of the anchor in x and y. Z is left unchanged.
    /// </summary>
    void MoveStickUpdate() {
      m_rigidBody.WakeUp();
      
      Vector3 center;
      // While parented to the camera the anchor follows it. When the parent changes to anything
      // else, the offset is turned into a world point once, using the camera's current transform.
      if(transform.parent == Camera.main.transform) {
        center = Camera.main.transform.TransformPoint(stickyOffset);
      } else {
        if(m_stickyPreviousParent != transform.parent) {
          stickyOffset = Camera.main.transform.TransformPoint(stickyOffset);
        }
        center = stickyOffset;
      }
      m_stickyPreviousParent = transform.parent;
      
      m_reactionUncontrol -= Time.deltaTime;
      Vector3 movement = m_playerController.GetMovement(this);
      // Stick input above 0.1 squared length sets the spring speed directly, except in the 0.7 s
      // after a clap.
      if(movement.sqrMagnitude > 0.1f && m_reactionUncontrol <= 0f) {
        m_stickySpeeed = movement * stickyFactor * transform.localScale.x;
      }
      Vector3 posPrev = transform.position;
      // Each frame moves by (speed + impact) * 0.05 * scale, whatever the frame time.
      transform.position += (m_stickySpeeed + m_lastStikyImpact) * 0.05f * transform.localScale.x;

      Vector3 diff = center - transform.position;
      diff = new Vector3(diff.x, diff.y, 0f);
      float maxDist = 0.1f * transform.localScale.x * 1.5f;
      // Beyond the radius, the player is put on its edge, shifted by the inertia vector capped at
      // length 10.
      if(diff.sqrMagnitude > Mathf.Pow(maxDist, 2f)) {
        m_stickyInnertia = m_stickyInnertia.normalized * Mathf.Min(m_stickyInnertia.magnitude, 10);
        transform.position = center - diff.normalized * maxDist + m_stickyInnertia;
      }
      
      // The spring adds 4500 * deltaTime per unit of offset and damps 59 * deltaTime of the speed.
      // At 60 fps and scale 1 that is +75 per unit of offset and about 98 percent damping per
      // frame.
      m_stickySpeeed += diff * Time.deltaTime * stickyRangeFactor * transform.localScale.x;
      m_stickySpeeed -= m_stickySpeeed * Time.deltaTime * stickySpringFactor2 * transform.localScale.x;
      
      m_lastStikyImpact = Vector3.zero;
      
      // 30 percent of this frame's motion feeds the inertia, which then keeps 95 percent.
      m_stickyInnertia += (transform.position - posPrev) * stickyInnertiaFactor;
      m_stickyInnertia *= stickyInnertiaDrag;
      
      transform.position = new Vector3(transform.position.x, transform.position.y, posPrev.z);
    }
    
    // 2D presentation movement FIXED
    void GameMovementPresentationFixed() {
      // Presentation fixed step, built like GameMovementFixed, with each mechanic enabled by the
      // mode's position. From PresentationPhysics on, z rotation is free so contacts can spin the
      // body; before that all rotation is frozen.
      if(IsModeOrHigher(Mode.PresentationPhysics) || s_unlockAnimation) {
        m_rigidBody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
      } else {
        m_rigidBody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ;
      }
      
      float movProg = m_playerController.GetMovement(this).x;

      if(movProg > 0 && m_rigidBody.velocity.x < m_speedMax || movProg < 0 && m_rigidBody.velocity.x > -m_speedMax) {
        
        // Force Player speed 
        if(!IsModeOrHigher(Mode.PresentationSlideDrag)) {
          // In PresentationSlideBase, the lowest mode routed here, speed is set straight to stick
          // times m_speedMax, only while touching, with no acceleration.
          if(IsModeOrHigher(Mode.PresentationSlideAirControl) || m_colliding > 0) {
            m_rigidBody.velocity = new Vector3(movProg * m_speedMax, m_rigidBody.velocity.y, 0);
          }
        }
        
        // More air control 
        else if(IsModeOrHigher(Mode.PresentationSlideAirControl) || m_colliding > 0) {
          // m_speedAcc is rewritten every step: 23 from PresentationPhysics on, 19.5 before it,
          // and 12 in the air before PresentationSlideTweakAirControl.
          if(IsModeOrHigher(Mode.PresentationPhysics) || s_unlockAnimation) {
            m_speedAcc = 23f;
          } else{
            m_speedAcc = 19.5f;
          }
          
          if(m_colliding <= 0 && !IsModeOrHigher(Mode.PresentationSlideTweakAirControl)) {
            m_speedAcc = 12;
          }
          
          if(Publishing.Get().build == Publishing.Build.AddNoob) {
            m_rigidBody.AddForce(new Vector3((m_speedAcc + Random.Range(-m_speedAcc * 0.8f, 0f) * noobLevel * (Mathf.CeilToInt(Time.time) % 3)) * Time.deltaTime * movProg, 0, 0), ForceMode.VelocityChange);
          } else {
            m_rigidBody.AddForce(new Vector3((m_speedAcc) * Time.deltaTime * movProg, 0, 0), ForceMode.VelocityChange);
          }
        }
      }
      else {
        // No Drag
        if(!IsModeOrHigher(Mode.PresentationSlideDrag)) {
          // In PresentationSlideBase, releasing the stick while touching stops horizontal motion
          // at once.
          m_friction = 20f;
          
          if(m_colliding > 0) {
            m_rigidBody.velocity = new Vector3(0, m_rigidBody.velocity.y, m_rigidBody.velocity.z);
          }
        }
        // Drag
        else {
          // Drag modes use friction 1.4 from PresentationPhysics on and 0.2 before it, and apply
          // it in the air only from PresentationSlideAirControl on.
          if(IsModeOrHigher(Mode.PresentationPhysics) || s_unlockAnimation) {
            m_friction = 1.4f;
          }
          else if(IsModeOrHigher(Mode.PresentationSlideDrag)) {
            m_friction = 0.2f;
          }
          
          if(IsModeOrHigher(Mode.PresentationSlideAirControl) || m_colliding > 0) {
            m_rigidBody.AddForce(-new Vector3(m_rigidBody.velocity.x * Time.deltaTime * m_friction, 0, 0), ForceMode.VelocityChange);
          }
        }
      }
      
      // Vertical movement
      // =========
      if(allowVerticalControl) {
        movProg = m_playerController.GetMovement(this).y;
        if(movProg > 0 && m_rigidBody.velocity.y < m_speedMax || movProg < 0 && m_rigidBody.velocity.y > -m_speedMax) {
          if(Publishing.Get().build == Publishing.Build.AddNoob) {
            m_rigidBody.AddForce(new Vector3(0, (m_speedAcc + Random.Range(-m_speedAcc, 0f) * noobLevel) * Time.deltaTime * movProg, 0), ForceMode.VelocityChange);
          } else {
            m_rigidBody.AddForce(new Vector3(0, (m_speedAcc) * Time.deltaTime * movProg, 0), ForceMode.VelocityChange);
          }
        }
        else
        {
          if(Publishing.Get().build == Publishing.Build.AddNoob) {
            m_rigidBody.AddForce(-new Vector3(0, m_rigidBody.velocity.y * Time.deltaTime * (m_friction + Random.Range(-m_friction, m_friction) * noobLevel), 0), ForceMode.VelocityChange);
          } else {
            m_rigidBody.AddForce(-new Vector3(0, m_rigidBody.velocity.y * Time.deltaTime * m_friction, 0), ForceMode.VelocityChange);
          }
        }
      }

      // Variable jump (and break variable jump)
      // =========
      bool notGravity = Physics.gravity.sqrMagnitude < 0.01f;
      Vector3 variableJumpVector = Physics.gravity.normalized;
      if(notGravity == false) {
        // From PresentationSlideVariableJump on, this matches the Player damping.
        if(IsModeOrHigher(Mode.PresentationSlideVariableJump)) {
          if(m_inAirForJumping) {
            bool releasedJump = m_playerController.GetJump(this);
            float falling = Vector3.Dot(m_rigidBody.velocity, variableJumpVector);
            if(releasedJump == false && falling < -1) {
              m_rigidBody.AddForce(-variableJumpVector * falling * Time.deltaTime * m_controllableJumpForce, ForceMode.VelocityChange);
            }
          }
        } else if(IsModeOrHigher(Mode.PresentationSlideJump)) {
          // In PresentationSlideJump and PresentationSlideAirControl, the jump flag clears on the
          // first step after a jump, with one damping step if still rising faster than 1. So jump
          // height ignores the button: at 0.02 s a 6.4 jump loses 1.28.
          if(m_inAirForJumping) {
            m_inAirForJumping = false;
            bool releasedJump = false;
            float falling = Vector3.Dot(m_rigidBody.velocity, variableJumpVector);
            if(releasedJump == false && falling < -1) {
              m_rigidBody.AddForce(-variableJumpVector * falling * Time.deltaTime * m_controllableJumpForce, ForceMode.VelocityChange);
            }
          }
        }
      }
      
      // Dash processing
      // =========
      if(m_colliding < 0 && m_dashing > 0) {
        ProcessDashing();
      }
    }
    
    // 2D presentation movement update
    // ==========
    void MovePresentationSlide() {
      // Presentation frame update, with the same contact timer as GameMovement. Jumping needs
      // PresentationSlideJump, jumping from non-floor contacts needs PresentationSlideWallJump and
      // dashing needs PresentationSlideDash. There is no levitation redirect or chaining.
      m_rigidBody.WakeUp();
      m_colliding -= Time.deltaTime;
      m_justJumped -= Time.deltaTime;
      
      if(m_frozen)
        return;
      
      // Colliding timer update
      // =========
      if(m_lowestCollisionDotThisFrame < -0.5f) {
        m_colliding = m_timeToJumpAfterColliding;
      } else if(m_lowestCollisionDotThisFrame < 0.2f) {
        m_colliding = Mathf.Clamp(m_colliding + Time.deltaTime * 3.2f, 0, m_timeToJumpAfterColliding);
      } else if(m_lowestCollisionDotThisFrame < 1f) {
        m_colliding = m_timeToJumpAfterColliding * 0.5f;
      }

      // Colliding in floor timer update
      // =========
      if(m_colliding < 0) {
        timeColliding = Mathf.Min(0, timeColliding - Time.deltaTime);
      } else {
        timeColliding = Mathf.Max(0, timeColliding + Time.deltaTime);
      }
      
      // Force colliding to false when hitting the ceiling while pressing down
      // =========
      Vector3 downVector = Physics.gravity.normalized;
      // Here, pushing down away from a floor only lowers the timer by 1.2 * deltaTime, down to a
      // minimum of 0.05, instead of making the player airborne.
      if(m_colliding > 0.05f) {
        Vector2 movement = m_playerController.GetMovement(this);
        float movementForce = Vector3.Dot(movement, downVector);
        RaycastHit hit;
        if(movement.sqrMagnitude > 0.7f && movementForce > 0.5f && !Physics.Raycast(transform.position, downVector, out hit, 0.6f, m_wallLayer | m_platformLayer)) {
          // Not touching normal mode
          m_colliding = Mathf.Max(m_colliding - Time.deltaTime * 1.2f, 0.05f);
        }
      }
      
      // Jump
      // =========
      bool notGravity = Physics.gravity.sqrMagnitude < 0.01f;
      if(m_colliding > 0f) {
        // Below PresentationSlideWallJump the contact must pass OnFloor; since && binds before ||,
        // zero gravity alone also allows the jump.
        if(Vector3.Dot(m_collidingNormal, downVector) < 0.5f && (OnFloor() || IsModeOrHigher(Mode.PresentationSlideWallJump)) || notGravity) {
          if(m_playerController.GetJumpDown(this) && IsModeOrHigher(Mode.PresentationSlideJump)) {
            if(IsModeOrHigher(Mode.PresentationSoundEffects) || s_unlockAnimation) {
              if(m_owner.playerManager != null) {
                m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.Jump, m_owner.gameObject);
              } else {
                SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.Jump, m_owner.gameObject);
              }
            }
            // Jump speed is 6.4 in PresentationSlideJump and 6 from the next mode on, and is
            // written into m_jumpForce.
            if(mode == Mode.PresentationSlideJump) {
              m_jumpForce = 6.4f;
            } else if(IsModeOrHigher(Mode.PresentationSlideJump)){
              m_jumpForce = 6f;
            }
            if(notGravity) {
              m_rigidBody.velocity += m_collidingNormal * m_jumpForce;
            } else {
              m_rigidBody.velocity += ((m_collidingNormal - downVector * m_jumpY).normalized * m_jumpForce);
            }
            // Without air control, horizontal speed snaps to ±m_speedMax if over 2, else to 0: a
            // player running at 3 leaves at 4, one at 1.5 goes straight up.
            if(!IsModeOrHigher(Mode.PresentationSlideAirControl)) {
              float newXVelocity = 0f;
              if(Mathf.Abs(m_rigidBody.velocity.x) > 2) {
                newXVelocity = Mathf.Sign(m_rigidBody.velocity.x) * m_speedMax;
              }
              m_rigidBody.velocity = new Vector3(newXVelocity, m_rigidBody.velocity.y, m_rigidBody.velocity.z);
            }
            m_justJumped = 0.05f;
            m_colliding = 0f;
            m_inAirForJumping = true;
          }
        }
      }

      // Variable jump (and break variable jump)
      // =========
      if(notGravity == false && m_inAirForJumping) {
        bool releasedJump = m_playerController.GetJump(this);
        if(Publishing.Get().build == Publishing.Build.AddNoob && Random.value * 10f < noobLevel) {
          releasedJump = !releasedJump;
        }
      }
      
      // Dashing
      // =========
      if(m_colliding < 0 && IsModeOrHigher(Mode.PresentationSlideDash)) {
        // Initiate Dashing (no recalculation in presentation mode)
        // =========
        if(m_dashing <= 0 && m_alreadyDashed == false && m_playerController.GetJumpDown(this)) {
          // The stick gives the dash direction; a neutral stick normalizes to zero, which
          // StartDashing treats as a levitation if the mode allows it.
          Vector3 movement = m_playerController.GetMovement(this);
          if(Publishing.Get().build == Publishing.Build.AddNoob) {
            movement += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * noobLevel;
          }
          StartDashing(movement.normalized);
        }
      } else {
        // Dash over enemies
        // =========
        if(m_dashing > 0) {
          if(m_collidingTag == "Enemy") {
            ProcessDashing();
          } else {
            StopDashing();
            m_rigidBody.velocity = m_dashingDirection * m_dashForce * 0.1f;
          }
        }
      }
      
      // Cleared so the next round of OnCollisionStay calls starts from no contact.
      m_lowestCollisionDotThisFrame = 2f;
    }
    
    /// <summary>
    /// Editor gizmos: a red ray for the contact normal, a cyan one for the dash direction, and a
    /// short green ray while a dash or levitation is active.
    /// </summary>
    void OnDrawGizmos() {
      // draw normals
      Gizmos.color = Color.red;
      Gizmos.DrawRay(transform.position, m_collidingNormal);
      
      // Draw dash
      Gizmos.color = Color.cyan;
      Gizmos.DrawRay(transform.position, m_dashingDirection);
      
      if(m_dashing > 0) {
        Gizmos.color = Color.green;
        Gizmos.DrawRay(transform.position, m_dashingDirection * 0.2f);
      }
    }
  }
}
