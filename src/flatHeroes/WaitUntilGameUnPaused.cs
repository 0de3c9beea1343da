/*
 * Action that reports Started while the game is paused and finishes on the first unpaused step.
 */
using lemon;
using UnityEngine;


namespace flatHeroes
{
    public class WaitUntilGameUnPaused : Action
    {
        protected override ActionStatus Step()
        {
            return PauseManager.Get().isPaused ? ActionStatus.Started : ActionStatus.Stopped;
        }
    }
}
