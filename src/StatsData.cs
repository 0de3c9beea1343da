/*
 * Collects gameplay analytics for one player session and combines sessions into weighted averages.
 * Init sizes the top-level arrays. GetMode, GetVersusMode and GetLevel create nested entries on
 * first request, and BuildBlanc calls them in order to produce a fully populated tree with a merge
 * count of zero. Copy and Merge walk another StatsData tree and write into matching entries that
 * already exist here, found through each child's stored modeId, worldIndex or levelIndex. Merge
 * blends each float with Mathf.Lerp, weighted by how many sessions each side already holds, so
 * repeated merges keep a running mean; ids, counters and minimum times follow their own rules.
 */
using UnityEngine;
using System;
using lemon;
using flatHeroes;

public class StatsData
{
	/// <summary>
	/// Init writes this into dataVersion before sizing the palette array, so GetNumPalettes picks
	/// this version's count (21) instead of asking StyleManager.
	/// </summary>
	const int currentDataVersion = 11;

	// Session stats
	public int dataVersion;
    /// <summary>
    /// Indexed by (int)Game.Mode. Init allocates 8 slots, and each stays null until GetMode fills
    /// it.
    /// </summary>
    public ModeStats[] modesStats;

    // special mode stats
    public VersusStats versusStats;
    /// <summary>
    /// GetMode creates versusStats and wavesStats only when it first makes the DeathMatch or Coop
    /// entry. Until then both are null, and GetVersusMode and GetLevel return null.
    /// </summary>
    public WaveStats wavesStats;

    // game stats
    public MenuStats menuStats;

    // Session stats
    public DateTime dateTimeStarted;

    /// <summary>
    /// Merge keeps the larger of the two session counters instead of averaging them.
    /// </summary>
    public int sesion;
	public float sessionTime;
	public float timePaused;
    public float scoreScreenTime;
    /// <summary>
    /// Holds one slot per palette. Init sizes it from GetNumPalettes, and Copy and Merge touch only
    /// the indices both sides have.
    /// </summary>
    public float[] paletteTime;

    // player info
    public float versionNumber;
    /// <summary>
    /// Merge replaces this with 1 when the two records carry different ids.
    /// </summary>
    public long userId;
	public byte[] md5HashCode;

	// merged stats count
	int m_numMerges = 1;


	/// <summary>
	/// A new instance counts as one merged session, because m_numMerges starts at 1. BuildBlanc
	/// resets that to 0 so the object acts as an empty accumulator.
	/// </summary>
	public StatsData ()
	{
	}

	/// <summary>
	/// Sizes the top-level containers without filling them. Mode entries stay null, and the menu
	/// palette-change array gets two slots.
	/// </summary>
	public void Init ()
	{
	    int numModes = 8;
		modesStats = new ModeStats[numModes];
        menuStats = new MenuStats ();
        menuStats.numPaletteChanges = new float[2];
        dataVersion = currentDataVersion;
        // dataVersion must be set first, since GetNumPalettes switches on it. With version 11 the
        // palette array gets 21 slots.
        int numPalettes = GetNumPalettes();
        paletteTime = new float[numPalettes];
	}



    /// <summary>
    /// Builds an empty but fully populated tree that other records can be copied or merged into.
    /// Setting m_numMerges to 0 makes the next Merge into this object take the Copy path. It also
    /// makes this object ignored when it is itself merged into another.
    /// </summary>
    public void BuildBlanc()
    {
        if (modesStats == null)
            Init();
        m_numMerges = 0;
        // Mode entries are made first because creating the Coop and DeathMatch entries is what
        // allocates wavesStats and versusStats. Without them the versus and level calls below
        // would return null and build nothing.
        for (int i = 0; i < 8; i++)
        {
            GetMode((Game.Mode)i);
        }
        GetVersusMode(ScenarioArea.ScenarioSize.Small);
        GetVersusMode(ScenarioArea.ScenarioSize.Medium);
        GetVersusMode(ScenarioArea.ScenarioSize.Big);
        // Pre-creates a LevelStats for every level the scheduler reports in every world, once for
        // each player count from 1 to 4. This gives Copy and Merge a target entry for each of
        // those levels.
        int numWorlds = Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds();
        for (int i = 0; i < numWorlds; i++) //worlds
        {
            int numLevels = Game.coopWaves.levelSchedulerListWorlds.GetNumLevelsInWorld(i);
            for (int j = 0; j < numLevels; j++) //levels
            {
                for(int num = 1; num <= 4; num++)
                    GetLevel(Game.Mode.Coop, i, j, num);
            }
        }
    }

