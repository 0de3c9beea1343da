/*
 * Implements a fully connected feed-forward network with one bias neuron per layer, tanh
 * activation and backpropagation with momentum. Weights and their last steps are stored on the
 * sending neuron and point into the next layer. Callers run FeedForward with an input vector and
 * then either read outputs with GetResults or train with BackPropagation. BackPropagation relies
 * on the outputs left by the immediately preceding FeedForward.
 */
using UnityEngine;



[System.Serializable]
public class NeuralNet{
    /// <summary>
    /// Weight given to the old running error: each BackPropagation computes (old * 100 + error) /
    /// 101, e.g. old 0.5 and error 0 gives about 0.495.
    /// </summary>
    static float m_recentAverageSmoothignFactor = 100f;

    public NeuralLayer[] layers;
    float m_error;
    float m_recentAverageError;

    public NeuralNet()
    {
        layers = null;
    }
    //Constructor
    public NeuralNet(int[] topology) {
        layers = new NeuralLayer[topology.Length];

        for (int layerIndex = 0; layerIndex < layers.Length; layerIndex++)
        {
            int numOutputs = 0;
            if (layerIndex != (layers.Length - 1))
            {
                numOutputs = topology[layerIndex + 1];
            }

            layers[layerIndex] = new NeuralLayer(topology[layerIndex], numOutputs);
        }
    }

    [System.Serializable]
    public class NeuronConnection {
        public float weight;
        public float deltaWeight;

        public NeuronConnection()
        {
            weight = Random.Range(-1f, 1f);
            deltaWeight = 0f;
        }
    }

    [System.Serializable]
    public class Neuron {
        static float numE = 2.71828f;
        static float learningRateETA = 0.2f;
        static float alpha = 0.5f;

        public float m_gradient;
        public float outputValue;
        public NeuronConnection[] outputWeights;
        /// <summary>
        /// Position of this neuron in its layer; the previous layer's neurons keep the weight
        /// leading here at outputWeights[m_myIndex], so it must match the array index.
        /// </summary>
        public int m_myIndex = -1;

        public Neuron()
        {
            m_myIndex = -1;
            outputWeights = null;
        }

        public Neuron(int myIndex, int numOutputs){
            m_myIndex = myIndex;
            outputWeights = new NeuronConnection[numOutputs];
            for (int numOutputIndex = 0; numOutputIndex < outputWeights.Length; numOutputIndex++)
            {
                outputWeights[numOutputIndex] =  new NeuronConnection();
            }
        }

        public void FeedForward(Neuron[] previousLayerNeurons)
        {
            float sum = 0f;

            for (int neuronIndex = 0; neuronIndex < previousLayerNeurons.Length; neuronIndex++)
            {
                // Includes the previous layer's bias neuron, whose fixed output of -1 times its
                // weight acts as this neuron's threshold.
                sum += previousLayerNeurons[neuronIndex].outputValue * previousLayerNeurons[neuronIndex].outputWeights[m_myIndex].weight;
            }

            outputValue  = TransferFunction(sum);
        }

        /// <summary>
        /// Hyperbolic tangent written with exponentials, output in -1 to 1; the exponent is kept
        /// non-positive so large sums saturate at -1 or 1.
        /// </summary>
        static float TransferFunction(float sum) {
            float e = Mathf.Pow(numE, -2f * Mathf.Abs(sum));
            return Mathf.Sign(sum) * (1f - e) / (1f + e);
        }

        /// <summary>
        /// Takes the neuron's output, not its input sum: for tanh the slope is 1 - y², e.g. an
        /// output of 0.5 gives 0.75.
        /// </summary>
        static float TransferFunctionDerivative(float sum)
        {
            return 1f - (sum*sum);
        }

        private float CalculateDOW(Neuron[] nextLayerNeurons)
        {
            float sumDOW = 0f;
            // Stops before the next layer's last neuron, the bias, which has no incoming
            // connection and so takes no share of the error.
            for (int n = 0; n < nextLayerNeurons.Length - 1; n++)
            {
                sumDOW += outputWeights[n].weight * nextLayerNeurons[n].m_gradient;
            }

            return sumDOW;
        }

        public void CalculateOutputGradients(float targetValue)
        {
            float delta = targetValue - outputValue;
            m_gradient = delta * TransferFunctionDerivative(outputValue);
        }

        public void CalculateHiddenGradients(Neuron[] nextLayerNeurons)
        {
            float dow = CalculateDOW(nextLayerNeurons);
            m_gradient = dow * TransferFunctionDerivative(outputValue);
        }

