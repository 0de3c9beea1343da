/*
 * Drives one pick-up item through a timed life cycle. Update adds frame time to m_accumTime and,
 * when the current status runs out of time or its animation ends, calls SetStatus. SetStatus does
 * the entry work for the new status and resets the timer. The usual loop is Sleep, Showing, Active
 * and back to Sleep; Use breaks the item into fragments and jumps to Destroyed, while Deactive
 * parks it until Reset. The Mode decides where the item appears, what using it does and how it
 * comes back. GenerateObject builds the child objects and calls Init, which creates every action
 * that SetStatus, Update and Use reuse.
 */
using UnityEngine;
using lemon.flat;
using lemon;

namespace flatHeroes
{
    public class PickUp : LemonObject
    {
        /// <summary>
        /// Static, so it is shared by all pick-ups; Use dispatches it once for each successful use.
        /// </summary>
        public static lemon.Event onUse = new lemon.Event();

        /// <summary>
        /// One-shot spawn override: GetNewPosition returns it while x is not NaN and then resets it
        /// to NaN, so a value set here only affects the next appearance.
        /// </summary>
        public Vector3 nextPosition = new Vector3(float.NaN, float.NaN, float.NaN);
        /// <summary>
        /// Extra pause, in seconds, added to the remaining modifier time when a Modifier or
        /// JustOnce item goes to Sleep while a modifier is still running.
        /// </summary>
        public float minTimeBetweenModifiers = 10.0f;
        /// <summary>
        /// Seconds the item stays Active before Update sends it back to Sleep.
        /// </summary>
        public float activeTime = 8.0f;

        public float rotateX = 4.0f;
        public float rotateY = 4.0f;
        /// <summary>
        /// Scale of the hidden item; Use ignores the item unless its x scale is above this.
        /// </summary>
        public float scaleMin = 0.0001f;
        /// <summary>
        /// Full scale reached by the grow animation and kept while Active; also the first scale of
        /// the fragment parent.
        /// </summary>
        public float scaleMax = 0.5f;
        /// <summary>
        /// Pause before each turn of the looping idle spin built in Init.
        /// </summary>
        public float animationRest = 1.2f;

        /// <summary>
        /// Mode taken on when an Icon item is released through UnSetIcon.
        /// </summary>
        public Mode modeAfterIcon;

        /// <summary>
        /// Action that applies a fixed Status to its pick-up; Init puts one in the show list and
        /// one in the hide list.
        /// </summary>
        public class SetStatusAction : Action
        {
            public Status pickUpStatus;
            PickUp m_pickUp;
            public SetStatusAction(PickUp pickUp, Status status)
            {                
                m_pickUp = pickUp;
                pickUpStatus = status;
            }

            /// <summary>
            /// Sets the status and reports Stopped at once, so each run changes the status exactly
            /// one time.
            /// </summary>
            protected override ActionStatus Step()
            {
                m_pickUp.SetStatus(pickUpStatus);
                return ActionStatus.Stopped;
            }
        }

        /// <summary>
        /// Modifier triggers a modifier from ModifierManager, Ball comes back by reassembling its
        /// fragments, JustOnce turns Deactive after its first use, and Icon stays at the local
        /// origin until UnSetIcon moves it into the scenario.
        /// </summary>
        public enum Mode
        {
            Modifier,
            Ball,
            JustOnce,
            Icon,
            None
        }

        /// <summary>
        /// Update moves Sleep, Showing, Active, Destroyed and UnSetIcon on by itself; Deactive has
        /// no Update case and its timer does not run, so only an outside SetStatus call or Reset
        /// leaves it.
        /// </summary>
        public enum Status
        {
            Sleep,
            Destroyed,
            Showing,
            Active,
            UnSetIcon,
            Deactive
        }

        Mode m_mode;

        /// <summary>
        /// Setting the mode goes through SetMode, which for Icon also moves the mesh and changes
        /// the hide target.
        /// </summary>
        public Mode mode
        {
            get
            {
                return m_mode;
            }

            set
            {
                SetMode(value);
            }
        }