    /// <summary>
    /// Folds other into this as a weighted running mean. A null other, or one holding no merged
    /// sessions, changes nothing. If this side holds no sessions yet, other is copied outright
    /// rather than blended.
    /// </summary>
    public void Merge(StatsData other)
    {
        if (other == null || other.m_numMerges <= 0)
            return;

		if( m_numMerges <= 0 ){
			Copy(other);
			return;
		}

		// Weight of other's data in the running average. Lerp(a, b, w) gives a*(1-w) + b*w,
		// so the larger side keeps the larger share. Example: 3 merges here and 1 in other gives w
		// = 0.25, so this side keeps 0.75.
		float mergeWeight = (float)other.m_numMerges/(float)(m_numMerges+other.m_numMerges);
		// The count grows only after the weight is computed. The next merge therefore weighs this
		// side by all sessions folded in so far, e.g. 4 after the example above.
		m_numMerges += other.m_numMerges;

        if (other.modesStats != null)
        {
            // Each non-null entry of other is written into the entry of this with the same modeId,
            // and that entry must already exist here.
            int minNumModes = Mathf.Min(modesStats.Length, other.modesStats.Length);
            for (int i = 0; i < minNumModes; ++i)
            {
                if (other.modesStats[i] != null)
                    this.modesStats[other.modesStats[i].modeId].Merge(other.modesStats[i], mergeWeight);
            }
        }
        // These three containers must exist on this side, which BuildBlanc or earlier GetMode
        // calls provide.
        this.versusStats.Merge(other.versusStats, mergeWeight);
        this.wavesStats.Merge(other.wavesStats, mergeWeight);
        this.menuStats.Merge(other.menuStats, mergeWeight);
        // The session counter and versionNumber are not averaged. The counter keeps the maximum
        // and versionNumber takes other's value.
        this.sesion = Mathf.Max(other.sesion, this.sesion);
        this.sessionTime = Mathf.Lerp(this.sessionTime, other.sessionTime, mergeWeight);
        this.timePaused = Mathf.Lerp(this.timePaused, other.timePaused, mergeWeight);
        this.scoreScreenTime = Mathf.Lerp(this.scoreScreenTime, other.scoreScreenTime, mergeWeight);
        this.versionNumber = other.versionNumber;
        // Disagreeing data versions or user ids are replaced by 0 and 1 rather than by either
        // side's value.
        if (this.dataVersion != other.dataVersion)
            this.dataVersion = 0;

        if (this.userId != other.userId)
            this.userId = 1;

        // Mismatched palette array lengths only raise a warning. The loop blends the shared prefix
        // and leaves any extra slots on this side unchanged.
        DebugTools.AssertWarning(this.paletteTime.Length == other.paletteTime.Length, "palette times size are different");
        int num = Mathf.Min(this.paletteTime.Length, other.paletteTime.Length);
        for (int i = 0; i < num; ++i)
        {
            this.paletteTime[i] = Mathf.Lerp(this.paletteTime[i], other.paletteTime[i], mergeWeight);
        }
    }

    /// <summary>
    /// Overwrites this with other's values, including its merge count, writing into entries this
    /// already has. Entries that are null in other leave this side's matching entries as they were.
    /// </summary>
    public void Copy(StatsData other)
    {
        this.m_numMerges = other.m_numMerges;

        if (other.modesStats != null)
        {
            // Only the first min(length) slots of other are read, but each is placed by its own
            // modeId, not by its slot position.
            int minNumModes = Mathf.Min(modesStats.Length, other.modesStats.Length);
            for (int i = 0; i < minNumModes; ++i)
            {
                if (other.modesStats[i] != null)
                    this.modesStats[other.modesStats[i].modeId].Copy(other.modesStats[i]);
            }
        }

        this.versusStats.Copy(other.versusStats);
        this.wavesStats.Copy(other.wavesStats);
        this.menuStats.Copy(other.menuStats);
        // dateTimeStarted is set only here, and Merge keeps this side's value.
        this.dateTimeStarted = other.dateTimeStarted;
        this.sesion = other.sesion;
        this.sessionTime = other.sessionTime;
        this.timePaused = other.timePaused;
        this.scoreScreenTime = other.scoreScreenTime;
        this.dataVersion = other.dataVersion;
        this.versionNumber = other.versionNumber;
        this.userId = other.userId;
        // As in Merge, differing lengths only warn, and just the shared prefix is copied.
        DebugTools.AssertWarning(this.paletteTime.Length == other.paletteTime.Length, "palette times size are different");
        int num = Mathf.Min(this.paletteTime.Length, other.paletteTime.Length);
        for (int i = 0; i < num; ++i)
        {
            this.paletteTime[i] = other.paletteTime[i];
        }
    }

