/*
 * Keeps an unlock status for every unlockable item, held in one array indexed by the item enum and
 * mirrored into the save game. Awake registers the singleton. Init then allocates state and starts
 * a coroutine that reads the saved statuses over many frames, applies the distribution's default
 * unlocks and reports loading done. CheckForNewUnlocks derives newly earned items from competitive
 * play time, co-op world progress, the date and demo high scores, marks them Unlocked and saves.
 * The nested action runs that check and, when something is new, shows the unlock message and, in
 * the demo, switches to the newest palette.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace flatHeroes
{
    public class UnlockableManager : MonoBehaviour
    {
        /// <summary>
        /// Zero is Locked, so a fresh array starts fully locked. Every Is*Unlocked check treats
        /// Unlocked and Shown alike, and CheckForNewUnlocks only promotes Locked items.
        /// </summary>
        public enum UnlockStatus
        {
            Locked,
            Unlocked,
            Shown,
        }

        /// <summary>
        /// Values double as indices into m_unlocks and into saved state, and lookups do arithmetic
        /// on them. IsModeUnlocked casts Game.Mode straight to this enum, and the palette block is
        /// offset against PaletteName and StyleManager.palettesList. With seven modes and fifteen
        /// speed runs, PalettePrototype5 is 22 and Count is 43.
        /// </summary>
        public enum UnlockItem
        {
            GameModeZones,
            GameModeDeathMatch,
            GameModeRunner,
            GameModeCatch,
            GameModeFlatBall,
            GameModeChallenges,
            GameModeTrials,

            SpeedRunWorld1,
            SpeedRunWorld2,
            SpeedRunWorld3,
            SpeedRunWorld4,
            SpeedRunWorld5,
            SpeedRunWorld6,
            SpeedRunWorld7,
            SpeedRunWorld8,
            SpeedRunWorld9,
            SpeedRunWorld10,
            SpeedRunWorld11,
            SpeedRunWorld12,
            SpeedRunWorld13,
            SpeedRunWorld14,
            SpeedRunWorld15,

            PalettePrototype5,
            PaletteThe80s,
            PaletteNeonPunk,
            PaletteFastFlow,
            PaletteYumi,
            PaletteEmoKid,
            PaletteEmoPlay,
            PaletteNeat,
            PaletteTropical,
            PaletteVanilla,
            Palette1stAprils,
            PaletteImperial,
            PaletteWinter,
            PaletteIceCream,
            PaletteFall,
            PaletteEmo,
            PaletteMinimal,
            PaletteThe90s,
            PaletteExcitement,
            PaletteBlackAndWhite,
            PaletteSteampunk,

            /// <summary>
            /// Must stay last: it sizes m_unlocks and bounds the load and save loops.
            /// </summary>
            Count
        }

        /// <summary>
        /// Inclusive bounds of contiguous blocks, used by IsSpeedRun, IsPalette and the index
        /// helpers.
        /// </summary>
        const UnlockItem m_firsSpeedrunToUnlock = UnlockItem.SpeedRunWorld1;
        const UnlockItem m_lastSpeedrunToUnlock = UnlockItem.SpeedRunWorld15;

        const UnlockItem m_firstMode = UnlockItem.GameModeZones;
        const UnlockItem m_lastMode = UnlockItem.GameModeCatch;

        const UnlockItem m_firstPalette = UnlockItem.PalettePrototype5;
        const UnlockItem m_lastPalette = UnlockItem.PaletteSteampunk;
        
        UnlockStatus[] m_unlocks;
        /// <summary>
        /// Reused by every check and returned as-is by CheckForNewUnlocks.
        /// </summary>
        List<UnlockItem> m_newUnlockedItems;
        /// <summary>
        /// Competitive play time read from the save at load time; CheckForNewUnlocks adds the
        /// current GameStats total to it.
        /// </summary>
        float m_previousTimeInCompetitiveModes;
        CheckUnlocksAndShowMessageAction m_checkUnlocksAndShowMessageAction;

        /// <summary>
        /// Returns the single instance created in Init, so it is null before Init runs.
        /// </summary>
        public static lemon.Action checkUnlocksAndShowMessageAction
        {
            get { return Get().m_checkUnlocksAndShowMessageAction; }
        }

        static UnlockableManager ms_instance;

        void Awake()
        {
            ms_instance = this;
        }

        public void Init()
        {
            // Init must run before any status query, because GetUnlockStatus indexes this array.
            m_unlocks = new UnlockStatus[((int)UnlockItem.Count)];
            m_newUnlockedItems = new List<UnlockItem>();
            m_checkUnlocksAndShowMessageAction = new CheckUnlocksAndShowMessageAction();
            // The coroutine is started by name, so renaming LoadDataParallel requires changing
            // this string.
            StartCoroutine("LoadDataParallel");
        }

        /// <summary>
        /// Defaults go straight to Shown, so CheckForNewUnlocks never reports them as new. Each
        /// SetShownStatus call saves every status, and an item listed in two blocks, such as
        /// PaletteNeonPunk, is simply written Shown twice.
        /// </summary>
        public void UnlockDefaultItems()
        {
            SetShownStatus(UnlockItem.PaletteTropical);

            if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
            {
                SetShownStatus(UnlockItem.GameModeDeathMatch);
                SetShownStatus(UnlockItem.PaletteNeat);
                SetShownStatus(UnlockItem.PaletteMinimal);
                SetShownStatus(UnlockItem.PaletteThe90s);
                SetShownStatus(UnlockItem.PaletteNeonPunk);
                SetShownStatus(UnlockItem.PaletteFastFlow);
            }

            if (Publishing.Get().modesUnlocked || Publishing.Get().content == Publishing.Content.TestEvent)
            {
                SetShownStatus(UnlockItem.GameModeZones);
                SetShownStatus(UnlockItem.GameModeRunner);
                SetShownStatus(UnlockItem.GameModeCatch);
                SetShownStatus(UnlockItem.GameModeTrials);
                SetShownStatus(UnlockItem.GameModeChallenges);
            }

            if (Publishing.Get().palletesUnlocked)
            {
                SetShownStatus(UnlockableManager.UnlockItem.PalettePrototype5);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteThe80s);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteNeonPunk);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteFastFlow);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteYumi);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteNeat);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteSteampunk);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteTropical);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteImperial);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteMinimal);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteThe90s);
                SetShownStatus(UnlockableManager.UnlockItem.PaletteBlackAndWhite);
            }

            if (Publishing.Get().levelsUnlocked)
            {
                MarkLevelsAsCompleted(null);
            }
        }

        /// <summary>
        /// For every world, unlocks the world and its last level, whose index is the level count
        /// minus one.
        /// </summary>
        void MarkLevelsAsCompleted(lemon.Event data)
        {
            for (int w = 0; w < Game.coopWaves.GetNumWorlds(); w++)
            {
                Game.coopWaves.UnlockWorld(w);
                Game.coopWaves.UnlockLevel(w,Game.coopWaves.GetNumLevelsInWorld(w)-1);
            }
        }

        public static UnlockableManager Get()
        {
            return ms_instance;
        }

        public static bool IsPalette(UnlockItem unlockItem)
        {
            return unlockItem >= m_firstPalette && unlockItem <= m_lastPalette;
        }

        public static bool IsSpeedRun(UnlockItem unlockItem)
        {
            return unlockItem >= m_firsSpeedrunToUnlock && unlockItem <= m_lastSpeedrunToUnlock;
        }

        /// <summary>
        /// The caller must pass a palette item. The index is its offset inside the palette block,
        /// for example PaletteThe80s gives 23 - 22 = 1.
        /// </summary>
        public static Palette GetPalette(UnlockItem unlockItem)
        {
            int i = (int)unlockItem - (int)m_firstPalette;
            return StyleManager.palettesList[i];
        }

        /// <summary>
        /// Zero-based: SpeedRunWorld3 gives 9 - 7 = 2, while a mode item such as GameModeZones
        /// gives 0 - 7 = -7, which is clamped to -1.
        /// </summary>
        public static int GetSpeedrunWorldIndex(UnlockItem unlockItem)
        {
            int result = (int)unlockItem - (int)m_firsSpeedrunToUnlock;
            return Mathf.Max(result, -1);
        }

        public UnlockStatus GetUnlockStatus(UnlockItem unlockItem)
        {
            return m_unlocks[(int)unlockItem];
        }

        public bool IsPalletteUnlocked(PaletteName palette)
        {
            // Assumes PaletteName follows the palette block's order: PaletteName 0 maps to
            // PalettePrototype5 (22) and 1 maps to PaletteThe80s (23).
            var unlockItem = (UnlockableManager.UnlockItem)(palette + (int)UnlockableManager.UnlockItem.PalettePrototype5);
            return GetUnlockStatus(unlockItem) != UnlockStatus.Locked;
        }

        public bool IsModeUnlocked(Game.Mode mode)
        {
            // Relies on Game.Mode values matching the first entries of UnlockItem.
            UnlockItem unlockItem = (UnlockItem)mode;
            return GetUnlockStatus(unlockItem) != UnlockStatus.Locked;
        }

        public bool IsSpeedRunUnlocked(int worldIndex)
        {
            // Unlike GetSpeedrunWorldIndex, the world here is one-based: worldIndex 1 maps to
            // SpeedRunWorld1 (7) and 15 maps to SpeedRunWorld15 (21).
            UnlockItem unlockItem = (UnlockItem)(worldIndex - 1 + (int)m_firsSpeedrunToUnlock);
            return GetUnlockStatus(unlockItem) != UnlockStatus.Locked;
        }

        public void SetShownStatus(UnlockItem unlockItem)
        {
            // Overwrites any status, Unlocked included, and saves at once.
            m_unlocks[(int)unlockItem] = UnlockStatus.Shown;
            SaveData();
        }

        /// <summary>
        /// Every check sees statuses as they were before this call, because nothing is marked until
        /// the loop below. One item can therefore be queued twice, for example PaletteYumi from
        /// world 0 and from a demo score. The returned list is the manager's own field, so the next
        /// call clears and refills the instance that callers hold.
        /// </summary>
        public List<UnlockItem> CheckForNewUnlocks()
        {
            // The stored baseline is refreshed only on load, so each call writes baseline plus the
            // current GameStats total instead of adding to its previous result.
            float totalCompetiteTime = GameStats.GetTotalTimeInCompetitiveModes() + m_previousTimeInCompetitiveModes;
            SaveGameManager.Get().SetTimeInCompetitiveMode(totalCompetiteTime);
            SaveGameManager.Get().SaveData();

            m_newUnlockedItems.Clear();
            // For example, a total of 350 passes this threshold of 300 but not the 400 below.
            if (GetUnlockStatus(UnlockItem.GameModeZones) == UnlockStatus.Locked && totalCompetiteTime > 300)
            {
                AddItemToUnlock(UnlockItem.GameModeZones);
            }

            if (GetUnlockStatus(UnlockItem.PaletteThe80s) == UnlockStatus.Locked && totalCompetiteTime > 400)
            {
                AddItemToUnlock(UnlockItem.PalettePrototype5);
            }

            // World indices at or past GetNumWorlds return false instead of querying coopWaves.
            if (CheckWorldIsCompleted(0))
            {
                AddItemToUnlock(UnlockItem.GameModeRunner);
            }

            if (CheckLastLevelCompleted(0))
            {
                AddItemToUnlock(UnlockItem.PaletteYumi);
            }

            if (CheckWorldIsCompleted(1))
            {
                AddItemToUnlock(UnlockItem.GameModeCatch);
            }

            if (CheckLastLevelCompleted(1))
            {
                AddItemToUnlock(UnlockItem.PaletteNeat);
            }

            if (CheckLastLevelCompleted(2))
            {
                AddItemToUnlock(UnlockItem.PaletteSteampunk);
            }

            if (CheckLastLevelCompleted(3))
            {
                AddItemToUnlock(UnlockItem.PaletteThe80s);
            }

            if (CheckLastLevelCompleted(4))
            {
                AddItemToUnlock(UnlockItem.PaletteImperial);
            }

            if (lemon.TimeManager.IsAprilsFoolDay())
            {
                // SaveData always stores this item as Locked, so after a reload it has to be
                // earned on the date again.
                AddItemToUnlock(UnlockItem.Palette1stAprils);
            }

            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                // The session count is capped at 9 only for the event name. Thresholds are
                // cumulative, so a high score of 50 queues PaletteYumi and PaletteNeat, each with
                // its own analytics event.
                int sessions = Mathf.Min(Game.challengeMode.numSessions, 9);
                if (Game.challengeMode.highScoreTimer > 30f)
                {
                    AddItemToUnlock(UnlockItem.PaletteYumi);
                    string nameEvent = "Unlocked Palette Yummi " + sessions;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("score", Game.challengeMode.highScoreTimer);
                    parameters.Add("retries", Game.challengeMode.numMissileDemoAttemps);
                    UnityAnalyticsIntegration.CustomEvent(nameEvent, parameters);
                }

                if (Game.challengeMode.highScoreTimer > 45f)
                {
                    AddItemToUnlock(UnlockItem.PaletteNeat);
                    string nameEvent = "Unlocked Palette Neat " + sessions;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("score", Game.challengeMode.highScoreTimer);
                    parameters.Add("retries", Game.challengeMode.numMissileDemoAttemps);
                    parameters.Add("sessions", Game.challengeMode.numSessions);
                    UnityAnalyticsIntegration.CustomEvent(nameEvent, parameters);
                }

                if (Game.challengeMode.highScoreTimer > 60f)
                {
                    AddItemToUnlock(UnlockItem.PaletteSteampunk);
                    string nameEvent = "Unlocked Palette Steampunk " + sessions;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("score", Game.challengeMode.highScoreTimer);
                    parameters.Add("retries", Game.challengeMode.numMissileDemoAttemps);
                    parameters.Add("sessions", Game.challengeMode.numSessions);
                    UnityAnalyticsIntegration.CustomEvent(nameEvent, parameters);
                }

                if (Game.challengeMode.highScoreTimer > 85f)
                {
                    AddItemToUnlock(UnlockItem.PaletteNeonPunk);
                    string nameEvent = "Unlocked Palette NeonPunk " + sessions;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("score", Game.challengeMode.highScoreTimer);
                    parameters.Add("retries", Game.challengeMode.numMissileDemoAttemps);
                    parameters.Add("sessions", Game.challengeMode.numSessions);
                    UnityAnalyticsIntegration.CustomEvent(nameEvent, parameters);
                }
            }

            for (int i = 0; i < m_newUnlockedItems.Count; i++)
            {
                // Marked Unlocked rather than Shown, which keeps earned items distinct from
                // defaults.
                m_unlocks[(int)m_newUnlockedItems[i]] = UnlockStatus.Unlocked;
            }

            if (m_newUnlockedItems.Count > 0)
            {
                // In the SurvivalDemo distribution SaveData returns without writing, so demo
                // unlocks exist only in memory.
                SaveData();
            }

            return m_newUnlockedItems;
        }

        void AddItemToUnlock(UnlockItem item)
        {
            if (GetUnlockStatus(item) == UnlockStatus.Locked)
            {
                m_newUnlockedItems.Add(item);
            }
        }

        public bool CheckWorldIsCompleted(int worldIndex)
        {
            return worldIndex < Game.coopWaves.GetNumWorlds() && Game.coopWaves.IsWorldCompleted(worldIndex);
        }

        public bool CheckLastLevelCompleted(int worldIndex)
        {
            return worldIndex < Game.coopWaves.GetNumWorlds() &&
                Game.coopWaves.IsLevelCompleted(worldIndex, Game.coopWaves.levelSchedulerListWorlds.GetNumLevelsInWorld(worldIndex) - 1);
        }

        public void SaveData()
        {
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                return;
            }
            for (int i = 0; i < ((int)UnlockItem.Count); i++)
            {
                SaveGameManager.Get().SetUnlockState((UnlockItem)i, m_unlocks[i]);
            }
            // Overrides the value the loop just wrote, so the date-based palette is stored Locked
            // even while it is unlocked in memory.
            SaveGameManager.Get().SetUnlockState(UnlockItem.Palette1stAprils, UnlockStatus.Locked);//always set palette for apil fool as Locked
            SaveGameManager.Get().SaveData();
        }

        /// <summary>
        /// Synchronous counterpart of LoadDataParallel that neither applies defaults nor reports to
        /// ParallelLoadManager.
        /// </summary>
        public void LoadData()
        {
            for (int i = 0; i < ((int)UnlockItem.Count); i++)
            {
                m_unlocks[i] = SaveGameManager.Get().GetUnlockState((UnlockItem)i);
            }
            m_previousTimeInCompetitiveModes = SaveGameManager.Get().GetTimeInCompetitiveMode();
        }

        /// <summary>
        /// Reads one item every three frames: 43 items take 129 frames, plus one more before the
        /// defaults apply. Until then, unread entries still hold Locked, so queries made during
        /// loading report them as locked.
        /// </summary>
        IEnumerator LoadDataParallel()
        {
            var manager = SaveGameManager.Get();
            int numItems = ((int)UnlockItem.Count);
            for (int i = 0; i < numItems; i++)
            {
                m_unlocks[i] = manager.GetUnlockState((UnlockItem)i);
                yield return null;
				yield return null;
				yield return null;
            }
            m_previousTimeInCompetitiveModes = manager.GetTimeInCompetitiveMode();
            yield return null;
            // Defaults are applied after the saved statuses are read so the loop cannot overwrite
            // them, and only then is loading reported complete.
            UnlockDefaultItems();
            ParallelLoadManager.Get().SetLoaded(ParallelLoadManager.ItemsToLoad.UnlockManger);
            yield return null;
        }

        /// <summary>
        /// Wraps whatever action OnStart builds, which is either a dummy or the unlock message
        /// sequence.
        /// </summary>
        class CheckUnlocksAndShowMessageAction : lemon.WrapAction
        {
            lemon.ActionList m_unlockActions;

            public CheckUnlocksAndShowMessageAction()
            {
                m_unlockActions = new lemon.ActionList();
                m_unlockActions.name = "unlock action";
            }

            protected override void OnStart()
            {
                var newUnlocks = UnlockableManager.Get().CheckForNewUnlocks();
                action = lemon.Action.dummy;
                if (newUnlocks.Count == 0)
                {
                    action = lemon.Action.dummy;
                }
                else
                {
                    UnlockItemMessage.Get().unlockedItems = newUnlocks;
                    UnlockableManager.UnlockItem unlockedPalette = UnlockableManager.UnlockItem.PaletteTropical;
                    Palette palette = null;
                    PaletteName paletteName = 0;
                    // Scans from the end so the palette queued last wins. A demo high score of 90
                    // queues PaletteYumi, PaletteNeat, PaletteSteampunk and PaletteNeonPunk, and
                    // PaletteNeonPunk is picked.
                    for (int i = newUnlocks.Count - 1; i >= 0; i--)
                    {
                        if (UnlockableManager.IsPalette(newUnlocks[i]))
                        {
                            unlockedPalette = newUnlocks[i];
                            palette = UnlockableManager.GetPalette(unlockedPalette);
                            // Same offset as GetPalette, which gives the PaletteName used for the
                            // palette change.
                            paletteName = (PaletteName)((int)unlockedPalette - (int)UnlockableManager.UnlockItem.PalettePrototype5);
                            break;
                        }
                    }

                    // Rebuilt on every start, so items left over from an earlier run do not
                    // replay.
                    m_unlockActions.Clear();
                    m_unlockActions.Add(UnlockItemMessage.Get().Show());

                    if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo && palette != null)
                    {
                        //so for now we will always force it change the current pallete forcefully for the demo event
                        ChangeColorPaletteAction.Get().specificPalette = (int)paletteName;
                        // ChangeColorPaletteAction is a shared instance, so setting its mode here
                        // also affects any other user of it.
                        ChangeColorPaletteAction.Get().changeMode = ChangeColorPaletteAction.ChangeMode.SpecificPalette;
                        m_unlockActions.Add(ChangeColorPaletteAction.Get());

                    }
                    action = m_unlockActions;
                }
                // Starts whichever action was chosen above.
                base.OnStart();
            }
        }
    }
}