        public void UpdateWeights(Neuron[] previousLayerNeurons)
        {
            for (int n = 0; n < previousLayerNeurons.Length; n++)
            {
                Neuron p_Neuron = previousLayerNeurons[n];
                float oldDeltaWeight = p_Neuron.outputWeights[m_myIndex].deltaWeight;

                // Gradient step plus momentum: with output 1, gradient 0.1 and previous step 0.02,
                // the new step is 0.2*1*0.1 + 0.5*0.02 = 0.03, added to the weight.
                float newDeltaWeight = learningRateETA * p_Neuron.outputValue * m_gradient + alpha * oldDeltaWeight;

                p_Neuron.outputWeights[m_myIndex].deltaWeight = newDeltaWeight;
                p_Neuron.outputWeights[m_myIndex].weight += newDeltaWeight;
            }
        }
    }

    [System.Serializable]
    public class NeuralLayer {
        public Neuron[] neurons;

        public NeuralLayer()
        {
            neurons = null;
        }

        public NeuralLayer(int numInputs, int numOutputs) {
            //numInputs + 1 is for bias neuron
            neurons = new Neuron[numInputs + 1];



            for (int i = 0; i < neurons.Length; i++)
            {
                neurons[i] = new Neuron(i, numOutputs);
            }

            // The last neuron is the bias; the layer FeedForward loop skips it, so this -1 is
            // never overwritten there.
            neurons[neurons.Length - 1].outputValue = -1;
        }

        public void FeedForward(NeuralLayer previousLayer)
        {
            for (int n = 0; n < neurons.Length - 1; n++)
            {
                neurons[n].FeedForward(previousLayer.neurons);
            }
        }

        public void UpdateWeights(NeuralLayer previousLayer)
        {
            for (int n = 0; n < neurons.Length - 1; n++)
            {
                neurons[n].UpdateWeights(previousLayer.neurons);
            }
        }

        public void CalculateHiddenGradients(NeuralLayer nextLayer)
        {
            // Also visits the bias neuron; its gradient is never read, since CalculateDOW and
            // UpdateWeights both stop before the last neuron.
            for (int n = 0; n < neurons.Length; n++)
            {
                neurons[n].CalculateHiddenGradients(nextLayer.neurons);
            }
        }
    }
    #region methods

    public float recentAverageError{
        get{ return m_recentAverageError; }
    }

    public void FeedForward(float[] input)
    {
        // A size mismatch is only logged; execution continues and copies every input element into
        // the neurons in order.
        if (input.Length != layers[0].neurons.Length - 1)
        {
            Debug.Log("BAAD");
        }

		for (int i = 0; i < input.Length; i++)
        {
			layers[0].neurons[i].outputValue = input[i];
		}

		for (int layerIndex = 1; layerIndex < layers.Length; layerIndex++)
        {
			layers[layerIndex].FeedForward(layers[layerIndex-1]);
		}
    }

	public void BackPropagation(float[] targetValues)
    {
        NeuralLayer OutputLayer = layers[(layers.Length-1)];

        m_error = 0f;

        for (int n = 0; n < OutputLayer.neurons.Length - 1; n++)
        {
            float delta = targetValues[n] - OutputLayer.neurons[n].outputValue;
            m_error += delta * delta;
        }
        m_error /= OutputLayer.neurons.Length;
        // The summed squared difference is divided by the output layer's neuron count, bias
        // included, then square-rooted; a single output with difference 0.4 gives sqrt(0.16 / 2) ≈
        // 0.28.
        m_error = Mathf.Sqrt(m_error);

        m_recentAverageError = (m_recentAverageError * m_recentAverageSmoothignFactor + m_error) / (m_recentAverageSmoothignFactor + 1);

        for (int n = 0; n < OutputLayer.neurons.Length - 1; n++)
        {
            OutputLayer.neurons[n].CalculateOutputGradients(targetValues[n]);
        }

        // Runs from the last hidden layer back to layer 1, because each layer needs the next
        // layer's gradients; the input layer has none.
        for (int l = layers.Length - 2; l > 0; l--)
        {
            layers[l].CalculateHiddenGradients(layers[l+1]);
        }

        // Weights change only after every gradient exists, so all gradients use the same weights
        // the forward pass used.
        for (int l = layers.Length - 1; l > 0; l--)
        {
            layers[l].UpdateWeights(layers[l - 1]);
        }
    }

    public void GetResults(out System.Collections.Generic.List<float> results)
    {
        results = new System.Collections.Generic.List<float>();

        NeuralLayer outputLayer = layers[(layers.Length - 1)];

        // Leaves out the output layer's bias neuron, so the list has as many entries as the last
        // topology entry.
        for (int n = 0; n < outputLayer.neurons.Length - 1; n++)
        {
            results.Add(outputLayer.neurons[n].outputValue);
        }
    }
    #endregion
}
