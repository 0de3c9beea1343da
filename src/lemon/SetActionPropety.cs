/*
 * Base for actions that change a setting on another action held in m_action. SetAction replaces
 * that target.
 */
namespace lemon
{
    public abstract class SetActionPropety : Action
    {
        protected Action m_action;

        public SetActionPropety(Action action)
        {
            m_action = action;
        }

        public void SetAction(Action action)
        {
            m_action = action;
        }
    }
}