    /// <summary>
    /// Returns the entry for mode, creating and initializing it on first request. The first request
    /// for Coop also creates wavesStats, and the first for DeathMatch creates versusStats. Later
    /// requests find the entry non-null and leave those containers alone.
    /// </summary>
    public ModeStats GetMode(Game.Mode mode)
    {
        int modeId = (int)mode;
        if (this.modesStats[modeId] == null)
        {
            this.modesStats[modeId] = new ModeStats();
            this.modesStats[modeId].Init(modeId);
            switch (mode)
            {
                case Game.Mode.Coop:
                    wavesStats = new WaveStats();
                    wavesStats.Init();
                    break;

                case Game.Mode.DeathMatch:
                    versusStats = new VersusStats();
                    versusStats.Init();
                    break;
            } 
        }
        return this.modesStats[modeId];
    }

    /// <summary>
    /// Returns null until DeathMatch has been requested through GetMode. Otherwise it creates the
    /// entry for the scenario size on first use, with modeId set to the size's integer value so
    /// VersusStats.Copy and Merge can place it.
    /// </summary>
    public VersusModeStats GetVersusMode(ScenarioArea.ScenarioSize mode)
    {
        if (versusStats == null)
            return null;
        int modeId = (int)mode;
        if (this.versusStats.modesStats[modeId] == null)
        {
            this.versusStats.modesStats[modeId] = new VersusModeStats();
            this.versusStats.modesStats[modeId].Init(modeId);
        }
        return this.versusStats.modesStats[modeId];
    }

