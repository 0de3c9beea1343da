/*
 * Acts as a pooled capsule hazard that hits any live player that enters it, unless its owner
 * forgives that player. On a hit, it also flings the player's debris chunks sideways. The owner is
 * set by SetOwner and is told when the trigger is removed. Removal is scheduled through one of two
 * delayed-action builders, and Remove expects one of them to have run.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class KillPlayerCapsuleTrigger : Enemy
    {
        private KillPlayerCapsuleInterface m_owner;

        public CapsuleCollider c_capsuleCollider;

        public bool shouldKill = true;

        /// <summary>
        /// Holds the single scheduled removal; Remove stops it and clears it.
        /// </summary>
        private Action m_removeDelayedAction;

        public void SetOwner(KillPlayerCapsuleInterface owner)
        {
            m_owner = owner;
        }

        public Action RemoveDelayedAction(float delay)
        {
            // A second schedule only logs an error and then replaces the first one.
            if (m_removeDelayedAction != null)
            {
                Debug.LogError("KillPlayerCapsuleTrigger : NOOOO");
            }

            m_removeDelayedAction = new DelayedAction(RemoveAction(), delay);
            return m_removeDelayedAction;
        }

        public Action ScaleDownAndRemoveDelayedAction(float delay, float scaleDownTime, CapsuleColliderHeightInterpolation.ScalePivot scalePivot)
        {
            if (m_removeDelayedAction != null)
            {
                Debug.LogError("KillPlayerCapsuleTrigger : NOOOO");
            }

            ActionList actionList = new ActionList();

            CapsuleColliderHeightInterpolation interpolation = new CapsuleColliderHeightInterpolation(c_capsuleCollider, 0.01f, scaleDownTime, Ease.Linear);
            interpolation.scalePivot = scalePivot;

            actionList.Add(interpolation);
            actionList.Add(RemoveAction());

            // Starts the shrink early so that removal lands at delay. For example, delay 2 and
            // scaleDownTime 0.5 wait 1.5, shrink the collider height to 0.01 over 0.5, then
            // remove.
            m_removeDelayedAction = new DelayedAction(actionList, delay - scaleDownTime);
            return m_removeDelayedAction;
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        void OnTriggerEnter(Collider collider)
        {
            if (shouldKill && collider.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats playerStats = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;

                if(playerStats.IsAlive())
                {
                    if (!m_owner.ShouldForgivePlayer(playerStats))
                    {
                        playerStats.Hit(PlayerStats.KillCause.Attack);

                        Rigidbody playerRb = playerStats.GetComponent<Rigidbody>();
                        GameObject[] chunks = playerStats.c_dieAndRespawn.chunks;

                        // Pushes away from the trigger centre by default. A player moving faster
                        // than 1 unit per second (sqrMagnitude > 1) instead uses its reversed
                        // velocity as the hit direction.
                        Vector3 hitDir = (playerStats.transform.position - transform.position).normalized;

                        if (playerRb.velocity.sqrMagnitude > 1)
                        {
                            hitDir = -playerRb.velocity;
                        }

                        // Keeps only the side of the trigger's right axis that the hit direction
                        // points to, at strength 10.
                        Vector3 pushDir = transform.right * Mathf.Sign(Vector3.Dot(hitDir.normalized, transform.right)) * 10;

                        for (int i = 0; i < chunks.Length; i++)
                        {
                            Rigidbody chunkRb = chunks[i].GetComponent<Rigidbody>();

                            // Each chunk also gets 5 times its offset from the trigger centre; a
                            // chunk 0.2 units to the right gains (1,0,0) plus the side push.
                            chunkRb.velocity += (chunkRb.transform.position - transform.position) * 5 + pushDir;
                        }
                    }
                }
            }
        }

        public override void Remove()
        {
            // Throws if no removal was scheduled, because m_removeDelayedAction would be null.
            m_removeDelayedAction.Stop();
            m_removeDelayedAction = null;

            m_owner.ColliderHasBeenRemoved(this);
            m_owner = null;

            InstancePoolManager<KillPlayerCapsuleTrigger>.Get().AddInstanceToPool(this);
        }
    }
}
