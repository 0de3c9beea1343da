/*
 * Lays out a grid of ten charts that compare statistics across game modes, two per row over five
 * rows, mixing pie charts of times with bar charts of counts and times. The detailed Init creates
 * the charts in the order of the Charts enum, feeds each one a value per mode read through
 * GetValue, and keeps them in m_charts. UpdateValues later walks the same enum order and pushes
 * fresh values into those same charts, so it depends on Init having run. Subclasses override the
 * StatsData Init to choose colors, names and grid size, then call the detailed Init.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class ModesComparation : Grid {
		
		public ModesComparation()
		{
			
		}

		public static ModesComparation GenerateGameObject()
		{
			GameObject go = new GameObject();
			ModesComparation comparation = go.AddComponent<ModesComparation>();
			
			return comparation;
		}

        /// <summary>
        /// Default setup: only Zones and DeathMatch get explicit colors, the names are the raw enum
        /// names, and the grid is 2 columns by 5 rows, exactly enough for the ten charts.
        /// </summary>
        public virtual void Init(StatsData gameStats)
        {
            int numModes = 8;
            Color[] modeColors = new Color[numModes];
            modeColors[(int)Game.Mode.Zones] = Color.red;
            modeColors[(int)Game.Mode.DeathMatch] = Color.green;
            
            string[] modesName = System.Enum.GetNames(typeof(Game.Mode));
            Init(gameStats.modesStats, modeColors, modesName, Color.white, 2, 5);
        }

        /// <summary>
        /// Indexed by the Charts enum. The type created at each index must match the cast in the
        /// switch below: pie for total time and the three average times, bar for the four counts
        /// and for restart min and max.
        /// </summary>
        Chart[] m_charts;
        /// <summary>
        /// Count is not a chart; it sizes m_charts and bounds every loop over the charts.
        /// </summary>
        public enum Charts { totalTimePlayed, averageMatchTime, matchsStarted, matchsFinished, matchsAborts, abortAverageTime, matchsRestarts, restartAverageTime, restartMinTime, restartMaxTime, Count };

        public void Init(StatsData.ModeStats[] modesStats, Color[] modeColors, string[] modesName, Color textColor, int numCols, int numRows)
        {
            cellWidth = 7f; cellHeigth = 4f;
            showCenterPoint = Vector3.zero;
            showDelayFactor = 0.04f;
            
            Init(numCols, numRows);
            
            m_charts = new Chart[(int)Charts.Count];
                
            m_charts[(int)Charts.totalTimePlayed] = PieChart.GenerateGameObject();
            m_charts[(int)Charts.averageMatchTime] = PieChart.GenerateGameObject();
            m_charts[(int)Charts.matchsStarted] = BarChart.GenerateGameObject();
            m_charts[(int)Charts.matchsFinished] = BarChart.GenerateGameObject();
            m_charts[(int)Charts.matchsAborts] = BarChart.GenerateGameObject();
            m_charts[(int)Charts.abortAverageTime] = PieChart.GenerateGameObject();
            m_charts[(int)Charts.matchsRestarts] = BarChart.GenerateGameObject();
            m_charts[(int)Charts.restartAverageTime] = PieChart.GenerateGameObject();
            m_charts[(int)Charts.restartMinTime] = BarChart.GenerateGameObject();
            m_charts[(int)Charts.restartMaxTime] = BarChart.GenerateGameObject();

            // There is one value per entry in modesStats, so the number of bars or slices follows
            // modesStats.Length, and modeColors and modesName are read at those same positions.
            int numModes = modesStats.Length;
            float[] chartValues = new float[numModes];
            for (int chartIndex = 0; chartIndex < (int)Charts.Count; chartIndex++)
            {
                Charts chart = (Charts)chartIndex;
                for(int modeIndex = 0; modeIndex < numModes; modeIndex ++)
                {
                    chartValues[modeIndex] = GetValue(modesStats, chart, modeIndex);
                }

                // Each case casts back to the type created above. Pie charts also receive the mode
                // names and the TimeDHMS format, while bar charts receive only colors.
                switch (chart)
                {
                    case Charts.totalTimePlayed:
                        PieChart totalTimePlayedChart = m_charts[chartIndex] as PieChart; totalTimePlayedChart.Init("time played", chartValues, modesName, modeColors, textColor, ValueFormat.Mode.TimeDHMS);
                        break;
                    case Charts.averageMatchTime:
                        PieChart averageMatchTimeChart = m_charts[chartIndex] as PieChart; averageMatchTimeChart.Init("average match time", chartValues, modesName, modeColors, textColor, ValueFormat.Mode.TimeDHMS);
                        break;
                    case Charts.matchsStarted:
                        BarChart matchesStartedChart = m_charts[chartIndex] as BarChart; matchesStartedChart.Init("matches started", chartValues, modeColors, textColor);
                        break;
                    case Charts.matchsFinished:
                        BarChart matchesFinishedChart = m_charts[chartIndex] as BarChart; matchesFinishedChart.Init("matches finished", chartValues, modeColors, textColor);
                        break;
                    case Charts.matchsAborts:
                        BarChart matchesAbortedChart = m_charts[chartIndex] as BarChart; matchesAbortedChart.Init("matches aborted", chartValues, modeColors, textColor);
                        break;
                    case Charts.abortAverageTime:
                        PieChart abortAverageTimeChart = m_charts[chartIndex] as PieChart; abortAverageTimeChart.Init("average abort time", chartValues, modesName, modeColors, textColor, ValueFormat.Mode.TimeDHMS);
                        break;
                    case Charts.matchsRestarts:
                        BarChart matchesRestartedChart = m_charts[chartIndex] as BarChart; matchesRestartedChart.Init("matches restarted", chartValues, modeColors, textColor);
                        break;
                    case Charts.restartAverageTime:
                        PieChart restartAverageTimeChart = m_charts[chartIndex] as PieChart; restartAverageTimeChart.Init("average restart time", chartValues, modesName, modeColors, textColor, ValueFormat.Mode.TimeDHMS);
                        break;
                    case Charts.restartMinTime:
                        BarChart restartMinTimeChart = m_charts[chartIndex] as BarChart; restartMinTimeChart.Init("restart min time", chartValues, modeColors, textColor);
                        break;
                    case Charts.restartMaxTime:
                        BarChart restartMaxTimeChart = m_charts[chartIndex] as BarChart; restartMaxTimeChart.Init("restart max time", chartValues, modeColors, textColor);
                        break;
                }
            }

            // Places the charts row by row, two per row, so row y holds charts 2y and 2y+1; for
            // example, row 2 holds matchsAborts and abortAverageTime. Five rows are always used
            // here whatever numRows was passed, so any extra rows stay free for subclasses.
            int counter = 0;
            for (int y = 0; y < 5; y++)
            { SetObject(0, y, m_charts[counter++]); SetObject(1, y, m_charts[counter++]); }
        }

        /// <summary>
        /// Recomputes every chart's values from the new stats in the order Init used and hands them
        /// to the existing charts, so m_charts must already have been built by Init.
        /// </summary>
        public virtual void UpdateValues(StatsData.ModeStats[] modesStats)
        {
            int numModes = modesStats.Length;
            float[] chartValues = new float[numModes];
            for (int chartIndex = 0; chartIndex < (int)Charts.Count; chartIndex++)
            {
                for (int modeIndex = 0; modeIndex < numModes; modeIndex++)
                {
                    chartValues[modeIndex] = GetValue(modesStats, (Charts)chartIndex, modeIndex);
                }

                m_charts[chartIndex].UpdateValues(chartValues);
            }
        }

        private float GetValue(StatsData.ModeStats[] modesStats, ModesComparation.Charts chart, int index)
        {
            // A null entry for a mode counts as 0 in every chart.
            if (modesStats[index] == null) return 0;
            switch (chart)
            {
                case Charts.totalTimePlayed:
                    return modesStats[index].totalTimePlayed; 
                case Charts.averageMatchTime:
                    return modesStats[index].matchAverageTime;
                case Charts.matchsStarted:
                    return modesStats[index].numGamesStarted;
                case Charts.matchsFinished:
                    return modesStats[index].numGamesFinished;
                case Charts.matchsAborts:
                    return modesStats[index].numAborts;
                case Charts.abortAverageTime:
                    return modesStats[index].abortAverageTime;
                case Charts.matchsRestarts:
                    return modesStats[index].numRestarts;
                case Charts.restartAverageTime:
                    return modesStats[index].restartAverageTime;
                case Charts.restartMinTime:
                    // Positive infinity in restartMinTime is shown as 0, so the bar chart never
                    // receives an infinite value.
                    return (modesStats[index].restartMinTime == float.PositiveInfinity) ? 0 : modesStats[index].restartMinTime;
                case Charts.restartMaxTime:
                    return modesStats[index].restartMaxTime;
                default:
                    // Reached only for a Charts value that has no case, such as Count; it logs an
                    // error and returns 0.
                    Debug.LogError("Value for chat: " + chart + " is not implemented");
                    return 0;
            }
        }



    }
}