    /// <summary>
    /// Only Coop keeps level data. It lazily creates the world entry, then the array for the player
    /// count sized to the world's level count, then the LevelStats itself. Any other mode, a player
    /// count outside 1 to 4, or a missing wavesStats gives null. worldIndex and levelIndex are used
    /// directly as array indices.
    /// </summary>
    public LevelStats GetLevel(Game.Mode mode, int worldIndex, int levelIndex, int numPlayers)
    {
        switch (mode)
        {
            case Game.Mode.Coop:
                if (wavesStats == null)
                    return null;
                // A new world entry starts with all four player-count arrays null, and each one is
                // allocated only when first asked for.
                if (wavesStats.worldsStats[worldIndex] == null)
                {
                    wavesStats.worldsStats[worldIndex] = new WorldStats();
                    wavesStats.worldsStats[worldIndex].worldIndex = worldIndex;
                    wavesStats.worldsStats[worldIndex].levelStats1P = null;
                    wavesStats.worldsStats[worldIndex].levelStats2P = null;
                    wavesStats.worldsStats[worldIndex].levelStats3P = null;
                    wavesStats.worldsStats[worldIndex].levelStats4P = null;
                }

                // Chooose 1P or multiplayer
                switch (numPlayers)
                {
                    // Cases 2 to 4 repeat this pattern with their own arrays. Example:
                    // GetLevel(Coop, 0, 3, 1) in a world with 5 levels makes a 5-slot
                    // single-player array and fills only slot 3.
                    case 1:
                        if (wavesStats.worldsStats[worldIndex].levelStats1P == null)
                        {
                            // The array length comes from the scheduler's level count at the time
                            // of allocation, so a levelIndex at or beyond it lies outside the
                            // array.
                            int numLevels = Game.coopWaves.levelSchedulerListWorlds.GetNumLevelsInWorld(worldIndex);
                            wavesStats.worldsStats[worldIndex].levelStats1P = new LevelStats[numLevels];
                            for (int i = 0; i < numLevels; i++)
                                wavesStats.worldsStats[worldIndex].levelStats1P[i] = null;
                        }
                        if (wavesStats.worldsStats[worldIndex].levelStats1P[levelIndex] == null)
                        {
                            // A new LevelStats records its levelIndex, which Copy and Merge use
                            // to place and match entries.
                            wavesStats.worldsStats[worldIndex].levelStats1P[levelIndex] = new LevelStats();
                            wavesStats.worldsStats[worldIndex].levelStats1P[levelIndex].levelIndex = levelIndex;
                        }
                        return wavesStats.worldsStats[worldIndex].levelStats1P[levelIndex];
                    case 2:
                        if (wavesStats.worldsStats[worldIndex].levelStats2P == null)
                        {
                            int numLevels = Game.coopWaves.levelSchedulerListWorlds.GetNumLevelsInWorld(worldIndex);
                            wavesStats.worldsStats[worldIndex].levelStats2P = new LevelStats[numLevels];
                            for (int i = 0; i < numLevels; i++)
                                wavesStats.worldsStats[worldIndex].levelStats2P[i] = null;
                        }
                        if (wavesStats.worldsStats[worldIndex].levelStats2P[levelIndex] == null)
                        {
                            wavesStats.worldsStats[worldIndex].levelStats2P[levelIndex] = new LevelStats();
                            wavesStats.worldsStats[worldIndex].levelStats2P[levelIndex].levelIndex = levelIndex;
                        }
                        return wavesStats.worldsStats[worldIndex].levelStats2P[levelIndex];
                    case 3:
                        if (wavesStats.worldsStats[worldIndex].levelStats3P == null)
                        {
                            int numLevels = Game.coopWaves.levelSchedulerListWorlds.GetNumLevelsInWorld(worldIndex);
                            wavesStats.worldsStats[worldIndex].levelStats3P = new LevelStats[numLevels];
                            for (int i = 0; i < numLevels; i++)
                                wavesStats.worldsStats[worldIndex].levelStats3P[i] = null;
                        }
                        if (wavesStats.worldsStats[worldIndex].levelStats3P[levelIndex] == null)
                        {
                            wavesStats.worldsStats[worldIndex].levelStats3P[levelIndex] = new LevelStats();
                            wavesStats.worldsStats[worldIndex].levelStats3P[levelIndex].levelIndex = levelIndex;
                        }
                        return wavesStats.worldsStats[worldIndex].levelStats3P[levelIndex];
                    case 4:
                        if (wavesStats.worldsStats[worldIndex].levelStats4P == null)
                        {
                            int numLevels = Game.coopWaves.levelSchedulerListWorlds.GetNumLevelsInWorld(worldIndex);
                            wavesStats.worldsStats[worldIndex].levelStats4P = new LevelStats[numLevels];
                            for (int i = 0; i < numLevels; i++)
                                wavesStats.worldsStats[worldIndex].levelStats4P[i] = null;
                        }
                        if (wavesStats.worldsStats[worldIndex].levelStats4P[levelIndex] == null)
                        {
                            wavesStats.worldsStats[worldIndex].levelStats4P[levelIndex] = new LevelStats();
                            wavesStats.worldsStats[worldIndex].levelStats4P[levelIndex].levelIndex = levelIndex;
                        }
                        return wavesStats.worldsStats[worldIndex].levelStats4P[levelIndex];

                    default:
                        return null;
                }

            // TrialsSingle, like every mode other than Coop, keeps no level stats.
            case Game.Mode.TrialsSingle:
                return null;

            default:
                return null;
        }
    }


    /// <summary>
    /// Maps each known data version to the palette count of that version, so a record keeps the
    /// array size its version had. Unknown versions, including 0 and anything below 4, fall back to
    /// the current length of StyleManager.palettesList.
    /// </summary>
    int GetNumPalettes()
    {
        switch (dataVersion)
        {
            case 4: return 11;
            case 5: return 12;
            case 6: return 14;
            case 7: return 15;
            case 8: return 16;
            case 9: return 19;
            case 10: return 20;
            case 11: return 21;
            default: 
                return StyleManager.palettesList.Count;
        }
    }

    /// <summary>
    /// Mode statistics struct
    /// </summary>
    public class ModeStats
	{
		/// <summary>
		/// The counters are stored as floats, which lets Merge keep fractional averages. modeId is
		/// also the entry's slot in StatsData.modesStats.
		/// </summary>
		public int modeId;
		public float numGamesStarted;
		public float numGamesFinished;
		public float numRestarts;
        public float numAborts;
        public float totalTimePlayed;
        public float matchAverageTime;
        public float abortAverageTime;
        public float restartAverageTime;
        /// <summary>
        /// PositiveInfinity means no restart has been recorded, and Merge checks for it before
        /// blending.
        /// </summary>
        public float restartMinTime = float.PositiveInfinity;
        public float restartMaxTime;
        /// <summary>
        /// These arrays have four slots each, allocated in Init, and Copy and Merge index all four.
        /// </summary>
        public float[] numPlayerDeads;
        public float[] numPlayerKills;

        public ModeStats(){}

