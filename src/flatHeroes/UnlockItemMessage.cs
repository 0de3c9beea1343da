/*
 * Shows a queue of unlocked items as a banner parented to the main camera. The banner slides up
 * from below the view, plays an unlock cutscene for each item, slides sideways to the next item,
 * and slides back down once the queue is empty. It has two message slots, each with a background
 * quad, a cutscene quad textured by a CutsceneManager output, an unlock text and an item name; the
 * slots alternate so one can slide out while the other slides in. Init builds the slots and the
 * show, UnlocksStack, hide sequence; OnActive resets the slots, UpdateAnimation configures one
 * slot for one item, and UnlocksStack pops items from unlockedItems one at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
    public class UnlockItemMessage : LemonObject
    {	
		/// <summary>
		/// Set only by Create; Get returns null until Create has run.
		/// </summary>
		static UnlockItemMessage ms_instance;
        public float planeZpos = 1.3f;
        /// <summary>
        /// Also fixes the proportions of the cutscene render texture, because both messageHeight
        /// and the texture width are derived from this ratio.
        /// </summary>
        public float sizeRatio = 3.96875f; // size ratio of a modes texture
		GameObject[] m_backgroundPlanes;
        TextObject[] m_itemName; 
        TextObject[] m_unlockText;
        public Vector3 unlockTextLocalPosition = new Vector3(0, 1.0f/8, -0.01f);
        public Vector3 itemTextLocalPosition = new Vector3(0, -1.0f/8, -0.01f);
        GameObject[] m_cutscenePlane;
        CutsceneManager[] m_cutsceneManager;
        UnlockModeCutscenes[] m_modesCutscene;
        DelayedAction[] m_appearNameWait;

        LemonObject.ColorObjectInterpolation[] m_unlockTextInterpolation;

        public float messageInTime = 0.7f;
        public float stripeColorPercentage = 0.98f;
        public float messageWidth;
        public Vector3 hidePosition;
        public float messageHeight;

        /// <summary>
        /// Queue of items still to show. UnlocksStack removes items from the front as each one is
        /// displayed, so the queue is empty when the sequence ends.
        /// </summary>
        public List<UnlockableManager.UnlockItem> unlockedItems;

        ActionList show;

		public static UnlockItemMessage Create()
		{
			ms_instance = GenerateGameObject();
			return ms_instance;
		}

		public static UnlockItemMessage Get()
		{
			return ms_instance;		
		}


        /// <summary>
        /// Unlike Create, this does not store the static instance, so Get will not return an object
        /// made here.
        /// </summary>
        public static UnlockItemMessage GenerateGameObject()
        {
            GameObject go = new GameObject();
            UnlockItemMessage msg = go.AddComponent<UnlockItemMessage>();
            msg.Init();

            return msg;
        }

        public void Init()
        {
            // main object calibration
            transform.parent = Camera.main.transform;
            // The message is now a child of the main camera, so every position is in camera space.
            // It starts below the visible area, and the entry animation moves it from here to the
            // centre at the same depth.
            hidePosition = new Vector3(0, -0.54f, planeZpos);
            transform.transform.localPosition = hidePosition;

            // message box calibration
            messageWidth = Camera.main.aspect * 1.27f/(16.0f / 9);
            // The width above is scaled from a 16:9 reference: at 16/9 it is 1.27, and at 4:3 it
            // is about 0.95. Height follows sizeRatio, so 1.27 / 3.96875 = 0.32.
            messageHeight = messageWidth / sizeRatio;
            
            // Two slots let consecutive items swap, with one sliding out to the left while the
            // other slides in from the right.
            int numMessages = 2;
            m_backgroundPlanes = new GameObject[numMessages];
            m_cutsceneManager = new CutsceneManager[numMessages];
            m_cutscenePlane = new GameObject[numMessages];
            m_itemName = new TextObject[numMessages];
            m_unlockText = new TextObject[numMessages];
            m_modesCutscene = new UnlockModeCutscenes[numMessages];
            m_unlockTextInterpolation = new ColorObjectInterpolation[numMessages];
            m_appearNameWait = new DelayedAction[numMessages];

            // The text offsets are written for 16:9 and rescaled by the real aspect, the same way
            // as messageWidth, so the texts keep their place inside the banner.
            unlockTextLocalPosition /= (16.0f / 9);
            itemTextLocalPosition /= (16.0f / 9);

            unlockTextLocalPosition *= Camera.main.aspect;
            itemTextLocalPosition *= Camera.main.aspect;

            unlockedItems = new List<UnlockableManager.UnlockItem>();

            for(int i = 0; i < numMessages; i++)
            {
                m_backgroundPlanes[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
                m_backgroundPlanes[i].name = "unlock background " + i;
                m_backgroundPlanes[i].transform.parent = this.transform;
                m_backgroundPlanes[i].transform.localScale = new Vector3(messageWidth, messageHeight, 1);
                m_backgroundPlanes[i].GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);
                m_backgroundPlanes[i].SetActive(false);

                int textureHeight = 512;
                // Keeps the render texture in the banner's proportion: because messageWidth /
                // messageHeight always equals sizeRatio, a height of 512 gives a width of 512 ×
                // 3.96875 = 2032 at any aspect.
                int textureWidth = (int)(textureHeight * messageWidth / messageHeight);
                m_cutsceneManager[i] = new CutsceneManager(textureWidth, textureHeight);
                m_cutsceneManager[i].output.antiAliasing = 8;

                m_cutscenePlane[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
                m_cutscenePlane[i].name = "cutscene plane " + i;
                // As a child of the background quad with unit scale, the cutscene quad covers the
                // background exactly. A tiny offset along negative z sets it just in front of the
                // background.
                m_cutscenePlane[i].transform.parent = m_backgroundPlanes[i].transform;
                m_cutscenePlane[i].transform.localScale = new Vector3(1, 1, 1);
                m_cutscenePlane[i].transform.localPosition = Vector3.back * 0.005f/10;
				m_cutscenePlane[i].GetComponent<Renderer>().material = new Material(ShaderUtils.unlit);
				m_cutscenePlane[i].GetComponent<Renderer>().material.SetTexture("_MainTex", m_cutsceneManager[i].output);
                m_cutscenePlane[i].gameObject.SetActive(false);

                m_itemName[i] = TextObject.GenerateObject(FontType.CorbertRegular);
                m_itemName[i].name = "unlock item " + i;
                m_itemName[i].SetOpaqueColor(StyleManager.currentPalette.special);
                m_itemName[i].textMesh.text = string.Empty;
                m_itemName[i].textMesh.anchor = TextAnchor.MiddleCenter;
                m_itemName[i].transform.localScale = Vector3.one * 0.006f;
                m_itemName[i].transform.parent = this.transform;
                m_itemName[i].transform.localPosition = itemTextLocalPosition;
                m_itemName[i].GenerateFadeShow(0.4f, 0.4f, Ease.InQuad, Ease.InQuad);
                m_itemName[i].gameObject.SetActive(false);

                m_unlockText[i] = TextObject.GenerateObject(FontType.CorbertRegular);
                m_unlockText[i].name = "unlock text";
                // Starts in the special color at zero alpha, so it stays invisible until its color
                // interpolation runs.
                m_unlockText[i].SetColor(new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g,
                    StyleManager.currentPalette.special.b, 0.0f));
                m_unlockText[i].textMesh.text = string.Empty;
                m_unlockText[i].textMesh.anchor = TextAnchor.MiddleCenter;
                m_unlockText[i].transform.localScale = Vector3.one * 0.006f;
                m_unlockText[i].transform.parent = this.transform;
                m_unlockText[i].transform.localPosition = unlockTextLocalPosition;
                m_unlockText[i].GenerateFadeMovementShow(0.2f, 0.2f, Ease.InQuad, Ease.InQuad, Vector3.down * 0.02f, Vector3.down * 0.02f);
                m_unlockText[i].gameObject.SetActive(false);

                m_modesCutscene[i] = new UnlockModeCutscenes(m_cutsceneManager[i]);
                m_modesCutscene[i].m_world.SetActive(false);
                m_modesCutscene[i].stripeColorPercentage = stripeColorPercentage;

                // Fades the unlock text toward a target color that UpdateAnimation sets for each
                // item. Because it starts from the current value, it begins from whatever color
                // UpdateAnimation left on the text.
                m_unlockTextInterpolation[i] = new ColorObjectInterpolation(m_unlockText[i], Color.white, 0.2f, Ease.OutQuad);
                m_unlockTextInterpolation[i].useCurrentValueAsStart = true;

                ActionParallelList apl = new ActionParallelList();
                apl.Add(new ActivateAndShowAction(m_itemName[i]));
                apl.Add(new SetPositionXAction(m_itemName[i].transform, 0, true));
                float textAppearWait = 0;
                // Shows the item name and sets its x position to 0. UpdateAnimation replaces the
                // delay for each item: 0.8 s for modes, 1.1 s for palettes and speedrun.
                m_appearNameWait[i] = new DelayedAction(apl, textAppearWait);
            }

            // The display sequence runs show, then UnlocksStack until the queue is used up, then
            // the Hide action. It is appended to the inherited m_show list.
            ActionParallelList show = new ActionParallelList();

            ActionList displaySequence = new ActionList();
            displaySequence.Add(show);
            displaySequence.Add(new UnlocksStack(this));
            displaySequence.Add(Hide());

            m_show.Add(displaySequence);
        }

        public void UpdateAnimation(int index, UnlockableManager.UnlockItem unlockedItem)
        {
            // The background sits 98% of the way from the special color to the background color,
            // giving only a faint tint of the special color.
            Color bkColor = Color.Lerp(StyleManager.Get().GetSpecialColor(), StyleManager.Get().GetBackgroundColour(), stripeColorPercentage);
            Color unlockTextColor = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g,
                  StyleManager.currentPalette.special.b, 0.0f);

            m_backgroundPlanes[index].GetComponent<Renderer>().material.color = bkColor;
            m_unlockText[index].color = unlockTextColor;
            m_unlockTextInterpolation[index].end = StyleManager.currentPalette.special;
            m_itemName[index].color = unlockTextColor;

            // The text is built in two steps: each case appends a prefix, and the end of the
            // method appends " unlocked", giving for example "new palette unlocked".
            m_unlockText[index].text = string.Empty;

            float modeDelay = 0.8f;
            float colorPaletteDelay = 1.1f;

            switch(unlockedItem)
            {
                case UnlockableManager.UnlockItem.GameModeZones:
                    m_unlockText[index].text += "new mode";
                    m_itemName[index].text = "zones";
                    m_appearNameWait[index].delayTime = modeDelay;
                break;

                case UnlockableManager.UnlockItem.GameModeRunner:
                    m_unlockText[index].text += "new mode";
                    m_itemName[index].text = "runner";
                    m_appearNameWait[index].delayTime = modeDelay;
                break;

                case UnlockableManager.UnlockItem.GameModeCatch:
                    m_unlockText[index].text += "new mode";
                    m_itemName[index].text = "catch";
                    m_appearNameWait[index].delayTime = modeDelay;
                break;

                default:
                    // Palette unlocks start the unlock text fully opaque in the current special
                    // color and fade it to the unlocked palette's special color. The item name
                    // starts transparent in the new palette's color.
                    if(UnlockableManager.IsPalette(unlockedItem))
                    {
                        Palette paletteUnlocked = UnlockableManager.GetPalette(unlockedItem);
                        m_modesCutscene[index].paletteToUnlock = paletteUnlocked;                        
                        m_unlockText[index].text += "new palette";
                        m_unlockText[index].color = StyleManager.currentPalette.special;
                        m_unlockTextInterpolation[index].end = paletteUnlocked.special;
                        m_itemName[index].text = paletteUnlocked.name;
						m_itemName[index].color = new Color(paletteUnlocked.special.r, 
						                               paletteUnlocked.special.g, paletteUnlocked.special.b, 
						                               0.0f);
                        m_appearNameWait[index].delayTime = colorPaletteDelay;
                    }                    

                    else if(UnlockableManager.IsSpeedRun(unlockedItem))
                    {
                        // Speedrun uses the current special color as both start and end, so the
                        // unlock text does not change color, and it uses the longer 1.1 s name
                        // delay.
                        m_unlockText[index].text += "speedrun mode";
                        m_unlockText[index].color = StyleManager.currentPalette.special;
                        m_unlockTextInterpolation[index].end = StyleManager.currentPalette.special;
                        m_itemName[index].text = "World 1";
						m_itemName[index].color = new Color(StyleManager.currentPalette.special.r, 
						                                   StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 
						                                   0.0f);	
                        m_appearNameWait[index].delayTime = colorPaletteDelay;
                    }

                    else
                        Debug.LogError("No suitable behaviour for unlocked item");

                break;
            }

            // The cutscene receives the item in every case, including items that only logged an
            // error above.
            m_modesCutscene[index].itemToUnlock = unlockedItem;
            m_unlockText[index].text += " unlocked";
        }

        /// <summary>
        /// Blocks the fast-forward icon while the message is active; OnDeactive releases it.
        /// </summary>
        public override void OnActive() 
        {
            FastForwardIconManager.Get().block = true;
            for(int i = 0; i < 2; i++)
            {
                m_backgroundPlanes[i].gameObject.SetActive(true);
                // Puts slot 0 at the centre and slot 1 one banner width to the right, which is
                // where the first transition expects them.
                m_backgroundPlanes[i].transform.localPosition = Vector3.zero + Vector3.right * (messageWidth * i);
                m_cutscenePlane[i].gameObject.SetActive(false);
            }

            // Restores slot 1's height, because its exit animation scales that background down to
            // zero height.
            m_backgroundPlanes[1].transform.localScale = new Vector3(messageWidth, messageHeight, 1);

            // Prepares slot 0 for the first queued item without removing it from the queue;
            // UnlocksStack pops that item and prepares it again when it starts.
            if(unlockedItems != null && unlockedItems.Count > 0)
                this.UpdateAnimation(0, unlockedItems[0]);
        }

        public override void OnDeactive() 
        {
            FastForwardIconManager.Get().block = false;
            for(int i = 0; i < 2; i++)
            {
                m_backgroundPlanes[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Runs the per-item part of the display. It starts with the entry animation, then each
        /// time its current actions stop it pops the next item, alternating slots 0 and 1. Once the
        /// queue is empty, it adds the hide of whichever slot is showing.
        /// </summary>
        private class UnlocksStack :  StackAction
        {
            UnlockItemMessage m_message;
            int cutsceneIndex;

            ActionList m_showAndCutscene;
            ActionList m_hideMessageA;
            ActionList m_hideMessageB;

            Action m_cutsceneActionA;
            Action m_cutsceneActionB;

            ActionParallelList m_nextItemTransitionAtoB;
            ActionParallelList m_nextItemTransitionBtoA;
            bool m_finishAnimation;

            public UnlocksStack(UnlockItemMessage message)
            {
                m_message = message;

                // Moves the whole message from hidePosition up to y 0 in local space while the
                // slot 0 background grows from zero height, both over messageInTime.
                PositionInterpolation enterInterpolation = new PositionInterpolation(m_message.transform,
                    m_message.hidePosition, new Vector3(0, 0, m_message.planeZpos), m_message.messageInTime, Ease.OutCubic);
                enterInterpolation.useLocalValues = true;

                ScaleInterpolation scaleInter = new ScaleInterpolation(m_message.m_backgroundPlanes[0].transform ,new Vector3(m_message.messageWidth, 0, 1), new Vector3(m_message.messageWidth, m_message.messageHeight, 1), m_message.messageInTime, Ease.OutQuad);

                ActionParallelList enterAction = new ActionParallelList();
                enterAction.Add(enterInterpolation);
                enterAction.Add(scaleInter);

                m_hideMessageA = new ActionList();
                m_hideMessageA.Add(new HideAndDeactivateAction(m_message.m_unlockText[0]));
                m_hideMessageA.Add(new HideAndDeactivateAction(m_message.m_itemName[0]));
                // Hiding slot A removes its texts and then plays the entry in reverse, which moves
                // the message back down.
                m_hideMessageA.Add(enterAction.GenerateInverse());

                // The exit for slot B reuses the reversed entry, but retargets the element at
                // position 0, cast as the scale interpolation, onto the slot 1 background.
                ActionParallelList exitAction = (enterAction.GenerateInverse() as ActionParallelList);
                (exitAction.Get(0) as ScaleInterpolation).target = m_message.m_backgroundPlanes[1].transform;

                m_hideMessageB = new ActionList();
                m_hideMessageB.Add(new HideAndDeactivateAction(m_message.m_unlockText[1]));
                m_hideMessageB.Add(new HideAndDeactivateAction(m_message.m_itemName[1]));
                m_hideMessageB.Add(exitAction);

                m_cutsceneActionA = GenerateCutsceneAction(0);
                m_cutsceneActionB = GenerateCutsceneAction(1);

                m_showAndCutscene = new ActionList();
                m_showAndCutscene.Add(new ActivateAndShowAction(m_message.m_unlockText[0]));
                m_showAndCutscene.Add(m_cutsceneActionA);

                m_nextItemTransitionAtoB = GenerateTransitionAnimation(0, 1);
                m_nextItemTransitionBtoA = GenerateTransitionAnimation(1, 0);

                Add(enterAction);
                persitenceActions = 1;
            }

            List<UnlockableManager.UnlockItem> itemsToUnlock 
            { 
                get 
                { 
                    return m_message.unlockedItems; 
                } 
            }

            /// <summary>
            /// Runs four things in parallel: showing the cutscene plane, playing the cutscene,
            /// fading the unlock text's color after 1.4 s, and showing the name after its per-item
            /// delay.
            /// </summary>
            ActionParallelList GenerateCutsceneAction(int index)
            {
                ActionParallelList actionCutscene = new ActionParallelList();
                actionCutscene.Add(new ActivateGameObject(m_message.m_cutscenePlane[index].gameObject, true));
                actionCutscene.Add(m_message.m_modesCutscene[index]);
                actionCutscene.Add(new DelayedAction(m_message.m_unlockTextInterpolation[index],
                    1.4f));
                actionCutscene.Add(m_message.m_appearNameWait[index]);
                return actionCutscene;
            }

            ActionParallelList GenerateTransitionAnimation(int from, int to)
            {
                float transitionTime = 0.6f;
                Ease easeFuntion = Ease.OutCubic;
                Vector3 exitMovement = new Vector3(m_message.messageWidth, 0, 0);
                // The outgoing background slides from 0 to one width left, while the incoming one
                // slides from one width right to 0.
                var exitInterA3 = new PositionInterpolation(m_message.m_backgroundPlanes[from].transform, Vector3.zero, -exitMovement, transitionTime, easeFuntion);
                exitInterA3.useLocalValues = true;
                var exitInterB3 = new PositionInterpolation(m_message.m_backgroundPlanes[to].transform, exitMovement, Vector3.zero, transitionTime, easeFuntion);
                exitInterB3.useLocalValues = true;

                // Texts take 0.6 × 1.1 = 0.66 s and names take 0.66 × 0.9 = 0.594 s, so the
                // elements arrive slightly staggered.
                transitionTime *= 1.1f;
                Vector3 textMovedOffset = m_message.unlockTextLocalPosition;

                // Outgoing texts move from wherever they currently are to one width left of their
                // rest offset. Incoming ones start one width right of it and end at the rest
                // offset.
                var exitT1InterA = new PositionInterpolation(m_message.m_unlockText[from].transform, -exitMovement + textMovedOffset, transitionTime, easeFuntion);
                exitT1InterA.useLocalValues = true; exitT1InterA.useCurrentValueAsStart = true;

                var exitT1InterB = new PositionInterpolation(m_message.m_unlockText[to].transform, exitMovement + textMovedOffset, textMovedOffset, transitionTime, easeFuntion);
                exitT1InterB.useLocalValues = true;

                transitionTime *= 0.9f;
                Vector3 nameMovedOffset = m_message.itemTextLocalPosition;

                var exitT2InterA = new PositionInterpolation(m_message.m_itemName[from].transform, -exitMovement + nameMovedOffset, transitionTime, easeFuntion);
                exitT2InterA.useLocalValues = true; exitT2InterA.useCurrentValueAsStart = true;

                var exitT2InterB = new PositionInterpolation(m_message.m_itemName[to].transform, exitMovement + nameMovedOffset, nameMovedOffset, transitionTime, easeFuntion);
                exitT2InterB.useLocalValues = true;

                ActionParallelList transitionSequence = new ActionParallelList();
                transitionSequence.Add(new ActivateAndShowInmediateAction(m_message.m_unlockText[to]));
                transitionSequence.Add(exitInterA3);
                transitionSequence.Add(exitInterB3);
                transitionSequence.Add(exitT1InterA); transitionSequence.Add(exitT1InterB);
                transitionSequence.Add(new DelayedAction(exitT2InterB, 0.09f));
                // The outgoing name is hidden after 0.594 × 0.6 ≈ 0.36 s, partway through its
                // slide.
                transitionSequence.Add(new DelayedAction(m_message.m_itemName[from].Hide(), transitionTime * 0.6f));
                transitionSequence.Add(new DelayedAction(exitT2InterA, 0.09f));

                // The transition also starts the incoming slot's cutscene, so the cutscene plays
                // while the slide runs.
                if (to == 0)
                    transitionSequence.Add(m_cutsceneActionA);
                else
                    transitionSequence.Add(m_cutsceneActionB);
                
                return transitionSequence;
            }

            protected override void OnStart ()
            {
                // With nothing queued, it returns before base.OnStart is called.
                if(itemsToUnlock.Count == 0) return;

                cutsceneIndex = 0;
                m_finishAnimation = false;
                AddNext(true);
                base.OnStart ();
            }

            /// <summary>
            /// cutsceneIndex is the slot that receives the next item: after the first item goes to
            /// slot 0 it becomes 1, so the next transition is A to B, then B to A, and so on.
            /// Returns false only when the queue is empty and the hide has already been added,
            /// which lets Step report Stopped.
            /// </summary>
            bool AddNext(bool isFirst)
            {
                if(m_message.unlockedItems.Count == 0)
                {
                    if (!m_finishAnimation)
                    {
                        m_finishAnimation = true;
                        Action hideCurrentA = m_hideMessageA;
                        // cutsceneIndex points at the next slot, so the visible slot is the other
                        // one: an index of 0 means slot 1 (B) is showing.
                        if(cutsceneIndex == 0) hideCurrentA = m_hideMessageB;
                        Add(hideCurrentA);
                        hideCurrentA.Start();
                        return true;
                    }
                    else
                        return false;
                }
                    
                
                // Pop next item and remove from list
                int unlockedItemIndex = 0;

                UnlockableManager.UnlockItem itemToShow  = itemsToUnlock[unlockedItemIndex];
                itemsToUnlock.RemoveAt(unlockedItemIndex);
                // The slot is configured before its animation is added, so its texts and delays
                // are ready when the animation starts.
                m_message.UpdateAnimation(cutsceneIndex, itemToShow);
                
                // The first item only needs its text shown and its cutscene played, because the
                // entry animation has already brought slot 0 into view.
                if(isFirst) Add(m_showAndCutscene);
                else
                {
                    Action animationAction = m_nextItemTransitionAtoB;
                    if(cutsceneIndex == 0) animationAction = m_nextItemTransitionBtoA;
                    Add(animationAction);
                    // Started explicitly, because it is added while the stack is already running.
                    animationAction.Start();
                }

                cutsceneIndex++;
                cutsceneIndex %= 2;
                return true;
            }

            /// <summary>
            /// When the current actions stop, tries to add more work. Returning Started keeps the
            /// stack running until AddNext has nothing left to add.
            /// </summary>
            override protected ActionStatus Step()
            {
                ActionStatus status = base.Step ();
                if(status == ActionStatus.Stopped)
                {
                    return AddNext(false) ? ActionStatus.Started : ActionStatus.Stopped;
                }
                return status;
            }
        }
        
    }
}