        /// <summary>
        /// Bounds passed to Random.Range for the sleep length; Init sets both to 5.
        /// </summary>
        public float appearTimeMin;
        public float appearTimeMax;

        /// <summary>
        /// Length, in seconds, of the current status, compared with m_accumTime in Update;
        /// SetStatus picks it for each status.
        /// </summary>
        public float statusTime;

        /// <summary>
        /// Seconds spent in the current status; every SetStatus call clears it.
        /// </summary>
        float m_accumTime;

        /// <summary>
        /// Modifier picked at the last show or release and handed to ModifierManager.Trigger in
        /// Use.
        /// </summary>
        ModifierType m_modifier;
        Status m_status;

        public Status status
        {
            get
            {
                return m_status;
            }
        }

        WaitAction m_wait;
        /// <summary>
        /// Idle spin: waits animationRest, then turns from 90 to 270 degrees about Z, and loops
        /// while Active.
        /// </summary>
        ActionList m_animation;

        /// <summary>
        /// Source of spawn positions for GetNewPosition, found once in Init.
        /// </summary>
        ScenarioPlatforms m_scenarioPlatforms;

        /// <summary>
        /// Shared grow and shrink animation; SetStatus aims it with Set before each run, and Update
        /// waits for it to end before leaving Sleep.
        /// </summary>
        ScaleInterpolation m_scaleInterpolation;
        public TwoSidedMeshRhomboid c_twoSidedMeshControl;
        CapsuleCollider m_physicsCollider;

        /// <summary>
        /// World position of the visible mesh, or zero before the mesh exists.
        /// </summary>
        public Vector3 currentPosition
        {
            get
            {
                if(c_twoSidedMeshControl != null)
                    return c_twoSidedMeshControl.transform.position;
                return Vector3.zero;
            }
        }

        
        /// <summary>
        /// Animation played during Showing; Update moves to Active once it is null or no longer
        /// active.
        /// </summary>
        public Action m_currentShow;

        public ActionList m_regenerateShow;
        public ReconstructInterpolation m_reconstruct;

        /// <summary>
        /// Scales the fragments down and then deactivates their parent; it runs after a Use and
        /// when a Destroyed item is deactivated.
        /// </summary>
        public ActionList m_chunksDispersionScaleDown;
                
        /// <summary>
        /// Slows time to 0.1 for 0.04 seconds, then ends the multiplier.
        /// </summary>
        public ActionList m_catchSlowMoAction;

        /// <summary>
        /// Runs the move to the scenario position and the turn to 90 degrees together, both over
        /// one second; UnSetIcon sets the move's target first.
        /// </summary>
        public ActionParallelList m_comeBackToScenario;
        public PositionInterpolation m_comeBackToScenarioTranslate;

        public Rectangle m_icon;
        Rigidbody m_rigidBody;

        /// <summary>
        /// Builds the pick-up with a fragment splitter, a two-sided mesh child and a trigger box on
        /// that mesh, then runs Init.
        /// </summary>
        public static PickUp GenerateObject()
        {
            GameObject go = new GameObject("pick-up");
            PickUp pickUp = go.AddComponent<PickUp>();
            pickUp.m_iconFragments = go.AddComponent<TriangleSplitter>();
            pickUp.m_iconFragments.transform.parent = pickUp.transform;
            pickUp.m_iconFragments.transform.ResetLocal();
            pickUp.c_twoSidedMeshControl = TwoSidedMeshRhomboid.GenerateGameObject();
            pickUp.c_twoSidedMeshControl.transform.parent = pickUp.transform;
            pickUp.c_twoSidedMeshControl.transform.ResetLocal();

            BoxCollider boxColl = pickUp.c_twoSidedMeshControl.gameObject.AddComponent<BoxCollider>();
            boxColl.size = Vector3.one;
            boxColl.isTrigger = true;

            pickUp.Init();
            return pickUp;
        }
        

        /// <summary>
        /// Set by every Use call and cleared on Active, so an item reacts to at most one Use for
        /// each appearance.
        /// </summary>
        bool m_used;
        /// <summary>
        /// True after Init, after Deactive and after a Ball shrinks without being used, and false
        /// from Active on; while it is false, a Ball's next show reassembles its fragments instead
        /// of scaling in.
        /// </summary>
        bool m_comeFromDestroyed;

