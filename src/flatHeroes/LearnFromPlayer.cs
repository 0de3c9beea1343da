/*
 * Trains a network to imitate human players. Every frame, for each living non-AI player, it turns
 * the player's state into six inputs and the player's jump and movement input into three targets,
 * then runs one backpropagation step. The network is loaded in Start and saved in OnDestroy under
 * one key, but is saved only while learnFromHumans is set.
 */
using UnityEngine;

namespace flatHeroes
{
	public class LearnFromPlayer : MonoBehaviour
    {
        NeuralNet neuralNet;
        public bool learnFromHumans = true;
        // Use this for initialization
        void Start () {
            neuralNet = SaveLoadNeuralNet.LoadNet("netPlayTest");

            if (neuralNet == null)
            {
                // Six inputs match GetInputFrom's array, and three outputs match the targets built
                // in LearnFrom.
                int[] topology = { 6, 10, 8,8,5, 3};
                neuralNet = new NeuralNet(topology);
            }
            
            // Only controllers present when Start runs are registered, and AI-brain controllers
            // are skipped.
            foreach (var p in GameObject.FindObjectsOfType<PlayerStats>())
            {
                if (p.c_playerController.type != lemon.MenuInput.ControllerType.AIBrain)
                {
                    p.c_playerController.RegisterInput(this);
                }
            }
        }
	
        // Update is called once per frame
        void Update () {
            if (learnFromHumans && Time.deltaTime > 0.0001f/*skip frames with a lag spike, do not train the AI with them*/){
                foreach (PlayerStats p in GameObject.FindObjectsOfType<PlayerStats>())
                {
                    if (p.c_playerController.type != lemon.MenuInput.ControllerType.AIBrain && p.IsAlive())
                    {
                        LearnFrom(p);
                    }
                }
            }
        }

        void LearnFrom(PlayerStats playerStats)
        { 
            {
                PlayerController playerController = playerStats.c_playerController;

                float[] input = GetInputFrom(playerStats);

                float[] output = new float[3];
                // Target order is jump, movement x, movement y, and it must stay fixed to match
                // the three output neurons.
                output[0] = lemon.Utils.BoolToSign(playerController.GetJump(this));
                output[1] = playerController.GetMovement(this).x;
                output[2] = playerController.GetMovement(this).y;

                // FeedForward must come right before BackPropagation, which reads the outputs it
                // set.
                neuralNet.FeedForward(input);
                neuralNet.BackPropagation(output);

                string inputString = "input: ";
                for (int j = 0; j < input.Length; j++)
                {
                    inputString += input[j] + ", ";
                }
                Debug.Log(inputString);
                Debug.Log("recent avg error " + neuralNet.recentAverageError);
            }
        }

        void OnDestroy()
        {
            if (learnFromHumans)
            {
                SaveLoadNeuralNet.SaveNet(neuralNet,"netPlayTest");
            }
        }

        static public float[] GetInputFrom(PlayerStats playerStats)
        {
            PlayerStats target = GetClosestEnemy(playerStats);

            float[] input = new float[6];

            // With no other PlayerStats in the scene the all-zero array is returned, so training
            // still runs on zero inputs.
            if (target == null)
            {
                Debug.LogError("NO ENEMY");
                return input;
            }

            Vector3 toTarget = (target.transform.position - playerStats.transform.position);
            toTarget.Normalize();

            Vector3 velocity = playerStats.GetComponent<Rigidbody>().velocity;
            // Velocity is scaled so ±5 units per second maps to ±1 and then clamped, e.g. 7.5
            // gives 1.5, clamped to 1; positions are divided by the scenario width and clamped the
            // same way.
            input[0] = Mathf.Clamp(velocity.x / 5f, -1f, 1f);
            input[1] = Mathf.Clamp(velocity.y / 5f, -1f, 1f);
            input[2] = Mathf.Clamp(playerStats.c_playerMovement.GetDashProgress(), -1f, 1f);
            input[3] = Mathf.Clamp(playerStats.c_playerMovement.collidingTimer, -1f, 1f);
            input[4] = Mathf.Clamp(playerStats.transform.position.x / Game.Get().GetScenarioArea().GetWidth(), -1f, 1f);
            input[5] = Mathf.Clamp(playerStats.transform.position.y / Game.Get().GetScenarioArea().GetWidth(), -1f, 1f);

            return input;
        }

        static PlayerStats GetClosestEnemy(PlayerStats playerFrom)
        {
            float distEnemy = float.PositiveInfinity;
            PlayerStats closestEnemy = null;
            // Every other PlayerStats counts, including AI-controlled or dead ones; comparing
            // squared distances picks the same winner without a square root.
            foreach (var p in GameObject.FindObjectsOfType<PlayerStats>())
            {
                if (p == playerFrom)
                {
                    continue;
                }

                float dist = (p.transform.position - playerFrom.transform.position).sqrMagnitude;
                if (dist < distEnemy)
                {
                    closestEnemy = p;
                    distEnemy = dist;
                }
            }

            return closestEnemy;
        }
    }
}
