/*
 * Holds one lazily created screen action list. Starting it makes sure exactly five scenario
 * replicas are shown, creating any that are missing. It then queues an update action before the
 * list runs.
 */
using UnityEngine;
using System.Collections.Generic;
using flatHeroes;
using lemon.flat;
public class PartyStagesScreen : lemon.ActionList
{
	lemon.ActionList m_generateMatches;
	List<ScenarioReplica> m_scenarioReplicas;
	static PartyStagesScreen ms_instance = null;

	PartyStagesScreen() : base()
	{
		m_scenarioReplicas = new List<ScenarioReplica>(16);
	}

	public static PartyStagesScreen Get()
	{
		return ms_instance;
	}

	public static void Create()
	{
		if (ms_instance == null)
		{
			ms_instance = new PartyStagesScreen();
		}
	}

	/// <summary>
	/// Grows the replica pool up to numRounds but never shrinks it. With 7 replicas and numRounds
	/// 5, indices 5 and 6 are deactivated and kept for reuse.
	/// </summary>
	void SetNumMatches(int numRounds)
	{

		for (int i = m_scenarioReplicas.Count; i < numRounds; ++i)
		{
			m_scenarioReplicas.Add(ScenarioReplica.GenerateObject(3.0f, Game.Get().GetScenarioArea()));
		}
		for (int i = 0; i < m_scenarioReplicas.Count; ++i)
		{
			m_scenarioReplicas[i].gameObject.SetActive(i < numRounds);
		}
	}

	protected override void OnStart()
	{
		SetNumMatches(5);

		Add(new UpdateAction(this));
		base.OnStart();
	}

	class UpdateAction : lemon.Action
	{
		float m_previousNextPercentage;
		float m_lastSendAlpha;

		public UpdateAction(PartyStagesScreen partyStagesScreen)
		{

		}

		protected override lemon.ActionStatus Step()
		{
			return lemon.ActionStatus.Stopped;
		}

	}
}
