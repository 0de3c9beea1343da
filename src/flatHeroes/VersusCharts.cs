/*
 * Reuses the mode-comparison grid for versus statistics, with one entry per scenario size instead
 * of per game mode, reading gameStats.versusStats.modesStats.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class VersusCharts : ModesComparation 
	{				
		public VersusCharts()
		{
			
		}
		
		public static VersusCharts GenerateGameObject()
		{
			GameObject go = new GameObject();
			VersusCharts comparation = go.AddComponent<VersusCharts>();
			
			return comparation;
		}
        
        public override void Init(StatsData gameStats)
        {
            // Four entries named after ScenarioArea.ScenarioSize values 0 to 3, which must all be
            // defined for GetName to return a name; colors come from the FastFlow palette.
            int numModes = 4;
            Palette modeSizePalette = StyleManager.palettesList[(int)PaletteName.FastFlow];
            Color[] sizeModeColors = new Color[numModes];
            sizeModeColors[0] = modeSizePalette.players[0];
            sizeModeColors[1] = modeSizePalette.players[1];
            sizeModeColors[2] = modeSizePalette.players[2];
            string[] sizeModesName = new string[numModes];
            for (int i = 0;i < numModes; i++)
                sizeModesName[i] = System.Enum.GetName(typeof(ScenarioArea.ScenarioSize), i);
            // Uses a 2 by 8 grid, whose rows 0 to 4 are filled by the ten base charts.
            Init(gameStats.versusStats.modesStats, sizeModeColors, sizeModesName, modeSizePalette.special, 2, 8);
        }    
	}
}