        /// <summary>
        /// Must run before Copy or Merge, which index the four-slot player arrays it allocates.
        /// </summary>
        public virtual void Init(int modeId)
        {
            this.modeId = modeId;
            this.numPlayerDeads = new float[4];
            this.numPlayerKills = new float[4];
        }

        /// <summary>
        /// Copies every field including modeId. A null other leaves this unchanged.
        /// </summary>
        public void Copy(ModeStats other)
        {
            if (other == null) return;
            this.modeId = other.modeId;
            this.numGamesStarted = other.numGamesStarted;
            this.numGamesFinished = other.numGamesFinished;
            this.numRestarts = other.numRestarts;
            this.numAborts = other.numAborts;
            this.totalTimePlayed = other.totalTimePlayed;
            this.matchAverageTime = other.matchAverageTime;
            this.abortAverageTime = other.abortAverageTime;
            this.restartAverageTime = other.restartAverageTime;
            this.restartMinTime = other.restartMinTime;
            this.restartMaxTime = other.restartMaxTime;
            for (int i = 0; i < 4; ++i)
            {
                this.numPlayerDeads[i] = other.numPlayerDeads[i];
                this.numPlayerKills[i] = other.numPlayerKills[i];
            }
        }

        public void Merge(ModeStats other, float mergeWeight)
        {
            if (other == null) return;

            // A mismatched id raises a warning and then leaves this entry unchanged.
            DebugTools.AssertWarning(modeId == other.modeId, "error mismatch modeId on merge");
            if (modeId != other.modeId) return;
			
			this.numGamesStarted = Mathf.Lerp(this.numGamesStarted, other.numGamesStarted, mergeWeight);
            this.numGamesFinished = Mathf.Lerp(this.numGamesFinished, other.numGamesFinished, mergeWeight);
            this.numRestarts = Mathf.Lerp(this.numRestarts, other.numRestarts, mergeWeight);
            this.numAborts = Mathf.Lerp(this.numAborts, other.numAborts, mergeWeight);
            this.totalTimePlayed = Mathf.Lerp(this.totalTimePlayed, other.totalTimePlayed, mergeWeight);
            this.matchAverageTime = Mathf.Lerp(this.matchAverageTime, other.matchAverageTime, mergeWeight);
            this.abortAverageTime = Mathf.Lerp(this.abortAverageTime, other.abortAverageTime, mergeWeight);
            this.restartAverageTime = Mathf.Lerp(this.restartAverageTime, other.restartAverageTime, mergeWeight);
            // If this side has no minimum yet, it takes other's value, even when that is also
            // infinite. If only other lacks one, this side keeps its own. Only two finite values
            // are blended: 4 and 8 with weight 0.25 give 5.
            if( float.IsInfinity(this.restartMinTime))
                restartMinTime = other.restartMinTime;
            else if (!float.IsInfinity(other.restartMinTime))
                this.restartMinTime = Mathf.Lerp(this.restartMinTime, other.restartMinTime, mergeWeight);

            for (int i = 0; i < 4; ++i)
            {
                this.numPlayerDeads[i] = Mathf.Lerp(this.numPlayerDeads[i], other.numPlayerDeads[i], mergeWeight);
                this.numPlayerKills[i] = Mathf.Lerp(this.numPlayerKills[i], other.numPlayerKills[i], mergeWeight);
            }
        }
    }




    /// <summary>
    /// Adds per-player charging and awesome times and pick-up use on top of the mode counters. Init
    /// calls the base first so the inherited arrays exist too.
    /// </summary>
    public class VersusModeStats : ModeStats
    {
        public float[] averageTimeAwesome;
        public float[] averageTimeCharging;
        public float averageNumPickUpsUsed;

        public VersusModeStats() { }

        public override void Init(int modeIndex)
        {
            base.Init(modeIndex);
            int numPlayers = 4;
            averageTimeAwesome = new float[numPlayers];
            averageTimeCharging = new float[numPlayers];
            averageNumPickUpsUsed = 0;
        }

        /// <summary>
        /// An overload of ModeStats.Copy, chosen when the argument is typed VersusModeStats, as in
        /// VersusStats.Copy. It copies the shared fields through the base and then the versus-only
        /// ones.
        /// </summary>
        public void Copy(VersusModeStats other)
        {
            if (other == null)
                return;
            base.Copy(other);
            this.averageNumPickUpsUsed = other.averageNumPickUpsUsed;
            for (int i = 0; i < 4; ++i)
            {
                this.averageTimeAwesome[i] = other.averageTimeAwesome[i];
                this.averageTimeCharging[i] = other.averageTimeCharging[i];
            }
        }