        /// <summary>
        /// Creates the physics parts and all the reused actions, then leaves the item in Sleep at
        /// hidden scale.
        /// </summary>
        public void Init()
        {
            // Equal bounds make every sleep last 5 seconds unless a running modifier lengthens it.
            appearTimeMin = 5f;
            appearTimeMax = 5f;
            m_numTimesUsed = 0;

            m_comeFromDestroyed = true;

            transform.position = Vector3.zero;
            iconSide = c_twoSidedMeshControl.quadrilateralContourA.gameObject;
            (c_twoSidedMeshControl.GetComponent(typeof(Collider)) as Collider).tag = "PickUp";

            // No gravity and high drag; the constraints keep the body in its XY plane, turning
            // only about Z.
            m_rigidBody = c_twoSidedMeshControl.gameObject.AddComponent<Rigidbody>();
            m_rigidBody.useGravity = false;
            m_rigidBody.mass = 5.0f;
            m_rigidBody.drag = 5.0f;
            m_rigidBody.angularDrag = 2.0f;
            m_rigidBody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;

            // A separate solid capsule, tilted 45 degrees about Z, gives physical contact while
            // the box collider stays a trigger.
            GameObject physicsGo = new GameObject("physics collider");
            physicsGo.transform.parent = c_twoSidedMeshControl.transform;
            physicsGo.transform.ResetLocal();
            physicsGo.transform.Rotate(Vector3.forward * 45.0f);

            m_physicsCollider = physicsGo.AddComponent<CapsuleCollider>();

            m_physicsCollider.height = 0.8f;

            m_physicsCollider.radius = 0.17f;

            m_scenarioPlatforms = Object.FindObjectOfType(typeof(ScenarioPlatforms)) as ScenarioPlatforms;

            // Starts from whatever scale the mesh has at that moment, so a grow or shrink can
            // begin in the middle of another.
            m_scaleInterpolation = new ScaleInterpolation(c_twoSidedMeshControl.transform, Vector3.one * 0.001f, 0.4f, Ease.OutQuad);
            m_scaleInterpolation.useCurrentValueAsStart = true;

            // The hide action is kept in a field so hidestatus can change its target.
            m_hideAction = new SetStatusAction(this, Status.UnSetIcon);
            m_show.Add(new SetStatusAction(this, Status.Showing));
            m_hide.Add(m_hideAction);
            
            c_twoSidedMeshControl.transform.localScale = Vector3.one * scaleMin;
            c_twoSidedMeshControl.transform.rotation = Quaternion.identity;

            c_twoSidedMeshControl.SetFrontColor(StyleManager.Get().GetSpecialColor());
            c_twoSidedMeshControl.SetRearColor(StyleManager.Get().GetSpecialColor());

            // Splits the front contour into fragments, which Use breaks apart and a Ball later
            // reassembles.
            m_iconFragments.Init(iconSide, 1, 6);

            m_currentShow = null;
            m_wait = new WaitAction(animationRest);
            RotationInterpolation animInterpolation = new RotationInterpolation(c_twoSidedMeshControl.transform, Vector3.forward * 90.0f, Vector3.forward * 270.0f, 0.5f, Ease.OutCubic);
            m_animation = new ActionList();
            m_animation.name = "pickUpAnimation";
            m_animation.Add(m_wait);
            m_animation.Add(animInterpolation);

            m_animation.SetLooped(true);

            m_regenerateShow = new ActionList();
            m_regenerateShow.Add(new ActivateGameObject(m_iconFragments.parent.gameObject, true));
            // Reassembly over 0.38 seconds; a Ball's Showing plays it after setting its offset to
            // the spawn position.
            m_reconstruct = m_iconFragments.GenerateReconstructInterpolation(0.38f);
            m_regenerateShow.Add(m_reconstruct);

            m_status = Status.Sleep;

            // The fragments sit under the pick-up root rather than the mesh, so hiding the mesh in
            // Use leaves them visible.
            m_iconFragments.parent.transform.parent = base.gameObject.transform;
            m_iconFragments.parent.transform.localScale = Vector3.one * scaleMax;

            m_chunksDispersionScaleDown = new ActionList();
            m_chunksDispersionScaleDown.Add(m_iconFragments.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1.0f), 0f, 0f, 0.5f, 0.6f));
            m_chunksDispersionScaleDown.Add(new ActivateGameObject(m_iconFragments.parent, false));

