using System.Collections.Generic;
using UnityEngine;
using flatHeroes;

/// <summary>
/// Party and modifiers in the screen's words: the party stages screen's stages, the modifier pick-up where it
/// shows and the modifier running.
/// </summary>
public static partial class Scenes
{
	/// <summary>"Party stages: N" (the active replicas but the scenario's own), "[pick-up]" and "Modifier: NAME",
	/// as (screen y, screen x, text).</summary>
	public static List<(float y, float x, string text)> PartyWidgets(Camera camera)
	{
		List<(float, float, string)> shown = new List<(float, float, string)>();
		Game game = Game.Get();
		if (game == null || !game) return shown;
		if (PartyStagesScreen.Get() != null)
		{
			int stages = 0;
			foreach (ScenarioReplica r in Object.FindObjectsOfType<ScenarioReplica>())
				if (r.gameObject.activeInHierarchy && r != game.GetScenarioArea().replica) stages++;
			shown.Add((float.MaxValue, 1f, "Party stages: " + stages));
		}
		PickUp pickUp = game.GetPickUp();
		if (pickUp != null && pickUp && pickUp.enabled && pickUp.mode == PickUp.Mode.Modifier && pickUp.status == PickUp.Status.Active)
			Widget(shown, camera, pickUp.c_twoSidedMeshControl, "[pick-up]");
		ModifierManager modifiers = ModifierManager.Get();
		if (modifiers != null && modifiers && modifiers.currentModifier != null)
			shown.Add((float.MaxValue, 2f, "Modifier: " + modifiers.currentModifier.GetType().Name.Substring("Modifier".Length)));
		return shown;
	}
}
