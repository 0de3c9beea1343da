using System.Collections.Generic;
using UnityEngine;
using lemon.flat.ui;
using flatHeroes;

/// <summary>
/// Options and palettes: the options' toggles and volume squares and the current palette in the screen's words,
/// and the scene of the palette tool ReadColorsFromFile.
/// </summary>
public static partial class Scenes
{
	public static void RegisterOptions()
	{
		Engine.RegisterScene("ReadColorsFromFile", BuildReadColorsFromFile);
	}

	public static void BuildReadColorsFromFile()
	{
		MainCamera("Main Camera");
		Add<lemon.ShaderUtils>(new GameObject("Lemon"));
		Add<ReadColorsFromFile>(new GameObject("ReadColorsFromFile"));
	}

	/// <summary>The palette in use (topmost), the shown toggles as [on]/[off] and volume squares as [value], as
	/// (screen y, screen x, text).</summary>
	public static List<(float y, float x, string text)> Widgets(Camera camera)
	{
		List<(float, float, string)> shown = new List<(float, float, string)>();
		StyleManager style = StyleManager.Get();
		if (style != null && style) shown.Add((float.MaxValue, 0f, "Palette: " + StyleManager.currentPalette.name));
		foreach (Toggle t in Object.FindObjectsOfType<Toggle>())
			Widget(shown, camera, t, t.status == Toggle.Status.On ? "[on]" : "[off]");
		foreach (ProgressionSquares p in Object.FindObjectsOfType<ProgressionSquares>())
			Widget(shown, camera, p, "[" + p.value + "]");
		return shown;
	}

	static void Widget(List<(float, float, string)> shown, Camera camera, Component c, string text)
	{
		if (camera == null || !c.gameObject.activeInHierarchy) return;
		Vector3 p = camera.WorldToScreenPoint(c.transform.position);
		if (p.z > 0f && p.x >= 0f && p.x <= Screen.width && p.y >= 0f && p.y <= Screen.height) shown.Add((p.y, p.x, text));
	}
}
