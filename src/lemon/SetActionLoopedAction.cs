/*
 * Switches looping on or off for an ActionList when this action runs, then ends in that same step.
 * The flag is applied at run time, not at construction.
 */
using System;

namespace lemon
{
    public class SetActionLoopedAction : Action
    {
        public ActionList target;
        public bool looped;

        public SetActionLoopedAction(ActionList target, bool looped)
        {
            this.target = target;
            this.looped = looped;
        }

        protected override ActionStatus Step()
        {
            target.SetLooped(looped);
            return ActionStatus.Stopped;
        }
    }
}
