/*
 * Combines showing or hiding a LemonObject with switching its GameObject on or off, or destroying
 * it.
 */
using UnityEngine;

namespace lemon
{
    /// <summary>
    /// Activation and the show action go into a parallel list, so both begin together.
    /// </summary>
    public class ActivateAndShowAction : ActionParallelList
    {
        public ActivateAndShowAction(LemonObject lemonObject)
        {
            Add(new ActivateGameObject(lemonObject.gameObject, true));
            Add(lemonObject.Show());
        }
    }

    public class ActivateAndShowInmediateAction : ActionParallelList
    {
        public ActivateAndShowInmediateAction(LemonObject lemonObject)
        {
            Add(new ActivateGameObject(lemonObject.gameObject, true));
            Add(lemonObject.ShowInmediate());
        }
    }

    /// <summary>
    /// A list runs its entries in order, so deactivation happens only after the hide action has
    /// completed.
    /// </summary>
    public class HideAndDeactivateAction : ActionList
    {
        public HideAndDeactivateAction(LemonObject lemonObject)
        {
            Add(lemonObject.Hide());
            Add(new ActivateGameObject(lemonObject.gameObject, false));
        }
    }

    /// <summary>
    /// Destruction waits until the hide action has completed, because the list runs in order.
    /// </summary>
    public class HideAndDestroyAction : ActionList
    {
        public HideAndDestroyAction(LemonObject lemonObject)
        {
            Add(lemonObject.Hide());
            Add(new DestroyGameObject(lemonObject.gameObject));
        }
    }
}