        /// <summary>
        /// Same overload pattern as Copy. A modeId mismatch makes the base skip its fields, but the
        /// versus-only fields below are still blended.
        /// </summary>
        public void Merge(VersusModeStats other, float mergeWeight)
        {
            if (other == null)
                return;
            base.Merge(other, mergeWeight);
            this.averageNumPickUpsUsed = Mathf.Lerp(averageNumPickUpsUsed, other.averageNumPickUpsUsed, mergeWeight);
            for (int i = 0; i < 4; ++i)
            {
                this.averageTimeAwesome[i] = Mathf.Lerp(this.averageTimeAwesome[i], other.averageTimeAwesome[i], mergeWeight);
                this.averageTimeCharging[i] = Mathf.Lerp(this.averageTimeCharging[i], other.averageTimeCharging[i], mergeWeight);
            }
        }


    }


    /// <summary>
    /// Holds one VersusModeStats per scenario size in four slots, indexed by
    /// (int)ScenarioArea.ScenarioSize. Each slot stays null until GetVersusMode creates it.
    /// </summary>
    public class VersusStats
    {
        public VersusModeStats[] modesStats;

        public VersusStats() { }

        public void Init()
        {
            int numModes = 4;
            modesStats = new VersusModeStats[numModes];
            for (int i = 0; i < numModes; ++i)
                modesStats[i] = null;
        }

        /// <summary>
        /// Places each non-null entry of other into the slot named by its modeId, which must
        /// already hold an entry here.
        /// </summary>
        public void Copy(VersusStats other)
        {
            if (other == null)
                return;
            if (other.modesStats != null)
            {
                for (int i = 0; i < other.modesStats.Length; ++i)
                {
                    if (other.modesStats[i] != null)
                        this.modesStats[other.modesStats[i].modeId].Copy(other.modesStats[i]);
                }
            }
        }

        /// <summary>
        /// Same traversal as Copy, but it blends values instead of overwriting them.
        /// </summary>
        public void Merge(VersusStats other, float mergeWeight)
        {
            if (other == null)
                return;
            if (other.modesStats != null)
            {
                for (int i = 0; i < other.modesStats.Length; ++i)
                {
                    if (other.modesStats[i] != null)
                        this.modesStats[other.modesStats[i].modeId].Merge(other.modesStats[i], mergeWeight);
                }
            }
        }
    }

    /// <summary>
    /// Holds one WorldStats per world of the coop level scheduler, sized in Init from the current
    /// world count. Each slot stays null until GetLevel asks for a level in that world.
    /// </summary>
    public class WaveStats
    {
        public WorldStats[] worldsStats;

        public WaveStats() { }

        public void Init()
        {
            int numWorlds = Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds();
            worldsStats = new WorldStats[numWorlds];
            for (int i = 0; i < numWorlds; ++i)
                worldsStats[i] = null;
        }

        /// <summary>
        /// Matches worlds by their stored worldIndex rather than by slot order, and the target
        /// world must already exist here.
        /// </summary>
        public void Copy(WaveStats other)
        {
            if (other == null)
                return;
            if (other.worldsStats != null)
            {
                for (int i = 0; i < other.worldsStats.Length; ++i)
                {
                    if (other.worldsStats[i] != null)
                        this.worldsStats[other.worldsStats[i].worldIndex].Copy(other.worldsStats[i]);
                }
            }
        }

        public void Merge(WaveStats other, float mergeWeight)
        {
            if (other == null)
                return;
            if (other.worldsStats != null)
            {
                for (int i = 0; i < other.worldsStats.Length; ++i)
                {
                    if (other.worldsStats[i] != null)
                        this.worldsStats[other.worldsStats[i].worldIndex].Merge(other.worldsStats[i], mergeWeight);
                }
            }
        }
    }

    /// <summary>
    /// Per-level counters and averages for one coop level at one player count. levelIndex is also
    /// the entry's slot in the world's array.
    /// </summary>
    public class LevelStats
    {
        public int levelIndex;

        public float numTimesCompleted;
        public float totalLevelTime;
        public float numTriesBeforeCompletion;
        public float numAbortsBeforeCompletion;
        public float timeBeforeFirstAbort;
        public float timeBeforeCompletion;
        public float numInGameRetries;
        public float numInGameAborts;
        public float averageTriesAbort;
        public float averageNumTries;
        public float averageNumEnemiesKilled;
        public float averageNumEnemiesSelfDestroyed;
        public float numEndLevelRetries;
        public float numEndLevelAborts;
        public float averageCompleteTime;
        public float averageTimeOnFinishScreen;

