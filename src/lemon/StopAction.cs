namespace lemon
{
    /// <summary>
    /// Stops the other action and return as ended
    /// </summary>
    public class StopAction : Action
    {
        public Action action;

        public StopAction(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// Completes instantly, so in a list the next step starts in the same update as the stop.
        /// </summary>
        protected override ActionStatus Step()
        {
            action.Stop();
            return ActionStatus.Stopped;
        }
    }
}
