/*
 * Breaks a player into a grid of chunk objects and reassembles it on death and respawn. Init must
 * run first: it creates numSlides×numSlides chunks under a "Chunks" node in the scenario area, and
 * it builds every reusable action tree. These are the spawn, die, quick-recover and
 * killer-vibration actions. Die scatters the chunks away from the killer and starts m_dieAction.
 * That action freezes the player and, after coolDown seconds, may start m_spawnAction, which
 * regenerates the square from the chunks. The public reconstructing flag is set by Die and by
 * SetReconstructingAction steps inside those trees, and IsReconstructingConditionalAction reads
 * it.
 */
using lemon;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    public class DieAndRespawn : MonoBehaviour
    {

        public Event playerDie = new Event();
        public Event playerRevive = new Event();
        /// <summary>
        /// True from Die until the regeneration in revive or m_quickRecover finishes; m_spawnAction
        /// also sets it back to true when it runs.
        /// </summary>
        public bool reconstructing;
        public float spawnTime = 0.8f;

        public ActionParallelList m_spawnAction;
        public ActionParallelList m_dieAction;
        PlayerStats m_owner;

        SquareGeneration m_generationAnim;
        ActionParallelList m_quickRecover;

        public GameObject chunkPrefab;
        public GameObject chunkPrefabRounded;
        /// <summary>
        /// Indexed as i + j * numSlides, where i steps along x and j along y; with numSlides 4,
        /// chunk (1,2) is at index 9.
        /// </summary>
        public GameObject[] chunks;
        public ActionList m_chunkDisappearActions;

        ActionParallelList m_gamepadVibrate;
        GamePadVibrateAction m_gamepadVibrateStrong, m_gamepadVibrateWeak;
        Transform m_chunksNode;

        public float coolDown = 1.4f;

        /// <summary>
        /// The rounded-corner test in Init uses the literal indices 0 and 3, so it hits the grid's
        /// four corners only while this is 4.
        /// </summary>
        public int numSlides = 4;

        /// <summary>
        /// Shared by every instance; Die dispatches it before the per-player playerDie event.
        /// </summary>
        public static Event onSomePlayerDie = new Event();


        /// <summary>
        /// Lets an action tree branch on the owner's reconstructing flag as it is at the moment the
        /// check runs, not when the tree was built.
        /// </summary>
        public class IsReconstructingConditionalAction : ConditionalAction
        {

            public DieAndRespawn dieAndRespawn;

            public IsReconstructingConditionalAction(DieAndRespawn dieAndRespawn, Action actionA, Action actionB) : base(actionA, actionB)
            {
                this.dieAndRespawn = dieAndRespawn;

            }

            protected override bool ConditionCheck()
            {
                return dieAndRespawn.reconstructing;
            }
        }


        /// <summary>
        /// playerManager may be null; the scenario area then falls back to ScenarioArea.main. The
        /// chunks node and the spawn parenting both hang off that area.
        /// </summary>
        public void Init(PlayerStats player, PlayerManager playerManager)
        {
            m_owner = player;

            ScenarioArea scenarioArea = null;
            if (playerManager != null && playerManager.gameManagersSet != null && playerManager.gameManagersSet.scenarioArea != null)
            {
                scenarioArea = playerManager.gameManagersSet.scenarioArea;
            }
            else
            {
                scenarioArea = ScenarioArea.main;
            }

            m_chunksNode = new GameObject("Chunks").transform;
            m_chunksNode.transform.position = Vector3.zero;
            m_chunksNode.transform.rotation = Quaternion.identity;
            m_chunksNode.localScale = Vector3.one;
            m_chunksNode.parent = scenarioArea.transform;
            m_chunksNode.gameObject.SetActive(true);

            // Chunks take the player's x scale split evenly; a player of scale 1 with 4 slides
            // gives chunks of scale 0.25 on every axis.
            Vector3 chunkScale = Vector3.one * transform.localScale.x / numSlides;
            chunks = new GameObject[numSlides * numSlides];
            // The player index is cast straight to the palette enum so each player's chunks get
            // that player's palette slot when palette swapping is enabled.
            Palette.ColorType paletteColor = (Palette.ColorType)m_owner.GetPlayerIndex();

            for (int i = 0; i < numSlides; i++)
            {
                for (int j = 0; j < numSlides; j++)
                {
                    GameObject go;

                    if ((i == 0 || i == 3) && (j == 0 || j == 3))
                    {
                        go = Object.Instantiate(chunkPrefabRounded);
                        go.name = "rounded chunk";
                        lemon.flat.RoundedQuad roundedQuad = go.GetComponent<lemon.flat.RoundedQuad>();
                        // Corner radius is normalised by the default player scale, and only the
                        // outer corner of each corner chunk is rounded.
                        float roundness = StyleManager.Get().playerRoundness / PlayerStats.defaultScale;
                        if (i == 0)
                        {
                            if (j == 0)
                            {
                                roundedQuad.outDownLeftCornerRadius = roundness;
                            }
                            else if (j == 3)
                            {
                                roundedQuad.outTopLeftCornerRadius = roundness;
                            }
                        }
                        else if (i == 3)
                        {
                            if (j == 0)
                            {
                                roundedQuad.outDownRightCornerRadius = roundness;
                            }
                            else if (j == 3)
                            {
                                roundedQuad.outTopRightCornerRadius = roundness;
                            }
                        }
                        roundedQuad.Init();
                    }
                    else
                    {
                        go = Object.Instantiate(chunkPrefab);
                    }

                    go.GetComponent<PlayerChunk>().owner = m_owner;
                    go.transform.localScale = chunkScale;
                    go.transform.parent = m_chunksNode;
                    chunks[i + j * numSlides] = go;

                    if (TestSettings.Get().allowChangePaletteOnGame)
                    {
                        ChangeColorPaletteAction.Get().m_styleSwaper.AddObject(go.gameObject, paletteColor);
                    }
                }
            }

            Shield shield = m_owner.c_shield;
            SpeedLines speedLines = m_owner.c_speedLines;
            m_owner.SetColor(m_owner.GetColor(), false);

            Collider col = gameObject.GetComponent<Collider>();

            // Passed unchanged to both ActivateComponents actions so the spawn look and the player
            // look toggle the same set of components.
            int recursive = 1;
            GeneratePositionOverPlatformAction genPosFromPlatform = new GeneratePositionOverPlatformAction();
            PlayerController playerController = m_owner.GetComponent(typeof(PlayerController)) as PlayerController;
            genPosFromPlatform.SetInputToListen(playerController);

            // This one instance is added to genPosFromPlatform, to revive and to m_spawnAction, so
            // all three share its state.
            SetPositionAction pointAtPlatform = new SetPositionAction(transform, Vector3.zero, true);
            genPosFromPlatform.Add(pointAtPlatform);
            FreezePlayerAction freeze = new FreezePlayerAction(m_owner);
            UnFreezePlayerAction unFreeze = new UnFreezePlayerAction(m_owner);
            unFreeze.unfreezeIfSpawning = true;
            RestartPlayerAction restartPlayer = new RestartPlayerAction(m_owner);

            // spawnLook and playerLook are exact opposites: spawnLook makes the collider a trigger
            // and hides components and both mesh renderers, and playerLook restores them.
            ActionParallelList spawnLook = new ActionParallelList();
            spawnLook.Add(new SetTriggerAction(col, true));
            spawnLook.Add(new ActivateComponents(gameObject, false, recursive, false));
            spawnLook.Add(new ActivateRenderer(m_owner.c_twoSidedMeshControl.renderA, false));
            spawnLook.Add(new ActivateRenderer(m_owner.c_twoSidedMeshControl.renderB, false));

            ActionParallelList playerLook = new ActionParallelList();
            playerLook.Add(new SetTriggerAction(col, false));
            playerLook.Add(new ActivateComponents(gameObject, true, recursive, false));
            playerLook.Add(new ActivateRenderer(m_owner.c_twoSidedMeshControl.renderA, true));
            playerLook.Add(new ActivateRenderer(m_owner.c_twoSidedMeshControl.renderB, true));

            // During spawn the player sits under the scenario area; once revive ends it goes back
            // under its player manager, or to the scene root when there is none.
            SetParentAction setParentAction = new SetParentAction(
                transform, scenarioArea.transform);

            SetParentAction setParentToPlayerManager;
            if (m_owner.playerManager != null)
            {
                setParentToPlayerManager = new SetParentAction(
                    transform, m_owner.playerManager.transform);
            }
            else
            {
                setParentToPlayerManager = new SetParentAction(
                   transform, null);
            }

            // revive runs alongside three delayed steps that fire at 92% of spawnTime (0.8 × 0.92
            // = 0.736 s by default): the revive event, the shield and the player symbols.
            ActionParallelList gen = new ActionParallelList();
            ActionList revive = new ActionList();
            gen.Add(revive);
            gen.Add(new DelayedAction(playerRevive, spawnTime * .92f));
            gen.Add(new DelayedAction(new ExecuteAction(shield.Show()), spawnTime * .92f));
            gen.Add(new DelayedAction(new DelegateAction(m_owner.c_playerSymbolsManager.Show), spawnTime * .92f));

            m_generationAnim = new SquareGeneration(gameObject, chunks, m_owner.GetColor(), 3, spawnTime, 0.9f);
            m_generationAnim.swapCorners = true;
            // The range-attack renderer and its effect circle are excluded so regeneration doesn't
            // switch them on.
            m_generationAnim.AddRendererToAvoidActivate(m_owner.c_rangeAttack.GetComponent<Renderer>());
            m_generationAnim.AddRendererToAvoidActivate(m_owner.c_rangeAttack.m_effectCircle.GetComponent<Renderer>());

            // Snapping to the platform point is skipped only in non-final builds that start in the
            // TrailerImpossibleIsNothing state.
            if (Publishing.Get().build == Publishing.Build.Final ||
                TestSettings.Get().initialState != TestSettings.InitialState.TrailerImpossibleIsNothing)
            {
                revive.Add(pointAtPlatform);
            }

            // Steps are added in order: regeneration first, then clearing reconstructing,
            // unfreezing, restoring the normal look and parent, turning speed lines on and
            // restoring the winner square.
            revive.Add(m_generationAnim);
            revive.Add(new SetReconstructingAction(this, false));
            revive.Add(unFreeze);
            revive.Add(playerLook);
            revive.Add(setParentToPlayerManager);
            revive.Add(speedLines.TurnOn());
            revive.Add(new RestoreWinnerSquare(m_owner));



            ActionParallelList setupDieAction = new ActionParallelList();
            setupDieAction.name = "setupPlayerSpawn";

            m_spawnAction = new ActionParallelList();
            m_spawnAction.name = "playerSpawn";
            m_spawnAction.Add(spawnLook);
            m_spawnAction.Add(genPosFromPlatform);
            m_spawnAction.Add(setParentAction);
            m_spawnAction.Add(pointAtPlatform);
            m_spawnAction.Add(restartPlayer);
            m_spawnAction.Add(freeze);
            m_spawnAction.Add(gen);
            // Included alongside gen, so reconstructing is set again on every spawn, not only
            // after Die.
            m_spawnAction.Add(new SetReconstructingAction(this, true));

            // Freezes and hides the player, then waits coolDown seconds (1.4 by default) before
            // trying to spawn. IsSpawnableModeConditinalAction is given m_spawnAction and null as
            // its two actions.
            ActionList coolDown = new ActionList();
            coolDown.Add(freeze);
            coolDown.Add(spawnLook);
            DelayedAction da = new DelayedAction(new IsSpawnableModeConditinalAction(m_spawnAction, null), this.coolDown);
            coolDown.Add(da);
            m_dieAction = new ActionParallelList();
            m_dieAction.Add(speedLines.TurnOff());
            m_dieAction.Add(coolDown);

            m_quickRecover = new ActionParallelList();
            // A 0.3 s regeneration that forces reconstruction and stays where the chunks are
            // instead of moving to the player's position.
            SquareGeneration effSwapGenerate = new SquareGeneration(gameObject, chunks, m_owner.GetColor(), 3, .3f, 0f);
            effSwapGenerate.forceReconstruction = true;
            effSwapGenerate.AddRendererToAvoidActivate(m_owner.c_rangeAttack.GetComponent<Renderer>());
            effSwapGenerate.AddRendererToAvoidActivate(m_owner.c_rangeAttack.m_effectCircle.GetComponent<Renderer>());
            effSwapGenerate.goToGameObjectPosition = false;
            effSwapGenerate.avoidZarc = true;

            m_quickRecover.Add(effSwapGenerate);
            m_quickRecover.Add(new SetReconstructingAction(this, false));

            // Runs in real time, so it is unaffected by time scaling. The weak rotor starts 0.07 s
            // after the strong one, and Die points both at the killer's pad before each run.
            m_gamepadVibrate = new ActionParallelList();
            m_gamepadVibrate.timeMode = TimeMode.Real;
            m_gamepadVibrateStrong = new GamePadVibrateAction(0, VibrateRotor.Strong, 1.0f, 0.6f, 0.4f, Ease.OutCirc);
            m_gamepadVibrateWeak = new GamePadVibrateAction(0, VibrateRotor.Weak, 1.0f, 0.6f, 0.33f, Ease.OutCirc);
            m_gamepadVibrate.Add(m_gamepadVibrateStrong);
            m_gamepadVibrate.Add(new DelayedAction(m_gamepadVibrateWeak, 0.07f));
        }


        /// <summary>
        /// Pauses both trees in place; UnFreeze resumes them from the same point.
        /// </summary>
        public void Freeze()
        {
            m_spawnAction.Pause();
            m_dieAction.Pause();
        }

        public void UnFreeze()
        {
            m_spawnAction.Resume();
            m_dieAction.Resume();
        }

        /// <summary>
        /// Returns the same shared instance every call, so all callers drive one action.
        /// </summary>
        public Action Spawn()
        {
            return m_spawnAction;
        }


        /// <summary>
        /// Scatters the chunks inward only when no die or spawn is running, but it stops a running
        /// die action in every case.
        /// </summary>
        public void Implode()
        {
            if (!DyingOrSpawning())
            {
                Vector3 selfScale = transform.localScale;
                Vector3 selfPos = transform.position;
                float force = 3.0f;

                for (int i = 0; i < numSlides; i++)
                {
                    for (int j = 0; j < numSlides; j++)
                    {
                        GameObject chunk = chunks[i + j * numSlides];

                        // Direction is taken from each chunk's previous position, before the chunk
                        // is moved to its grid cell below.
                        Vector3 dir = (transform.position - chunk.transform.position).normalized;

                        chunk.GetComponent<Rigidbody>().isKinematic = false;
                        chunk.GetComponent<Collider>().enabled = true;
                        chunk.GetComponent<Renderer>().enabled = true;
                        chunk.GetComponent<Renderer>().material.color = m_owner.GetColor();
                        chunk.SetActive(true);

                        // Cell corners span from -0.5 scale upward; with scale 1 and 4 slides, i =
                        // 0 gives x -0.5 and i = 3 gives x 0.25.
                        Vector3 offset = new Vector3(
                            selfScale.x * (-0.5f + 1f * i / numSlides),
                            selfScale.y * (-0.5f + 1f * j / numSlides),
                            0f);

                        chunk.transform.position = selfPos + offset;
                        // Chunks move toward the player's centre at speed 3, plus a random ±3 on x
                        // and y.
                        chunk.GetComponent<Rigidbody>().velocity = dir * force + new Vector3(Random.Range(-force, force), Random.Range(-force, force), 0f);
                    }
                }
            }
            if (m_dieAction.IsActive())
            {
                m_dieAction.Stop();
            }
        }

        public Action QuickRecover()
        {
            return m_quickRecover;
        }
        public bool DyingOrSpawning()
        {
            return m_dieAction.IsActive() || m_spawnAction.IsActive();
        }

        public void Stop()
        {
            m_dieAction.Stop();
            m_spawnAction.Stop();
        }

        /// <summary>
        /// Lays the chunks out as a gapped grid around position and halts them by making each
        /// rigidbody kinematic. It changes neither chunk scale nor the die and spawn actions.
        /// </summary>
        public void SetChunksPositionAndStop( Vector3 position )
        {
           float offsetFactor = 0.1f;
            Vector3 selfScale = m_owner.transform.localScale;
            // Cells are scale/(numSlides + 1) with 0.1 gaps. For scale 1 and 4 slides the cell is
            // 0.2, the first centre is at position -0.4, and i = 3 lands at -0.4 + 3 × 0.3 = 0.5.
            Vector3 chunkScale = new Vector3(
                selfScale.x / (numSlides + 1),
                selfScale.y / (numSlides + 1),
                selfScale.z);

            Vector3 topLeftPosition = new Vector3(
                position.x - selfScale.x * 0.5f + chunkScale.x * 0.5f,
                position.y - selfScale.y * 0.5f + chunkScale.y * 0.5f,
                position.z);

            for (int i = 0; i < numSlides; i++)
            {
                for (int j = 0; j < numSlides; j++)
                {
                    GameObject ch = chunks[i + j * numSlides];

                    ch.transform.position = topLeftPosition + new Vector3(i * (chunkScale.x + offsetFactor), j * (chunkScale.y + offsetFactor), 0f);
                    ch.transform.rotation = Quaternion.identity;
                    ch.GetComponent<Rigidbody>().isKinematic = true;
                }
            }
        }

        /// <summary>
        /// Ignored while a replay is paused, in trailer god mode, or while already dying or
        /// spawning, so repeated hits don't restart anything. killer is used without a null check
        /// below even when the cause is DangerPlatform.
        /// </summary>
        public void Die(PlayerStats killer, PlayerStats.KillCause cause)
        {
            if (m_owner.c_replayablePlayer.IsReplaying() && m_owner.c_replayablePlayer.IsReplayPaused())
            {
                return;
            }

            if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger && m_owner.m_hackGodMode)
            {
                return;
            }

            if (!DyingOrSpawning())
            {
                m_owner.c_replayablePlayer.RegisterDie(killer, cause);

                m_owner.SetDiePosition();
                m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.PlayerDie, m_owner.transform.position);

                // Controller indices are one-based, while GamePad takes zero-based pads; these
                // calls zero the dying player's vibration.
                GamePad.Vibrate( m_owner.GetControllerIndex() - 1, VibrateRotor.Strong, 0f );
                GamePad.Vibrate( m_owner.GetControllerIndex() - 1, VibrateRotor.Weak, 0f );

                reconstructing = true;
                m_owner.alive = false;
                m_owner.c_rangeAttack.OnPlayerDead();

                GameStats.OnPlayerDead(m_owner.GetPlayerIndex());
                if (cause != PlayerStats.KillCause.DangerPlatform)
                {
                    GameStats.OnPlayerKill(killer.GetPlayerIndex());
                }

                WinerSquare[] winningSquares = Game.Get().GetWinningSquares();
                foreach (WinerSquare s in winningSquares)
                {
                    if (s.m_target == m_owner.transform)
                    {
                        s.Hide().Execute();
                        break;
                    }
                }

                m_gamepadVibrateWeak.SetGamePadIndex(killer.GetControllerIndex() - 1);
                m_gamepadVibrateStrong.SetGamePadIndex(killer.GetControllerIndex() - 1);
                m_gamepadVibrate.Execute();

                // Both trees are stopped before OnPlayerDeath, and the die tree restarts only
                // after it.
                m_dieAction.Stop();
                m_spawnAction.Stop();

                Game.playerManager.OnPlayerDeath(killer, m_owner, cause);

                m_dieAction.Execute();

                m_owner.c_playerSymbolsManager.Hide();
                m_owner.c_twoSidedMeshControl.renderA.enabled = false;
                m_owner.c_twoSidedMeshControl.renderB.enabled = false;


                Vector3 selfScale = transform.localScale;
                Vector3 playerDir = (transform.position - killer.transform.position).normalized;
                Vector3 chunkScale = chunks[0].transform.localScale;

                // offset is one cell in the player's local units; the chunks node scale is reset
                // so that the chunk scale set below is also the chunk's world scale.
                float offset = 1f / numSlides;
                m_chunksNode.transform.localScale = Vector3.one;



                for (int i = 0; i < numSlides; i++)
                {
                    for (int j = 0; j < numSlides; j++)
                    {
                        GameObject chunk = chunks[i + j * numSlides];
                        chunk.GetComponent<Rigidbody>().isKinematic = false;
                        chunk.GetComponent<Collider>().enabled = true;
                        chunk.GetComponent<Renderer>().enabled = true;
                        chunk.GetComponent<Renderer>().material.color = m_owner.GetColor();
                        chunk.SetActive(true);

                        // Each chunk is placed in player-local space first and then reparented to
                        // the chunks node, which keeps its world pose.
                        chunk.transform.SetParentAndReset(transform);

                        // With chunk scale 0.25 and 4 slides, i = 0 gives -0.5 + 0.125 = -0.375,
                        // the centre of the first cell.
                        Vector3 offsetP = new Vector3(
                            i * offset - 0.5f + chunkScale.x * 0.5f,
                            j * offset - 0.5f + chunkScale.y * 0.5f,
                            0);
                        chunk.transform.localPosition = offsetP;

                        chunk.transform.parent = m_chunksNode.transform;

                        chunk.transform.localScale = chunkScale;
                        // Chunks fly away from the killer at speed 5, plus a random ±3 on x and y.
                        chunk.GetComponent<Rigidbody>().velocity = playerDir * 5f + new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 3f), 0f);
                    }
                }

                m_chunksNode.gameObject.SetActive(true);

                CollisionParticles collisionParticles = InstancePoolManager<CollisionParticles>.Get().GetInstance();
                collisionParticles.Setup(transform.position, playerDir, 10f, m_owner.GetColor());

                onSomePlayerDie.Dispatch();
                playerDie.Dispatch();

            }
        }
        /// <summary>
        /// Same result as Hide; one walks the grid indices, the other the array.
        /// </summary>
        public void DeactivateChunks()
        {
            for (int i = 0; i < numSlides; i++)
            {
                for (int j = 0; j < numSlides; j++)
                {
                    chunks[i + j * numSlides].SetActive(false);
                }
            }
        }

        public void Hide()
        {
            for (int i = 0; i < this.chunks.Length; i++)
            {
                this.chunks[i].SetActive(false);
            }
        }

        public Transform GetChunksParent()
        {
            return m_chunksNode;
        }

        /// <summary>
        /// When the node already has a parent, the chunks are detached, the node moves to the new
        /// parent's pose and the chunks are reattached, so the chunks keep their world positions
        /// while the node moves.
        /// </summary>
        public void SetChunksParent(Transform parent)
        {
            if (m_chunksNode != null)
            {
                if (m_chunksNode.parent != null)
                {
                    m_chunksNode.parent = null;
                    m_chunksNode.localScale = Vector3.one;

                    for (int i = 0; i < this.chunks.Length; i++)
                    {
                        this.chunks[i].transform.parent = null;
                    }

                    if (parent != null)
                    {
                        m_chunksNode.position = parent.position;
                        m_chunksNode.rotation = parent.rotation;
                    }

                    for (int i = 0; i < this.chunks.Length; i++)
                    {
                        this.chunks[i].transform.parent = m_chunksNode;
                    }
                }
                m_chunksNode.parent = parent;
            }
        }
    }

    /// <summary>
    /// One-shot step: it writes the flag once and reports Stopped immediately.
    /// </summary>
    public class SetReconstructingAction : Action
    {
        DieAndRespawn m_target;
        public bool reconstructing;

        public SetReconstructingAction(DieAndRespawn target, bool reconstructing)
        {
            this.reconstructing = reconstructing;
            m_target = target;
        }

        protected override ActionStatus Step()
        {
            m_target.reconstructing = reconstructing;
            return ActionStatus.Stopped;
        }
    }

}
