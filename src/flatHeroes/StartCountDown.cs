/*
 * Builds and owns the pre-round countdown sequence. Init instantiates the countdown prefab under
 * the main camera, creates a camera-attached icon anchor and hooks sounds, vibrations, player
 * setup and mode-icon animations onto the countdown's event lists. Show and PlayIcon hand out one
 * shared start action, which chooses between running the game setup directly and playing the
 * countdown animation. SetModeIcon later retargets icon actions that Init built with empty
 * targets, so Init must run before every other member. Deactivate runs a nested hide action that
 * stops a countdown in progress, and Rewinding reports whether that hide action is active.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
    public class StartCountDown : LemonObject
    {
        /// <summary>
        /// Anchor under the camera that every mode icon is reparented to, so iconOffset moves
        /// whichever icon is current.
        /// </summary>
        GameObject m_iconParent;
        LemonObject m_icon;

        /// <summary>
        /// Offset relative to m_defaultIconPos: setting (0, 0.1, 0) puts the anchor at (0.285,
        /// 0.307, 3.72), and the getter subtracts the default to return (0, 0.1, 0).
        /// </summary>
        public Vector3 iconOffset
        {
            get
            {
                return m_iconParent.transform.localPosition - m_defaultIconPos;
            }
            set 
            {
                m_iconParent.transform.localPosition = m_defaultIconPos + value;
            }
        }

        Vector3 m_defaultIconPos = new Vector3(0.285f, 0.207f, 3.72f);

        public ActionList m_countDownAction;

        ActionList m_completeCountDownAction;

        public PlayCountDown playCountDownObject {get; private set;}
        Action m_countDownPlay;
        GenericConditinalAction m_countDownAnimation;

        ActionList m_gameModeIconHide;
        WaitAction m_modeIconAnimationTime;
        RewindAction m_rewindCountDown;
		SetPositionAction m_resetModeIconPosition;
        ActivateGameObject m_activateModeIcon;
        ActivateGameObject m_deactivateModeIcon;
        GenericConditinalAction m_onModeIconFinish;
		WrapAction m_showIcon;
		WrapAction m_hideIcon;

        Triangle m_triangle;

        public void Init()
        {

            //Paquete countDown
            playCountDownObject = Object.Instantiate<PlayCountDown>(GamePrefabs.Get().playCountDown);
            // Eight units in front of the camera keeps it in view; it stays inactive until
            // countDownShow switches it on for the animation.
            playCountDownObject.transform.SetParentAndReset(Camera.main.transform);
            playCountDownObject.transform.localPosition = Vector3.forward * 8;
            playCountDownObject.gameObject.SetActive(false);
            playCountDownObject.Init();           
            
			m_iconParent = new GameObject("mode icon parent");
            m_iconParent.transform.parent = Camera.main.transform;
            m_iconParent.transform.localPosition = m_defaultIconPos;

			// These icon actions start with null targets and dummy inner actions so the sequences
			// below can be assembled now; SetModeIcon later fills in the real icon.
			m_icon = null;
            m_resetModeIconPosition = new SetPositionAction(null, Vector3.zero, true);
            m_activateModeIcon = new ActivateGameObject(null, true);
            m_deactivateModeIcon = new ActivateGameObject(null, false);
            // Chooses between deactivating the icon and doing nothing, using the flag that
            // SetModeIcon stores.
            m_onModeIconFinish = new GenericConditinalAction(m_deactivateModeIcon, Action.dummy);
            m_showIcon = new WrapAction(Action.dummy);
            m_hideIcon = new WrapAction(Action.dummy);
			

			ActionParallelList showIconAction = new ActionParallelList();
			showIconAction.Add(m_activateModeIcon);
            showIconAction.Add(m_resetModeIconPosition);
            showIconAction.Add(m_showIcon);
            
			

			m_gameModeIconHide = new ActionList();
			m_gameModeIconHide.Add(m_hideIcon);
			m_gameModeIconHide.Add(m_onModeIconFinish);


			m_modeIconAnimationTime = new WaitAction(1.8f);


			// Shows the icon, holds it for 1.8 s, then hides it; it runs when the countdown
			// expands to play.
			ActionList playIconAnimation = new ActionList();
            playIconAnimation.Add(showIconAction);
            playIconAnimation.Add(m_modeIconAnimationTime);
            playIconAnimation.Add(m_gameModeIconHide);


            ActionParallelList setupGameAction = new ActionParallelList();
            setupGameAction.Add(new SpawnPlayersAction());
            setupGameAction.Add(new SpawnPreview.HideInmediatePreviewPlayersSpawnPos2 ());
            setupGameAction.Add(new PlayerPulseEffects.PulseActivePlayersAction());

            ActionParallelList startSetup = new ActionParallelList();
            startSetup.name = "start count down game setup";
            
			// Players are spawned only when the late-spawn conditional selects setupGameAction;
			// the vibration and the attack unblock run in parallel either way.
			startSetup.Add(new IsLatePlatyersSpawnModeConditinalAction(setupGameAction, Action.dummy));
			startSetup.Add(new VibrateAllActivePlayersController(VibrateRotor.Strong, 1f, 1f, 0.3f, Ease.Linear));
            startSetup.Add(new UnblockActivePlayersAtackAction());

            // After a 0.14 s delay, active players' sticky Y offset eases by -1.41 over 0.2 s.
            playCountDownObject.onShow.AddWithDelay(new PlayersActiveStickyOffsetYInterpolation(-1.41f, 0.2f, Ease.OutQuad), 0.14f);
			playCountDownObject.onExpandToPlay.Add(playIconAnimation);
            playCountDownObject.onCountDownPieceGeneral.Add(new VibrateAllGamePads(VibrateRotor.Weak, 1f, 0f, 0.4f, Ease.Linear));
            playCountDownObject.onStartList.Add(startSetup);
            playCountDownObject.onStartList.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.CountDownPlay));
            // The same m_hideIcon wrapper also sits in m_gameModeIconHide, so both hide paths use
            // the icon set by SetModeIcon.
            playCountDownObject.onHide.Add(m_hideIcon);

            playCountDownObject.onShow.Add(new DelegateAction(SetupSpeedUpActions));

            for (int j = 0; j < 3; j++)
            {
                // Relies on the piece sounds being consecutive enum members: j = 2 gives
                // CountDownPiece0 + 2.
                SoundLibrary.EffectList ring = (SoundLibrary.EffectList)((int)SoundLibrary.EffectList.CountDownPiece0 + j);
                playCountDownObject.onCountDownPiece[j].Add(new SoundLibrary.CallPlaySoundAction(ring));
                
            }
           
            playCountDownObject.onCountDownAllPieceAtOnce.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.CountDown2));

            // The prefab object is active only for the length of its Show animation.
            ActionList countDownShow = new ActionList();
            countDownShow.Add(new ActivateGameObject(playCountDownObject.gameObject, true));
            countDownShow.Add(playCountDownObject.Show());
            countDownShow.Add(new ActivateGameObject(playCountDownObject.gameObject, false));

            

          

            // Selects between the full countDownShow and the prefab's QuickShow; it starts true,
            // and Reset and Deactivate rewrite the condition.
            m_countDownAnimation = new GenericConditinalAction(countDownShow, playCountDownObject.QuickShow());
            m_countDownAnimation.name = "Count Down Animation";
            m_countDownAnimation.condition = true;

             // A single instance is shared by Show and PlayIcon and is checked and stopped by
             // HideAction.
             m_countDownPlay = new QuickStartConditionalAction(startSetup, m_countDownAnimation);
            m_countDownPlay.name = "start count down";
            m_rewindCountDown = new RewindAction(m_countDownAction, -1.5f);
            m_rewindCountDown.name = "rewindCountDown";
            m_hideSpecific = new HideAction(this);

        }

        /// <summary>
        /// Picks a branch by whether the current game mode's stage text is non-empty.
        /// </summary>
        public class IsStageText : ConditionalAction
        {
            public IsStageText(Action actionA, Action actionB) : base(actionA, actionB)
            {

            }
            protected override bool ConditionCheck()
            {
                return (GameMode.current.GetStageText() != string.Empty);
            }

        }

        /// <summary>
        /// Copies the current stage text into the TextMesh and returns Stopped, so it finishes in a
        /// single step.
        /// </summary>
        public class SetStateText : Action
        {
            TextMesh m_textMesh;

            public SetStateText(TextMesh textMesh)
            {
                m_textMesh = textMesh;
            }
            protected override ActionStatus Step()
            {
                m_textMesh.text = GameMode.current.GetStageText();
                return ActionStatus.Stopped;
            }
        }

        /// <summary>
        /// Called through a DelegateAction on onShow, so these lists are registered with the
        /// fast-forward manager each time the countdown shows.
        /// </summary>
        public void SetupSpeedUpActions()
        {
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onShow);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onExpandToPlay);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onCountDownPieceGeneral);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onStartList);
            
            
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onCountDownPiece[0]);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onCountDownPiece[1]);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onCountDownPiece[2]);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onHide);
            FastForwardIconManager.Get().AddSecondaryTarget(playCountDownObject.onShow);
        }

        /// <summary>
        /// Moves each of the first numActivePlayers entries of activePlayers 0.5 units down in
        /// sticky offset.
        /// </summary>
        public void SetSticky()
        {
            List<PlayerStats> players = PlayerManager.main.activePlayers;
            for (int i = 0; i < PlayerManager.main.numActivePlayers; i++)
            {
                players[i].c_playerMovement.stickyOffset += Vector3.down  * .5f;
            }
        }

        /// <summary>
        /// The old icon is detached only if it is still under the anchor, so an icon already moved
        /// elsewhere keeps its parent; the new icon takes the special colour at the background-info
        /// alpha.
        /// </summary>
        public void SetModeIcon(LemonObject icon, bool deactivateOnUnshow)
        {
			m_activateModeIcon.target = icon.gameObject;
			m_deactivateModeIcon.target = icon.gameObject;

			m_onModeIconFinish.condition = deactivateOnUnshow;

			m_resetModeIconPosition.target = icon.transform;
			m_showIcon.SetAction(icon.Show());
			m_hideIcon.SetAction(icon.Hide());

      		if(m_icon != null && m_icon.transform.parent == m_iconParent.transform)
      		{
          		m_icon.transform.parent = null;
			}

			m_icon = icon;

			m_icon.transform.parent = m_iconParent.transform;
			Color color = StyleManager.Get().GetSpecialColor();
			Color finalColor = new Color(color.r, color.g, color.b, StyleManager.Get().GetBackgroundInfoAlpha());

            m_icon.color = finalColor;
		}

        HideAction m_hideSpecific;

        /// <summary>
        /// True while the nested hide action is running.
        /// </summary>
        public bool Rewinding()
        {
            return m_hideSpecific.isActive;
        }

        private class HideAction : ActionParallelList
        {
            public StartCountDown target;
            public HideAction(StartCountDown target)
            {
                this.target = target;
            }

            /// <summary>
            /// Clears its child list on every start; if a rewind is running it leaves everything
            /// alone, otherwise it stops an active start action together with m_countDownAction.
            /// </summary>
            protected override void OnStart()
        {
            Clear();
           
            if (target.m_rewindCountDown.IsActive())
            {

            }
            else if (target.m_countDownPlay.IsActive())
            {
                target.m_countDownPlay.Stop();
                target.m_countDownAction.Stop();
            }
	         
            base.OnStart();
        }

        }

        
        /// <summary>
        /// The full countdown animation is chosen only when m_countDownAction is not already
        /// active.
        /// </summary>
        public void Reset()
        {
            m_countDownAnimation.condition = !m_countDownAction.IsActive();
        }

        public void Deactivate()
        {
            // Restores the full-animation choice before hiding, so the next Show plays the
            // complete countdown.
            m_countDownAnimation.condition = true;
            m_hideSpecific.Execute();
        }
        
		/// <summary>
		/// Returns the shared start action rather than a new one, so every caller drives the same
		/// state.
		/// </summary>
		public override Action Show()
		{
			return m_countDownPlay;
		}

        public Action PlayIcon()
        {
            return m_countDownPlay;
        }

        public Action Rewind()
        {
            return m_rewindCountDown;
        }

    }

}
