/*
 * Tracks the enemies alive in a game, drives the current enemy stage each frame, and keeps a kill
 * count that other code uses to decide whether a stage is cleared. Enemies report themselves
 * through NotifyEnemyCreated and NotifyEnemyRemoved into one shared list. The nested hide, remove
 * and freeze actions and the explosion pass in Update all read that list. Update does nothing
 * while a replay plays, when no game mode is set, or when inactive is set. Otherwise, in the
 * InGame state, it either advances the stage or restarts it, then resolves a batch of the
 * explosions queued by KillEnemiesNearby.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon.unity;
using lemon;

namespace flatHeroes{
    public class EnemyManager : MonoBehaviour {

        /// <summary>
        /// The first instance to run Awake becomes main, and the static accessors below read only
        /// from main.
        /// </summary>
        public static EnemyManager main = null;

        /// <summary>
        /// Starts at -1, the enemyStage setter sets it to 0, and ResetCount adds 1. After assigning
        /// a stage and one ResetCount it is 1, the value IsFirstTimeWePlayThisStage checks.
        /// </summary>
        private int m_timesStartedCurrentStage = -1;

        public EnemyStage enemyStage
        {
            get { return m_enemyStage; }
            set
            {
                // Assigning any stage, even the same one again, resets the start counter to 0.
                m_enemyStage = value;
                m_timesStartedCurrentStage = 0;
            }
        }

        public GameManagersSet gameManagersSet;

        /// <summary>
        /// True only while a BlockSpawnersAction is running; passed to the stage's Update.
        /// </summary>
        private bool m_blockSpawners;
        /// <summary>
        /// Set by StartSpawn and cleared by StopSpawn. While it is false, Update calls the stage's
        /// Start on every frame instead of Update.
        /// </summary>
        private bool m_allowSpawning;

        /// <summary>
        /// Skips the stage and explosion work in Update, but unlike inactive it leaves
        /// GetNumEnemies unchanged.
        /// </summary>
        public bool block;

        public string debugName = "-";

        /// <summary>
        /// Makes Update return early and GetNumEnemies report 0.
        /// </summary>
        public bool inactive;

        public bool areSpawnersBlocked
        {
            get { return m_blockSpawners; }
        }

        private EnemyStage m_enemyStage = new EnemyStage();

        private List<Enemy> m_activeEnemies = new List<Enemy>();
        /// <summary>
        /// Area kills queued by KillEnemiesNearby, oldest first, which Update consumes a batch per
        /// frame.
        /// </summary>
        private List<EnemyExplosion> m_enemyExplosions = new List<EnemyExplosion>(64);
        /// <summary>
        /// A float because the damage methods add and subtract partial amounts. KilledAll compares
        /// it with exact equality.
        /// </summary>
        private float m_numKilledEnemies;

        public static float numKilledEnemies
        {
            // Reads 0 when no main instance exists.
            get { return main != null ? main.m_numKilledEnemies : 0; }
        }

        public StyleSwapperAction.RegisteredObjectsBunch m_enemiesSwapperBunch;
        static public StyleSwapperAction.RegisteredObjectsBunch enemiesSwapperBunch
        {
            get { return main != null ? main.m_enemiesSwapperBunch : null;}
        }

        private Palette m_palette;
        public Palette palette
        {
            get
            {
                // Falls back to the style manager's current palette until ApplyPalette sets one;
                // ApplyPalette(null) restores the fallback.
                if (m_palette != null) return m_palette;
                else return StyleManager.currentPalette;
            }
        }

        static public EnemyManager GenerateGameObject(GameManagersSet gameManagersSet)
        {
                // Unity runs Awake inside AddComponent, so the replay component exists and main
                // may already point here before gameManagersSet is assigned.
                GameObject enemyManagerHolder = new GameObject("EnemyManager");
                EnemyManager enemyManager = enemyManagerHolder.AddComponent<EnemyManager>();
                
                enemyManager.gameManagersSet = gameManagersSet;

                return enemyManager;
        }

        void Awake()
        {
            // Update and KilledAll query this component, and EnemySpawner fetches it with
            // GetComponent to record spawns.
            m_replayableEnemyManager = gameObject.AddComponent<ReplayableEnemyManager>();
        
            if (main == null) main = this;
        }

        // Use this for initialization
        void Start()
        {
            // Registers an empty renderer list under the Enemy colour type; the returned bunch is
            // what enemiesSwapperBunch exposes.
            m_enemiesSwapperBunch = ChangeColorPaletteAction.Get().AddRenderersShader(new System.Collections.Generic.List<Renderer>(), Palette.ColorType.Enemy);
        
            GameMode.onGameModeStart.Subscribe(Enemy.ResetCombos);
        }
    
        public void NotifyEnemyCreated(Enemy newEnemy)
        {
            // No duplicate check. List.Remove in NotifyEnemyRemoved drops only the first match.
            m_activeEnemies.Add(newEnemy);
        }

        public void NotifyEnemyRemoved(Enemy newEnemy)
        {
            m_activeEnemies.Remove(newEnemy);
        }

        /// <summary>
        /// Sets the spawning flag and reports Stopped after one step.
        /// </summary>
        public class StartSpawn : Action 
        {
            public StartSpawn(EnemyManager enemyManager){ m_enemyManager = enemyManager; }
            protected override ActionStatus Step()
            {
                m_enemyManager.m_allowSpawning = true;

                return ActionStatus.Stopped;
            }
            private EnemyManager m_enemyManager;
        }

        public class StopSpawn : Action 
        {
            public StopSpawn(EnemyManager enemyManager){ m_enemyManager = enemyManager; }
            protected override ActionStatus Step()
            {
                m_enemyManager.m_allowSpawning = false;

                return ActionStatus.Stopped;
            }
            private EnemyManager m_enemyManager;
        }


        /// <summary>
        /// Builds a parallel list made of a wait of m_hideEnemiesTime plus one delayed Hide per
        /// enemy, with the delay set by the enemy's height. With area height 10, y = 5 gives delay
        /// 0, y = 0 gives 0.1, and y = -5 gives 0.2, so enemies nearer the top hide first.
        /// </summary>
        public class HideAllAction : ActionParallelList
        {
            public HideAllAction(EnemyManager enemyManager){ m_enemyManager = enemyManager; }
            protected override void OnStart()
            {
                // Rebuilds the children from the enemies active at start, so a rerun does not keep
                // stale entries.
                Clear();

                float gameAreaHeight = Game.Get().GetScenarioArea().GetHeight();
                Add(new WaitAction(m_hideEnemiesTime));
                var activeEnemies = m_enemyManager.GetActiveEnemies();
                for (int i = 0; i < activeEnemies.Count; ++i)
                {
                    float delay = m_hideEnemiesTime * (1 - (activeEnemies[i].transform.position.y + gameAreaHeight * 0.5f) / gameAreaHeight);
                    Add(new DelayedAction(activeEnemies[i].Hide(), delay));
                }

                // The flag is static and shared by all instances; it is cleared only in OnStop or
                // OnFinish.
                if (s_areEnemiesHiding)
				{
                    Debug.LogWarning("HideAllAction called before it finished?");
				}
                s_areEnemiesHiding = true;
                base.OnStart();
            }

            protected override void OnStop() 
            {
                s_areEnemiesHiding = false;
                base.OnStop();
            }

            protected override void OnFinish() 
            {
                s_areEnemiesHiding = false;
                base.OnFinish();
            }

            public static bool s_areEnemiesHiding = false;
            private EnemyManager m_enemyManager;
            private float m_hideEnemiesTime = 0.2f;
        }

        /// <summary>
        /// Runs every active enemy's RemoveAction in parallel, using the enemy list as it stands
        /// when the action starts.
        /// </summary>
        public class RemoveAllAction : ActionParallelList 
        {
            public RemoveAllAction(EnemyManager enemyManager){m_enemyManager = enemyManager;}

            protected override void OnStart()
            {
                Clear();

                var activeEnemies = m_enemyManager.GetActiveEnemies();
                for (int i = 0; i < activeEnemies.Count; ++i)
                {
                    Add(activeEnemies[i].RemoveAction());
                }

                base.OnStart();
            }
            private EnemyManager m_enemyManager;
        }


        public class FreezeAllAction : ActionParallelList 
        {
            public FreezeAllAction(EnemyManager enemyManager){m_enemyManager = enemyManager;}

            /// <summary>
            /// Freezes every active enemy in a single step and stops without running any child
            /// actions.
            /// </summary>
            protected override ActionStatus Step()
            {
                var activeEnemies = m_enemyManager.GetActiveEnemies();
                for (int i = 0; i < activeEnemies.Count; ++i)
                {
                    activeEnemies[i].Freeze();
                }

                return ActionStatus.Stopped;
            }
            private EnemyManager m_enemyManager;
        }

        /// <summary>
        /// Keeps the spawner block on for blockTime seconds. It is cleared on both stop and finish,
        /// so interrupting the action does not leave spawners blocked.
        /// </summary>
        public class BlockSpawnersAction : WaitAction
        {
            public BlockSpawnersAction(EnemyManager enemyManager, float blockTime) : base (blockTime) {m_enemyManager = enemyManager;}

            protected override void OnStart() 
            {
                m_enemyManager.m_blockSpawners = true;
                base.OnStart();
            }

            protected override void OnStop() 
            {
                m_enemyManager.m_blockSpawners = false;
                base.OnStop();
            }

            protected override void OnFinish() 
            {
                m_enemyManager.m_blockSpawners = false;
                base.OnFinish();
            }
            
            private EnemyManager m_enemyManager;
        }
    
        public List<Enemy> GetActiveEnemies()
        {
            // Returns the manager's own list, not a copy.
            return m_activeEnemies;
        }

        // Update is called once per frame
        void Update()
        {
            if (m_replayableEnemyManager.IsReplaying())
            {
                return;
            }
            
            if (GameMode.current == null)//you haven't started a game and there is no game active
                return;

            //Should Update if:
            //has an enemy stage
            //the game is currently a InGameState
            //the mode currently selected requires an enemyManager (has waves)
            //it's not block
            if (inactive)
                return;

            if (GameMode.current.needsEnemyManager
               && Game.Get().GetState() == Game.State.InGame 
               && !block)
            {
                if(m_enemyStage != null)
                {
                    if (m_allowSpawning)
                        m_enemyStage.Update(m_blockSpawners);
                    else
                    {
                        m_enemyExplosions.Clear();
                        m_enemyStage.Start(this);
                    }
                }

                if (m_enemyExplosions.Count > 0)
                {
                    int enemiesCount = m_activeEnemies.Count;
                    // Batch size is a third of the queue, but at least the smaller of 10 and the
                    // queue length. With 45 queued it is max(15, 10) = 15, with 20 it is 10, and
                    // with 4 it is 4. It never exceeds the queue length.
                    int explosionsCountToProcess = Mathf.Max(m_enemyExplosions.Count / 3, Mathf.Min(10, m_enemyExplosions.Count));

                    // Each enemy is tested against the oldest batch. The first explosion in range
                    // schedules a KillEnemy after that explosion's delay, tagged with its
                    // attackID.
                    for (int enemyIndex = 0; enemyIndex < enemiesCount; ++enemyIndex)
                    {
                        Enemy enemy = m_activeEnemies[enemyIndex];

                        for (int explosionIndex = 0; explosionIndex < explosionsCountToProcess; ++explosionIndex)
                        {
                            EnemyExplosion explosion = m_enemyExplosions[explosionIndex];
                            // Compares squared distances, so sqrDistance must be a squared radius.
                            if ((explosion.position - enemy.transform.position).sqrMagnitude <= explosion.sqrDistance)
                            {
                                new DelayedAction(new KillEnemy(enemy) { enemyID = enemy.uniqueID, attackID = explosion.attackID}, explosion.delay).Execute();
                                break; //one explosion is enough.
                            }
                        }
                    }

                    // The batch is dropped whether or not it hit anything; the remaining
                    // explosions wait for later frames.
                    m_enemyExplosions.RemoveRange(0, explosionsCountToProcess);
                }
            }
        }
    
        public int GetNumEnemies()
        {
            if (m_enemyStage == null || inactive)
                return 0;
            
            return m_enemyStage.GetNumEnemies();
        }
    
        public void AddDamageEnemy(float damage)
        {
            // Each kill-count change happens only when CoopFailScreen.DoesKillCount() allows it.
            if (CoopFailScreen.Get().DoesKillCount())
            {
                m_numKilledEnemies += damage;
            }
        }

        public void RemoveDamageEnemy(float damage)
        {
            if (CoopFailScreen.Get().DoesKillCount())
            {
                m_numKilledEnemies -= damage;
            }
        }

        public void AddKilledEnemy()
        {
            if (CoopFailScreen.Get().DoesKillCount())
            {
                ++m_numKilledEnemies;
            }
        }

        public void AddKilledEnemies(int enemiesSkipped)
        {
            if (CoopFailScreen.Get().DoesKillCount())
            {
                m_numKilledEnemies += enemiesSkipped;
            }
        }
        public bool OnlyOneLeft()
        {
            // For example, 10 enemies with 9 killed gives 1 and returns true.
            return GetNumEnemies() - m_numKilledEnemies <= 1;
        }

        public bool KilledAll()
        {
            if (m_replayableEnemyManager.IsReplaying())
            {
                return false; // should always be recorded - you killed enemy before level.
            }
            // Exact float equality, so partial damage has to add up to exactly the stage's enemy
            // count.
            return m_numKilledEnemies == GetNumEnemies();
        }

        public void ResetCount()
        {
            m_numKilledEnemies = 0;
            // Also counts another start of the current stage.
            ++m_timesStartedCurrentStage;
        }

        public bool IsFirstTimeWePlayThisStage()
        {
            return m_timesStartedCurrentStage == 1;
        }
    
        public void ApplyPalette(Palette palette)
        {
            m_palette = palette;
        }


        public void KillEnemiesNearby(Vector3 position, int attackId, float sqrDistance, float delay)
        {
            // Explosions are queued only in the InGame state and otherwise dropped.
            if (Game.Get().GetState() != Game.State.InGame)
            {
                return;
            }

            EnemyExplosion exp;
            exp.position = position;
            exp.attackID = attackId;
            exp.sqrDistance = sqrDistance;
            exp.delay = delay;
            m_enemyExplosions.Add(exp);
        }

        /// <summary>
        /// Queues one priority pool per distinct enemy type in a stage's waves. Before any restart
        /// it uses the assigned stage. After a restart it uses a stage only in coop waves mode,
        /// loaded from the expected level save; otherwise it does nothing.
        /// </summary>
        public void AddPriorityPoolsForLoadedLevel(PoolPreloadManager poolPreloadManager)
        {
            EnemyStage stage = null;
            if (m_timesStartedCurrentStage > 0)
            {
                if ( GameMode.current == Game.coopWaves )
                {
                    string expectedSaveName = Game.coopWaves.levelSchedulerListWorlds.expectedLevelName;
                    LevelSave loadedSave = SaveLoadLevel.LoadLevel(expectedSaveName, true);
                    if (loadedSave != null)
                    {
                        stage = loadedSave.enemyStage;
                    }
                }
            }
            else
            {
                stage = enemyStage;
            }

            if (stage == null)
            {
                return;
            }

            var enemyWaves = stage.waves;
            var typesCollected = new System.Collections.Generic.List<Enemy.Type>(4);
            for (int i = 0; i < enemyWaves.Length; i++)
            {
                var wave = enemyWaves[i];
                var type = wave.enemySpawner.enemyType;

                // The type list prevents adding the same pool twice when several waves share an
                // enemy type.
                if ( !typesCollected.Contains(type))
                {
                    typesCollected.Add(type);

                    var enemyPool = Enemy.GetEnemyPool(type);
                    poolPreloadManager.AddPriorityPool(enemyPool);
                }
            }
        }

        ReplayableEnemyManager m_replayableEnemyManager;
        struct EnemyExplosion
        {
            public Vector3 position;
            public int attackID;
            public float sqrDistance;
            public float delay;
        }
    }
}
