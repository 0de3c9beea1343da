/*
 * Builds the general statistics screen by reusing the mode-comparison grid for the ten per-mode
 * charts and adding two pie charts: one for time spent with each palette and one for time spent in
 * each game state. Init must run before UpdateValues, because UpdateValues refreshes the inherited
 * charts and both pie charts that Init creates. Both methods get the state times from
 * GenerateStatusTimeValues, so the state pie always receives the same four slices in the same
 * order.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class GeneralCharts : ModesComparation 
	{
        public PieChart paletteTime;
        public PieChart statusTime;

		public GeneralCharts()
		{
			
		}

		/// <summary>
		/// Creates an empty GameObject carrying this component and does not call Init, so the
		/// caller must call Init before any chart exists.
		/// </summary>
		public static GeneralCharts GenerateGameObject()
		{
			GameObject go = new GameObject();
            GeneralCharts generalCharts = go.AddComponent<GeneralCharts>();

			return generalCharts;
		}

        public override void Init(StatsData gameStats)
        {
            int numModes = 8;
            Color[] modeColors = new Color[numModes];

            Palette pPalette = StyleManager.palettesList[(int)PaletteName.Prototype5];
            Palette cPalette = StyleManager.palettesList[(int)PaletteName.The80s];

            modeColors[(int)Game.Mode.Zones] = pPalette.players[0];
            modeColors[(int)Game.Mode.DeathMatch] = pPalette.players[1];
            modeColors[(int)Game.Mode.FlatBall] = pPalette.players[2];
            modeColors[(int)Game.Mode.Challenges] = pPalette.players[3];
            modeColors[(int)Game.Mode.Catch] = cPalette.players[0];
            modeColors[(int)Game.Mode.Runner] = cPalette.players[1];
            string[] modesName = new string[numModes];
            // Relies on Game.Mode defining every value from 0 to 7, because Enum.GetName returns
            // null for an undefined value and ToLower would then throw.
            for(int i = 0; i < modesName.Length; i++)
                modesName[i] = System.Enum.GetName(typeof(Game.Mode), i).ToLower();
            
            // Uses a 2 by 8 grid: the base Init fills rows 0 to 4 with its ten charts, which
            // leaves row 5 free for the two pie charts placed at the end.
            Init(gameStats.modesStats, modeColors, modesName, pPalette.special, 2, 8);
    
            // palette
            {
                int numPalettes = gameStats.paletteTime.Length;
                string[] paletteNames = new string[numPalettes];
                Color[] paletteColors = new Color[numPalettes];

                // Pairs index i with PaletteName value i and with palettesList entry i, so
                // paletteTime must not be longer than either of them.
                for(int i = 0; i < numPalettes; i++)
                {
                    paletteNames[i] = System.Enum.GetName(typeof(PaletteName), i).ToLower();
                    paletteColors[i] = StyleManager.palettesList[i].background;
                }
                                
                paletteTime = PieChart.GenerateGameObject();
                paletteTime.Init("palette time", gameStats.paletteTime, paletteNames, paletteColors, pPalette.special, ValueFormat.Mode.TimeDHMS);
            }
            // state
            {
                string[] statesNames = new string[] { "menu", "game", "pause", "result screen"};

                Palette statusPalette = StyleManager.palettesList[(int)PaletteName.NeonPunk];
                float[] statusTimeValues = GenerateStatusTimeValues(gameStats);

                statusTime = PieChart.GenerateGameObject();
                statusTime.Init("status time", statusTimeValues, statesNames, statusPalette.players, pPalette.special, ValueFormat.Mode.TimeDHMS);
            }

            SetObject(0, 5, paletteTime);
            SetObject(1, 5, statusTime);
        }

        public void UpdateValues(StatsData stats)
        {
            base.UpdateValues(stats.modesStats);
            paletteTime.UpdateValues(stats.paletteTime);
            statusTime.UpdateValues(GenerateStatusTimeValues(stats));
        }

        /// <summary>
        /// The slices are, in order, menu, game, pause and result screen, matching statesNames. The
        /// game slice is the sum of totalTimePlayed over every mode, so modes with 30 and 45 give
        /// 75.
        /// </summary>
        float[] GenerateStatusTimeValues(StatsData stats)
        { 
            float[] statusTimeValues = new float[4];
            statusTimeValues[0] = stats.menuStats.time;
            statusTimeValues[1] = 0;
            for (int modeIndex = 0; modeIndex < stats.modesStats.Length; modeIndex++)
            {
                statusTimeValues[1] += stats.modesStats[modeIndex].totalTimePlayed;
            }
            statusTimeValues[2] = stats.timePaused;
            statusTimeValues[3] = stats.scoreScreenTime;
            return statusTimeValues;
        }
	}

}
