/*
 * Keeps integer scores sorted from highest to lowest and capped at m_maxRecords, dropping the
 * lowest entry when an insert goes past the cap.
 */
using UnityEngine;
using System.Collections.Generic;


public class ScoreRecords
{
	List<int> m_scores;
	
	int m_maxRecords=25;
	
	public ScoreRecords()
	{
		m_scores = new List<int>();
	}
	
	public int numScores
	{
		get
		{
			return m_scores.Count;
		}
	}
	
	public void AddScore(int score)
	{
		int scoresCount = m_scores.Count;
		bool inserted = false;
		int insertIndex = 0;
		for (; insertIndex < scoresCount; insertIndex++)
		{
			// A new score goes before the first strictly lower one, so ties land after equal
			// scores: 5 into [9,5,3] gives [9,5,5,3].
			inserted = m_scores[insertIndex] < score;
			if (inserted)
				break;
		}
		m_scores.Insert(insertIndex, score);
		
		
		if (m_maxRecords != -1 && m_scores.Count > m_maxRecords)
		{
			m_scores.RemoveAt(m_scores.Count-1); //remove last element
		}
		
	}
	
	public int GetScore(int index)
	{
		return m_scores[index];
	}
}
