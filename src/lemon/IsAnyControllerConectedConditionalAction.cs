/*
 * Chooses between two actions by whether Rewired reports more than zero joystick controllers.
 */
using Rewired;

namespace lemon
{
    public class IsAnyControllerConectedConditionalAction : ConditionalAction
    {
        public IsAnyControllerConectedConditionalAction(Action actionA, Action actionB)
            : base(actionA, actionB)
        {

        }
        protected override bool ConditionCheck()
        {
            return(ReInput.controllers.GetControllerCount(ControllerType.Joystick) > 0);

        }
    }
}
