/*
 * Rebuilds its children from the active players' spawn actions each time it starts, then runs them
 * in parallel. Non-final builds with exactly four configured delays stagger the spawns, and every
 * player after the first is first moved off-screen to 1000. onStartSpawning fires after the
 * children start, and onPlayersSpawned fires when the action finishes.
 */
using lemon;

namespace flatHeroes
{

    public class SpawnPlayersAction : ActionParallelList
    {

        public static Event onStartSpawning = new Event();
        public static Event onPlayersSpawned = new Event();


        public SpawnPlayersAction() : base() { }


        protected override void OnStart()
        {
            // Clearing first keeps spawn actions from earlier runs from accumulating.
            Clear();

            var players = PlayerManager.main.activePlayers;

            if (Publishing.Get().build == Publishing.Build.Final)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    Add(players[i].c_dieAndRespawn.Spawn());
                }
            }
            else
            {
                float[] playerSpawnDelays = TestSettings.Get().playerSpawnDelays;
                if (playerSpawnDelays.Length == 4)
                {
                    for (int i = 0; i < players.Count; i++)
                    {
                        if (i > 0)
                        {
                            Add(new SetPositionAction(players[i].transform, UnityEngine.Vector3.one * 1000f));
                        }
                        AddWithDelay(players[i].c_dieAndRespawn.Spawn(), playerSpawnDelays[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < players.Count; i++)
                    {
                        Add(players[i].c_dieAndRespawn.Spawn());
                    }
                }
            }

            base.OnStart();
            onStartSpawning.Dispatch();
        }

        protected override void OnFinish()
        {
            onPlayersSpawned.Dispatch();
        }
    }
}
