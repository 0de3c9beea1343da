/*
 * Holds one recorded session: a recording per player, the enemy-manager recording and the session
 * length in seconds. Player recordings live in a private list for indexed access. XmlSerializer
 * writes only public members, so that list is not saved directly. BeforeSerializeIn lets every
 * part prepare itself and copies the list into playerDataArray. AfterSerializeOut rebuilds the
 * list from that array and lets every part restore itself. The first call must come before writing
 * and the second after reading.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace flatHeroes
{
	[Serializable]
	public class ReplayDataSet
	{
       private List<ReplayablePlayerData> m_playerReplayData = new List<ReplayablePlayerData>();

       public ReplayablePlayerData[] playerDataArray;
       public ReplayableEnemyManagerData enemyManagerData;
       public float replayDuration;	
			
        public void AddPlayerData(ReplayablePlayerData playerData)
        {
            m_playerReplayData.Add(playerData);
        }

        public ReplayablePlayerData GetPlayerData(int index)
        {
            // An index at or past Count yields null instead of throwing, and ReplayManager passes
            // that null on to the player when a slot was never filled.
            if(index<m_playerReplayData.Count)
                return m_playerReplayData[index];
				
			return null;
        }

        public void SetPlayerData(int index, ReplayablePlayerData playerData)
        {
            // Out-of-range indices are ignored, so a slot must already have been reserved with
            // AddPlayerData for the write to stick.
            if(index<m_playerReplayData.Count)
                m_playerReplayData[index] = playerData;
        }

        public void SetEnemyManagerData(ReplayableEnemyManagerData enemyManagerData)
        {
            this.enemyManagerData = enemyManagerData;

        }

        public ReplayableEnemyManagerData GetEnemyManagerData()
        {
            return enemyManagerData;
        }

    public void BeforeSerializeIn()
    {
        for (int i = 0; i < m_playerReplayData.Count; ++i)
        {
            m_playerReplayData[i].BeforeSerializeIn();
        }

        enemyManagerData.BeforeSerializeIn();

        // The array is a snapshot taken after each player prepared itself; it is what the XML
        // actually holds.
        playerDataArray = m_playerReplayData.ToArray();
    }

    public void AfterSerializeOut()
    {
        // The list is rebuilt from the loaded array so GetPlayerData works on deserialized sets.
        m_playerReplayData = new List<ReplayablePlayerData>(playerDataArray);
        for (int i = 0; i < m_playerReplayData.Count; ++i)
        {
            m_playerReplayData[i].AfterSerializeOut();
        }

        if (enemyManagerData != null)
            enemyManagerData.AfterSerializeOut();
    }
}
}
