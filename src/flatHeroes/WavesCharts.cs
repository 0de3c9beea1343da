/*
 * Prepares a single-column grid for wave statistics. One block of rows holds a combined chart for
 * each Graphs value, followed by one block per player. Init sizes the grid and allocates the chart
 * arrays. AddLevelChart builds the combined chart and the per-entry charts for one Graphs value
 * and places them in their rows.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class WavesCharts : Grid 
	{			
        public BarChart[] allPlayersCharts;
        public BarChart[][] indivindualPlayersCharts;
        public Palette palette;
        
        /// <summary>
        /// There are sixteen graphs before Count, which is why each block in the grid is 16 rows
        /// tall.
        /// </summary>
        public enum Graphs
        { NumTimesLevelCompleted, TotalLevelTime, 
            NumTriesBeforeCompletion, NumAbortsBeforeCompletion, TimeBeforeFirstAbort, TimeBeforeCompletion, NumInGameRetries, 
            NumInGameAborts, AverageTriesAbort, AverageNumTries, AverageNumEnemiesKilled, AverageNumEnemiesSelfDestroyed, 
            NumEndLevelRetries, NumEndLevelAborts, AverageCompleteTime, AverageTimeOnFinishScreen,
            Count
           };



        public WavesCharts()
		{
			
		}

		public static WavesCharts GenerateGameObject()
		{
			GameObject go = new GameObject();
            WavesCharts comparation = go.AddComponent<WavesCharts>();
            return comparation;
		}

        public virtual void Init(StatsData gameStats)
        {
            Palette playersPalette = StyleManager.palettesList[(int)PaletteName.Prototype5];
            Init(gameStats.wavesStats, playersPalette.players, Color.white);
        }
        
        public void Init(StatsData.WaveStats waveStats, Color[] playerColors, Color textColor)
        {
            int numPlayers = 4;
            int numLevels = 16;
            cellWidth = 14f; cellHeigth = 4f;
            showCenterPoint = Vector3.zero;
            showDelayFactor = 0.04f;

            // One column of 16 × (4 + 1) = 80 rows: one block of 16 for the combined charts and
            // one block of 16 for each player.
            Init(1, numLevels * (numPlayers + 1));
            
            allPlayersCharts = new BarChart[numLevels];
            indivindualPlayersCharts = new BarChart[numPlayers][];
            for (int i = 0; i < numPlayers; i++)
                indivindualPlayersCharts[i] = new BarChart[numLevels];
        }

        void AddLevelChart(Graphs graph, float[][] values, Color[] barColors, Color textColor)
        {
            string chartName = System.Enum.GetName(typeof(Graphs), graph).CamelToText();
            // Transposes the input, so waregroupInfo has values[0].Length rows of values.Length
            // entries and entry [i][j] takes values[j][i]. A 4 by 16 input becomes 16 by 4. This
            // assumes every row of values has the same length.
            float[][] waregroupInfo = new float[values[0].Length][];
            for (int level = 0; level < waregroupInfo.Length; level++) waregroupInfo[level] = new float[values.Length];
            for (int player = 0; player < waregroupInfo.Length; player++)
                for (int level = 0; level < waregroupInfo[0].Length; level++)
                {
                    waregroupInfo[player][level] = values[level][player];
                }

            BarChart allchart = BarChart.GenerateGameObject();
            allchart.width = 14f;
            allchart.Init(chartName, waregroupInfo, barColors, textColor);
            SetObject(0, (int)graph, allchart);

            // Each outer entry of values gets its own chart at row 16 × (level + 1) + graph. For
            // level 0 and TotalLevelTime that is row 17, and for level 3 and the last graph it is
            // row 79, the final row of the grid.
            int cols = 16;
            for (int level = 0; level < values.Length; level++)
            {
                // Chart names are numbered from "1p" for the first outer entry.
                string playerChartName = (level + 1).ToString() + "p " + chartName;
                BarChart playerchart = BarChart.GenerateGameObject();
                playerchart.width = 14f;
                playerchart.Init(playerChartName, values[level], barColors[level], textColor);
                SetObject(0, (cols * (level + 1)) + (int)graph, playerchart);
            }

        }

	}
}
