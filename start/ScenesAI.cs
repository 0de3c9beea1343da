using UnityEngine;

/// <summary>The test scene of the AI area: "NeuralNetTest", a camera and the NeuralNetTest that trains its net each frame.</summary>
public static partial class Scenes
{
	public static void RegisterAI()
	{
		Engine.RegisterScene("NeuralNetTest", BuildNeuralNetTest);
	}

	public static void BuildNeuralNetTest()
	{
		MainCamera("Main Camera");
		Add<NeuralNetTest>(new GameObject("NeuralNetTest"));
	}
}
