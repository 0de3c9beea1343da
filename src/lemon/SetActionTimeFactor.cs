/*
 * Sets another action's timeFactor to the stored value when this action runs, and ends in that
 * same step. The change stays in place after it ends.
 */
namespace lemon
{
    public class SetActionTimeFactor : SetActionPropety
    {
        public float actionTimeFactor;

        public SetActionTimeFactor(Action action, float timeFactor)
            : base(action)
        {
            actionTimeFactor = timeFactor;
        }

        protected override ActionStatus Step()
        {
            m_action.timeFactor = actionTimeFactor;
            return ActionStatus.Stopped;
        }
    }
}
