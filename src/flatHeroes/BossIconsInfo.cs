/*
 * Builds a static table of outline shapes for each boss icon once, and works out which boss
 * belongs to the level being played. GenerateInfo fills one IconInfo per BossName value at the
 * enum's integer index, and it must run before GetBossInfo because the table is null until then.
 * GetCurrentLevelBoss matches the lower-cased current level name against substrings and returns
 * BossName.Count when it cannot decide. GetBossInfo turns that Count into entry 0, so unknown
 * levels show the first icon.
 */
using lemon.flat;
using UnityEngine;

namespace flatHeroes
{
	public class BossIconsInfo
	{
		/// <summary>
		/// Count is both the table size (8) and the value that means no known boss.
		/// </summary>
		public enum BossName
		{
			Dasher
			,Snake
			,Hanger
			,Swapper
			,ShadowSnake
			,Bomberman
			,Sun
			,Sudden
			,Count
		}

		public class IconInfo
		{
			public Contour	outContour;
			public Contour	inContour;
			public Vector3	headOffset = Vector3.zero;
			/// <summary>
			/// By default the head is not shifted and the bones are shifted down; only some bosses
			/// override these offsets.
			/// </summary>
			public Vector3	bonesOffset = Vector3.down * 0.331f;
		}

		private static float	defaultSkullRadius = 0.32F;

		private static IconInfo[]	m_bossesIconInfo;
		private static bool			m_generatedInfo = false;

		public static int numBosses { get { return (int)BossName.Count; }}
		public static int defaultNumVertices { get { return 48; }}

		public static int GetBossIndex(BossName bossName)
		{
			 return (int)bossName;
		}
		public static int GetCurrentBossIndex()
		{
			return (int)GetCurrentLevelBoss();
		}

		public static void GenerateInfo()
		{
			// Later calls return at once, so the contours are built a single time and shared by
			// every caller.
			if(m_generatedInfo)
				return;

			m_bossesIconInfo = new IconInfo[(int)BossName.Count];

			// Entries are assigned by literal index in enum order: 0 Dasher, 1 Snake, 2 Hanger, 3
			// Swapper, 4 ShadowSnake, 5 Bomberman, 6 Sun, 7 Sudden.
			int i = 0;
			m_bossesIconInfo[i] = new IconInfo();
			CircleContour skullOutContour		= new CircleContour();
					skullOutContour.radious		= defaultSkullRadius;
					skullOutContour.numSegments	= defaultNumVertices;
					skullOutContour.transform.Rotate(Vector3.forward * 60);
					skullOutContour.transform.localPosition = Vector3.up * 0.2f;

			CircleContour skullInContour		= new CircleContour();
					skullInContour.radious		= 0.12f;
					skullInContour.numSegments	= skullOutContour.numSegments;
					skullInContour.transform.Rotate(Vector3.forward * 60);
					skullInContour.transform.localPosition = Vector3.up * 0.2f;

			m_bossesIconInfo[i].outContour	= skullOutContour;
			m_bossesIconInfo[i].inContour	= skullInContour;

			i = 1;
			m_bossesIconInfo[i] = new IconInfo();
			// Snake reuses Dasher's outer contour object rather than a copy, and its inContour
			// stays null.
			m_bossesIconInfo[i].outContour	= skullOutContour;

			i = 2;
			m_bossesIconInfo[i] = new IconInfo();
			CircleContour slimeOutContour				= new CircleContour();
			slimeOutContour.radious						= defaultSkullRadius;
			slimeOutContour.numSegments					= defaultNumVertices;
			slimeOutContour.transform.Rotate(Vector3.forward * 60);
			slimeOutContour.transform.localPosition = Vector3.up * 0.2f; 

			CircleContour slimeInContour				= new CircleContour();
			// The inner ring is two thirds of the outer radius, about 0.213 against 0.32.
			slimeInContour.radious						= defaultSkullRadius * 0.66666F;
			slimeInContour.numSegments					= slimeOutContour.numSegments;
			slimeInContour.transform.Rotate(Vector3.forward * 60);
			slimeInContour.transform.localPosition = Vector3.up * 0.2f;

			m_bossesIconInfo[i].outContour				= slimeOutContour;
			m_bossesIconInfo[i].inContour				= slimeInContour;
			m_bossesIconInfo[i].bonesOffset				= Vector3.down * 0.331F;

			i = 3;
			m_bossesIconInfo[i] = new IconInfo();
			CircleContour swapperContour		= new CircleContour();
						  swapperContour.radious		= defaultSkullRadius;
						  swapperContour.numSegments	= 48;
						  swapperContour.transform.Rotate(Vector3.forward * 60);
						  swapperContour.transform.localPosition = Vector3.up * 0.2f;
			m_bossesIconInfo[i].outContour		= swapperContour;

			i = 4;
			m_bossesIconInfo[i] = new IconInfo();
			// A 0.6 square with small rounded corners is scaled to 0.48 and turned 45 degrees, so
			// it sits as a diamond.
			QuadRoundedCornersContour follerOutContour = new QuadRoundedCornersContour();
					follerOutContour.cornerRadius = 0.04F;
					follerOutContour.width		= 0.6f;
					follerOutContour.height		= 0.6f;
					follerOutContour.transform.localPosition = Vector3.up * 0.2f;
					follerOutContour.transform.localScale = Vector3.one * 0.8f;
					follerOutContour.transform.Rotate(Vector3.back * 45f);
			m_bossesIconInfo[i].outContour		= follerOutContour;

			i = 5;
			m_bossesIconInfo[i] = new IconInfo();
			CircleContour bombOutContour		= new CircleContour();
						  bombOutContour.radious		= defaultSkullRadius;
						  // Five segments turn the circle contour into a pentagon.
						  bombOutContour.numSegments	= 5;
						  bombOutContour.transform.localPosition = Vector3.up * 0.2f;
						  bombOutContour.transform.Rotate(Vector3.forward * 72.5F);
			m_bossesIconInfo[i].outContour		= bombOutContour;

			i = 6;
			m_bossesIconInfo[i] = new IconInfo();
			QuadRoundedCornersContour sunOutContour		= new QuadRoundedCornersContour();
						sunOutContour.cornerRadius		= 0.1F;
						sunOutContour.width				= 0.82F;
						sunOutContour.height			= 0.6F;
						// Each lower corner gets half the width, 0.41, so the two lower corners
						// together span the whole 0.82 bottom edge.
						sunOutContour.cornerDownLeftRadius = sunOutContour.width * 0.5F;
						sunOutContour.cornerDownRightRadius = sunOutContour.cornerDownLeftRadius;
						sunOutContour.transform.localPosition = Vector3.up * 0.2f;
						sunOutContour.transform.localScale = Vector3.one * 0.8f;
			m_bossesIconInfo[i].outContour		= sunOutContour;
			m_bossesIconInfo[i].headOffset		= Vector3.down * 0.03F;
			m_bossesIconInfo[i].bonesOffset		= Vector3.down * 0.32F;

			i = 7;
			m_bossesIconInfo[i] = new IconInfo();
			CircleContour sudden7SkullOutContour		= new CircleContour();
						  sudden7SkullOutContour.radious		= defaultSkullRadius;
						  sudden7SkullOutContour.numSegments	= defaultNumVertices;
						  sudden7SkullOutContour.transform.Rotate(Vector3.forward * 60.0F);
						  sudden7SkullOutContour.transform.localPosition = Vector3.up * 0.2f;
			m_bossesIconInfo[i].outContour		= sudden7SkullOutContour;

			m_generatedInfo = true;
		}

