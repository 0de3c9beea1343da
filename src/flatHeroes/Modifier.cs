/*
 * Base for timed gameplay modifiers. Trigger switches the modifier on for a player and plays a
 * start sound. While it is on, Update calls the subclass Step and counts time, then untriggers
 * once totalTime passes, unless the manager's pin is set. UnTrigger plays an end sound and resets.
 * Stop resets silently and zeroes the finish-action delays. TriggerAction and UnTriggerAction wrap
 * Trigger and UnTrigger so they can run in action lists.
 */
using System;
using System.Collections.Specialized;
using UnityEngine;

namespace flatHeroes
{
    public abstract class Modifier
    {
        public enum AppearProbability { SuperCommon, Common, Normal, Rare, Exotic };

        /// <summary>
        /// True between Trigger and Reset; it gates Update and LateUpdate.
        /// </summary>
        private bool				isitinUse;
        public float				timeActive;
        /// <summary>
        /// Seconds the modifier stays on before Update untriggers it.
        /// </summary>
        public float				totalTime = 12.0f;
        protected int 				m_minNumPlayers;
        protected GameObject 		m_iconNode;
        protected PlayerStats 		m_player;
        protected lemon.Action 		m_finishActions = null;
        protected lemon.DelayedAction m_finishActionsGood;

        // Configuration
        public AppearProbability 		probability;
        /// <summary>
        /// Init clears all 32 bits, so subclasses must set the modes they allow after calling it.
        /// </summary>
        public BitVector32 modesAllowed;

        protected Modifier()
        {
            
        }

        public virtual void Init()
        {
            m_iconNode = new GameObject("Modifier Icon");
            m_iconNode.transform.position = new Vector3(0, 0, 0.2f);
            m_minNumPlayers = 4;
            float actionsDelayTimes = 0;
            // Wraps the dummy action with zero delay, so Stop always has a DelayedAction to
            // adjust.
            m_finishActionsGood = new lemon.DelayedAction(lemon.Action.dummy, actionsDelayTimes);

            for(int i = 0; i < 32; i++)
            {
                modesAllowed[i] = false;
            }

            // Starts inactive with no player and no elapsed time.
            Reset();
        }

        protected void Reset()
        {
            isitinUse = false;
            m_player = null;
            timeActive = 0.0F;
        }

        public int GetMinNumPlayers()
        {
            return m_minNumPlayers;
        }

        public bool IsActive()
        {
            return isitinUse;
        }

        public void Update()
        {
            if (isitinUse)
            {
                Step();
                timeActive += Time.deltaTime;

                // Strict comparison: with 12 s, the modifier ends on the first frame after the
                // elapsed time passes 12. While the manager pins, it stays on indefinitely.
                if (timeActive > totalTime && !ModifierManager.Get().pin)
                {
                    UnTrigger();
                }
            }
        }

        public void LateUpdate()
        {
            if (isitinUse)
            {
                LateStep();
            }
        }

        public virtual void Step()
        {
        }

        public virtual void LateStep()
        {
        }

        public virtual lemon.Action PickUpAction(PickUp pickup)
        {
            return null;
        }

        // ----------

        public class TriggerAction : lemon.Action
        {
            private Modifier m_modifier;
            private PlayerStats m_player;
            /// <summary>
            /// Passed to Trigger when the action runs.
            /// </summary>
            public bool pin;

            public TriggerAction(Modifier modifier, PlayerStats player)
            {
                m_modifier = modifier;
                m_player = player;
            }

            public TriggerAction(Modifier modifier)
            {
                m_modifier = modifier;
                // Defaults to the main manager's first player.
                m_player = PlayerManager.main.GetPlayer(0);
            }

            protected override lemon.ActionStatus Step()
            {
                m_modifier.Trigger(m_player, pin);
                return lemon.ActionStatus.Stopped;
            }
        }

        public class UnTriggerAction : lemon.Action
        {
            private Modifier m_modifier;

            public UnTriggerAction(Modifier modifier)
            {
                m_modifier = modifier;
            }

            protected override lemon.ActionStatus Step()
            {
                m_modifier.UnTrigger();
                return lemon.ActionStatus.Stopped;
            }
        }

        public virtual void Trigger(PlayerStats player, bool pin)
        {
            if(player != null)
            {
                // A null player still activates the modifier, only without the start sound.
                player.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.StartModifier);
            }

            isitinUse = true;
            m_player = player;
        }

        public virtual void UnTrigger()
        {
            if (m_player != null)
            {
                m_player.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.EndModifier);
            }

            Reset();
        }

        public virtual void Stop()
        {
            // Unlike UnTrigger, no end sound plays, because Reset clears the player first.
            Reset();
            if (m_finishActions != null)
            {
                m_finishActions.SetDelay(0);
            }
            m_finishActionsGood.delayTime = 0;
        }

        public GameObject GetIconNode()
        {
            return m_iconNode;
        }

        public TriggerAction GenerateTriggerAction()
        {
            return new TriggerAction(this);
        }

        public UnTriggerAction GenerateUnTriggerAction()
        {
            return new UnTriggerAction(this);
        }

        public void OnPaletteChange()
        {
            UnityEngine.Color color = StyleManager.Get().GetSpecialColor();
            UnityEngine.Color background = StyleManager.Get().GetBackgroundColour();
            float infoAlpha = StyleManager.Get().GetBackgroundInfoAlpha();
            float bgAlpha = 1.0f - infoAlpha;
            // Mixes the special colour over the background; info alpha 0.3 gives 0.3 × special +
            // 0.7 × background, and the alpha channels are mixed too.
            SetColor(color * infoAlpha + bgAlpha * background);
        }

        public abstract void SetColor(UnityEngine.Color color);
    }
}
