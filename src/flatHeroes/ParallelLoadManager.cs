/*
 * Tracks which of a fixed set of load steps have finished and reports the fraction done. Create
 * must run before Get returns a non-null instance, and each call to Create replaces it with a
 * fresh all-false table.
 */
using UnityEngine;

namespace flatHeroes
{
    public class ParallelLoadManager
    {
        private static ParallelLoadManager ms_instance;

        private bool[] m_stuffLoaded;

        public enum ItemsToLoad
        {
            Game = 0,
            ScoreScreen,
            UnlockManger,
            CoopClearScreen,
            Count
        };
        
        public void SetLoaded(ItemsToLoad item)
        {
            m_stuffLoaded[(int)item] = true;
            Debug.Log("Loaded " + PercentageLoaded()*100 + "%");
        }
        
        public float PercentageLoaded()
        {
            float loadedstuff = 0.0f;
            
            for (int i = 0; i < (int)ItemsToLoad.Count; i++)
                loadedstuff += m_stuffLoaded[i] ? 1 : 0;
            
            // Divides the finished items by ItemsToLoad.Count, so two of four gives 0.5, logged as
            // 50%; marking an item twice does not count it twice.
            return loadedstuff / (float)ItemsToLoad.Count;
        }

        public static ParallelLoadManager Get()
        {
            return ms_instance;
        }
        
        public static void Create()
        {
            ms_instance = new ParallelLoadManager();
        }
        
        private ParallelLoadManager()
        {
            m_stuffLoaded = new bool[(int)ItemsToLoad.Count];
            
            for (int i = 0; i < (int)ItemsToLoad.Count; i++)
                m_stuffLoaded[i] = false;
        }
    }
}