        public LevelStats() { }

        public void Copy(LevelStats other)
        {
            if (other == null)
                return;
            this.levelIndex = other.levelIndex;
            this.numTimesCompleted = other.numTimesCompleted;
            this.totalLevelTime = other.totalLevelTime;
            this.numTriesBeforeCompletion = other.numTriesBeforeCompletion;
            this.numAbortsBeforeCompletion = other.numAbortsBeforeCompletion;
            this.timeBeforeFirstAbort = other.timeBeforeFirstAbort;
            this.timeBeforeCompletion = other.timeBeforeCompletion;
            this.numInGameRetries = other.numInGameRetries;
            this.numInGameAborts = other.numInGameAborts;
            this.averageTriesAbort = other.averageTriesAbort;
            this.averageNumTries = other.averageNumTries;
            this.averageNumEnemiesKilled = other.averageNumEnemiesKilled;
            this.averageNumEnemiesSelfDestroyed = other.averageNumEnemiesSelfDestroyed;
            this.numEndLevelRetries = other.numEndLevelRetries;
            this.numEndLevelAborts = other.numEndLevelAborts;
            this.averageCompleteTime = other.averageCompleteTime;
            this.averageTimeOnFinishScreen = other.averageTimeOnFinishScreen;
        }

        public void Merge(LevelStats other, float mergeWeight)
        {
            if (other == null)
                return;

            // A mismatch warns and leaves all fields unchanged.
            DebugTools.AssertWarning(levelIndex == other.levelIndex, "error mismatch level index on merge");
            if (levelIndex != other.levelIndex)
                return;

            this.numTimesCompleted = Mathf.Lerp(this.numTimesCompleted, other.numTimesCompleted, mergeWeight);
            this.totalLevelTime = Mathf.Lerp(this.totalLevelTime, other.totalLevelTime, mergeWeight);
            this.numTriesBeforeCompletion = Mathf.Lerp(this.numTriesBeforeCompletion, other.numTriesBeforeCompletion, mergeWeight);
            this.numAbortsBeforeCompletion = Mathf.Lerp(this.numAbortsBeforeCompletion, other.numAbortsBeforeCompletion, mergeWeight);
            this.timeBeforeFirstAbort = Mathf.Lerp(this.timeBeforeFirstAbort, other.timeBeforeFirstAbort, mergeWeight);
            this.timeBeforeCompletion = Mathf.Lerp(this.timeBeforeCompletion, other.timeBeforeCompletion, mergeWeight);
            this.numInGameRetries = Mathf.Lerp(this.numInGameRetries, other.numInGameRetries, mergeWeight);
            this.numInGameAborts = Mathf.Lerp(this.numInGameAborts, other.numInGameAborts, mergeWeight);
            this.averageTriesAbort = Mathf.Lerp(this.averageTriesAbort, other.averageTriesAbort, mergeWeight);
            this.averageNumTries = Mathf.Lerp(this.averageNumTries, other.averageNumTries, mergeWeight);
            this.averageNumEnemiesKilled = Mathf.Lerp(this.averageNumEnemiesKilled, other.averageNumEnemiesKilled, mergeWeight);
            this.averageNumEnemiesSelfDestroyed = Mathf.Lerp(this.averageNumEnemiesSelfDestroyed, other.averageNumEnemiesSelfDestroyed, mergeWeight);
            this.numEndLevelRetries = Mathf.Lerp(this.numEndLevelRetries, other.numEndLevelRetries, mergeWeight);
            this.numEndLevelAborts = Mathf.Lerp(this.numEndLevelAborts, other.numEndLevelAborts, mergeWeight);
            this.averageCompleteTime = Mathf.Lerp(this.averageCompleteTime, other.averageCompleteTime, mergeWeight);
            this.averageTimeOnFinishScreen = Mathf.Lerp(this.averageTimeOnFinishScreen, other.averageTimeOnFinishScreen, mergeWeight);
        }
    }

    /// <summary>
    /// Keeps separate level arrays for one to four players, each null until GetLevel first asks for
    /// that player count in this world.
    /// </summary>
    public class WorldStats
    {
        public int worldIndex;
        public LevelStats[] levelStats1P;
        public LevelStats[] levelStats2P;
        public LevelStats[] levelStats3P;
        public LevelStats[] levelStats4P;
        

        public WorldStats() { }

