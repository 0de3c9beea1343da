/*
 * Chooses between two actions based on target.DoesItHavePow(), handing actionA and actionB to the
 * base conditional action unchanged.
 */
using UnityEngine;

namespace flatHeroes
{
    public class DoesPlayerHasPowConditionalAction : lemon.ConditionalAction
    {
        public PlayerStats target;

        public DoesPlayerHasPowConditionalAction(PlayerStats target, lemon.Action actionA, lemon.Action actionB)
            : base(actionA, actionB)
        {
            this.target = target;
        }

        protected override bool ConditionCheck()
        {
            return target.DoesItHavePow();
        }
    }
}
