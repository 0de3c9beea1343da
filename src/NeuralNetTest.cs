/*
 * Trains a small network online from one random labelled sample per frame, and keeps it between
 * runs by loading it in Start and saving it in OnDestroy under the same key.
 */
using UnityEngine;

public class NeuralNetTest : MonoBehaviour {

    int iterations;

    NeuralNet neuralNet;
    void Start () {
        neuralNet = SaveLoadNeuralNet.LoadNet("netCUAC");

        // A new 2-4-4-1 network is built only when nothing could be loaded, so a saved network
        // keeps its training.
        if (neuralNet == null)
        {
            int[] topology = {2, 4, 4, 1};
            neuralNet = new NeuralNet(topology);
        }
    }

    void OnDestroy()
    {
        SaveLoadNeuralNet.SaveNet(neuralNet,"netCUAC");
    }
	
	void Update () {
        iterations++;

        float[] input = new float[2];
        float[] output = new float[1];

        // The integer overload of Random.Range excludes its upper bound, so one of the six cases 0
        // to 5 is picked; every target lies within the -1 to 1 range the tanh output can reach.
        switch (Random.Range(0, 6))
        {
            case 0:
                input[0] = 0f;
                input[1] = 0f;
                output[0] = 0f;
                break;
            case 1:
                input[0] = 0f;
                input[1] = 1f;
                output[0] = 1f;
                break;
            case 2:
                input[0] = 1f;
                input[1] = 0f;
                output[0] = 1f;
                break;
            case 3:
                input[0] = 1f;
                input[1] = 1f;
                output[0] = -1f;
                break;
            case 4:
                input[0] = -1f;
                input[1] = -1f;
                output[0] = 0.5f;
                break;
            case 5:
                input[0] = -1f;
                input[1] = 1f;
                output[0] = 0.15f;
                break;
        }

        string inputString = string.Empty;
        for (int i = 0; i < input.Length; i++)
        {
            inputString += input[i] + ", ";
        }
        Debug.Log("input " + inputString);

        string outputValue = string.Empty;
        for (int i = 0; i < output.Length; i++)
        {
            outputValue += output[i] + ", ";
        }
        Debug.Log("target " + outputValue);

        neuralNet.FeedForward(input);

        System.Collections.Generic.List<float> results;
        neuralNet.GetResults(out results);

        outputValue = string.Empty;
        for (int i = 0; i < results.Count; i++)
        {
            outputValue += results[i];
        }
        Debug.Log("output " + outputValue);

        // Trains on this frame's sample and relies on the FeedForward call above having set the
        // outputs.
        neuralNet.BackPropagation(output);
        Debug.Log("recent avg error " + neuralNet.recentAverageError);
	}
}
