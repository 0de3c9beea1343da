/*
 * Receives unlock and checkpoint reports from achievements. Unlocks that arrive while unlocking is
 * not allowed are pushed on a stack. They are shown when AllowToUnlock(true) is called, newest
 * first because the stack pops in reverse order. Otherwise each unlock is shown at once through
 * the subclass's ShowUnlockMessage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
    public abstract class AchievementManager : MonoBehaviour
    {
        private Stack<Achievement> m_unlockedAchievements = new Stack<Achievement>();
        private List<Achievement> m_completionPointUpdated = new List<Achievement>();
        public static Event onAchievemntUnlocked;

        private bool m_allowToUnlock;

        public void OnCompletionChecpointReached(Achievement achievement)
        {
            // Records each achievement at most once, however many checkpoints it crosses.
            if(m_completionPointUpdated.Contains(achievement) == false)
                m_completionPointUpdated.Add(achievement);
        }

        protected void AllowToUnlock(bool allow)
        {
            m_allowToUnlock = allow;

            if (m_allowToUnlock)
            {
                while (m_unlockedAchievements.Count > 0)
                {
                    ShowUnlockMessage(m_unlockedAchievements.Pop());
                }
            }
        }

        protected abstract void ShowUnlockMessage(Achievement achievement);

        public void OnUnlock(Achievement achievement)
        {
            Debug.Log("Achievement Unlocked: " + achievement.name);

            if (m_allowToUnlock)
            {
                ShowUnlockMessage(achievement);
            }
            else
            {
                m_unlockedAchievements.Push(achievement);
            }
        }
    }
}
