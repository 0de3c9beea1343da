using System.IO;

namespace FHStatisticsClient
{
	/// <summary>
	/// Reads the StatsData files kept in the stats folder (the ones GameStats.SaveStats writes and
	/// the ones StatsServer receives).
	/// </summary>
	public static class ProcessDataManager
	{
		public const string statsFolder = "./stats/";

		/// <summary>
		/// Every kept StatsData merged into one blank snapshot; the blank alone when none is kept.
		/// </summary>
		public static StatsData GenerateStatsOfAllData()
		{
			StatsData allData = new StatsData();
			allData.BuildBlanc();
			if (Directory.Exists(statsFolder))
			{
				foreach (string file in Directory.GetFiles(statsFolder, "*.xml"))
				{
					allData.Merge(GameStats.LoadStats(file, GameStats.SerializationFormat.XML));
				}
			}
			return allData;
		}
	}
}
