using UnityEngine;

/// <summary>The prefabs that the coop, challenge, trial and party jobs load by path (Resources), as placeholders.</summary>
public static partial class Scenes
{
	public static void RegisterCoop()
	{
		foreach (string path in new[] { "spring", "brush" }) Resources.Register(path, Drawn(Engine.CreateAsset(path)));
	}
}
