using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
    /// <summary>
    /// Holds every hero (allPlayers, by player index) and the ones taking part (activePlayers,
    /// kept in player index order). Players are created from GamePrefabs' player prefab in Init.
    /// </summary>
    public class PlayerManager : MonoBehaviour
    {
        public const int numPlayers = 4;

        public static PlayerManager main = null;

        public static lemon.Event onPlayersControllersChanged = new lemon.Event();

        public GameManagersSet gameManagersSet;

        public PlayerStats[] allPlayers = new PlayerStats[0];
        public List<PlayerStats> activePlayers = new List<PlayerStats>(numPlayers);
        public List<PlayerStats> inactivePlayers = new List<PlayerStats>(numPlayers);

        public int colorPaletteIndexOffset;

        public int numPlayers2
        {
            get { return numPlayers; }
        }

        public int numActivePlayers
        {
            get { return activePlayers.Count; }
        }

        static public PlayerManager GenerateGameObject(GameManagersSet gameManagersSet)
        {
            GameObject playerManagerHolder = new GameObject("PlayerManager");
            PlayerManager playerManager = playerManagerHolder.AddComponent<PlayerManager>();
            playerManager.Init(gameManagersSet);
            return playerManager;
        }

        void Awake()
        {
            if (main == null) main = this;
        }

        public void Init(GameManagersSet gameManagersSet)
        {
            this.gameManagersSet = gameManagersSet;
            allPlayers = new PlayerStats[numPlayers];
            for (int i = 0; i < numPlayers; i++)
            {
                PlayerStats player = Object.Instantiate(GamePrefabs.Get().playerPrefab);
                player.name = "Player " + i;
                allPlayers[i] = player;
                player.Init(i, this);
            }
            ActivateAllPlayers();
        }

        public void LateInit()
        {
            for (int i = 0; i < allPlayers.Length; i++)
                allPlayers[i].LateInit();
        }

        public PlayerStats[] GetAllPlayers()
        {
            return allPlayers;
        }

        public int GetNumPlayer()
        {
            return allPlayers.Length;
        }

        public PlayerStats GetPlayer(int index)
        {
            return allPlayers[index];
        }

        public bool IsPlayerActive(int index)
        {
            return activePlayers.Contains(allPlayers[index]);
        }

        public void ActivatePlayer(int index)
        {
            allPlayers[index].gameObject.SetActive(true);
            if (!IsPlayerActive(index))
                activePlayers.Add(allPlayers[index]);
            UpdatePlayerLists();
        }

        public void DeactivatePlayer(int index)
        {
            activePlayers.Remove(allPlayers[index]);
            allPlayers[index].gameObject.SetActive(false);
            UpdatePlayerLists();
        }

        public void ActivateAllPlayers()
        {
            for (int i = 0; i < allPlayers.Length; i++)
                ActivatePlayer(i);
        }

        /// <summary>
        /// Activates the inactive player with the lowest index; does nothing when all are active.
        /// </summary>
        public void AddActivePlayer()
        {
            for (int i = 0; i < allPlayers.Length; i++)
            {
                if (!IsPlayerActive(i))
                {
                    ActivatePlayer(i);
                    return;
                }
            }
        }

        /// <summary>
        /// The first num players become active and the rest inactive.
        /// </summary>
        public void SetNumActivePlayers(int num)
        {
            for (int i = 0; i < allPlayers.Length; i++)
            {
                if (i < num) ActivatePlayer(i);
                else DeactivatePlayer(i);
            }
        }

        private void UpdatePlayerLists()
        {
            activePlayers.Sort((a, b) => a.GetPlayerIndex().CompareTo(b.GetPlayerIndex()));
            inactivePlayers.Clear();
            for (int i = 0; i < allPlayers.Length; i++)
            {
                if (!activePlayers.Contains(allPlayers[i]))
                    inactivePlayers.Add(allPlayers[i]);
            }
        }

        public List<PlayerStats> GenerateActivePlayersList()
        {
            return new List<PlayerStats>(activePlayers);
        }

        public void GetOtherPlayers(ref List<PlayerStats> otherPlayers, PlayerStats player)
        {
            otherPlayers.Clear();
            for (int i = 0; i < activePlayers.Count; i++)
            {
                if (activePlayers[i] != player)
                    otherPlayers.Add(activePlayers[i]);
            }
        }

        /// <summary>
        /// Side and direction count as lemon.Direction does (North, West, South, East); player 0
        /// sits North, 1 South, 2 East and 3 West, as ScenarioBehaviour.GetPlayerDirection says.
        /// </summary>
        public static int GetPlayerBySide(int side)
        {
            switch (((side % 4) + 4) % 4)
            {
            case 0:
                return 0;
            case 1:
                return 3;
            case 2:
                return 1;
            default:
                return 2;
            }
        }

        public static int GetPlayerByDirection(Direction direction)
        {
            return GetPlayerBySide((int)direction);
        }

        /// <summary>
        /// -1 when the player on that direction is not playing.
        /// </summary>
        public int GetActivePlayerByDirection(Direction direction)
        {
            int index = GetPlayerByDirection(direction);
            return IsPlayerActive(index) ? index : -1;
        }

        public InterfaceManager.IconSet ActivePlayersMostCommonControllerType()
        {
            int[] count = new int[(int)InterfaceManager.IconSet.None + 1];
            for (int i = 0; i < activePlayers.Count; i++)
            {
                MenuInput.ControllerType type = activePlayers[i].c_playerController.type;
                if (type == MenuInput.ControllerType.GamePad || type == MenuInput.ControllerType.MouseKeyboard)
                    count[(int)activePlayers[i].c_playerController.GetIconSet()]++;
            }
            int best = -1;
            for (int i = 0; i < count.Length; i++)
            {
                if (count[i] > 0 && (best == -1 || count[i] > count[best]))
                    best = i;
            }
            return best == -1 ? InterfaceManager.Get().iconSet : (InterfaceManager.IconSet)best;
        }

        public bool AnyActivePlayerUsingGamepad()
        {
            for (int i = 0; i < activePlayers.Count; i++)
            {
                if (activePlayers[i].c_playerController.type == MenuInput.ControllerType.GamePad)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Makes the given player the awesome one and takes it from every other; -1 leaves nobody
        /// awesome.
        /// </summary>
        public void SetAwesomePlayer(int index)
        {
            for (int i = 0; i < allPlayers.Length; i++)
            {
                if (i == index)
                    allPlayers[i].YouAreAwesomeNow();
                else if (allPlayers[i].AreYouAwesome())
                    allPlayers[i].YouSucker();
            }
        }

        /// <summary>
        /// A hero killed by another counts a kill for the killer and moves the winner marks; a
        /// hero hit by the scenario or an enemy is its own killer.
        /// </summary>
        public void OnPlayerDeath(PlayerStats killer, PlayerStats victim, PlayerStats.KillCause cause)
        {
            victim.AddDeath(killer);
            if (killer != null && killer != victim && cause != PlayerStats.KillCause.DangerPlatform)
            {
                killer.AddKill(victim, cause);
                if (GameMode.current != null)
                    GameMode.current.UpdateSquareMark(killer);
            }
        }

        public void OnPaletteChange()
        {
            for (int i = 0; i < allPlayers.Length; i++)
                allPlayers[i].OnPaletteChange();
        }

        public void ApplyPalette(Palette palette)
        {
            for (int i = 0; i < allPlayers.Length; i++)
                allPlayers[i].ApplyPalette(palette, colorPaletteIndexOffset);
        }

        public Action FreezeAllPlayers(float time)
        {
            return new FreezePlayersByTime(time);
        }

        /// <summary>
        /// Puts every hero's chunks at the top of the hierarchy, so they stay where they are when
        /// the hero or the scenario moves.
        /// </summary>
        public void PlacePlayerChunksOnTop()
        {
            for (int i = 0; i < allPlayers.Length; i++)
                allPlayers[i].c_dieAndRespawn.SetChunksParent(null);
        }

        private Transform GetScenarioTransform()
        {
            if (gameManagersSet != null && gameManagersSet.scenarioArea != null)
                return gameManagersSet.scenarioArea.transform;
            return ScenarioArea.main.transform;
        }

        /// <summary>
        /// Places the heroes' chunks under the scenario area before a match, so they move and
        /// turn with it.
        /// </summary>
        public class PlacePlayerChunksBeforeGameAction : Action
        {
            protected override ActionStatus Step()
            {
                PlayerManager playerManager = PlayerManager.main;
                Transform scenario = playerManager.GetScenarioTransform();
                for (int i = 0; i < playerManager.allPlayers.Length; i++)
                    playerManager.allPlayers[i].c_dieAndRespawn.SetChunksParent(scenario);
                return ActionStatus.Stopped;
            }
        }

        /// <summary>
        /// Kills every active hero that is still alive, whatever its shield.
        /// </summary>
        public class KillActivePlayers : Action
        {
            public KillActivePlayers(PlayerManager playerManager) { m_playerManager = playerManager; }
            protected override ActionStatus Step()
            {
                List<PlayerStats> activePlayers = m_playerManager.GenerateActivePlayersList();
                for (int i = 0; i < activePlayers.Count; i++)
                {
                    if (activePlayers[i].IsAlive())
                        activePlayers[i].c_dieAndRespawn.Die(activePlayers[i], PlayerStats.KillCause.DangerPlatform);
                }
                return ActionStatus.Stopped;
            }
            private PlayerManager m_playerManager;
        }
    }
}