        /// <summary>
        /// For each player count other has, copies every non-null level into the entry of this with
        /// the same levelIndex. Arrays other lacks are skipped, and the target array and entries
        /// must exist here.
        /// </summary>
        public void Copy(WorldStats other)
        {
            if (other == null)
                return;

            this.worldIndex = other.worldIndex;

            if (other.levelStats1P != null)
            {
                for (int l = 0; l < this.levelStats1P.Length; ++l)
                {
                    if (other.levelStats1P[l] != null)
                        this.levelStats1P[other.levelStats1P[l].levelIndex].Copy(other.levelStats1P[l]);
                }
            }

            if (other.levelStats2P != null)
            {
                for (int l = 0; l < this.levelStats2P.Length; ++l)
                {
                    if (other.levelStats2P[l] != null)
                        this.levelStats2P[other.levelStats2P[l].levelIndex].Copy(other.levelStats2P[l]);
                }
            }

            if (other.levelStats3P != null)
            {
                for (int l = 0; l < this.levelStats3P.Length; ++l)
                {
                    if (other.levelStats3P[l] != null)
                        this.levelStats3P[other.levelStats3P[l].levelIndex].Copy(other.levelStats3P[l]);
                }
            }

            if (other.levelStats4P != null)
            {
                for (int l = 0; l < this.levelStats4P.Length; ++l)
                {
                    if (other.levelStats4P[l] != null)
                        this.levelStats4P[other.levelStats4P[l].levelIndex].Copy(other.levelStats4P[l]);
                }
            }
        }

        public void Merge(WorldStats other, float mergeWeight)
        {
            if (other == null)
                return;

            // Worlds with different indices are only warned about and are not blended.
            DebugTools.AssertWarning(this.worldIndex == other.worldIndex, "error mismatch world index on merge");
            if (this.worldIndex != other.worldIndex)
                return;

            if (other.levelStats1P != null)
            {
                for (int l = 0; l < this.levelStats1P.Length; ++l)
                {
                    if (other.levelStats1P[l] != null)
                        this.levelStats1P[other.levelStats1P[l].levelIndex].Merge(other.levelStats1P[l], mergeWeight);
                }
            }

            if (other.levelStats2P != null)
            {
                for (int l = 0; l < this.levelStats2P.Length; ++l)
                {
                    if (other.levelStats2P[l] != null)
                        this.levelStats2P[other.levelStats2P[l].levelIndex].Merge(other.levelStats2P[l], mergeWeight);
                }
            }

            if (other.levelStats3P != null)
            {
                for (int l = 0; l < this.levelStats3P.Length; ++l)
                {
                    if (other.levelStats3P[l] != null)
                        this.levelStats3P[other.levelStats3P[l].levelIndex].Merge(other.levelStats3P[l], mergeWeight);
                }
            }

            if (other.levelStats4P != null)
            {
                for (int l = 0; l < this.levelStats4P.Length; ++l)
                {
                    if (other.levelStats4P[l] != null)
                        this.levelStats4P[other.levelStats4P[l].levelIndex].Merge(other.levelStats4P[l], mergeWeight);
                }
            }
        }
    }

    /// <summary>
    /// Holds menu time and palette-change counts. StatsData.Init gives numPaletteChanges two slots.
    /// </summary>
    public class MenuStats
    {
        public float time;
        public float[] numPaletteChanges;

        public MenuStats() { }

        public void Copy(MenuStats other)
        {
            if (other == null)
                return;
            this.time = other.time;
            DebugTools.AssertWarning(this.numPaletteChanges.Length == other.numPaletteChanges.Length, "error copying not same palette array size");

            int num  = Mathf.Min(this.numPaletteChanges.Length, other.numPaletteChanges.Length);
            for (int i = 0; i < num; ++i)
            {
                this.numPaletteChanges[i] = other.numPaletteChanges[i];
            }
        }

        public void Merge(MenuStats other, float mergeWeight)
        {
            if (other == null)
                return;
            // Unlike the other fields, time is taken from other as is rather than blended by
            // mergeWeight.
            this.time = other.time;

            DebugTools.AssertWarning(this.numPaletteChanges.Length == other.numPaletteChanges.Length, "error copying not same palette array size");
            // As with the palette times, only the shared prefix of the two arrays is blended.
            int num = Mathf.Min(this.numPaletteChanges.Length, other.numPaletteChanges.Length);
            for (int i = 0; i < num; ++i)
            {
                this.numPaletteChanges[i] = Mathf.Lerp(this.numPaletteChanges[i], other.numPaletteChanges[i], mergeWeight);
            }
        }

    }
}
