using UnityEngine;
using flatHeroes;

/// <summary>The test scenes of the AI area: "NeuralNetTest", a camera and the NeuralNetTest that trains its net each frame;
/// "LearnFromPlayer", the game with a LearnFromPlayer that trains the net "netPlayTest" on the human players' inputs.</summary>
public static partial class Scenes
{
	public static void RegisterAI()
	{
		Engine.RegisterScene("NeuralNetTest", BuildNeuralNetTest);
		Engine.RegisterScene("LearnFromPlayer", () => WithGame(() => Add<LearnFromPlayer>(new GameObject("LearnFromPlayer"))));
	}

	public static void BuildNeuralNetTest()
	{
		MainCamera("Main Camera");
		Add<NeuralNetTest>(new GameObject("NeuralNetTest"));
	}
}
