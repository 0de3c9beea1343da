using UnityEngine;

namespace lemon
{
    /// <summary>
    /// Executes actionA if actionToCheck is active. Otherwise executes action B
    /// </summary>
    public class IsActionActiveConditional : ConditionalAction
    {
        private Action m_actionToCheck;

        public IsActionActiveConditional(Action actionToCheck, Action actionA, Action actionB)
           :base (actionA, actionB)
        {
            m_actionToCheck = actionToCheck;
        }

        /// <summary>
        /// Evaluated when the conditional runs, not when it is built.
        /// </summary>
        protected override bool ConditionCheck()
        {
            return m_actionToCheck.isActive;
        }

    }

}
