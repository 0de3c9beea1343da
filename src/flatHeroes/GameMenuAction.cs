/*
 * Runs the main game menu as a long-lived action. OnStart builds a tree of GameMenuOption entries
 * and GameSubMenu levels, places the title, the start button and the four player squares, and
 * restores the last chosen path. Each Step advances the palette hint timer, handles palette
 * switching, pulses the player squares to the music spectrum and passes input to the root
 * GameSubMenu. When the root reports that a leaf was chosen, OnOptionSelected writes mode, arena
 * size or level index into Game.matchSetup and stores the chosen path for the next visit, and the
 * action stops. Event handlers react to palette, language and submenu-open events, switching to a
 * world palette while a campaign world's level list is open.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public partial class GameMenuAction : ActionList 
	{
		/// <summary>
		/// One selectable entry. It holds its title and the layout of the four player squares while
		/// it is selected (position, scale and start delay per square). It may own a child
		/// GameSubMenu. Its padding widens the gap before it in the text row. It also carries the
		/// decorations (menu label, left bar, rank marker) that GameSubMenu shows and hides with
		/// it.
		/// </summary>
		private class GameMenuOption
		{
			/// <summary>
			/// Base horizontal spacing between neighbouring option texts. GameSubMenu multiplies
			/// the distance in visible indices by it, and an appearing option starts its padding
			/// animation at minus this value.
			/// </summary>
			public static float s_defaultPadding = 2.2f;
			/// <summary>
			/// Chooses which marker GameSubMenu.InitMenu attaches beside the text. SquareCompleted
			/// gives a level-complete marker; Rank1..Rank4 give a score rank numbered 1..4, found
			/// by subtracting Rank1 and adding one.
			/// </summary>
			public enum PowerSquare
			{
				None,
				SquareCompleted,
				Rank1,
				Rank2,
				Rank3,
				Rank4,
				
				Count,
			};
			
			/// <summary>
			/// Count here means the title is a literal string, not a localization key. GameSubMenu
			/// only registers the text mesh for translation when this is not Count.
			/// </summary>
			private LocalizationManager.FlatHeroesText m_textId;
			/// <summary>
			/// Parameter inserted into the translated title, for example the world number. It is
			/// kept so GameSubMenu can register the text mesh with the same parameter.
			/// </summary>
			private string m_translatedTextParameter = string.Empty;
			private string m_optionTitle;
		
			/// <summary>
			/// Extra gap before this option, used to separate groups of entries. m_wordPadding is
			/// the part measured from the rendered text width.
			/// </summary>
			private float m_extraPadding;
			private float m_wordPadding;
			private bool m_showLeftBar;
			private Quadrilateral m_leftBar;

			/// <summary>
			/// Full width and height the left bar scales to on show and hover. The hide action
			/// scales its height back to zero while keeping this width.
			/// </summary>
			private float m_leftbarWidth = 0.01f;
			private float m_leftBarHeight = 0.4f;

			/// <summary>
			/// Indexed by player square 0..3. The Create*Menu builders fill these, and GameSubMenu
			/// reads them whenever this option becomes the selected one.
			/// </summary>
			private Vector3[] m_playerPos;
			private float[] m_playerScale;
			private float[] m_playerAnimDelay;

			/// <summary>
			/// Child level opened when this option is chosen. Options without one are leaves, and
			/// choosing one ends the menu through OnOptionSelected.
			/// </summary>
			private GameSubMenu m_subOption;

			/// <summary>
			/// Inactive options are skipped by navigation and layout. m_appearing marks an option
			/// being faded in by GenerateSetActive.
			/// </summary>
			private bool m_active;
			private bool m_appearing;

			/// <summary>
			/// Created by GenerateSetActive. Until then both are null, and the getters fall back to
			/// the stored padding and to no alpha override.
			/// </summary>
			private FloatInterpolation m_paddingInterpolation;
			private FloatInterpolation m_alphaInterpolation;

			/// <summary>
			/// Which rank marker GameSubMenu attaches; the default is None.
			/// </summary>
			private PowerSquare m_hasPowerSquare;

			/// <summary>
			/// Optional "New" label. Most options have none, so every decoration method checks for
			/// null first.
			/// </summary>
			private MenuLabel m_menuLabel;

			/// <summary>
			/// Resolves the localized title once. SetTranslatedTextParameter resolves it again when
			/// a parameter is needed.
			/// </summary>
			public GameMenuOption(LocalizationManager.FlatHeroesText textId)
			{
				m_active = true;
				m_textId = textId;
				m_optionTitle = LocalizationManager.Get().GetTranslatedText(textId).stringText;
				m_playerPos = new Vector3[4];
				m_playerScale = new float[4];
				m_playerAnimDelay = new float[4];
				for(int i = 0; i < 4; ++i)
				{
					m_playerAnimDelay[i] = 0f;
				}
				
				m_extraPadding = 0f;
				m_wordPadding = 0f;

				m_appearing = false;
			}
			/// <summary>
			/// Constructor for literal titles such as level numbers or "X". textId is set to Count
			/// so no translation is attached.
			/// </summary>
			public GameMenuOption(string textString)
			{
				m_active = true;
				m_textId = LocalizationManager.FlatHeroesText.Count;
				m_optionTitle = textString;
				m_playerPos = new Vector3[4];
				m_playerScale = new float[4];
				m_playerAnimDelay = new float[4];
				for(int i = 0; i < 4; ++i)
				{
					m_playerAnimDelay[i] = 0f;
				}
				
				m_extraPadding = 0f;
				m_wordPadding = 0f;
				
				m_appearing = false;
			}

			// GETTERS
			public LocalizationManager.FlatHeroesText textId
			{
				get { return m_textId; }
			}
			public string translatedTextParameter
			{
				get { return m_translatedTextParameter; }
			}
			public bool hasLeftBar
			{
				get { return m_showLeftBar; }
			}
			

			public void SetLocked(bool locked)
			{
				
			}

			/// <summary>
			/// Stores the parameter so GameSubMenu can pass it on to AddTranslatedTextMesh, and
			/// rebuilds the title with it, as for the world names built from i+1.
			/// </summary>
			public void SetTranslatedTextParameter(string parameter)
			{
				m_translatedTextParameter = parameter;
				m_optionTitle = LocalizationManager.Get().GetTranslatedTextWithParameter(textId, parameter).stringText;
			}

			/// <summary>
			/// Shows a hidden option with an animation. Alpha goes from 0 to 1 over one second
			/// while the padding grows from -s_defaultPadding to its final extra plus word padding
			/// with an overshooting ease, and the hover decorations start 0.1 s later. The option
			/// becomes active at once so navigation counts it, and m_appearing makes the layout
			/// code read the animated values.
			/// </summary>
			public Action GenerateSetActive()
			{
				SetActive(true);
				m_appearing = true;

				ActionParallelList shoeAllFlatHeroesParallelActionsAction = new ActionParallelList();

				m_alphaInterpolation = new FloatInterpolation(0f, 1f, 1f, Ease.InSin);
				m_paddingInterpolation = new FloatInterpolation(-s_defaultPadding, m_extraPadding + m_wordPadding, 1f, Ease.OutBack);
				shoeAllFlatHeroesParallelActionsAction.Add(m_alphaInterpolation);
				shoeAllFlatHeroesParallelActionsAction.Add(m_paddingInterpolation);
				shoeAllFlatHeroesParallelActionsAction.AddWithDelay(GetExtraHoverAction(), 0.1f);
				
				return shoeAllFlatHeroesParallelActionsAction;
			}
			public void SetActive(bool active)
			{
				m_active = active;
			}
			public bool IsActive()
			{
				return m_active;
			}
			/// <summary>
			/// True while the appear animation is pending or running. Layout code treats such
			/// options like active ones.
			/// </summary>
			public bool IsAppearing()
			{
				return m_appearing || ((m_alphaInterpolation != null) && m_alphaInterpolation.isActive);
			}
			public void SetMenuLabel(MenuLabel menuLabel)
			{
				m_menuLabel = menuLabel;
			}
			public MenuLabel GetMenuLabel()
			{
				return m_menuLabel;
			}
			/// <summary>
			/// Nothing happens without a label. Otherwise the hide animation starts, and the label
			/// object is destroyed one second later so the hide can finish first.
			/// </summary>
			public void DestroyMenuLabel()
			{
				if(m_menuLabel != null)
				{
					GetExtraHideAction().ExecuteMolon();
					
					DestroyGameObject destroyAction = new DestroyGameObject(m_menuLabel.gameObject);
					destroyAction.SetDelay(1f);
					destroyAction.Execute();
				}
			}
			/// <summary>
			/// Anchors the label to the option's parent transform, shifted right past the text by
			/// 0.7 plus the word padding and up by 0.3.
			/// </summary>
			public void SetMenuLabelFollowObject(Transform parentObject)
			{
				if(m_menuLabel != null)
				{
					m_menuLabel.SetFollowObject(parentObject, new Vector3(0.7f + m_wordPadding, 0.3f, 0f));
				}
			}

			/// <summary>
			/// Called every frame from GameSubMenu.Update and from UpdatePaddings. It refits the
			/// label width, copies the text's current colour so the label fades with it, and
			/// re-anchors the label after the padding changed.
			/// </summary>
			public void UpdateLabel(TwoSidedWithTextControl myTextObject, TextMesh textMesh)
			{
				if(m_menuLabel == null) { return; }

				m_menuLabel.UpdateWidth();
				m_menuLabel.color = textMesh.color;
				SetMenuLabelFollowObject(myTextObject.transform.parent);
			}


			/// <summary>
			/// Decorations for an option that is visible but not selected. The label collapses to
			/// its circle unless it is already expanded or heading there, and the left bar grows to
			/// full size over 0.1 s from its current scale.
			/// </summary>
			public Action GetExtraShowAction()
			{
				ActionParallelList extraActions = new ActionParallelList();
				
				if((m_menuLabel != null) && m_menuLabel.GetCurrentState() != MenuLabel.State.Expanded && m_menuLabel.GetTargetState() != MenuLabel.State.Expanded)
				{
					extraActions.Add(m_menuLabel.SetState(MenuLabel.State.CircleShape));
				}
				
				if(m_showLeftBar)
				{
					ScaleInterpolation bar = new ScaleInterpolation(m_leftBar.transform, new Vector3(m_leftbarWidth, m_leftBarHeight, 1f), 0.1f, Ease.OutQuad);
					bar.useCurrentValueAsStart = true;
					extraActions.Add(bar);
				}
			
				
				return extraActions;
			}
			/// <summary>
			/// Decorations for a level that closes. The label turns off and the bar shrinks to zero
			/// height; both start after a 0.1 s delay so the text hide animation leads.
			/// </summary>
			public Action GetExtraHideAction()
			{
				ActionParallelList extraActions = new ActionParallelList();

				if(m_menuLabel != null)
				{
					extraActions.Add(m_menuLabel.SetState(MenuLabel.State.Off));
				}
				
				if(m_showLeftBar)
				{
					ScaleInterpolation bar = new ScaleInterpolation(m_leftBar.transform, new Vector3(m_leftbarWidth, 0f, 1f), 0.1f, Ease.InQuad);
				
					bar.useCurrentValueAsStart = true;
					extraActions.Add(bar);
				}
				
				return new DelayedAction(extraActions, 0.1f);
			}
			/// <summary>
			/// Decorations for the selected option. The label expands and the bar grows to full
			/// height, more slowly than in GetExtraShowAction (0.2 s instead of 0.1 s).
			/// </summary>
			public Action GetExtraHoverAction()
			{
				ActionParallelList extraActions = new ActionParallelList();
				
				if(m_menuLabel != null)
				{
					extraActions.Add(m_menuLabel.SetState(MenuLabel.State.Expanded));
				}
				
				if(m_showLeftBar)
				{
					ScaleInterpolation bar = new ScaleInterpolation(m_leftBar.transform, new Vector3(m_leftbarWidth, m_leftBarHeight, 1f), 0.2f, Ease.OutQuad);
				
					bar.useCurrentValueAsStart = true;
					extraActions.Add(bar);
				}
			
				
				return extraActions;
			}
			/// <summary>
			/// Returns Action.dummy when there is no label, so callers can always execute the
			/// result.
			/// </summary>
			public Action GetExtraUnHoverAction()
			{
				if(m_menuLabel != null)
				{
					return m_menuLabel.SetState(MenuLabel.State.CircleShape);
				}
				
				return Action.dummy;
			}

			
			/// <summary>
			/// Creates the separator bar at zero height, so it only becomes visible through the
			/// show or hover actions. It is coloured with the special colour and registered to
			/// follow palette changes.
			/// </summary>
			public void AddLeftBar()
			{
				m_showLeftBar = true;
				m_leftBar = Quadrilateral.GenerateGameObject();
				m_leftBar.name = "leftBar";
				m_leftBar.AddOffset(-Vector3.up * 0.1f);
				m_leftBar.transform.localScale = new Vector3(m_leftbarWidth, 0f, 1f);
				m_leftBar.color = StyleManager.Get().GetSpecialColor();
				
				ChangeColorPaletteAction.Get().AddLemonObject(m_leftBar, Palette.ColorType.Special);
			}
			/// <summary>
			/// Parents the bar to the option's text parent and centres it in the gap before the
			/// text at x = -((2.2 + extra) / 2 + word). With extra padding 0.72 and word padding 0,
			/// x is -1.46.
			/// </summary>
			public void UpdateLeftBar(Transform parentObject)
			{
				if(m_showLeftBar)
				{
					m_leftBar.transform.parent = parentObject;
					m_leftBar.transform.localPosition = -Vector3.right * (((s_defaultPadding + m_extraPadding) * 0.5f) + m_wordPadding);
				}
			}
			/// <summary>
			/// Removes the bar from palette changes before hiding it, then destroys it one second
			/// later.
			/// </summary>
			public void DestroyLeftBar()
			{
				if(m_showLeftBar)
				{
					ChangeColorPaletteAction.Get().RemoveLemonObject(m_leftBar);	
					GetExtraHideAction().ExecuteMolon();
					
					DestroyGameObject destroyAction = new DestroyGameObject(m_leftBar.gameObject);
					destroyAction.SetDelay(1f);
					destroyAction.Execute();
				}
			}

			public void SetWordPadding(float padding)
			{
				m_wordPadding = padding;
			}
			public void SetExtraPadding(float padding)
			{
				m_extraPadding = padding;
			}
			/// <summary>
			/// Extra shift, in spacing units, that GameSubMenu adds to the other options while this
			/// selected option appears: (animated padding - extra + word) * 0.25. Once no animation
			/// runs it is 0.
			/// </summary>
			public float GetAppearingPadding()
			{
				if(m_appearing || ((m_paddingInterpolation != null) && m_paddingInterpolation.isActive))
				{
					return (m_paddingInterpolation.val - m_extraPadding + m_wordPadding) * 0.25f;
				}
				else
				{
					return 0f;
				}
			}
			/// <summary>
			/// While the option is appearing, returns the animated padding instead of the stored
			/// one, so neighbours slide aside as the option grows in.
			/// </summary>
			public float GetExtraPadding()
			{
				if(m_appearing || ((m_paddingInterpolation != null) && m_paddingInterpolation.isActive))
				{
					return m_paddingInterpolation.val;
				}
				else
				{
					return m_extraPadding;
				}
			}
			public float GetWordPadding()
			{
				return m_wordPadding;
			}
			/// <summary>
			/// Returns the animated alpha while the appear animation runs, or -1 when the text
			/// should use its normal alpha. The first call that finds the interpolation running
			/// clears m_appearing; after that, IsAppearing depends only on the interpolation.
			/// </summary>
			public float GetOverridenAlpha()
			{
				if((m_alphaInterpolation != null) && m_alphaInterpolation.isActive)
				{
					m_appearing = false;
					return m_alphaInterpolation.val;
				}
				else if(m_appearing)
				{
					return m_alphaInterpolation.val;
				}
				else
				{
					return -1f;
				}
			}
			public void SetHasPowerSquare(PowerSquare powerSquareType)
			{
				m_hasPowerSquare = powerSquareType;
			}
			public PowerSquare GetHasPowerSquare()
			{
				return m_hasPowerSquare;
			}
			public string GetTitle()
			{
				return m_optionTitle;
			}
			/// <summary>
			/// The square index must be 0..3, since all three arrays have four entries.
			/// </summary>
			public void SetPlayerPos(int i, Vector3 pos)
			{
				m_playerPos[i] = pos;
			}
			public void SetPlayerScale(int i, float scale)
			{
				m_playerScale[i] = scale;
			}
			public void SetPlayerAnimDelay(int i, float delay)
			{
				m_playerAnimDelay[i] = delay;
			}
			public Vector3 GetPlayerPos(int i)
			{
				return m_playerPos[i];
			}
			public float GetPlayerScale(int i)
			{
				return m_playerScale[i];
			}
			public float GetPlayerAnimDelay(int i)
			{
				return m_playerAnimDelay[i];
			}
			public void SetSubOption(GameSubMenu subOption)
			{
				m_subOption = subOption;
			}
			public GameSubMenu GetSubOption()
			{
				return m_subOption;
			}
		};
		
		/// <summary>
		/// Order of the top-level entries. These values index the main menu option array and are
		/// compared with GetChosenOption(0) in OnOptionSelected.
		/// </summary>
		enum MenuOptions
		{
			Waves,
			Challenges,
			VersusModes,
			Trials,
			Exit,
			
			Count,
		};
		/// <summary>
		/// Entry indices of the versus sub-level. OnStart uses the same values in
		/// oldUnlockableMenuOptions.
		/// </summary>
		enum VersusModeSubOptions
		{
			Zones,
			Versus,
			Runner,
			Catch,
			
			Count,
		};
		/// <summary>
		/// Arena size indices, mapped to ArenaSize in OnOptionSelected. Versus, Catch and Runner
		/// use the same Small, Medium, Big order.
		/// </summary>
		enum ZonesSubOptions
		{
			Small,
			Medium,
			Big,
			
			Count,
		};
		enum VersusSubOptions
		{
			Small,
			Medium,
			Big,
			
			Count,
		};
		enum CatchSubOptions
		{
			Small,
			Medium,
			Big,
			
			Count,
		};
		enum RunnerSubOptions
		{
			Small,
			Medium,
			Big,
			
			Count,
		};
		/// <summary>
		/// Entries of the bonus sub-level built by CreateMultiplayerBonusMenu.
		/// </summary>
		enum BonusSubOptions
		{
			FlatBall,
			
			Count,
		};

		/// <summary>
		/// Set through SetComingFrom before the menu starts. It decides whether the start button is
		/// shown at once.
		/// </summary>
		private GoMenuTransitionAction.ComeFrom m_comeFrom;
		
		private ButtonIcon m_startButton;
		private FlatHeroesTitle m_textTitle;
		
		/// <summary>
		/// The four player squares used as the menu icon. GameSubMenu moves and scales them to the
		/// selected option's layout.
		/// </summary>
		private PlayerStats[] m_playerSquares;
		
		private GameSubMenu m_gameMenu;
		
		/// <summary>
		/// Parent of the player squares while the menu runs. Rotating it turns the icon to match
		/// the selected main option.
		/// </summary>
		private GameObject m_iconNode;
		
		/// <summary>
		/// Sequence that scrolls to newly unlocked options and reveals them. While it is active,
		/// Step only refreshes their layout and ignores input.
		/// </summary>
		private ActionList m_unlockingOptionAction;
		
		/// <summary>
		/// Chosen index for each menu level, root first. It is saved when an option is picked and
		/// replayed by OnStart to reopen the same place.
		/// </summary>
		private List<int> m_lastSelectedOptions = new List<int>();
		
		private List<MenuOptions> m_optionsJustUnlocked = new List<MenuOptions>();
		
		/// <summary>
		/// Static, so the time counted for palette hints keeps growing across menu visits.
		/// </summary>
		private static float ms_totalMenuTime = 0;
		
		
		/// <summary>
		/// Subscribes to the palette, submenu-open and language events here; OnStart makes no
		/// subscriptions.
		/// </summary>
		public GameMenuAction(FlatHeroesTitle titleLogo, PlayerStats[] playerSquares)
		{
			name = "gameMenuAction";

			m_inWavesWorld = false;
			changedPaletteInWavesWorld = false;

			m_textTitle = titleLogo;
			
			m_playerSquares = playerSquares;

			m_iconNode = new GameObject("menuIcon");
			
			m_musicSamples = new float[m_numSamples];

			StyleManager.onPaletteChange.Subscribe(OnPaletteChange);
			GameSubMenu.onMenuOpen.Subscribe(OnMenuOpen);
			LocalizationManager.onGameLanguageChange.Subscribe(OnGameLanguageChange);
		}
		
		protected override void OnStart()
		{
			GameStats.OnMenuEnter();

			// Remembers the player's own palette unless the menu is reversing or a world palette
			// is showing, so leaving a world can restore it.
			if(GameMenu.GetAction().IsReversed() == false && m_inWavesWorld == false)
			{
				lastSelectedPalette = StyleManager.currentPalette;
			}


            // Versus modes that can be locked. The two arrays are parallel: entry i of
            // oldUnlockables controls entry i of oldUnlockableMenuOptions.
            var oldUnlockables = new UnlockableManager.UnlockItem[]
            {
				UnlockableManager.UnlockItem.GameModeCatch,
				UnlockableManager.UnlockItem.GameModeRunner,
				UnlockableManager.UnlockItem.GameModeZones
			};

            var oldUnlockableMenuOptions = new VersusModeSubOptions[]
            {
                VersusModeSubOptions.Catch,
                VersusModeSubOptions.Runner,
                VersusModeSubOptions.Zones
            };


            var unlockableManager = UnlockableManager.Get();
            m_optionsJustUnlocked.Clear();
            // Modes that are already unlocked are marked as shown.
            for (int i = 0; i < oldUnlockableMenuOptions.Length; i++)
            {
                var unlockStatus = unlockableManager.GetUnlockStatus(oldUnlockables[i]);
                if (unlockStatus == UnlockableManager.UnlockStatus.Unlocked)
                {
                    unlockableManager.SetShownStatus(oldUnlockables[i]);
                }

            }

            // Clears the previous match: quick start is turned off, the level is unloaded and the
            // match setup is reset before the menu is rebuilt.
            Game.Get().quickStart = false;
            LevelManager.Get().UnloadLevel(GameManagersSet.main);
            Game.matchSetup.Reset();
			
			// Only the first of the three layer slots is filled.
			SongLayer.Type[] songLayers = new SongLayer.Type[3];
			songLayers[0] = SongLayer.Type.Intro0;
			MusicManager.Get().ActivateSongLayersSolo(songLayers);
			MusicManager.Get().SetGameVolume(1f, 0.6f, Ease.InQuad);
			GameMenu.GetAction().SetReverse(false);
			
			Color specialColor = StyleManager.Get().GetSpecialColor();
			
			// Adds active players up to PlayerManager.numPlayers and then sets four active
			// players, so every icon square exists.
			for(int i = Game.playerManager.numActivePlayers; i < PlayerManager.numPlayers; ++i)
			{
				Game.playerManager.AddActivePlayer();
			}
			Game.playerManager.SetNumActivePlayers(4);
			
			PlayerStats[] playerSquares = Game.playerManager.allPlayers;
			// Each square is switched to icon mode, allowed to recolour with the palette,
			// reparented and straightened.
			for(int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				playerSquares[i].SetMode(flatHeroes.PlayerStats.Mode.Icon);
				playerSquares[i].allowPaletteRotate = true;
				
				playerSquares[i].Reparent();
				
				playerSquares[i].transform.rotation = Quaternion.identity;
			}
			
			Camera myCam = Camera.main;
			float cameraWidth = myCam.pixelWidth;
			float cameraHeight = myCam.pixelHeight;
			
			// The icon node sits at 50% of the screen width and 55% of its height, at depth 2.
			// GameSubMenu uses the same screen point as the origin for square positions.
			m_iconNode.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(0.5f * cameraWidth, 0.55f * cameraHeight, 2f));
			
			// Must run before the menus are built, because GameSubMenu.InitMenu creates the shared
			// rotation around square 0's parent. m_playerSquares needs at least four entries.
			for(int i = 0; i < 4; ++i)
			{
				m_playerSquares[i].transform.parent = m_iconNode.transform;
			}
			
			
			// Title
			m_textTitle.gameObject.SetActive(true);
			
			// The title moves to 82% of the screen height.
			Vector3 titlePos = Camera.main.ScreenToWorldPoint(new Vector3(0.5f * cameraWidth, 0.82f * cameraHeight, 2f));
			PositionInterpolation titlePositionInterpolation = new PositionInterpolation(m_textTitle.transform, titlePos, 0.1f, Ease.InCirc);
			titlePositionInterpolation.ExecuteMolon();
			
			m_startButton = ButtonIcon.Get(GamePad.XboxButton.A, "__", "Select");
			m_startButton.useReactColor = true;
			
			// The start button sits at the bottom centre, 8% of the screen height up.
			Vector3 startButtonLocalPos = new Vector3(0.5f, 0.08f);
			Vector3 startButtonPos = Camera.main.ScreenToWorldPoint(new Vector3(startButtonLocalPos.x * cameraWidth, startButtonLocalPos.y * cameraHeight, 2f));
			m_startButton.transform.position = startButtonPos;
			m_startButton.transform.localScale = Vector3.one * 0.04f;
			
			m_startButton.SetColor(specialColor);
			m_startButton.GetComponent<Renderer>().material.color = specialColor;
			
			// Registered with both the palette action and the interface manager; OnFinish undoes
			// both.
			ChangeColorPaletteAction.Get().AddButton(m_startButton);
			
			InterfaceManager.Get().RegisterButton(m_startButton);
			
			m_startButton.mode = lemon.flat.ButtonIcon.Mode.Press;


			// Normally the button is shown at once. During an unlock sequence it is appended to
			// that sequence instead, unless the menu was reached from a game.
			if (m_optionsJustUnlocked.Count == 0 || m_comeFrom == GoMenuTransitionAction.ComeFrom.Game) 
			{
				m_startButton.Show().Execute();
			}


            // Root level. The Create*Menu calls below build each child tree and call InitMenu on
            // it before the root's InitMenu links them.
            m_gameMenu = new GameSubMenu("MainMenu", m_playerSquares);

		// Array slots follow MenuOptions. Waves and Exit get the chunk padding of 0.72, and Trials
		// is built but starts hidden.
		GameMenuOption[] mainMenuOptions = new GameMenuOption[(int)MenuOptions.Count];
			mainMenuOptions[(int)MenuOptions.Waves] = CreateMultiplayerWavesMenu();
			mainMenuOptions[(int)MenuOptions.Waves].SetExtraPadding(m_chunkPadding);
			
			mainMenuOptions[(int)MenuOptions.VersusModes] = CreateMultiplayerVersusParentMenu();
			mainMenuOptions[(int)MenuOptions.Trials] = CreateTrialsSingleMenu();
			mainMenuOptions[(int)MenuOptions.Challenges] = CreateChallengesMenu();
			mainMenuOptions[(int)MenuOptions.Trials].SetActive(false);

            // Hides each versus mode that is still locked.
            for (int i = 0; i < oldUnlockables.Length; i++)
            {
                var unlockStatus = unlockableManager.GetUnlockStatus(oldUnlockables[i]);
                if (unlockStatus == UnlockableManager.UnlockStatus.Locked)
                {
                    mainMenuOptions[(int)MenuOptions.VersusModes].GetSubOption().GetMenuOptions((int)oldUnlockableMenuOptions[i]).SetActive(false);
                }
            }

			mainMenuOptions[(int)MenuOptions.Exit] = CreateExitMenu();
			mainMenuOptions[(int)MenuOptions.Exit].SetExtraPadding(m_chunkPadding);
			// Exit gets a left bar as its separator.
			mainMenuOptions[(int)MenuOptions.Exit].AddLeftBar();

            // The root starts on index 0 (Waves); InitMenu also makes this level the parent of
            // every child level.
            m_gameMenu.InitMenu(mainMenuOptions, 0);

			// Must run after InitMenu, because the offset depends on how many main options are
			// active.
			UpdateExitOffset(mainMenuOptions[(int)MenuOptions.Exit]);

			// Unlock sequence. Starting from the remembered top-level option, or the first one,
			// the menu scrolls to each newly unlocked entry, waits, fades it in and re-lays out
			// the whole tree 0.1 s later. Only the first remembered level is kept, so the menu
			// reopens at the top level.
			if(m_optionsJustUnlocked.Count > 0)
			{
				int previousSelectedOption = 0;
				if(m_lastSelectedOptions.Count > 0)
				{
					previousSelectedOption = m_lastSelectedOptions[0];
				}
				m_lastSelectedOptions.Clear();
				m_lastSelectedOptions.Add(previousSelectedOption);

				m_unlockingOptionAction = new ActionList();
				m_unlockingOptionAction.Add(new WaitAction(0.25f));
				for(int i = 0; i < m_optionsJustUnlocked.Count; ++i)
				{
					Action setActiveAction = mainMenuOptions[(int)m_optionsJustUnlocked[i]].GenerateSetActive();

					// Each scroll starts from the previous target, so several unlocks are visited
					// one after another.
					m_unlockingOptionAction.Add(m_gameMenu.GenerateChooseOption(previousSelectedOption, (int)m_optionsJustUnlocked[i]));
					m_unlockingOptionAction.Add(new WaitAction(0.1f));
					m_unlockingOptionAction.Add(setActiveAction);
					m_unlockingOptionAction.Add(new DelayedAction(new GameSubMenu.AnimateAllOptionChanges(m_gameMenu), 0.1f));
					// Starts the text rotation for the entry right away, before the sequence
					// reaches it.
					m_gameMenu.UnlockingOption((int)m_optionsJustUnlocked[i]);

					previousSelectedOption = (int)m_optionsJustUnlocked[i];
				}

        		m_unlockingOptionAction.Execute();


				if (m_comeFrom != GoMenuTransitionAction.ComeFrom.Game)
				{
					m_unlockingOptionAction.Add(m_startButton.Show());
				}
				m_optionsJustUnlocked.Clear();
			}


			// Adds a "New" label to each visible top-level option whose game mode was never
			// played. Waves and VersusModes are skipped here and labelled inside their own
			// sub-levels. Exit has no mode, so gameMode stays Count and it gets no label.
			for(int i = 0; i < mainMenuOptions.Length; ++i)
			{
				if(i == (int)MenuOptions.Waves || i == (int)MenuOptions.VersusModes)
				{
					continue;
				}
				if(mainMenuOptions[i].IsActive() || mainMenuOptions[i].IsAppearing())
				{
					MenuOptions menuOption = (MenuOptions)i;
					Game.Mode gameMode = Game.Mode.Count;
					Game.MetaMode metaGameMode = Game.MetaMode.Count;
					
					switch(menuOption)
					{
					case MenuOptions.Waves:
						gameMode = Game.Mode.Coop;
						break;
					case MenuOptions.Trials:
						gameMode = Game.Mode.TrialsSingle;
						break;
					case MenuOptions.Challenges:
						gameMode = Game.Mode.Challenges;
						break;
					}
					
					if(gameMode != Game.Mode.Count || metaGameMode != Game.MetaMode.Count)
					{
						// A label is created only for a mode with zero recorded plays.
						if(SaveGameManager.Get().GetNumTimesPlayedMode(gameMode) == 0)
						{
							MenuLabel menuLabel = CreateMenuLabel(LocalizationManager.FlatHeroesText.New);
				
							mainMenuOptions[i].SetMenuLabel(menuLabel);
						}
					}
				}
			}
			
			// Opens the root as if entering from above; the loop below then applies the remembered
			// path.
			m_gameMenu.OpenMenu(true);
			
			// Replays the saved path: each level gets its saved choice, and only the deepest one
			// is left open. For [0, 2, 3] the root selects Waves, the world level selects index 2,
			// and the level list selects index 3 and is the open level.
			for(int i = 0; i < m_lastSelectedOptions.Count; ++i)
			{
				m_gameMenu.SetChosenOption(i, m_lastSelectedOptions[i]);
				m_gameMenu.SetOpen(i, i == (m_lastSelectedOptions.Count - 1));
			}
			
			ActionList enableOptionsAction = new ActionList();
		
			enableOptionsAction.Add(new WaitAction(0.1f));
			enableOptionsAction.Execute();


            OptionsMenu.Get().EnableOptionsMenu();
			VersionLabel.Get().Show().Execute();
		
			base.OnStart();
		}

		/// <summary>
		/// Turns the icon node to the rotation of the remembered top-level option: 90 degrees per
		/// visible option before it, plus one more step when Trials is unlocked. With VersusModes
		/// remembered and Waves and Challenges visible, the index is 2, giving 180 degrees, or 270
		/// when Trials is unlocked.
		/// </summary>
		public void ResetValues()
		{
			m_iconNode.transform.rotation = Quaternion.identity;
			if(m_lastSelectedOptions.Count > 0 && m_gameMenu != null)
			{
				int totalIndex = m_gameMenu.GetOptionIndex(m_lastSelectedOptions[0]);
				
                var oldUnlockables = new UnlockableManager.UnlockItem[]
                {
					UnlockableManager.UnlockItem.GameModeTrials
				};
                var oldUnlockableMenuOptions = new MenuOptions[]
                {
                    MenuOptions.Trials
                };

                var unlockableManager = UnlockableManager.Get();
                for (int i = 0; i < oldUnlockableMenuOptions.Length; i++)
                {
                    UnlockableManager.UnlockStatus unlockStatus = unlockableManager.GetUnlockStatus(oldUnlockables[i]);
                    if (unlockStatus == UnlockableManager.UnlockStatus.Unlocked)
                    {
						totalIndex += 1;
						break;
                    }
                    
                }

			
				m_iconNode.transform.Rotate(Vector3.back * totalIndex * 90f);
			}
		}
		
		/// <summary>
		/// Creates a label at scale 0.22. Callers attach it with SetMenuLabel, and the option
		/// destroys it in DestroyMenuLabel.
		/// </summary>
		private MenuLabel CreateMenuLabel(LocalizationManager.FlatHeroesText textId)
		{
			MenuLabel menuLabel = MenuLabel.GenerateGameObject(textId, FontType.OpenSansRegular);
			menuLabel.transform.localScale = Vector3.one * 0.22f;

			return menuLabel;
		}


		/// <summary>
		/// Four squares at the corners (±0.08, ±0.08) with scale 0.11. The X and Y tables put
		/// squares 0..3 at bottom-left, top-left, top-right and bottom-right; every builder uses
		/// the same tables.
		/// </summary>
		private GameMenuOption CreateQuickMatchMenu()
		{
			GameMenuOption quickMatchMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.QuickMatch);
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				quickMatchMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				quickMatchMenu.SetPlayerScale(i, defaultScale);
			}
			
			return quickMatchMenu;
		}
		/// <summary>
		/// Versus group. Its child level holds the four versus modes and defaults to index 1
		/// (Versus).
		/// </summary>
		private GameMenuOption CreateMultiplayerVersusParentMenu()
		{
			GameMenuOption versusParentMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Versus);
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				versusParentMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				versusParentMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu versusParentSubMenu = new GameSubMenu("VerusModes", m_playerSquares);
			
			GameMenuOption[] versusParentOptions = new GameMenuOption[(int)VersusModeSubOptions.Count];
			
			versusParentOptions[(int)VersusModeSubOptions.Zones] = CreateMultiplayerZonesMenu();
			versusParentOptions[(int)VersusModeSubOptions.Zones].SetExtraPadding(m_chunkPadding);
			versusParentOptions[(int)VersusModeSubOptions.Versus] = CreateMultiplayerVersusMenu();
			versusParentOptions[(int)VersusModeSubOptions.Runner] = CreateMultiplayerRunnerMenu();
			versusParentOptions[(int)VersusModeSubOptions.Catch] = CreateMultiplayerCatchMenu();
			
			versusParentSubMenu.InitMenu(versusParentOptions, 1);
			versusParentMenu.SetSubOption(versusParentSubMenu);
			
			// Labels each other mode that was never played. Versus itself is skipped by the
			// continue and gets no label here.
			for(int i = 0; i < versusParentOptions.Length; ++i)
			{
				if(i == (int)VersusModeSubOptions.Versus)
				{
					continue;
				}
				if(versusParentOptions[i].IsActive() || versusParentOptions[i].IsAppearing())
				{
					VersusModeSubOptions menuOption = (VersusModeSubOptions)i;
					Game.Mode gameMode = Game.Mode.Count;
					Game.MetaMode metaGameMode = Game.MetaMode.Count;
					
					switch(menuOption)
					{
					case VersusModeSubOptions.Zones:
						gameMode = Game.Mode.Zones;
						break;
					case VersusModeSubOptions.Versus:
						gameMode = Game.Mode.DeathMatch;
						break;
					case VersusModeSubOptions.Runner:
						gameMode = Game.Mode.Runner;
						break;
					case VersusModeSubOptions.Catch:
						gameMode = Game.Mode.Catch;
						break;
					}
					
					if(gameMode != Game.Mode.Count)
					{
						if(SaveGameManager.Get().GetNumTimesPlayedMode(gameMode) == 0)
						{
							MenuLabel menuLabel = CreateMenuLabel(LocalizationManager.FlatHeroesText.New);
				
							versusParentOptions[i].SetMenuLabel(menuLabel);
						}
					}
				}
			}
			
			
			return versusParentMenu;
		}
		/// <summary>
		/// Battle entry with Small, Medium and Big arena choices. The spread grows (0.085, 0.1,
		/// 0.12) while the squares shrink (0.14, 0.11, 0.08); Medium is the default.
		/// </summary>
		private GameMenuOption CreateMultiplayerVersusMenu()
		{
			GameMenuOption versusMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Battle);
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				versusMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				versusMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu versusSubMenu = new GameSubMenu("LevelSize", m_playerSquares);
			
			GameMenuOption[] sizeOptions = new GameMenuOption[(int)VersusSubOptions.Count];
			
			sizeOptions[(int)VersusSubOptions.Small] = new GameMenuOption(LocalizationManager.FlatHeroesText.Small);
			
			defaultArea = 0.085f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)VersusSubOptions.Small].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)VersusSubOptions.Small].SetPlayerScale(i, 0.14f);
			}
			
			sizeOptions[(int)VersusSubOptions.Medium] = new GameMenuOption(LocalizationManager.FlatHeroesText.Medium);
			
			defaultArea = 0.1f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)VersusSubOptions.Medium].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)VersusSubOptions.Medium].SetPlayerScale(i, 0.11f);
			}
			
			sizeOptions[(int)VersusSubOptions.Big] = new GameMenuOption(LocalizationManager.FlatHeroesText.Big);
			
			defaultArea = 0.12f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)VersusSubOptions.Big].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)VersusSubOptions.Big].SetPlayerScale(i, 0.08f);
			}
			
			versusSubMenu.InitMenu(sizeOptions, 1);
			versusMenu.SetSubOption(versusSubMenu);
			
			
			return versusMenu;
		}
		/// <summary>
		/// Same arena-size layout and default as CreateMultiplayerVersusMenu, for Catch.
		/// </summary>
		private GameMenuOption CreateMultiplayerCatchMenu()
		{
			GameMenuOption catchMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Catch);
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				catchMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				catchMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu catchSubMenu = new GameSubMenu("LevelSize", m_playerSquares);
			
			GameMenuOption[] sizeOptions = new GameMenuOption[(int)CatchSubOptions.Count];
			
			sizeOptions[(int)CatchSubOptions.Small] = new GameMenuOption(LocalizationManager.FlatHeroesText.Small);
			
			defaultArea = 0.085f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)CatchSubOptions.Small].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)CatchSubOptions.Small].SetPlayerScale(i, 0.14f);
			}
			
			sizeOptions[(int)CatchSubOptions.Medium] = new GameMenuOption(LocalizationManager.FlatHeroesText.Medium);
			
			defaultArea = 0.1f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)CatchSubOptions.Medium].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)CatchSubOptions.Medium].SetPlayerScale(i, 0.11f);
			}
			
			sizeOptions[(int)CatchSubOptions.Big] = new GameMenuOption(LocalizationManager.FlatHeroesText.Big);
			
			defaultArea = 0.12f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)CatchSubOptions.Big].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)CatchSubOptions.Big].SetPlayerScale(i, 0.08f);
			}
			
			catchSubMenu.InitMenu(sizeOptions, 1);
			catchMenu.SetSubOption(catchSubMenu);
			
			
			return catchMenu;
		}
		/// <summary>
		/// Same arena-size layout and default as CreateMultiplayerVersusMenu, for Zones.
		/// </summary>
		private GameMenuOption CreateMultiplayerZonesMenu()
		{
			GameMenuOption zonesMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Zones);
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				zonesMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				zonesMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu zonesSubMenu = new GameSubMenu("LevelSize", m_playerSquares);
			
			GameMenuOption[] sizeOptions = new GameMenuOption[(int)ZonesSubOptions.Count];
			
			sizeOptions[(int)ZonesSubOptions.Small] = new GameMenuOption(LocalizationManager.FlatHeroesText.Small);
			
			defaultArea = 0.085f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)ZonesSubOptions.Small].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)ZonesSubOptions.Small].SetPlayerScale(i, 0.14f);
			}
			
			sizeOptions[(int)ZonesSubOptions.Medium] = new GameMenuOption(LocalizationManager.FlatHeroesText.Medium);
			
			defaultArea = 0.1f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)ZonesSubOptions.Medium].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)ZonesSubOptions.Medium].SetPlayerScale(i, 0.11f);
			}
			
			sizeOptions[(int)ZonesSubOptions.Big] = new GameMenuOption(LocalizationManager.FlatHeroesText.Big);
			
			defaultArea = 0.12f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)ZonesSubOptions.Big].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)ZonesSubOptions.Big].SetPlayerScale(i, 0.08f);
			}
			
			zonesSubMenu.InitMenu(sizeOptions, 1);
			zonesMenu.SetSubOption(zonesSubMenu);

			return zonesMenu;
		}
		/// <summary>
		/// Bonus group with a single FlatBall entry, both titled with literal strings.
		/// </summary>
		private GameMenuOption CreateMultiplayerBonusMenu()
		{
			GameMenuOption bonusMenu = new GameMenuOption("bonus");
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				bonusMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				bonusMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu bonusSubMenu = new GameSubMenu("BonusGame", m_playerSquares);
			
			GameMenuOption[] bonusOptions = new GameMenuOption[(int)BonusSubOptions.Count];
			
			bonusOptions[(int)BonusSubOptions.FlatBall] = new GameMenuOption("flatball");
			
			defaultArea = 0.085f;
			for(int i = 0; i < 4; ++i)
			{
				bonusOptions[(int)BonusSubOptions.FlatBall].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				bonusOptions[(int)BonusSubOptions.FlatBall].SetPlayerScale(i, 0.14f);
			}
			
			bonusSubMenu.InitMenu(bonusOptions, 0);
			bonusMenu.SetSubOption(bonusSubMenu);

			return bonusMenu;
		}
		/// <summary>
		/// Same arena-size layout and default as CreateMultiplayerVersusMenu, for Runner.
		/// </summary>
		private GameMenuOption CreateMultiplayerRunnerMenu()
		{
			GameMenuOption runnerMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Runner);
			float defaultScale = 0.11f;
			float defaultArea = 0.08f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				runnerMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				runnerMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu runnerSubMenu = new GameSubMenu("LevelSize", m_playerSquares);
			
			GameMenuOption[] sizeOptions = new GameMenuOption[(int)RunnerSubOptions.Count];
			
			sizeOptions[(int)RunnerSubOptions.Small] = new GameMenuOption(LocalizationManager.FlatHeroesText.Small);
			
			defaultArea = 0.085f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)RunnerSubOptions.Small].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)RunnerSubOptions.Small].SetPlayerScale(i, 0.14f);
			}
			
			sizeOptions[(int)RunnerSubOptions.Medium] = new GameMenuOption(LocalizationManager.FlatHeroesText.Medium);
			
			defaultArea = 0.1f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)RunnerSubOptions.Medium].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)RunnerSubOptions.Medium].SetPlayerScale(i, 0.11f);
			}
			
			sizeOptions[(int)RunnerSubOptions.Big] = new GameMenuOption(LocalizationManager.FlatHeroesText.Big);
			
			defaultArea = 0.12f;
			for(int i = 0; i < 4; ++i)
			{
				sizeOptions[(int)RunnerSubOptions.Big].SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				sizeOptions[(int)RunnerSubOptions.Big].SetPlayerScale(i, 0.08f);
			}
			
			runnerSubMenu.InitMenu(sizeOptions, 1);
			runnerMenu.SetSubOption(runnerSubMenu);

			return runnerMenu;
		}
		/// <summary>
		/// Campaign entry with one child per world. Each world has a child level list in which
		/// index 0 is the speedrun and index j is level j. The default world and level come from
		/// PlayerPrefs, forced to world 0 and level 0 for the TestEvent content.
		/// </summary>
		private GameMenuOption CreateMultiplayerWavesMenu()
		{
			GameMenuOption wavesMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Campaign);
			float defaultScale = 0.11f;
			float defaultArea = 0.06f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				wavesMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				wavesMenu.SetPlayerScale(i, defaultScale);
			}
			
			GameSubMenu wavesSubMenu = new GameSubMenu("WorldMenu", m_playerSquares);
			
			int numWorlds = Game.coopWaves.GetNumWorlds() ;
			int numComingSoon = 0;
			GameMenuOption[] worldMenus = new GameMenuOption[numWorlds + numComingSoon];
			// -1 means nothing was saved. The values are written by SetLastPlayedWavesLevel.
			int lastWavesWorld = PlayerPrefs.GetInt("lastWavesWorld", -1);
			int lastWavesLevel = PlayerPrefs.GetInt("lastWavesLevel", -1);
			if(Publishing.Get().content == Publishing.Content.TestEvent)
			{
				lastWavesWorld = 0;
				lastWavesLevel = 0;
			}
			
			for(int i = 0; i < numWorlds; i++)
			{
				int numLevels = Game.coopWaves.GetNumLevelsInWorld(i);
				// True only for a Completed world. It gates the speedrun entry, its labels and the
				// left bar.
				bool worldIsUnlocked = Game.coopWaves.GetWorldState(i) == CoopWaves.WorldState.Completed;
				
				// A world with no levels becomes a hidden placeholder without a child level.
				if(numLevels == 0)
				{
					worldMenus[i] = new GameMenuOption(LocalizationManager.FlatHeroesText.AlmostComplete);
					worldMenus[i].SetActive(false);
					continue;
				}
				
				defaultArea = 0.06f;
				// Locked worlds are titled "X". Other worlds show the number i+1 through a
				// translated parameter.
				if(Game.coopWaves.GetWorldState(i) == CoopWaves.WorldState.Locked)
				{
					worldMenus[i] = new GameMenuOption("X");
				}
				else
				{
					worldMenus[i] = new GameMenuOption(LocalizationManager.FlatHeroesText.WorldX);
					worldMenus[i].SetTranslatedTextParameter((i+1).ToString());
				}
				// Extra gap of 0.24 between world entries.
				worldMenus[i].SetExtraPadding(0.24f);
				
				for(int j = 0; j < 4; ++j)
				{
					worldMenus[i].SetPlayerPos(j, new Vector3(squarePosX[j] * defaultArea , squarePosY[j] * defaultArea));
					worldMenus[i].SetPlayerScale(j, defaultScale);
				}
				
				// Number of leading non-level entries: the speedrun at index 0.
				int hadSpeedrunMode = 1;
				
				GameSubMenu levelSubMenu = new GameSubMenu("LevelNum" + i, m_playerSquares);
				int unlockedLevels = Game.coopWaves.GetUnlockedLevelsInWorld(i);

				// numLevels - 1 real levels (numbers 1..numLevels-1) plus the speedrun slot, so
				// the array has numLevels entries.
				int numLevelMenus = numLevels - 1 + hadSpeedrunMode;
				GameMenuOption[] levelMenus = new GameMenuOption[numLevelMenus];
				
				levelMenus[0] = new GameMenuOption("speedrun");

				defaultArea = 0.073f;
				for(int j = 0; j < 4; ++j)
				{
					levelMenus[0].SetPlayerPos(j, new Vector3(squarePosX[j] * defaultArea , squarePosY[j] * defaultArea));
					levelMenus[0].SetPlayerScale(j, 0.14f);
				}
				
				
				if(worldIsUnlocked)
				{
					// In a completed world, an unranked speedrun puts "New" labels on both the
					// speedrun entry and the world entry. A rank of 1..4 shows the matching score
					// marker instead.
					switch(SaveGameManager.Get().GetSpeedrunRank(i))
					{
					case SaveGameManager.SpeedrunRank.None:
						MenuLabel menuLabel = CreateMenuLabel(LocalizationManager.FlatHeroesText.New);
				
						levelMenus[0].SetMenuLabel(menuLabel);
						
						MenuLabel menuLabel2 = CreateMenuLabel(LocalizationManager.FlatHeroesText.New);
				
						worldMenus[i].SetMenuLabel(menuLabel2);
						break;
					case SaveGameManager.SpeedrunRank.Rank1:
							levelMenus[0].SetHasPowerSquare(GameMenuOption.PowerSquare.Rank1);
							break;
						case SaveGameManager.SpeedrunRank.Rank2:
							levelMenus[0].SetHasPowerSquare(GameMenuOption.PowerSquare.Rank2);
							break;
						case SaveGameManager.SpeedrunRank.Rank3:
							levelMenus[0].SetHasPowerSquare(GameMenuOption.PowerSquare.Rank3);
							break;
						case SaveGameManager.SpeedrunRank.Rank4:
							levelMenus[0].SetHasPowerSquare(GameMenuOption.PowerSquare.Rank4);
							break;
					}
				}
				// The speedrun can only be chosen in a completed world.
				levelMenus[0].SetActive(worldIsUnlocked);
				

				int defaultLastPlayedLevel = hadSpeedrunMode;
				// Level j sits at array index j. Its title is the number when j is within the
				// unlocked count, otherwise "X".
				for(int j = 1; j < numLevels; ++j)
				{
					int levelNumber = j;
					int levelIndex = j-1 + hadSpeedrunMode;

					string levelText = levelNumber <= unlockedLevels ? levelNumber.ToString() : "X";
					levelMenus[levelIndex] = new GameMenuOption(levelText);

					defaultArea = 0.073f;
					for(int k = 0; k < 4; ++k)
					{
						levelMenus[levelIndex].SetPlayerPos(k, new Vector3(squarePosX[k] * defaultArea , squarePosY[k] * defaultArea));
						levelMenus[levelIndex].SetPlayerScale(k, 0.14f);
					}
					
					// In a completed world, the first level gets a left bar and an extra gap of
					// 0.7, separating it from the speedrun entry.
					if(worldIsUnlocked && j==1)
					{
						levelMenus[levelIndex].AddLeftBar();
						levelMenus[levelIndex].SetExtraPadding(0.7f);
					}
					
					// defaultLastPlayedLevel ends as the index just after the highest completed
					// level.
					if(Game.coopWaves.IsLevelCompleted(i, j))
					{
						levelMenus[levelIndex].SetHasPowerSquare(GameMenuOption.PowerSquare.SquareCompleted);
						defaultLastPlayedLevel = j+hadSpeedrunMode;
					}
				}

				// Traced for numLevels 6 (indices 0..5): with levels 1..3 completed the default is
				// 4. With all five completed it is 6, clamped to 5, and since 5 is the last index
				// it becomes 1. A saved level for this world replaces the value before the
				// last-index check, so a saved last index also becomes 1.
				defaultLastPlayedLevel = Mathf.Min(defaultLastPlayedLevel, numLevels-2+hadSpeedrunMode);
				
				if(lastWavesWorld == i && lastWavesLevel != -1)
				{
					defaultLastPlayedLevel = lastWavesLevel;
				}

				
				if(defaultLastPlayedLevel == numLevels-2+hadSpeedrunMode)
				{
					defaultLastPlayedLevel = 1;
				}
				
				
				levelSubMenu.InitMenu(levelMenus, defaultLastPlayedLevel);
				worldMenus[i].SetSubOption(levelSubMenu);
			}

			// Saved world or 0; InitMenu clamps the value into range.
			int defaultLastPlayedWorld = 0;
			if(lastWavesWorld != -1)
			{
				defaultLastPlayedWorld = lastWavesWorld;
			}

			wavesSubMenu.InitMenu(worldMenus, defaultLastPlayedWorld);
			wavesMenu.SetSubOption(wavesSubMenu);
			
			
			return wavesMenu;
		}
		/// <summary>
		/// Trials shows one centred square (scale 0.15, and 0.17 in the level list); the other
		/// three have scale 0 and are not visible. Level i appears at index i-1, titled with its
		/// number or "X" past the unlocked count, and selection starts at index 0.
		/// </summary>
		private GameMenuOption CreateTrialsSingleMenu()
		{
			GameMenuOption trialsMenu = new GameMenuOption("trials");
			float defaultScale = 0.15f;
			float defaultArea = 0.06f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			trialsMenu.SetPlayerPos(0, Vector3.zero);
			trialsMenu.SetPlayerScale(0, defaultScale);
			for(int i = 1; i < 4; ++i)
			{
				trialsMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				trialsMenu.SetPlayerScale(i, 0f);
			}
			
			GameSubMenu trialsSubMenu = new GameSubMenu("LevelNumTrials", m_playerSquares);
			
			int numLevels = Game.trialsSingle.levelScheduler.numLevels;
			int levelsUnlocked = TrialsSingle.unlockedLevels; 
			int lastLevelSaved = 0;
			GameMenuOption[] levelMenus = new GameMenuOption[numLevels - 1];
			
			int selected = lastLevelSaved;
			
			for(int i = 1; i < numLevels; ++i)
			{
				int num = i;
				string text = num <= levelsUnlocked ? num.ToString() : "X";
				levelMenus[i-1] = new GameMenuOption(text);
				
				defaultScale = 0.17f;
				levelMenus[i-1].SetPlayerPos(0, Vector3.zero);
				levelMenus[i-1].SetPlayerScale(0, defaultScale);
				for(int j = 1; j < 4; ++j)
				{
					levelMenus[i-1].SetPlayerPos(j, new Vector3(squarePosX[j] * defaultArea , squarePosY[j] * defaultArea));
					levelMenus[i-1].SetPlayerScale(j, 0f);
				}
			}

			trialsSubMenu.InitMenu(levelMenus, selected);
			trialsMenu.SetSubOption(trialsSubMenu);
			
			return trialsMenu;
		}
		/// <summary>
		/// Survival challenges: entry i shows challenge i+1. With TestEvent content the last
		/// challenge is left out. A single-player challenge shows one large square (0.22) in the
		/// centre; the others show four small ones.
		/// </summary>
		private GameMenuOption CreateChallengesMenu()
		{
			GameMenuOption challengesMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Survival);
			float defaultScale = 0.07f;
			float defaultArea = 0.04f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			for(int i = 0; i < 4; ++i)
			{
				challengesMenu.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea));
				challengesMenu.SetPlayerScale(i, defaultScale);
			}
			
			int worldNumber = 1;
			GameSubMenu challengesSubMenu = new GameSubMenu("ChallengeNum" + worldNumber, m_playerSquares);
			
			ChallengeMode challengeMode = Game.challengeMode;
			int numLevels = challengeMode.GetNumChallenges();

			bool hasFinishedLevels = true;
			if(Publishing.Get().content == Publishing.Content.TestEvent)
			{
				hasFinishedLevels = false;
			}

			if(!hasFinishedLevels) numLevels--;

			GameMenuOption[] levelMenus = new GameMenuOption[numLevels];
            for (int i = 0; i < numLevels; ++i)
            {
                levelMenus[i] = new GameMenuOption(challengeMode.GetMenuName(i+1));
				
                if (Game.challengeMode.GetMaxNumPlayersOnLevel(i+1) == 1)
                {
                    levelMenus[i].SetPlayerPos(0, new Vector3(0, 0));
                    levelMenus[i].SetPlayerScale(0, 0.22f);
                    for (int j = 1; j < 4; j++)
                    {
                        levelMenus[i].SetPlayerPos(j, new Vector3(squarePosX[j] * defaultArea, squarePosY[j] * defaultArea));
                        levelMenus[i].SetPlayerScale(j, 0f);
                    }
                }
                else {
                    for (int j = 0; j < 4; j++)
                    {
                        levelMenus[i].SetPlayerPos(j, new Vector3(squarePosX[j] * defaultArea, squarePosY[j] * defaultArea));
                        levelMenus[i].SetPlayerScale(j, defaultScale);
                    }
                }
            }
			
			challengesSubMenu.InitMenu(levelMenus, 0);
			challengesMenu.SetSubOption(challengesSubMenu);
			
			
			return challengesMenu;
		}
		/// <summary>
		/// Yes at index 0 and No at index 1, with No as the default. OnOptionSelected quits on 0
		/// and returns to the parent on 1.
		/// </summary>
		private GameMenuOption CreateExitMenu()
		{
			GameMenuOption exitMenu = new GameMenuOption(LocalizationManager.FlatHeroesText.Exit);
			
			GameSubMenu exitSubMenu = new GameSubMenu("ExitConfirmation", m_playerSquares);
			
			GameMenuOption[] exitOptions = new GameMenuOption[2];
			
			exitOptions[0] = new GameMenuOption(LocalizationManager.FlatHeroesText.Yes);

			exitOptions[1] = new GameMenuOption(LocalizationManager.FlatHeroesText.No);
			
			exitSubMenu.InitMenu(exitOptions, 1);
			exitMenu.SetSubOption(exitSubMenu);
			
			return exitMenu;
		}
		
		
		/// <summary>
		/// Places the Exit layouts beside the icon with an offset of 0.34. Its direction follows
		/// the number of active main options modulo 4: 0 right, 1 up, 2 left, 3 down. With Waves,
		/// Challenges, VersusModes and Exit active and Trials hidden, the count is 4, so the offset
		/// points right.
		/// </summary>
		private void UpdateExitOffset(GameMenuOption exitOption)
		{
			float defaultScale = 0.11f;
			float defaultArea = 0.06f;
			float[] squarePosX = new float[]{-1f, -1f, 1f, 1f};
			float[] squarePosY = new float[]{-1f, 1f, 1f, -1f};
			float offset = 0.34f;

			
			Vector3 offsetDirection = Vector3.left;
			int totalNumOptions = m_gameMenu.GetNumActiveOptions();
			switch(totalNumOptions % 4)
			{
				case 0:
					offsetDirection = Vector3.right;
					break;
				case 1:
					offsetDirection = Vector3.up;
					break;
				case 2:
					offsetDirection = Vector3.left;
					break;
				case 3:
					offsetDirection = Vector3.down;
					break;
				default:
					break;
			}
			
			for (int i = 0; i < 4; ++i)
			{
				exitOption.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea , squarePosY[i] * defaultArea) + (offsetDirection * offset));
				exitOption.SetPlayerScale(i, defaultScale);
			}


			// Yes and No use the same positions but scale 0, and each square starts 0.07 s after
			// the previous one, so the squares shrink away one by one.
			GameMenuOption exitYesOption = exitOption.GetSubOption().GetMenuOptions(0);
			GameMenuOption exitNoOption = exitOption.GetSubOption().GetMenuOptions(1);
			for (int i = 0; i < 4; ++i)
			{
				exitYesOption.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea, squarePosY[i] * defaultArea) + (offsetDirection * offset));
				exitYesOption.SetPlayerScale(i, defaultScale * 0f);
				exitYesOption.SetPlayerAnimDelay(i, (i*0.07f));
			}
			for (int i = 0; i < 4; ++i)
			{
				exitNoOption.SetPlayerPos(i, new Vector3(squarePosX[i] * defaultArea, squarePosY[i] * defaultArea) + (offsetDirection * offset));
				exitNoOption.SetPlayerScale(i, defaultScale * 0f);
				exitNoOption.SetPlayerAnimDelay(i, (i*0.07f));
			}
		}

        
        /// <summary>
        /// After a language change the whole open tree is re-laid out 0.1 s later, so the new text
        /// widths feed into the padding.
        /// </summary>
        private void OnGameLanguageChange(lemon.Event gameEvent)
		{
			DelayedAction animateWholeTreeAction = new DelayedAction(new GameSubMenu.AnimateAllOptionChanges(m_gameMenu), 0.1f);
			animateWholeTreeAction.Execute();
        }

		/// <summary>
		/// Runs every frame while the menu is active. It returns Started to keep running and
		/// Stopped once an option was picked.
		/// </summary>
		protected override ActionStatus Step()
		{
			ms_totalMenuTime += Time.deltaTime;


			// The hint first appears after 35 s of total menu time and then every 75 s, until the
			// player has learned palette switching. Inside a campaign world it is not shown, but
			// the timer still advances.
			PaletteChangeHint hintObject = PaletteChangeHint.Get();
			if (hintObject.IsActive() == false && 
                GameMenuAction.ms_totalMenuTime > nextShowPaletteHintTimer && 
                SaveGameManager.Get().GetHaveLearnedToChangePalette() == false)
            {
				if (m_inWavesWorld == false)
				{
					hintObject.Execute();
				}
				nextShowPaletteHintTimer = GameMenuAction.ms_totalMenuTime + timeBetweenHints;
            }



			// Palette switching is ignored while a change is animating, and right wins if both
			// buttons are released in the same frame. Each switch stores the new palette, records
			// whether it was chosen inside a world, and pushes the next hint back.
			ChangeColorPaletteAction changePaletteAction = ChangeColorPaletteAction.Get();
			if(lemon.MenuInput.GetButtonUp("ChangePaletteRight")!=-1 &&
					changePaletteAction.IsActive()==false)
			{
				lastSelectedPalette = StyleManager.Get().GetNextAvailablePalette();
				changedPaletteInWavesWorld = m_inWavesWorld;
				hintObject.Stop();
				changePaletteAction.AddChangeRequestNext();
				GameStats.OnHitPaletteChange(Horizontal.Right);
				nextShowPaletteHintTimer = GameMenuAction.ms_totalMenuTime + timeBetweenHints;
			}
			else if(lemon.MenuInput.GetButtonUp("ChangePaletteLeft") != -1 &&
					changePaletteAction.IsActive()==false)
			{
				lastSelectedPalette = StyleManager.Get().GetPreviousAvailablePalette();
				changedPaletteInWavesWorld = m_inWavesWorld;
				hintObject.Stop();
				changePaletteAction.AddChangeRequestPrevious();
				GameStats.OnHitPaletteChange(Horizontal.Left);
				nextShowPaletteHintTimer = GameMenuAction.ms_totalMenuTime + timeBetweenHints;
			}
			
			

			// MUSIC CONTROLLER
			if(MusicManager.currentSong != null && MusicManager.currentSong.isPlaying)
			{
				// Pulses the four squares to the music. The 64 spectrum samples are split into
				// four bands of 16, and band i is weighted by 50 + i*i (50, 51, 54, 59).
				MusicManager.currentSong.GetSpectrumData(m_musicSamples, 0, FFTWindow.BlackmanHarris);
				
				int numSamplesPerPart = m_numSamples/4;
				
				Song.SpectrumScale spectrumScale = MusicManager.currentSong.spectrumScale;
				
				for(int i = 0; i < 4; ++i)
				{
					// The base scale comes from the selected option of whichever level is open.
					float currentScale = m_gameMenu.GetChoosenOptionFromOpen().GetPlayerScale(i);
					
					float avg = 0f;
					
					for(int j = 0; j < (numSamplesPerPart); ++j)
					{
						avg += m_musicSamples[(i * numSamplesPerPart) + j] * (50 + (i*i));
					}

					// Per-band normalisation: band 0 is divided by 80, bands 1 and 2 by 32, and
					// band 3 is multiplied by 4.2. The song's spectrum scale a..d, times 6, sets
					// the strength.
					float scaleFactor = 0.6f;
					if(i == 0)
					{
						scaleFactor = spectrumScale.a;
						avg /= (numSamplesPerPart * 5);
					}
					if(i == 1)
					{
						scaleFactor = spectrumScale.b;
						avg /= (numSamplesPerPart * 2);
					}
					if(i == 2)
					{
						scaleFactor = spectrumScale.c;
						avg /= (numSamplesPerPart * 2);
					}
					if(i == 3)
					{
						scaleFactor = spectrumScale.d;
						avg *= 4.2f;
					}
					
					scaleFactor *= 6f;
					
					
					float maxButtonScaleFactor = 0.95f;
					
					
					float scale;
					// The target is 95% of the base scale plus the weighted band level times that
					// scale. For base 0.11, avg 0.02 and factor 6 this is 0.1045 + 0.0132 =
					// 0.1177. The square moves toward the target at deltaTime * 16 per frame.
					scale = currentScale * maxButtonScaleFactor + avg * scaleFactor * currentScale;

					Vector3 from = m_playerSquares[i].transform.localScale;
					Vector3 to = new Vector3(scale, scale, scale);
					m_playerSquares[i].transform.localScale = Vector3.Lerp(from, to, Time.deltaTime * 16f);
				}
			}
			
			
			
			
			if(m_acccumTime > 2f) // Time so the generate on PoolPreloadManager start working
			{
				PoolPreloadManager.Get().generateEnabled = true;
			}

			bool inSurvivalStore = false;
			// Computed before input, so Update can choose between buying in the store and
			// selecting.
			inSurvivalStore = UpdateSurvivalStore();
			
			// While the unlock sequence runs, only text positions and alphas are refreshed and
			// input is ignored.
			if (m_unlockingOptionAction != null && m_unlockingOptionAction.isActive)
			{
				m_gameMenu.UpdateOptionsUnlocking();
				return ActionStatus.Started;
			}
			else if (m_gameMenu.Update(inSurvivalStore) == true)
			{
				return ActionStatus.Started;
			}
			else
			{
			
			
				// Records which controller released Select, for the player selection that follows.
				PlayerSelectionAction.Get().startPlayerIndex = lemon.MenuInput.GetButtonUp("Select");
				// OnOptionSelected returns false for Exit's No and for a quit, which keeps the
				// menu running.
				if(OnOptionSelected(m_gameMenu) == true)
				{
					return ActionStatus.Stopped;
				}
				
				return ActionStatus.Started;
			}
		}
		
		private bool m_inWavesWorld;
		/// <summary>
		/// Whether the current palette was picked by the player inside a world. It is reset when a
		/// world is entered or left.
		/// </summary>
		public bool changedPaletteInWavesWorld;
		/// <summary>
		/// The player's own palette, restored when leaving a campaign world.
		/// </summary>
		public Palette lastSelectedPalette;
		/// <summary>
		/// Spectrum buffer of m_numSamples (64) values, split into four equal bands.
		/// </summary>
		private float[] m_musicSamples;
		
		private float timeBetweenHints = 75f;
		private float nextShowPaletteHintTimer = 35f;
		/// <summary>
		/// Extra gap that separates groups of options, such as the one before Exit.
		/// </summary>
		private float m_chunkPadding = 0.72f;
		private int m_numSamples = 64;

		

		/// <summary>
		/// Tells the challenge store whether the survival level list is open and which challenge is
		/// selected (chosen index + 1). During the first second it only reports the open state and
		/// leaves the store untouched.
		/// </summary>
		private bool UpdateSurvivalStore()
		{
			GameMenuOption challengesMenu = m_gameMenu.GetMenuOptions((int)MenuOptions.Challenges);
			GameSubMenu challengesSubMenu = challengesMenu.GetSubOption();
			bool isInSurvival = challengesSubMenu.IsOpen(true);

			if(m_acccumTime < 1f)
			{
				return isInSurvival;
			}
			int survivalLevel = -1;
			if(isInSurvival)
			{
				survivalLevel = challengesSubMenu.GetChosenOption(0)+1;
			}
			
			return Game.challengeMode.UpdateSurvivalStore(isInSurvival, survivalLevel);
		}
		
		/// <summary>
		/// Turns the chosen path into match settings. Versus modes read levels 1 and 2 for mode and
		/// arena size. Waves builds levelIndex = world * 100 + level; Trials and Challenges use the
		/// chosen index + 1. Exit either quits or steps back, returning false.
		/// </summary>
		private bool OnOptionSelected(GameSubMenu menu)
		{
			bool mustChangePalette = false;
			
			// Leaving the menu closes the survival store.
			Game.challengeMode.UpdateSurvivalStore(false, -1);
			
            LevelManager.Get().ClearExpectedLevel();
            // Defaults of a transparent meta mode and no mode, overwritten by the chosen branch.
            Game.matchSetup.metaMode = Game.MetaMode.Transparent;
			Game.matchSetup.mode = Game.Mode.Count;
            switch (menu.GetChosenOption(0))
            {
			case (int)MenuOptions.VersusModes:
			{
				// Level 1 picks the versus mode and level 2 its arena size.
				switch(menu.GetChosenOption(1))
				{
				case (int)VersusModeSubOptions.Versus:
				{
					Game.Get().SetMode(Game.Mode.DeathMatch);
					Game.matchSetup.mode = Game.Mode.DeathMatch;
					switch(menu.GetChosenOption(2))
                	{
					case (int)VersusSubOptions.Small:
						Game.matchSetup.arenaSize = ArenaSize.Small;
						break;
					case (int)VersusSubOptions.Medium:
						Game.matchSetup.arenaSize = ArenaSize.Medium;
						break;
					case (int)VersusSubOptions.Big:
						Game.matchSetup.arenaSize = ArenaSize.Big;
						break;
					}
				}
				break;
				case (int)VersusModeSubOptions.Catch:
				{
					Game.Get().SetMode(Game.Mode.Catch);
					Game.matchSetup.mode = Game.Mode.Catch;
					switch(menu.GetChosenOption(2))
                	{
					case (int)CatchSubOptions.Small:
						Game.matchSetup.arenaSize = ArenaSize.Small;
						break;
					case (int)CatchSubOptions.Medium:
						Game.matchSetup.arenaSize = ArenaSize.Medium;
						break;
					case (int)CatchSubOptions.Big:
						Game.matchSetup.arenaSize = ArenaSize.Big;
						break;
					}
				}
				break;
				case (int)VersusModeSubOptions.Zones:
				{
					Game.Get().SetMode(Game.Mode.Zones);
					Game.matchSetup.mode = Game.Mode.Zones;
					switch(menu.GetChosenOption(2))
                	{
                		case (int)ZonesSubOptions.Small:
                			Game.matchSetup.arenaSize = ArenaSize.Small;
							break;
						case (int)ZonesSubOptions.Medium:
							Game.matchSetup.arenaSize = ArenaSize.Medium;
							break;
						case (int)ZonesSubOptions.Big:
							Game.matchSetup.arenaSize = ArenaSize.Big;
							break;
					}
				}
				break;
				case (int)VersusModeSubOptions.Runner:
				{
					Game.Get().SetMode(Game.Mode.Runner);
					Game.matchSetup.mode = Game.Mode.Runner;
					switch(menu.GetChosenOption(2))
                	{
					case (int)RunnerSubOptions.Small:
						Game.matchSetup.arenaSize = ArenaSize.Small;
						break;
					case (int)RunnerSubOptions.Medium:
						Game.matchSetup.arenaSize = ArenaSize.Medium;
						break;
					case (int)RunnerSubOptions.Big:
						Game.matchSetup.arenaSize = ArenaSize.Big;
						break;
					}
				}
				break;
				}
            }
            break;
			case (int)MenuOptions.Waves:
			{
                Game.Get().SetMode(Game.Mode.Coop);
                Game.matchSetup.mode = Game.Mode.Coop;
                int val1 = menu.GetChosenOption(1);
                int val2 = menu.GetChosenOption(2);
				// Index 0 of a world's level list is the speedrun, which starts from level 1 of
				// that world. World 2 gives levelIndex 201 with speedrun on; world 2, level 3
				// gives 203 with it off.
				if(val2 == 0)// Speedrun
				{
					Game.coopWaves.speedRunMode = true;
					Game.matchSetup.levelIndex = val1 * 100 + 1;
					Game.coopWaves.levelScheduler.LoadExpectedLevel(Game.matchSetup.levelIndex, GameManagersSet.main);
				}
				else
				{
					Game.coopWaves.speedRunMode = false;
					Game.matchSetup.levelIndex = val1 * 100 + val2;
					Game.coopWaves.levelScheduler.LoadExpectedLevel(Game.matchSetup.levelIndex, GameManagersSet.main);
				}

				// A level that forces an existing default song needs the menu music faded out. The
				// fade starts after the path is stored.
				if(   (LevelManager.expected != null) 
				   && (LevelManager.expected.hasDefaultSong) 
				   && (LevelManager.expected.forceSong) 
				   && (SongsLibrary.Get().DoesSongExists(LevelManager.expected.songDefault)))
                {
					mustChangePalette = true;
	            }
            }
            break;
			case (int)MenuOptions.Trials:
			{
				Game.Get().SetMode(Game.Mode.TrialsSingle);
				Game.matchSetup.mode = Game.Mode.TrialsSingle;
				// Chosen index 0 is trials level 1.
				Game.matchSetup.levelIndex = menu.GetChosenOption(1)+1;
            }
            break;
			case (int)MenuOptions.Challenges:
			{
                Game.Get().SetMode(Game.Mode.Challenges);
                Game.matchSetup.mode = Game.Mode.Challenges;
                // Chosen index 0 is challenge 1, matching the GetMenuName(i+1) titles.
                Game.matchSetup.levelIndex = menu.GetChosenOption(1)+1;
            }
            break;
			case (int)MenuOptions.Exit:
				switch(menu.GetChosenOption(1))
				{
				case 0:
					// Stats are saved before quitting unless they already were.
					if(GameStats.saved == false)
					{
						GameStats.SaveStats();
					}
					Application.Quit();
					return false;
				case 1:
					// No steps back to the parent of the open confirmation level.
					menu.CloseMenuAndOpenParent();
					return false;
				}
				break;
			}
					
			Game.Get().metaMode = Game.matchSetup.metaMode;
			
			// Stores the chosen index of every level from the root down. GetChosenOption returns
			// -1 past the leaf, which ends the loop.
			m_lastSelectedOptions.Clear();
			int index = 0;
			int selectedOption = menu.GetChosenOption(index);
			
			while(selectedOption != -1)
			{
				m_lastSelectedOptions.Add(selectedOption);
				index++;
				selectedOption = menu.GetChosenOption(index);
			}
			
			if(mustChangePalette)
			{
				MusicManager.Get().SetGameVolume(0f, 2.6f, Ease.InOutQuad);
			}
			
            return true;
		}

		public Transform GetMenuIconNode()
		{
			return m_iconNode.transform;
		}
		/// <summary>
		/// With the path cleared, the next OnStart opens the root with its defaults.
		/// </summary>
		public void OpenMenuFromDefaultNextTime()
		{
			m_lastSelectedOptions.Clear();
		}

		/// <summary>
		/// Sets the path to Waves (index 0), the world and the level, so the next OnStart reopens
		/// that level list. The same pair is saved to PlayerPrefs, where CreateMultiplayerWavesMenu
		/// reads it.
		/// </summary>
		public void SetLastPlayedWavesLevel(int worldIndex, int lastPlayedLevel)
		{
			m_lastSelectedOptions.Clear();
			m_lastSelectedOptions.Add(0);
			m_lastSelectedOptions.Add(worldIndex);
			m_lastSelectedOptions.Add(lastPlayedLevel);


            PlayerPrefs.SetInt("lastWavesWorld", worldIndex);
            PlayerPrefs.SetInt("lastWavesLevel", lastPlayedLevel);
            PlayerPrefs.Save();
        }
		public void SetComingFrom(GoMenuTransitionAction.ComeFrom comeFrom)
		{
			m_comeFrom = comeFrom;
		}


		/// <summary>
		/// Keeps lastSelectedPalette in step with palette changes made outside a world. When the
		/// menu is active, the tree is re-laid out 0.1 s later because the text colours come from
		/// the palette.
		/// </summary>
		private void OnPaletteChange(lemon.Event caller)
		{
			if (m_inWavesWorld == false)
			{
				lastSelectedPalette = StyleManager.currentPalette;
			}

			if(Game.Get().GetState() == Game.State.Menu && GameMenu.GetAction().isActive)
			{
				DelayedAction animateWholeTreeAction = new DelayedAction(new GameSubMenu.AnimateAllOptionChanges(m_gameMenu), 0.1f);
				animateWholeTreeAction.Execute();
			}
		}

		/// <summary>
		/// Reacts to GameSubMenu.onMenuOpen. Backing out to the world list (depth 1, not from
		/// above) while inside a world with Waves chosen at the top restores the player's palette.
		/// Entering a world's level list (depth 2, from above) switches to that world's palette.
		/// Opening the root always clears the in-world flag.
		/// </summary>
		private void OnMenuOpen(lemon.Event caller)
		{
			GameSubMenu.EventSelectData data = caller.data as GameSubMenu.EventSelectData;
			if (data.depth == 1 && data.comingFromTop == false && m_inWavesWorld == true)
			{
				int worldIndex = data.selectedOptions[(int)MenuOptions.Waves];
				if (worldIndex == 0)
				{
					m_inWavesWorld = false;
					
					// Restores the palette with the inverse point transition over 1.4 s, from the
					// screen coordinates (0.5, 0.08) also used for the start button, unless it is
					// already current or palettes are locked.
					PaletteName worldPalette = StyleManager.Get().GetPaletteName(lastSelectedPalette);
					Palette myPalette = lastSelectedPalette;
					if(myPalette != StyleManager.currentPalette && StyleManager.Get().lockPalette == false)
					{
						ChangeColorPaletteAction.Get().AddChangeRequestSpecific(ChangeColorPaletteAction.ChangeStyle.PointInverse, Vector3.zero, new Vector2(0.5f,0.08f), 1.4f, worldPalette);
					}
					changedPaletteInWavesWorld = false;
				}
			}
			if(data.depth == 0)
			{
				m_inWavesWorld = false;
			}
			else if(data.depth == 2 && data.comingFromTop==true)
			{
				int optionFromTop = data.selectedOptions[(int)MenuOptions.Waves];
				if (optionFromTop == 0)
				{
					int worldIndex = data.selectedOptions[1];
					m_inWavesWorld = true;
					changedPaletteInWavesWorld = false;
					
					// Entering uses the point transition over 0.6 s from the same screen
					// coordinates, unless the world palette is already current or palettes are
					// locked.
					PaletteName myPaletteName = Game.coopWaves.GetWorldPalette(worldIndex);
					Palette myPalette = StyleManager.Get().GetPalette(myPaletteName);
					if (myPalette != StyleManager.currentPalette && StyleManager.Get().lockPalette == false)
					{
						ChangeColorPaletteAction.Get().AddChangeRequestSpecific(ChangeColorPaletteAction.ChangeStyle.Point, Vector3.zero, new Vector2(0.5f, 0.08f), 0.6f, myPaletteName);
					}
				}
				
			}
		}

		/// <summary>
		/// Undoes OnStart: hides the side UI, unregisters and destroys the start button, tears down
		/// the menu tree's objects and reparents the squares.
		/// </summary>
		protected override void OnFinish()
		{
			OptionsMenu.Get().DisableOptionsMenu();
			VersionLabel.Get().Hide().Execute();

			GameStats.OnMenuExit();
			PaletteChangeHint.Get().Abort();
            base.OnFinish();

            m_startButton.SetVisible(false);
			ChangeColorPaletteAction.Get().RemoveButton(m_startButton);
			InterfaceManager.Get().UnRegisterButton(m_startButton);
			m_startButton.Show().Stop();
			
			m_gameMenu.DestroyInstances();

			UnityEngine.Object.Destroy(m_startButton.gameObject);
			
			for(int i = 0; i < 4; ++i)
			{
				m_playerSquares[i].Reparent();
			}
			
			// Pool generation, enabled after two seconds in Step, is switched off again.
			PoolPreloadManager.Get().generateEnabled = false;
		}


		/// <summary>
		/// Titles of the chosen option at each level, root first.
		/// </summary>
		public List<string> GetSelectedMenuOptions()
		{
			return m_gameMenu.GetSelectedMenuOptions();
		}
	}
}