		public static IconInfo GetBossInfo(BossName bossName)
		{
			// Count, the unknown-boss result, falls back to entry 0 instead of indexing past the
			// end of the table.
			if(bossName == BossName.Count)
				return m_bossesIconInfo[ 0 ];

			return m_bossesIconInfo[GetBossIndex(bossName)];
		}

		public static IconInfo GetCurrentBossInfo()
		{
			// An unknown boss falls back to the Dasher icon, as in GetBossInfo.
			return GetBossInfo(GetCurrentLevelBoss());
		}

		public static BossName GetCurrentLevelBoss()
		{
			// A missing link anywhere in the chain to the level name gives the unknown result
			// rather than an exception.
			if( GameMode.current == null ||
				GameMode.current.levelScheduler == null ||
				GameMode.current.levelScheduler.currentlevelName == null )
			{
				Debug.Log("Couldnt determine boss: SOMETHING IS NULL" );
				return BossName.Count;
			}
			var name = GameMode.current.levelScheduler.currentlevelName.ToLower();

			// Checks run in order and the first match wins; for example "Level_Dasher_2" lowers to
			// "level_dasher_2" and returns Dasher before any later pattern is tried.
			if( name.Contains("dasher") )
				return BossName.Dasher;
			if(name.Contains("dashknot"))
				return BossName.Snake;
			if(name.Contains("sudden"))
				return BossName.Sudden;
			if(name.Contains("hanging"))
				return BossName.Hanger;
			if(name.Contains("swaper"))
				return BossName.Swapper;
			if(name.Contains("follower"))
				return BossName.ShadowSnake;
			if(name.Contains("sbboss"))
				return BossName.Bomberman;
			if(name.Contains("bomber"))
				return BossName.Sun;
			if(name.Contains("suddenBomb"))
				return BossName.Sudden;

			// A name that matches none of the patterns is logged and reported as unknown.
			Debug.Log("Couldnt determine boss: " + name );
			return BossName.Count;
		}
	}
}
