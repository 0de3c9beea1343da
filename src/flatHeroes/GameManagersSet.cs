/*
 * Groups the main player manager, enemy manager, scenario area and sound effect player into one
 * shared set. Init builds it from each manager's static main instance and the game's scenario
 * area, then hands it back to both managers so they can reach the others through it. Those main
 * instances must exist before Init runs.
 */
using UnityEngine;

namespace flatHeroes
{
    public class GameManagersSet
    {
        public PlayerManager playerManager;
        public EnemyManager enemyManager;
        public ScenarioArea scenarioArea;
        public SoundEffectPlayer soundEffectPlayer;

        public static GameManagersSet main = null;

        public GameManagersSet()
        {
        }

        public GameManagersSet(PlayerManager playerManager, EnemyManager enemyManager, ScenarioArea scenarioArea, SoundEffectPlayer soundEffectPlayer)
        {
            this.playerManager = playerManager;
            this.enemyManager = enemyManager;
            this.scenarioArea = scenarioArea;
            this.soundEffectPlayer = soundEffectPlayer;
        }

        public static void Init()
        {
            main = new GameManagersSet(PlayerManager.main, EnemyManager.main, Game.Get().GetScenarioArea(), SoundEffectPlayer.main);

            //This will make the manager's try to get acces to the main classes.
            PlayerManager.main.gameManagersSet = main;
            EnemyManager.main.gameManagersSet = main;
        }
    }
}