            // Fragments stay hidden until Use enables them.
            m_iconFragments.parent.SetActive(false);

            m_catchSlowMoAction = new ActionList();
            m_catchSlowMoAction.Add(new MultiplyTimeAction(this, 0.1f));
            m_catchSlowMoAction.Add(new WaitAction(0.04f));
            m_catchSlowMoAction.Add(new FinishTimeMultiplierAction(this));

            float time = 1f;
            m_comeBackToScenarioTranslate = new PositionInterpolation(c_twoSidedMeshControl.transform, Vector3.zero, time, lemon.Ease.InOutBackSuperLight);
            m_comeBackToScenarioTranslate.useCurrentValueAsStart = true;
            m_comeBackToScenarioTranslate.useLocalValues = false;

            m_comeBackToScenario = new ActionParallelList();
            m_comeBackToScenario.Add( m_comeBackToScenarioTranslate );
            m_comeBackToScenario.Add( new RotationInterpolation(c_twoSidedMeshControl.transform, Vector3.forward * 90.0f, time, lemon.Ease.InOutCubic) );

            // Uses real time rather than game time; the weak rotor starts 0.07 seconds after the
            // strong one.
            m_gamepadVibrate = new ActionParallelList();
            m_gamepadVibrate.timeMode = TimeMode.Real;
            m_gamepadVibrateStrong = new GamePadVibrateAction(0, VibrateRotor.Strong, 1.0f, 0.6f, 0.4f);
            m_gamepadVibrateWeak = new GamePadVibrateAction(0, VibrateRotor.Weak, 1.0f, 0.6f, 0.33f);
            m_gamepadVibrate.Add(m_gamepadVibrateStrong);
            m_gamepadVibrate.Add(new DelayedAction(m_gamepadVibrateWeak, 0.07f));
        }

        /// <summary>
        /// Clears the use count so a JustOnce item can appear again, and returns to Sleep, which
        /// also leaves Deactive.
        /// </summary>
        public void Reset()
        {
            m_numTimesUsed = 0;
            SetStatus(Status.Sleep);
        }

        public void Deactivate()
        {
            SetStatus(Status.Deactive);
        }

        /// <summary>
        /// Takes the next modifier from ModifierManager instead of choosing one here.
        /// </summary>
        private void SetRandomModifier()
        {            
            m_modifier = ModifierManager.Get().GetNextModifier();            
        }

        /// <summary>
        /// Status the hide action applies: UnSetIcon while in Icon mode, Sleep after the release.
        /// </summary>
        public Status hidestatus
        {
            get
            {
                return m_hideAction.pickUpStatus;
            }
            set
            {
                m_hideAction.pickUpStatus = value;
            }
        }

        SetStatusAction m_hideAction;
        TriangleSplitter m_iconFragments;
        public GameObject iconSide;

        /// <summary>
        /// Only Icon has side effects: the mesh goes back to the local origin, and hiding then
        /// releases the icon instead of sleeping.
        /// </summary>
        void SetMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.Modifier:
                    break;
                case Mode.Ball:
                    break;
                case Mode.JustOnce:
                    break;
                case Mode.Icon:
                    c_twoSidedMeshControl.transform.localPosition = Vector3.zero;
                    hidestatus = Status.UnSetIcon;
                    break;
            }
            m_mode = mode;            
        }

        /// <summary>
        /// Reads m_status as the previous status while doing the entry work, then clears the timer
        /// and stores the new status.
        /// </summary>
        public void SetStatus(Status status)
        {
            switch (status)
            {
                case Status.Sleep:
                    m_currentShow = null;
                    
                    m_physicsCollider.enabled = false;

                    switch (m_mode)
                    {
                        case Mode.Modifier:
                        case Mode.JustOnce:
                            // The hide sound plays only if something was visible, not when the
                            // item was already asleep or deactivated.
                            if (m_status != Status.Deactive && m_status != Status.Sleep)
                                SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpHide, c_twoSidedMeshControl.gameObject);
                            c_twoSidedMeshControl.gameObject.SetActive(true);
                            statusTime = Random.Range(appearTimeMin, appearTimeMax);
                            if (ModifierManager.Get().IsModifierActive())
                            {
                                // Example: with bounds of 5 and 3 seconds of modifier left,
                                // statusTime is max(5, 3 + 10) = 13.
                                statusTime = Mathf.Max(statusTime, ModifierManager.Get().RemainingModifierTime() + minTimeBetweenModifiers);
                            }
                            m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMin, 0.4f, lemon.Ease.OutQuad);
                            m_scaleInterpolation.ExecuteMolon();
                            break;
                        case Mode.Ball:

                            // A used Ball is already in fragments, so the mesh stays hidden at
                            // tiny scale instead of shrinking.
                            if (m_status == Status.Destroyed)
                            {
                                c_twoSidedMeshControl.gameObject.SetActive(false);
                                statusTime = Random.Range(appearTimeMin, appearTimeMax);
                                c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                            }
                            else
                            {
                                if (m_status != Status.Deactive && m_status != Status.Sleep)
                                    SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpHide, c_twoSidedMeshControl.gameObject);
                                c_twoSidedMeshControl.gameObject.SetActive(true);
                                statusTime = Random.Range(appearTimeMin, appearTimeMax);
                                m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMin, 0.4f, lemon.Ease.OutQuad);
                                m_scaleInterpolation.Execute();
                                // The Ball shrank without being used, so its next show scales in
                                // rather than reassembling.
                                m_comeFromDestroyed = true;
                            }
                            break;
                        case Mode.Icon:
                            if (m_status != Status.Deactive && m_status != Status.Sleep)
                                SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpHide, c_twoSidedMeshControl.gameObject);
                            m_physicsCollider.enabled = false;
                            c_twoSidedMeshControl.gameObject.SetActive(true);
                            statusTime = Random.Range(appearTimeMin, appearTimeMax);
                            m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMin, 0.4f, lemon.Ease.OutQuad);
                            m_scaleInterpolation.Execute();
                            break;
                    }
                    // Stops the idle spin from repeating.
                    if (m_animation != null)
                    {
                        m_animation.SetLooped(false);
                    }
                    break;
                case Status.Deactive:
                    // Repeat calls are ignored, so the timer and effects do not restart.
                    if (m_status != Status.Deactive)
                    {
                        m_numTimesUsed = 0;
                        m_comeFromDestroyed = true;

                        m_currentShow = null;
                        
                        m_physicsCollider.enabled = false;
                        statusTime = Random.Range(appearTimeMin, appearTimeMax);
                        // Only a visible item shrinks with a sound; a Destroyed one keeps its mesh
                        // hidden and scales its fragments away.
                        if (m_status == Status.Active || m_status == Status.Showing)
                        {
                            c_twoSidedMeshControl.gameObject.SetActive(true);
                            m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMin, 0.4f, lemon.Ease.OutQuad);
                            m_scaleInterpolation.ExecuteMolon();
                            SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpHide, c_twoSidedMeshControl.gameObject);
                        }
                        else if (m_status == Status.Destroyed)
                        {
                            c_twoSidedMeshControl.gameObject.SetActive(false);
                            c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                            m_chunksDispersionScaleDown.Execute();
                        }
                        if (m_animation != null)
                        {
                            m_animation.SetLooped(false);
                        }
                    }
                    break;
                case Status.Showing:
                    // can is set by the game rule below and playerForm when a modifier is already
                    // running; either one skips this showing.
                    bool can = false;
                    bool playerForm = false;
                    m_physicsCollider.enabled = true;

                    Game.Mode gameMode = Game.Get().GetMode();
                    switch (gameMode)
                    {
                        case Game.Mode.DeathMatch:
                            // In DeathMatch, any active player whose kills reach 80% of their
                            // initial score blocks the show; an initial score of 10 needs (int)8.0
                            // = 8 kills.
                            for (int i = 0; i < PlayerManager.main.activePlayers.Count; ++i)
                            {
                                PlayerStats p = PlayerManager.main.activePlayers[i];
                                can |= (p.GetTotalKills() >= (int)(GameMode.current.GetInitialScore(p) * 0.8f));
                            }
                            break;
                    }

                    switch (mode)
                    {
                        case Mode.Modifier:
                            playerForm = ModifierManager.Get().currentModifier != null;
                            break;
                    }

                    // An empty modifier pool blocks showing in every mode, not just Modifier.
                    if (ModifierManager.Get().GetNumAvailableModifiers() == 0 || can || playerForm)
                    {
                        // The nested call stores Sleep; returning here keeps Showing from
                        // overwriting it.
                        SetStatus(Status.Sleep);                        
                        m_accumTime = 0.0f;
                        return;
                    }

                    // Clears motion and rotation left from the last appearance before placing the
                    // item.
                    m_rigidBody.velocity = Vector3.zero;
                    m_rigidBody.angularVelocity = Vector3.zero;

                    transform.rotation = Quaternion.identity;
                    c_twoSidedMeshControl.transform.rotation = Quaternion.identity;

                    // Uses up nextPosition if one is set.
                    Vector3 newPos = GetNewPosition();

                    switch (m_mode)
                    {
                        case Mode.JustOnce:
                            SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpAppear, c_twoSidedMeshControl.gameObject);

                            c_twoSidedMeshControl.gameObject.SetActive(true);
                            c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                            c_twoSidedMeshControl.transform.position = newPos;
                            m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMax, 0.4f, lemon.Ease.OutQuad);
                            m_currentShow = m_scaleInterpolation;
                            break;
                        case Mode.Modifier:
                            SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpAppear, c_twoSidedMeshControl.gameObject);

                            c_twoSidedMeshControl.gameObject.SetActive(true);
                            c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                            c_twoSidedMeshControl.transform.position = newPos;
                            m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMax, 0.4f, lemon.Ease.OutQuad);
                            m_currentShow = m_scaleInterpolation;
                            SetRandomModifier();
                            break;
                        case Mode.Ball:
                            // Scales in from nothing if last hidden unused; otherwise it
                            // reassembles the fragments left by the last Use at the new spot.
                            if (m_comeFromDestroyed)
                            {
                                SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpAppear, c_twoSidedMeshControl.gameObject);

                                c_twoSidedMeshControl.gameObject.SetActive(true);
                                c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                                c_twoSidedMeshControl.transform.position = newPos;
                                m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMax, 0.4f, lemon.Ease.OutQuad);
                                m_currentShow = m_scaleInterpolation;
                            }
                            else
                            {
                                c_twoSidedMeshControl.transform.position = newPos;
                                m_reconstruct.offset = newPos;

                                SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpReconstruct, c_twoSidedMeshControl.gameObject);
                                m_currentShow = m_reconstruct;
                            }
                            // Stops the idle spin so that Active starts it again from the
                            // beginning.
                            m_animation.Stop();
                            break;
                        // Icon keeps its local position and only grows in place.
                        case Mode.Icon:
                            SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PickUpAppear, c_twoSidedMeshControl.gameObject);

                            c_twoSidedMeshControl.gameObject.SetActive(true);
                            c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                            m_scaleInterpolation.Set(c_twoSidedMeshControl.transform, Vector3.one * scaleMax, 0.4f, lemon.Ease.OutQuad);
                            m_currentShow = m_scaleInterpolation;
                            break;
                    }

                    if (m_currentShow != null)
                        m_currentShow.Execute();
                    break;
                case Status.Active:
                    // Stopped so it cannot change the scale set below.
                    m_scaleInterpolation.Stop();
                    m_comeFromDestroyed = false;
                    m_currentShow = null;
                    // Allows one Use in this appearance.
                    m_used = false;

                    m_physicsCollider.enabled = true;

                    statusTime = activeTime;

                    m_iconFragments.parent.SetActive(false);

                    c_twoSidedMeshControl.gameObject.SetActive(true);
                    c_twoSidedMeshControl.transform.localScale = Vector3.one * scaleMax;

                    // Starts the spin only if it is not running, so entering Active again does not
                    // restart it.
                    if (!m_animation.isActive)
                    {
                        m_animation.SetLooped(true);
                        m_animation.Execute();
                    }

                    break;
                case Status.Destroyed:
                    m_currentShow = null;

                    m_physicsCollider.enabled = false;
                    // Short pause; Update then forces tiny scale and goes to Sleep.
                    statusTime = 0.1f;
                    c_twoSidedMeshControl.gameObject.SetActive(false);
                    m_animation.Stop();
                    m_animation.SetLooped(false);
                    break;
                case Status.UnSetIcon:
                    // The mode is set directly, not through SetMode, and later hides go to Sleep.
                    m_mode = modeAfterIcon;
                    hidestatus = Status.Sleep;

                    transform.parent = Game.Get().GetScenarioArea().transform;
                    transform.rotation = Quaternion.identity;
                    c_twoSidedMeshControl.transform.rotation = Quaternion.identity;
                    switch (m_mode)
                    {
                        case Mode.Modifier:
                            SetRandomModifier();
                            break;
                        case Mode.Ball:
                            break;
                    }
                    
                    // Target chosen by the new mode; the move starts from the current world
                    // position.
                    m_comeBackToScenarioTranslate.end = GetNewPosition();
                    
                    
                    m_comeBackToScenario.Execute();
                    break;
            }

            m_accumTime = 0.0f;
            m_status = status;
        }

        ActionParallelList m_gamepadVibrate;
        GamePadVibrateAction m_gamepadVibrateStrong;
        GamePadVibrateAction m_gamepadVibrateWeak;

        /// <summary>
        /// Successful uses since the last Reset or Deactive; a JustOnce item with any use turns
        /// Deactive instead of showing again.
        /// </summary>
        int m_numTimesUsed;

        /// <summary>
        /// Returns the pending nextPosition if there is one, else a spot from ScenarioPlatforms
        /// chosen by mode; Icon and None get zero.
        /// </summary>
        Vector3 GetNewPosition()
        {
            Vector3 newPos = Vector3.zero;

            if(!float.IsNaN(nextPosition.x))
            {
                newPos = nextPosition;
                nextPosition = new Vector3(float.NaN, float.NaN, float.NaN);
                return newPos;
            }

            switch (m_mode)
            {
                case Mode.Modifier:
                    // Until more than 4 pick-ups have been used in GameStats, Modifier items get
                    // fixed placement arguments; after that, the defaults.
                    if (GameStats.totalNumPickUpsUsed > 4)
                        newPos = m_scenarioPlatforms.GetSafePosition();
                    else
                        newPos = m_scenarioPlatforms.GetSafePosition(1.0f, 1.0f, 0, 1f);
                    break;
                case Mode.Ball:
                    newPos = m_scenarioPlatforms.GetSafePosition(1.0f, 1.0f, 1.0f, 0.5f);
                    break;
                case Mode.JustOnce:
                    newPos = m_scenarioPlatforms.GetSafePosition(0.7f, 0.7f, 0.5f, 0.5f);
                    break;
            }
            return newPos;
        }

        /// <summary>
        /// Deactive freezes the timer; each other status checks its own exit condition below.
        /// </summary>
        void Update()
        {
            if(m_status != Status.Deactive)
                m_accumTime += Time.deltaTime;

            switch (m_status)
            {
                case Status.Sleep:
                    if (m_accumTime > statusTime)
                    {
                        // Waits for the shrink to end so that the hide and show animations do not
                        // overlap.
                        if (!m_scaleInterpolation.isActive)
                        {
                            if (m_mode == Mode.JustOnce && m_numTimesUsed > 0)
                            {
                                SetStatus(Status.Deactive);
                            }
                            else
                            {
                                SetStatus(Status.Showing);
                            }
                        }
                    }
                    break;
                case Status.Showing:
                    if (m_currentShow == null || !m_currentShow.isActive)
                        SetStatus(Status.Active);
                    break;
                case Status.Active:
                    if (m_accumTime > statusTime)
                        SetStatus(Status.Sleep);
                    break;
                case Status.Destroyed:
                    if (m_accumTime > statusTime)
                    {
                        // Forces tiny scale so the Sleep branch starts from a hidden mesh.
                        c_twoSidedMeshControl.transform.localScale = Vector3.one * 0.001f;
                        SetStatus(Status.Sleep);
                    }
                    break;
                case Status.UnSetIcon:
                    if (!m_comeBackToScenario.isActive)
                    {
                        SetStatus(Status.Active);
                    }
                    break;
            }
        }

        
        /// <summary>
        /// Ignored once m_used is set, and m_used is set even when the scale check fails, so later
        /// calls do nothing until the next Active.
        /// </summary>
        public void Use(PlayerStats player)
        {            
            if (!m_used)
            {
                // Usable once it grows past scaleMin, so also during Showing.
                if (c_twoSidedMeshControl.transform.localScale.x > scaleMin)
                {
                    SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.UsePickUp, c_twoSidedMeshControl.gameObject);
                    m_numTimesUsed++;

                    // The fragments copy the mesh's pose and scale and are reassembled, then burst
                    // from the player's position.
                    m_iconFragments.parent.SetActive(true);
                    m_iconFragments.parent.transform.localPosition = c_twoSidedMeshControl.transform.localPosition;
                    m_iconFragments.parent.transform.rotation = c_twoSidedMeshControl.transform.rotation;
                    m_iconFragments.parent.transform.localScale = c_twoSidedMeshControl.transform.localScale;
                    m_iconFragments.Reconstruct();

                    switch (m_mode)
                    {
                        case Mode.Modifier:
                            ModifierManager.Get().Trigger(m_modifier, player);
                            m_iconFragments.ExplodeOrigin(player.transform.position, 7.0f);
                            m_chunksDispersionScaleDown.Execute();
                            break;
                        case Mode.Ball:
                            c_twoSidedMeshControl.gameObject.SetActive(false);
                            // Ball passes the player's position in the mesh's local space; the
                            // other modes pass the world position.
                            Vector3 explosionLocalPosition = c_twoSidedMeshControl.transform.InverseTransformPoint(player.transform.position);
                            m_iconFragments.ExplodeOrigin(explosionLocalPosition, 7.0f);
                            m_catchSlowMoAction.Execute();
                            break;
                        case Mode.JustOnce:
                            m_iconFragments.ExplodeOrigin(player.transform.position, 7.0f);
                            m_chunksDispersionScaleDown.Execute();
                            m_catchSlowMoAction.Execute();
                            break;
                    }

                    // Credits the player through AddKill with cause Attack.
                    player.AddKill(this, PlayerStats.KillCause.Attack);

                    // Controller index 1 maps to gamepad 0; both rotors are stopped before the set
                    // pulse starts.
                    GamePad.Vibrate(player.GetControllerIndex() -1, VibrateRotor.Strong, 0.0f);
                    GamePad.Vibrate(player.GetControllerIndex() - 1, VibrateRotor.Weak, 0.0f);

                    m_gamepadVibrateStrong.SetGamePadIndex(player.GetControllerIndex() - 1);
                    m_gamepadVibrateWeak.SetGamePadIndex(player.GetControllerIndex() - 1);

                    m_gamepadVibrate.Execute();
                                        
                    GameMode.current.UpdateSquareMark(player);
                    onUse.Dispatch();
                    // Destroyed hides the mesh, and its short timer then leads to Sleep.
                    SetStatus(Status.Destroyed);
                }
            }
            
            m_used = true;
        }

        /// <summary>
        /// Applies the special color again to both sides of the mesh after a palette change.
        /// </summary>
        public void OnPaletteChange()
        {
            c_twoSidedMeshControl.SetFrontColor(StyleManager.Get().GetSpecialColor());
            c_twoSidedMeshControl.SetRearColor(StyleManager.Get().GetSpecialColor());
        }
    }
}
