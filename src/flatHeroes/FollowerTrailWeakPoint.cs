/*
 * Marks a spot on the trail boss's path where a player can hit the boss. After its delay it
 * expands into the special colour and stays for the boss's trail lifetime minus the shrink time,
 * then shrinks and goes back to its pool. DoUpdate moves it through its states, each step waiting
 * for m_actionAnimation to finish. Die, allowed only while exposed or shrinking, makes the owner
 * lose a hit point; Disappear lets the owner cancel it early. SetOwner must be called before the
 * wait ends, since the Waiting state asks the owner for its trail lifetime.
 */
using UnityEngine;
using System;
using lemon;
using Action = lemon.Action;

namespace flatHeroes
{
    public class FollowerTrailWeakPoint : Enemy
    {
        private float m_size = 0.2f;

        private float m_appearTime = 0.8f;
        private float m_disappearTime = 0.4f;

        private FollowerTrailBoss m_ownerBoss;
        /// <summary>
        /// Seconds spent in Waiting before the appear animation starts.
        /// </summary>
        private float m_appearDelay;

        public Circle c_circle;

        private enum eState
        {
            Init,
            Waiting,
            Exposed,
            Dying,
            Disappearing
        }

        private eState m_state;
        private ActionList m_actionAnimation = new ActionList();

        public void SetOwner(FollowerTrailBoss boss)
        {
            m_ownerBoss = boss;
        }

        public void SetDelay(float appearDelay)
        {
            m_appearDelay = appearDelay;
        }

        public override void Init()
        {
            c_circle.numSegments = 4;
            c_circle.transform.Rotate(Vector3.forward * 30.0f);
            c_circle.inRadius = 0.0f;
            c_circle.outRadius = m_size;
            c_circle.space = 0.0f;
            c_circle.Init();

            InitEnemyExplosion(1);
            base.Init();
        }

        /// <summary>
        /// Out radius 0 keeps a pooled weak point invisible until Expand grows it to m_size.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_state = eState.Init;
            c_circle.transform.localScale = Vector3.one;
            c_circle.inRadius = 0.0f;
            c_circle.outRadius = 0.0f;
            c_circle.space = 0.0f;
            c_circle.Init();
            this.GetComponent<Renderer>().enabled = true;
            this.color = StyleManager.currentPalette.enemy;
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        public void DoUpdate()
        {
            this.BasicUpdate();
            
            // While the hide action is active, the state machine is paused.
            if(m_hideAction.IsActive())
            {
                return;
            }

            switch(m_state)
            {
                case eState.Init:
                {
                    m_actionAnimation.Stop();
                    m_actionAnimation.Clear();
                    m_actionAnimation.Add(new WaitAction(m_appearDelay));
                    m_actionAnimation.Execute();
                    m_state = eState.Waiting;
                    break;
                }

                case eState.Waiting:
                {
                    if(!m_actionAnimation.isActive)
                    {
                        m_actionAnimation.Stop();
                        m_actionAnimation.Clear();
                        if (!TestSettings.Get().trailerStageHowTo)
                        {
                            m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SnakeHitPointAppear, this.gameObject);
                        }

                        ActionParallelList parallelAct = new ActionParallelList();
                        parallelAct.Add(c_circle.Expand(0.0f, m_size, m_appearTime, 0.2f, 0.0f, Ease.OutBackStrong));
                        parallelAct.Add(new ColorMaterialInterpolation(c_circle.GetComponent<Renderer>().material,
                                                                       StyleManager.currentPalette.special,
                                                                       m_appearTime,
                                                                       Ease.InOutSin));

                        // Example: with a 2.6 s trail lifetime this wait is 2.2 s, and the 0.4 s
                        // shrink brings the total to 2.6 s.
                        parallelAct.Add(new WaitAction(m_ownerBoss.GetTrailLifeTime() - m_disappearTime));

                        m_actionAnimation.Add(parallelAct);
                        m_actionAnimation.Execute();

                        m_state = eState.Exposed;
                    }
                    break;
                }

                case eState.Exposed:
                {
                    if(!m_actionAnimation.isActive)
                    {
                        m_actionAnimation.Stop();
                        m_actionAnimation.Clear();
                        m_actionAnimation.Add(new ScaleInterpolation(c_circle.transform, Vector3.one * 0.001f, m_disappearTime, Ease.InBackLight));
                        m_actionAnimation.Execute();
                        m_state = eState.Disappearing;
                    }
                    break;
                }

                case eState.Dying:
                case eState.Disappearing:
                {
                    if(!m_actionAnimation.IsActive())
                    {
                        Remove();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Hits count only while Exposed or Disappearing, so a waiting, dying or not yet started
        /// weak point cannot be hit.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if(m_state == eState.Dying
                || (m_state != eState.Disappearing && m_state != eState.Exposed))
            {
                return;
            }

            // The explosion starts from where the player was about 0.2 s ago, at its current
            // speed, so debris flies along its direction of travel.
            Vector3 inderctPosition = player.transform.position - player.GetComponent<Rigidbody>().velocity * 0.2f;
            float totalTime = 7.0f;

            m_actionAnimation.Stop();
            m_actionAnimation.Clear();
            m_actionAnimation.Add(EnemyExplosionAction(inderctPosition, totalTime));
            m_actionAnimation.Execute();

            // State is set to Dying before notifying the owner. The owner's DestroyAllWeakPoints
            // then calls Disappear here, which ignores a Dying weak point, so the explosion keeps
            // playing.
            m_state = eState.Dying;

            this.GetComponent<Renderer>().enabled = false;
            m_ownerBoss.TriggerLoseHitPoint(player, this);
        }

        /// <summary>
        /// Only weak points that are not already leaving are shrunk; Dying and Disappearing ones
        /// keep their own animation.
        /// </summary>
        public void Disappear()
        {
            if(m_state == eState.Exposed || m_state == eState.Waiting || m_state == eState.Init)
            {
                m_actionAnimation.Stop();
                m_actionAnimation.Clear();
                m_actionAnimation.Add(new ScaleInterpolation(c_circle.transform, Vector3.one * 0.001f, m_disappearTime, Ease.InBackLight));
                m_actionAnimation.Execute();

                m_state = eState.Disappearing;
            }
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);
            c_circle.color = color;
        }

        /// <summary>
        /// Tells the owner so it drops this weak point from its list before the instance goes back
        /// to the pool.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            if(m_ownerBoss != null)
            {
                m_ownerBoss.WeakPointHasBeenRemoved(this);
            }
            InstancePoolManager<FollowerTrailWeakPoint>.Get().AddInstanceToPool(this);
        }
    }
}
