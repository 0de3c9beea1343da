/*
 * Builds and holds the game's achievement set, sets up the on-screen label that announces unlocks,
 * and then enables unlocking. Start fills an array indexed by the AchievementName enum. Ninja
 * achievements count per-player events, each world-complete achievement watches coop wave level
 * completions for one world, and boss achievements unlock when a world's last wave level is
 * completed. Each achievement is created with this manager and subscribes to its own trigger in
 * its constructor, so Start only has to store it. ShowUnlockMessage routes each unlock to the
 * label.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class FHAchievementManager : AchievementManager
	{
		/// <summary>
		/// Slot names for m_achievements; each entry's position is its array index, and Count, here
		/// 38, sizes the array, so new entries belong before Count.
		/// </summary>
		public enum AchievementName 
		{
			DashAttack,
			DashDashDash,
			DashLevitationDashAttack,
			TripleTriple, 

			Kill30GhostInACombo,
			Kill30ArrowAtOnce,
			RidingTheHorse, 

			World1Complete,
			World2Complete,
			World3Complete,
			World4Complete,
			World5Complete,
			World6Complete,
			World7Complete,
			World8Complete,

			DarkWorld1Complete,
			DarkWorld2Complete,
			DarkWorld3Complete,
			DarkWorld4Complete,
			DarkWorld5Complete,
			DarkWorld6Complete,
			DarkWorld7Complete,
			DarkWorld8Complete,

			World1Boss,
			World2Boss,
			World3Boss,
			World4Boss,
			World5Boss,
			World6Boss,
			World7Boss,
			World8Boss, 

			Seriously20,
			Peace,
			NinjaSlayer,

			Survive1Min,
			Survive2Min,

			UnlockAllModes,
			UnlockAllPalettes,

			Count
		}

		/// <summary>
		/// Label parented to the main camera in Start; ShowUnlockMessage writes to it, so it must
		/// exist before any unlock is shown.
		/// </summary>
		AchievementLabel m_unlockMessage = null;

		/// <summary>
		/// One slot per AchievementName; any slot that Start never fills stays null.
		/// </summary>
		Achievement[] m_achievements = null;
		/// <summary>
		/// Enum slot, title, text and value for one achievement, passed by value to the Add
		/// helpers.
		/// </summary>
		struct AchievementInfo
		{
			public AchievementName achievementName;
			public string name;
			public string details;
			public Achievement.Value value;
		}

		void Start()
		{
			m_achievements = new Achievement[(int)AchievementName.Count];

			// One record is reused for every entry: each helper receives a copy and reads it at
			// once, so later edits leave earlier achievements unchanged.
			AchievementInfo record = new AchievementInfo();

			// Ninja
			record.achievementName = AchievementName.DashAttack;
			record.name = "To hell with circumstances;\nI create opportunities";
			record.details = "Perform a \"Dash Attack\" five times";
			record.value   = lemon.Achievement.Value.Small;
			// The count is per player: one human player must perform five dash attacks alone, and
			// AI players are not counted.
			AddAchievementCounterEvent(record, 5, PlayerMovement.onDashAttack);

			record.achievementName = AchievementName.DashDashDash;
			record.name = "Be water, my friend";
			record.details = "Perform a \"Triple Dash\" five times";
			record.value   = lemon.Achievement.Value.Small;
			AddAchievementCounterEvent(record, 5, PlayerMovement.onTripleDash);

			record.achievementName = AchievementName.DashLevitationDashAttack;
			record.name = "Knowledge will give you\npower, but respect";
			record.details = "Perform a Dash - Levitation - Dash Attack";
			record.value   = lemon.Achievement.Value.Small;
			AddAchievementCounterEvent(record, 100, PlayerMovement.onTripleDash);

			record.achievementName = AchievementName.TripleTriple;
			record.name = "Killing spree";
			record.details = "Perform a \"Triple Kill\" tree times";
			record.value   = lemon.Achievement.Value.Small;
			AddAchievementCounterEvent(record, 3, MultikillListener.onTripleKill);

			// World numbers in the titles are one higher than the zero-based index passed, so
			// World 1 tracks world index 0.
			AchievementWavesWorldComplete world1Complete = new AchievementWavesWorldComplete (this, 0, lemon.Achievement.Value.Medium, "World 1 Complete", "Complete world one");
			AddAchievement(AchievementName.World1Complete, world1Complete);
			AchievementWavesWorldComplete world2Complete = new AchievementWavesWorldComplete (this, 1, lemon.Achievement.Value.Medium, "World 2 Complete", "Complete world two");
			AddAchievement(AchievementName.World2Complete, world2Complete);
			AchievementWavesWorldComplete world3Complete = new AchievementWavesWorldComplete (this, 2, lemon.Achievement.Value.Medium, "World 3 Complete", "Complete world three");
			AddAchievement(AchievementName.World3Complete, world3Complete);
			AchievementWavesWorldComplete world4Complete = new AchievementWavesWorldComplete (this, 3, lemon.Achievement.Value.Medium, "World 4 Complete", "Complete world four");
			AddAchievement(AchievementName.World4Complete, world4Complete);
			AchievementWavesWorldComplete world5Complete = new AchievementWavesWorldComplete (this, 4, lemon.Achievement.Value.Medium, "World 5 Complete", "Complete world five");
			AddAchievement(AchievementName.World5Complete, world5Complete);
			AchievementWavesWorldComplete world6Complete = new AchievementWavesWorldComplete (this, 5, lemon.Achievement.Value.Medium, "World 6 Complete", "Complete world six");
			AddAchievement(AchievementName.World6Complete, world6Complete);
			AchievementWavesWorldComplete world7Complete = new AchievementWavesWorldComplete (this, 6, lemon.Achievement.Value.Medium, "World 7 Complete", "Complete world seven");
			AddAchievement(AchievementName.World7Complete, world7Complete);
			AchievementWavesWorldComplete world8Complete = new AchievementWavesWorldComplete (this, 7, lemon.Achievement.Value.Medium, "World 8 Complete", "Complete world eight");
			AddAchievement(AchievementName.World8Complete, world8Complete);
			 
			// Boss achievements reuse the level-complete check with level -1, so world index 0
			// unlocks when its last level finishes, for example level 4 in a five-level world.
			AchievementWavesBossBeaten world1BossBeaten = new AchievementWavesBossBeaten(this, 0, lemon.Achievement.Value.Medium, "Dash Crash", "Hola");
			AddAchievement(AchievementName.World1Boss, world1BossBeaten);

			AchievementWavesBossBeaten world2BossBeaten = new AchievementWavesBossBeaten(this, 1, lemon.Achievement.Value.Medium, "Snake Eyes", "Hola");
			AddAchievement(AchievementName.World2Boss, world2BossBeaten);

			AchievementWavesBossBeaten world3BossBeaten = new AchievementWavesBossBeaten(this, 2, lemon.Achievement.Value.Medium, "The King of Flat", "Hola");
			AddAchievement(AchievementName.World3Boss, world3BossBeaten);

			AchievementWavesBossBeaten world4BossBeaten = new AchievementWavesBossBeaten(this, 3, lemon.Achievement.Value.Medium, "Hit that Ball", "Hola");
			AddAchievement(AchievementName.World4Boss, world4BossBeaten);

			AchievementWavesBossBeaten world5BossBeaten = new AchievementWavesBossBeaten(this, 4, lemon.Achievement.Value.Medium, "The Bomb", "Hola");
			AddAchievement(AchievementName.World5Boss, world5BossBeaten);

			AchievementWavesBossBeaten world6BossBeaten = new AchievementWavesBossBeaten(this, 5, lemon.Achievement.Value.Medium, "Eat that Apple", "Hola");
			AddAchievement(AchievementName.World6Boss, world6BossBeaten);

			AchievementWavesBossBeaten world7BossBeaten = new AchievementWavesBossBeaten(this, 6, lemon.Achievement.Value.Medium, "", "Hola");
			AddAchievement(AchievementName.World7Boss, world7BossBeaten);

			AchievementWavesBossBeaten world8BossBeaten = new AchievementWavesBossBeaten(this, 7, lemon.Achievement.Value.Medium, "Pim Pam Pum", "Hola");
			AddAchievement(AchievementName.World8Boss, world8BossBeaten);

			// The label hangs off the main camera's transform with a fixed local offset and 0.2
			// scale, so it moves with the camera view.
			m_unlockMessage = AchievementLabel.GenerateGameObject(FontType.CorbertMedium);
			m_unlockMessage.transform.SetParentAndReset(Camera.main.transform);
			m_unlockMessage.transform.localPosition = new Vector3(-0.389f, -0.52f, 2.41f);
			m_unlockMessage.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			// Called last, once every achievement and the label exist.
			AllowToUnlock(true);
		}

		/// <summary>
		/// Hands the unlocked achievement to the label, with null as its first argument.
		/// </summary>
		protected override void ShowUnlockMessage(Achievement achievement)
		{
			m_unlockMessage.AddAchievementUnlocked(null, achievement);
		}

		/// <summary>
		/// Stores an achievement built by the caller at its enum slot, replacing anything already
		/// there.
		/// </summary>
		void AddAchievement(AchievementName achievementName, Achievement achievement)
		{
			m_achievements[(int)achievementName] = achievement;
		}

		/// <summary>
		/// Builds a world-complete achievement from the record's text and value for the given
		/// zero-based world index.
		/// </summary>
		void AddAchievementWorldComplete(AchievementInfo info, int worldIndex)
		{
			m_achievements[(int)info.achievementName] = new AchievementWavesWorldComplete (this, worldIndex, info.value, info.name, info.details);
		}

		/// <summary>
		/// Builds a per-player countdown achievement on the given event, using the record's name
		/// and details; counter is how many times one player must trigger it.
		/// </summary>
		void AddAchievementCounterEvent(AchievementInfo info, int counter, lemon.Event eventTrigger)
		{
			m_achievements[(int)info.achievementName] = new AchievementOnPlayerEventCounter (this, eventTrigger, counter, info.value, info.name, info.details);
		}

		/// <summary>
		/// Builds an achievement that unlocks on the first firing of the given event.
		/// </summary>
		void AddAchievementOnEvent(AchievementInfo info, lemon.Event eventTrigger)
		{
			m_achievements[(int)info.achievementName] = new AchievementOnEvent (this, eventTrigger, info.value, info.name, info.details);
		}
	}
}
