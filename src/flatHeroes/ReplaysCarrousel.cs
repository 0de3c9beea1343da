/*
 * Builds one ReplayScenario per replay record, spaced along offsetBetweenReplays, and schedules
 * their playback into m_show so they appear one after another. In Expose mode each scenario slides
 * across in one eased move. In Cards mode it slides in, waits and slides out. In JustPlace mode
 * all play in place while Update sets each one's volume from its distance to the main camera. Init
 * must run first: it fills the scenario and action arrays that Update, Pause and Resume use, and
 * it fills the parallel list that Prewarm returns. When mandangaLoca is set, indices 1, 2 and 4
 * get extra steps, and index 2 builds two more replays joined by a timed transition.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class ReplaysCarrousel : LemonObject
    {
        public enum ShowMode
        {
            Expose,
            Cards,
            JustPlace
        }

        /// <summary>
        /// Creates a bare GameObject and attaches the carrousel; the caller still has to call Init
        /// before using it.
        /// </summary>
        public static ReplaysCarrousel GenerateObject()
        {
            GameObject go = new GameObject("ReplaysCarrousel");
            Destroy(go.GetComponent<Collider>());
            ReplaysCarrousel comp = go.AddComponent<ReplaysCarrousel>();
            return comp;
        }

        /// <summary>
        /// Enables the per-index special cases in Init for indices 1, 2 and 4.
        /// </summary>
        public bool mandangaLoca = false;

        /// <summary>
        /// Built only when mandangaLoca is set and Init reaches index 2, as is killBossReplay;
        /// otherwise both stay unassigned.
        /// </summary>
        public ReplayScenario secondReplay;

        public ReplayScenario killBossReplay;

        public ReplaysCarrousel.ShowMode showMode = ShowMode.Expose;

        public Ease easeStyleIn = Ease.OutQuad;

        public float moveInTime = 0.4f;

        public float showTime = 1.2f;

        public Ease easeStyleOut = Ease.InQuad;

        public float moveOutTime = 0.2f;

        /// <summary>
        /// Scenario i is placed at offsetBetweenReplays × (i + 1), so the defaults put scenarios at
        /// x = 50, 100, 150 and so on.
        /// </summary>
        public Vector3 offsetBetweenReplays = new Vector3(50, 0, 0);

        /// <summary>
        /// Fraction of a full clip after which the next replay starts; values below 1 make
        /// consecutive clips overlap.
        /// </summary>
        public float timeBetweenReplaysFactor = 0.8f;

        /// <summary>
        /// Platform width each scenario is scaled to during prewarm; any value not above zero skips
        /// the rescale.
        /// </summary>
        public float scaleTarget = -1;

        /// <summary>
        /// Slides start at +offsetOut and end at -offsetOut in the scenario's local space, passing
        /// through zero.
        /// </summary>
        public Vector3 offsetOut = new Vector3(20, 0, 0);

        /// <summary>
        /// Read and written only by the JustPlace branch of Update.
        /// </summary>
        ReplayScenario m_previousClosestScenarioToCamera;

        ReplayScenario[] m_replayScenarios;

        /// <summary>
        /// Gathers every scenario's preparation steps so they run in parallel; handed out by
        /// Prewarm.
        /// </summary>
        ActionParallelList m_prewarmAction;
        
        // Time Action
        PositionInterpolation[] m_moveInActions;
        WaitAction[] m_waitActions;
        PositionInterpolation[] m_moveOutActions;
        /// <summary>
        /// Per-replay wrappers that start each playback list after its accumulated start time.
        /// </summary>
        DelayedAction[] m_delayActions;

        /// <summary>
        /// Player manager of scenario 2, read later by the two delegate methods that the transition
        /// calls.
        /// </summary>
        PlayerManager m_playerManagerReplay;
 
        public ReplayScenario GetReplayScenario(int i)
        {
            return m_replayScenarios[i];
        }

        public void Init(ReplayScenario.ReplayInfo[] replayData)
        {
            Init(replayData, null);
        }

        /// <summary>
        /// extraTimes, when given, needs an entry per replay. Entry i lengthens that replay's Cards
        /// wait and pushes every later start back. With the defaults a clip lasts 0.4 + 1.2 + 0.2 =
        /// 1.8 s, and replays start every 1.8 × 0.8 = 1.44 s, overlapping by 0.36 s.
        /// </summary>
        public void Init(ReplayScenario.ReplayInfo[] replayData, float[] extraTimes)
        {
            Vector3 currentPosition = Vector3.zero;
            float currentTime = 0;

            float clipTotalTime = moveInTime + showTime + moveOutTime;
            float nextReplayTime = clipTotalTime * timeBetweenReplaysFactor;

            int numReplays = replayData.Length;

            m_replayScenarios = new ReplayScenario[numReplays];
            m_moveInActions = new PositionInterpolation[numReplays];
            m_waitActions = new WaitAction[numReplays];
            m_moveOutActions = new PositionInterpolation[numReplays];
            m_delayActions = new DelayedAction[numReplays];
            m_prewarmAction = new ActionParallelList();

            for (int i = 0; i < numReplays; i++)
            {           
                ReplayScenario scenario = 
                    ReplayScenario.GenerateGameObject(replayData[i]);

                // Starts muted; the sound fade list below raises the volume while the scenario is
                // shown.
                scenario.replayGameSet.soundEffectPlayer.volume = 0;

                scenario.transform.localPosition = 
                    offsetBetweenReplays * (i + 1);
                
                // The parent is assigned after the position is set, and the Transform.parent
                // setter keeps world position, so the offset is applied in world space.
                scenario.transform.parent = transform;

                m_replayScenarios[i] = scenario;

                ActionList currentList = new ActionList();
                currentList.name = "Show Scenario Replay " + i;

                currentList.Add(scenario.PlayAction());

                // With rescaling, the scale step runs one second into the parallel prewarm,
                // alongside the scenario's own prewarm. For index 2 under mandangaLoca, that
                // prewarm is delayed 0.8 s and logs when done.
                if(scaleTarget > 0)
                {
                    ActionList prewarmScenario = new ActionList();
                    prewarmScenario.Add(scenario.Prewarm());

                    
                    m_prewarmAction.AddWithDelay(
                        new SetCorrespondingScale(scenario, scaleTarget), 1);

                    if(mandangaLoca && i == 2)
                    {
                        prewarmScenario.Add(new DebugLogAction("Finished Prewarm"));

                        m_prewarmAction.AddWithDelay(
                            prewarmScenario,
                        0.8f);
                    }
                    else
                        m_prewarmAction.Add(prewarmScenario);
                }
                else
                    m_prewarmAction.Add(scenario.Prewarm());

                Action showTimeAction = null;
                switch (showMode)
                {                
                    case ShowMode.Expose:
                        // Special index 4 slides in over half the clip and stays at the centre
                        // instead of passing through.
                        if(mandangaLoca && i == 4)
                        {
                            showTimeAction = new PositionInterpolation(
                                scenario.transform,
                                offsetOut,
                                Vector3.zero,
                                clipTotalTime * 0.5f,
                                Ease.OutQuartic
                            );
                        }
                        else
                        {
                            // Crosses from +offsetOut to -offsetOut over the whole 1.8 s clip.
                            showTimeAction = new PositionInterpolation(
                                scenario.transform,
                                offsetOut,
                                -offsetOut,
                                clipTotalTime,
                                Ease.CenterQuartic
                            );
                        }
                        break;
                    case ShowMode.Cards:
                        {
                            // extraTimes[i] lengthens only the wait; the move-in and move-out
                            // times stay fixed. These three arrays are filled only in Cards mode.
                            float finalShowTime = showTime;
                            if (extraTimes != null)
                            {
                                finalShowTime += extraTimes[i];
                            }

                            m_moveInActions[i] = new PositionInterpolation(
                                scenario.transform,
                                offsetOut,
                                Vector3.zero,
                                moveInTime,
                                easeStyleIn
                            );

                            m_waitActions[i] = new WaitAction(finalShowTime);

                            m_moveOutActions[i] = new PositionInterpolation(
                                scenario.transform,
                                Vector3.zero,
                                -offsetOut,
                                moveOutTime,
                                easeStyleOut
                            );

                            ActionList list = new ActionList();
                            list.Add(m_moveInActions[i]);
                            list.Add(m_waitActions[i]);
                            list.Add(m_moveOutActions[i]);

                            showTimeAction = list;
                        }
                        break;
                    case ShowMode.JustPlace:
                        // JustPlace adds no movement, so the scenario stays where it was placed.
                        showTimeAction = Action.dummy;
                        break;
                    default:
                        break;
                }

                // Volume rises over a quarter of showTime, holds, then falls over another quarter.
                // With showTime 1.2 that is 0.3 s up, 0.9 s held and 0.3 s down, in parallel with
                // the movement.
                float soundTransitionTime = showTime * 0.25f;


                ActionList soundFadeList = new ActionList();
                soundFadeList.Add(
                    new SoundEffectPlayer.PlayerVolumeInterpolation(scenario.replayGameSet.soundEffectPlayer, 
                        1.0f, soundTransitionTime, Ease.OutQuad));
                soundFadeList.Add(new WaitAction(showTime - soundTransitionTime));
                soundFadeList.Add(
                    new SoundEffectPlayer.PlayerVolumeInterpolation(scenario.replayGameSet.soundEffectPlayer, 
                        0.0f, soundTransitionTime, Ease.InQuad));

                ActionParallelList par = new ActionParallelList();
                par.Add(soundFadeList);
                par.Add(showTimeAction);


                currentList.Add(par);

                // Length of the wait after the index-2 transition; this amount plus 0.8 s is also
                // added to every later start time.
                float trialTime = (14f + 0.02f);

                // Stores the third player of scenario 1 in a static field on Missile.
                if(mandangaLoca && i == 1)
                {
                    Missile.trailerBWFPlayer = scenario.playerManager.allPlayers[2];
                }

                // For index 2 under mandangaLoca, the scenario is not stopped at the end of its
                // own list. Instead a scripted transition on m_show freezes the game, starts a
                // second replay, and later brings in a third. replayData[2] is overwritten twice,
                // so afterwards the caller's array holds the last path and start time.
                if(mandangaLoca &&  i == 2)
                {
                    replayData[i].replayPath = "/Trailer/TrailerBWFShadowSnakeRetry";
                    replayData[i].startTime = 0.8f;   

                    secondReplay = ReplayScenario.GenerateGameObject(
                        replayData[i]);

                    // Placed 17 units past this index's slot at x = 150, so at 167; the kill
                    // replay below sits at 184.
                    secondReplay.transform.localPosition = 
                        Vector3.right * (50 * (i + 1) + 17);

                    secondReplay.transform.parent = transform;

                    if (scaleTarget > 0)
                    {
                        ActionList prewarmSecond = new ActionList();
                        prewarmSecond.Add(secondReplay.Prewarm());
                        prewarmSecond.Add(new SetCorrespondingScale(
                            secondReplay, scaleTarget));

                        m_prewarmAction.Add(prewarmSecond);
                    }
                    else
                        m_prewarmAction.Add(secondReplay.Prewarm());


                    replayData[i].replayPath = "/Trailer/TrailerBWFShadowSnakeKill5";
                    replayData[i].startTime = 1.5f;   

                    killBossReplay = ReplayScenario.GenerateGameObject(
                        replayData[i]);

                    killBossReplay.transform.localPosition = 
                        Vector3.right * (50 * (i + 1) + 34);

                    killBossReplay.transform.parent = transform;

                    if (scaleTarget > 0)
                    {
                        ActionList prewarmKillBoss = new ActionList();
                        prewarmKillBoss.Add(killBossReplay.Prewarm());
                        prewarmKillBoss.Add(new SetCorrespondingScale(
                            killBossReplay, scaleTarget));



                        m_prewarmAction.Add(prewarmKillBoss);

                        // One second into prewarm, each of this replay's players has its speed
                        // lines turned off and their script disabled, and the player object is
                        // hidden.
                        foreach (var p in killBossReplay.replayGameSet.playerManager.GetAllPlayers())
                        {
                            m_prewarmAction.AddWithDelay(p.c_speedLines.TurnOff(), 1);
                            m_prewarmAction.AddWithDelay(
                                new ActivateScript(p.c_speedLines, false), 1);
                            m_prewarmAction.AddWithDelay(
                                new ActivateGameObject(p.gameObject, false), 1);

                        }

                    }
                    else
                        m_prewarmAction.Add(killBossReplay.Prewarm());


                    // Handle shared by MultiplyTimeAction and FinishTimeMultiplierAction below, so
                    // both act on the same time change.
                    GameObject time = new GameObject("Trailer Replay Dummy Time");
                    float playTimeMultiplier = 0.2f;
                    float transitionTimeMultiplier = 0.2f;


                    // Stops the game and waits 0.15 s. Then, in parallel, it hides enemies in real
                    // time, rotates platforms, and ends the time change after 0.2 × 0.5 = 0.1 s.
                    // It also forces player 2's spawn position and runs that player's spawn
                    // action, hiding the player after 0.5 s.
                    ActionList list_kill = new ActionList();                        
                    list_kill.Add(Game.Get().GetStopGameAction());
                    list_kill.Add(new WaitAction(0.15f));
                        
                    Action hideAction = new EnemyManager.HideAllAction(EnemyManager.main);
                    hideAction.timeMode = TimeMode.Real;
                    hideAction.timeOptionsCanBeOverriden = false;

                    Action rotateAction = new ScenarioPlatforms.RotatePlatformsAction(
                        playTimeMultiplier, Vector3.down
                    );

                    ActionParallelList subPar = new ActionParallelList();                           
                    subPar.Add(scenario.playerManager.allPlayers[2].c_dieAndRespawn.m_spawnAction);
                    subPar.AddWithDelay(
                        new ActivateGameObject(scenario.playerManager.allPlayers[2].gameObject, false),
                        0.5f);

                    ActionParallelList actParl = new ActionParallelList();
                    actParl.Add(hideAction);
                    actParl.Add(rotateAction);
                    actParl.Add(new DelayedAction(
                        new FinishTimeMultiplierAction(time),
                        playTimeMultiplier * 0.5f
                    ));
                    actParl.Add(new DelegateAction(HackStuffACholon));
                    actParl.Add(subPar);

                    list_kill.Add(actParl);

                    m_playerManagerReplay = scenario.playerManager;

                    PositionInterpolation pi = new PositionInterpolation(
                        killBossReplay.transform,
                        -offsetOut,
                        1.2f,
                        Ease.OutQuad);

                    pi.useCurrentValueAsStart = true;                        

                    // Runs 0.85 s into the transition: hides the first scenario, moves the second
                    // replay to the centre, mutes the first scenario's sound and starts the second
                    // replay.
                    ActionParallelList startSecondReplay = new ActionParallelList();
                    startSecondReplay.Add(new ActivateGameObject(scenario.gameObject, false));
                    startSecondReplay.Add(new SetPositionAction(secondReplay.transform, Vector3.zero));
                    startSecondReplay.Add(new SoundEffectPlayer.PlayerVolumeInterpolation(scenario.replayGameSet.soundEffectPlayer, 
                        0, 0, Ease.Linear));
                    startSecondReplay.Add(secondReplay.PlayAction());


                    ActionParallelList transitionPar = new ActionParallelList();
                    transitionPar.Add(list_kill);
                    transitionPar.Add(new DelegateAction(HackStuffACholon2));
                    transitionPar.Add(
                        new SetParentAction(
                            scenario.playerManager.allPlayers[2].c_dieAndRespawn.GetChunksParent(), 
                            null));
                    transitionPar.AddWithDelay(startSecondReplay, 0.85f);

                    // Stops the running slide and eases scenario 2 back to the centre over 0.36 s
                    // in real time. It then runs the transition, waits trialTime, slides the kill
                    // replay from wherever it is to -offsetOut, and mutes it.
                    ActionList listX = new ActionList();                       

                    PositionInterpolation pi_backToZero = 
                        new PositionInterpolation(scenario.transform, Vector3.zero, 0.36f, Ease.OutBackLight);
                    pi_backToZero.useCurrentValueAsStart = true;
                    pi_backToZero.timeOptionsCanBeOverriden = false;
                    pi_backToZero.timeMode = TimeMode.Real;

                    listX.Add(new StopAction(showTimeAction));
                    listX.Add(pi_backToZero);
                    listX.Add(transitionPar);

                    listX.Add(new WaitAction(trialTime));
                    listX.Add(pi);
                    listX.Add(new SoundEffectPlayer.PlayerVolumeInterpolation(killBossReplay.replayGameSet.soundEffectPlayer, 
                        0, 0, Ease.Linear));

                    // Both delays count from this replay's start: 1.8 × 0.738 ≈ 1.33 s for the
                    // transition and 1.8 × 0.722 ≈ 1.30 s for slowing time to 0.2. Time therefore
                    // slows about 0.03 s before the transition begins.
                    float finalMultTime = currentTime + clipTotalTime * 0.738f; 

                    float anotherSpecialTime =
                        currentTime + clipTotalTime * 0.722f;

                    m_show.AddWithDelay(listX, finalMultTime);
                    m_show.AddWithDelay(new MultiplyTimeAction(time, transitionTimeMultiplier), anotherSpecialTime);

                    ActionParallelList subSubPar = new ActionParallelList();
                    subSubPar.Add(new SetParentAction(
                        secondReplay.playerManager.allPlayers[2].c_dieAndRespawn.GetChunksParent(), 
                        null));
                    subSubPar.Add(new ActivateGameObject(secondReplay.gameObject, false));
                    subSubPar.Add(new SoundEffectPlayer.PlayerVolumeInterpolation(secondReplay.replayGameSet.soundEffectPlayer, 
                        0, 0, Ease.Linear));
                    subSubPar.Add(new CopyPositionAction(killBossReplay.transform, secondReplay.transform, false));
                    subSubPar.Add(new SetParentAction(
                        secondReplay.playerManager.allPlayers[2].c_dieAndRespawn.GetChunksParent(), 
                        killBossReplay.transform));

                    float xLocalDif = 0;

                    // Eight seconds after it is run, this hides and mutes the second replay and
                    // applies CopyPositionAction between the kill and second replays. It also
                    // moves the second replay's chunks under the kill replay's transform.
                    ActionParallelList mandangaLocaPar = new ActionParallelList();                       
                    
                    xLocalDif += 8;

                    mandangaLocaPar.AddWithDelay(subSubPar, xLocalDif);
                    mandangaLocaPar.AddWithDelay(new DebugLogAction("HOLA 0"), xLocalDif);

                    // Run at this replay's start plus 1.8 + 2 = 3.8 s, so the steps above happen
                    // about 11.8 s after the replay starts.
                    float finalTimeX = currentTime + clipTotalTime + 2;

                    m_show.AddWithDelay(new ExecuteAction(mandangaLocaPar), finalTimeX);
                }
                else if (showMode != ShowMode.JustPlace)
                {
                    // Index 4 under mandangaLoca lingers 24 s before being stopped and hidden.
                    if(mandangaLoca && i == 4)
                    {
                        currentList.Add(new WaitAction(24f));
                    }

                    // Other replays stop and hide once their show step ends. JustPlace skips this,
                    // so its scenarios keep playing until m_hide runs.
                    currentList.Add(scenario.StopAction());
                    currentList.Add(new ActivateGameObject(scenario.gameObject, false));
                }

                m_delayActions[i] = new DelayedAction(currentList, currentTime);

                // Expose and Cards delay each list by its start time, while JustPlace starts every
                // list at once and queues a hide in m_hide.
                switch (showMode)
                {                
                    case ShowMode.Expose:
                    case ShowMode.Cards:
                        m_show.Add(m_delayActions[i]);
                        break;
                    case ShowMode.JustPlace:
                        m_show.Add(currentList);
                        m_hide.Add(new ActivateGameObject(scenario.gameObject, false));
                        break;
                    default:
                        break;
                }

                float extraTime = 0;
                if (extraTimes != null)
                {
                    extraTime = extraTimes[i];
                }

                // With no extra times, starts fall at 0, 1.44 and 2.88 s. Under mandangaLoca,
                // index 3 and later wait a further 14.02 + 0.8 = 14.82 s.
                currentTime += nextReplayTime + extraTime;

                if(mandangaLoca && i == 2)
                {
                    currentTime += trialTime + 0.8f;
                }
            }

        }

        /// <summary>
        /// Called from the transition; needs Init to have set m_playerManagerReplay and that
        /// manager to hold at least three players.
        /// </summary>
        void HackStuffACholon()
        {
            m_playerManagerReplay.allPlayers[2].c_spawnPreview
                .ForceSpawnPosition(new Vector3(0, -1.13f, 0));
        }

        /// <summary>
        /// Disables each speed-line trail of the same third player when the transition runs.
        /// </summary>
        void HackStuffACholon2()
        {
            TrailTail[] trails = m_playerManagerReplay.allPlayers[2].c_speedLines.m_trails;
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].enabled = false;
            }
        }

        /// <summary>
        /// Returns the shared parallel list built by Init, which is null before Init.
        /// </summary>
        public Action Prewarm()
        {
            return m_prewarmAction;
        }

        /// <summary>
        /// Pauses each scenario in m_replayScenarios and then m_show; Init must have run, or the
        /// array is null.
        /// </summary>
        public void Pause()
        {
            for (int i = 0; i < m_replayScenarios.Length; i++)
            {
                m_replayScenarios[i].Pause();
            }

            m_show.Pause();
        }

        public void Resume()
        {
            for (int i = 0; i < m_replayScenarios.Length; i++)
            {
                m_replayScenarios[i].Resume();
            }

            m_show.Resume();
        }

        /// <summary>
        /// Wraps Pause in an action so it can be placed in a sequence; Pause runs when the action
        /// executes.
        /// </summary>
        public Action GeneratePauseAction()
        {
            return new DelegateAction(Pause);
        }

        public Action GenerateResumeAction()
        {
            return new DelegateAction(Resume);
        }

        void Update()
        {
            switch (showMode)
            {
                case ShowMode.Expose:
                case ShowMode.Cards:
                    break;
                case ShowMode.JustPlace:
                    // In JustPlace mode, the closest scenario is tracked every frame. Volume falls
                    // from 1 at the camera to 0 at 15 units away, for the closest one as well.
                    ReplayScenario closestScenarioToCamera = m_replayScenarios[0];

                    // Assumes at least one scenario. Scenario 0 is the starting candidate, and the
                    // strict comparison keeps the earliest scenario on ties.
                    Vector3 cameraPosition = Camera.main.transform.position;
                    float distance = Vector3.Magnitude(
                        m_replayScenarios[0].transform.position - cameraPosition);

                    for (int i = 0; i < m_replayScenarios.Length; i++)
                    {
                        float secondDistance = Vector3.Magnitude(
                            m_replayScenarios[i].transform.position - 
                                cameraPosition);

                        // For example, 0 units gives volume 1, 7.5 gives 0.5, and 15 or more gives
                        // 0.
                        float finalVolume = Mathf.Clamp01(1 - secondDistance / 15);

                        m_replayScenarios[i].replayGameSet.soundEffectPlayer.volume = finalVolume;

                        if (secondDistance < distance)
                        {
                            distance = secondDistance;
                            closestScenarioToCamera = m_replayScenarios[i];
                        }
                    }

                    if (m_previousClosestScenarioToCamera != closestScenarioToCamera)
                    {
                        float soundVolume = Mathf.Clamp01(1 - distance / 15);
                        closestScenarioToCamera.replayGameSet.soundEffectPlayer.volume = soundVolume;

                        m_previousClosestScenarioToCamera = closestScenarioToCamera;
                    }  

                    // Logs every frame while in JustPlace mode.
                    UnityEngine.Debug.Log("Closest distance " + distance);


                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rescales a scenario so its area width maps to the target; with width 40 and target 10,
        /// localScale becomes 0.25.
        /// </summary>
        class SetCorrespondingScale : Action
        {
            ReplayScenario replayScenario;

            float scale;

            public SetCorrespondingScale(ReplayScenario replayScenario, float scale)
            {
                this.replayScenario = replayScenario;
                this.scale = scale;
            }

            protected override ActionStatus Step()
            {
                float oldWidth = replayScenario.scenarioArea.GetWidth();

                // Platforms are unpinned and have their y and z squashed to 0.1 before the
                // scenario is scaled, then pinned again at the new scale.
                var platforms = replayScenario.scenarioArea.c_scenarioPlatforms.GetPlatforms();
                for (int j = 0; j < platforms.Count; j++)
                {
                    platforms[j].UnPin();
                }

                for (int j = 0; j < platforms.Count; j++)
                {
                    platforms[j].transform.localScale = 
                        new Vector3(platforms[j].transform.localScale.x, 0.1f, 0.1f);
                }

                replayScenario.transform.localScale = Vector3.one * (scale / oldWidth);

                for (int j = 0; j < platforms.Count; j++)
                {
                    platforms[j].Pin();
                }

                // Each active player's speed lines and dash particles are scaled by the player's
                // world scale relative to the default scale, so the effects follow the rescale.
                var playersList = replayScenario.playerManager.activePlayers;
                for (int j = 0; j < playersList.Count; j++)
                {
                    var player = playersList[j];
                    player.c_speedLines.linesParent.transform.localScale = 
                        player.transform.lossyScale / PlayerStats.defaultScale;

                    player.c_dashParticles.transform.localScale = 
                        player.transform.lossyScale / PlayerStats.defaultScale;            
                }

                return base.Step();
            }
        }
    }
}
