/*
 * Implements one level of the menu tree. A level owns the option text objects for its row, moves
 * the four player squares to the selected option's layout, and links to parent and child levels
 * through GameMenuOption.GetSubOption. Only one level is open at a time. Update is called on the
 * root every frame and is passed down to the open level, which handles left and right navigation,
 * Select to open a child or report a leaf, and Previous to return to the parent.
 * AnimateOptionChange recomputes text positions, scales, colours and decorations after every
 * change, and OnMenuOpen publishes the chosen path through the static onMenuOpen event.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

using flatHeroes;


namespace flatHeroes
{
	public partial class GameMenuAction : ActionList 
	{
		/// <summary>
		/// The text, parent and interpolation arrays are indexed like m_menuOptions.
		/// m_currMenuOption is the selected index, and m_menuOptionOpened says whether this level
		/// takes input.
		/// </summary>
		private class GameSubMenu
		{
			private PlayerStats[] m_playerSquares;
			private string m_subMenuTitle;
			private GameMenuOption[] m_menuOptions;
			private int m_currMenuOption;
			private bool m_menuOptionOpened;
			
			private Transform[] m_optionParent;
			private TwoSidedWithTextControl[] m_optionTexts;
			private MenuMiniRank[] m_optionsMiniRanks;

			/// <summary>
			/// Vertical offset of this level's text row; each child level sits 0.5 lower than its
			/// parent.
			/// </summary>
			private float m_yOffset = 0.1f;
			
			private ActionParallelList m_optionsTextRotationAction;
			
			private PositionInterpolation[] m_squareInterpolation;
			private ScaleInterpolation[] m_squareScaleInterpolation;
			
			private PositionInterpolation[] m_optionTextsPosInterpolation;
			private ScaleInterpolation[] m_optionTextsScaleInterpolation;
			private TextMeshColorInterpolation[] m_optionTextsColorInterpolation;
			
			private ActionParallelList m_changeOptionTextAction;
			private ActionParallelList m_changeOptionSquaresAction;
			
			/// <summary>
			/// Null for the root; set by the parent's InitMenu.
			/// </summary>
			private GameSubMenu m_parentMenu;

			public GameSubMenu(string menuTitle, PlayerStats[] playerSquares)
			{
				m_subMenuTitle = menuTitle;
				m_playerSquares = playerSquares;
			}
			
			public GameMenuOption currentOption
			{
				get { return m_menuOptions[m_currMenuOption]; }
			}

			public void SetParentMenu(GameSubMenu parentMenu)
			{
				m_parentMenu = parentMenu;
			}
			/// <summary>
			/// Child levels must be initialised before their parent, as the builders do, because
			/// this call walks the options' submenus to set their offset and parent. The default
			/// index is clamped, so a negative value picks the first entry and a too large one the
			/// last.
			/// </summary>
			public void InitMenu(GameMenuOption[] menuOptions, int defaultOption)
			{
				Game.Get().SetState(Game.State.Menu);
				m_menuOptions = menuOptions;
				m_currMenuOption = Mathf.Clamp(defaultOption, 0, menuOptions.Length-1);



                // The rotation action is static and created only by the first InitMenu, around
                // square 0's parent, which OnStart has set to the icon node.
                if (m_rotationAction == null)
                {
                    Transform menuNode = m_playerSquares[0].transform.parent;
                    m_rotationAction = new RotationInterpolation(menuNode, Vector3.back * GetOptionIndex(m_currMenuOption) * 90f, 0.2f, Ease.InOutQuad);
                    m_rotationAction.useCurrentValueAsStart = true;
                }


				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					GameSubMenu subMenu = m_menuOptions[i].GetSubOption();
					if(subMenu  != null)
					{
						// Each level down sits 0.5 lower: root 0.1, children -0.4, grandchildren
						// -0.9.
						subMenu.SetYOffset(m_yOffset - 0.5f);
						subMenu.SetParentMenu(this);
					}
				}
				
				
				ChangeColorPaletteAction changeColorPaletteAction = ChangeColorPaletteAction.Get();
				
				m_optionParent = new Transform[m_menuOptions.Length];
				m_optionTexts = new TwoSidedWithTextControl[m_menuOptions.Length];
				m_optionTextsPosInterpolation = new PositionInterpolation[m_menuOptions.Length];
				m_optionTextsScaleInterpolation = new ScaleInterpolation[m_menuOptions.Length];
				m_optionTextsColorInterpolation = new TextMeshColorInterpolation[m_menuOptions.Length];
				m_optionsMiniRanks = new MenuMiniRank[m_menuOptions.Length];
				
				m_optionsTextRotationAction = new ActionParallelList();
				m_optionsTextRotationAction.name = "menu text animation";
				m_optionsTextRotationAction.couldBeDuplicated = true;

				
				Color specialColor = StyleManager.Get().GetSpecialColor();
				Color textOptionInitialColor = new Color(specialColor.r, specialColor.g, specialColor.b, 0f);
				
				// For each option this creates a parent transform with the two-sided text inside,
				// starting in the special colour at alpha 0. It also creates zero-duration
				// interpolations that AnimateOptionChange later retargets.
				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					m_optionParent[i] = new GameObject("optionParent" + i).transform;
					m_optionTexts[i] = TwoSidedWithTextControl.GenerateObject(FontType.OpenSansLight);
					m_optionTexts[i].transform.parent = m_optionParent[i];
					m_optionTexts[i].transform.ResetLocal();
					
					// Literal titles are not registered for translation.
					if(m_menuOptions[i].textId != LocalizationManager.FlatHeroesText.Count)
					{
						LocalizationManager.Get().AddTranslatedTextMesh(m_optionTexts[i].GetTextMesh(), m_menuOptions[i].textId, m_menuOptions[i].translatedTextParameter);
					}
					
					m_optionTexts[i].SetText(m_menuOptions[i].GetTitle());
					
					m_optionTexts[i].SetTextColor(textOptionInitialColor);
					
					m_optionTextsPosInterpolation[i] = new PositionInterpolation(m_optionParent[i].transform, GetTextOptionPos(i), 0f, Ease.InCirc);
					m_optionTextsScaleInterpolation[i] = new ScaleInterpolation(m_optionTexts[i].transform, Vector3.one * GetTextOptionScale(i), 0f, Ease.InCirc);
					m_optionTextsColorInterpolation[i] = new TextMeshColorInterpolation(m_optionTexts[i].GetTextMesh(), GetTextOptionColor(i), 0f, Ease.InCirc);
					m_optionTextsPosInterpolation[i].useCurrentValueAsStart = true;
					m_optionTextsScaleInterpolation[i].useCurrentValueAsStart = true;
					m_optionTextsColorInterpolation[i].useCurrentValueAsStart = true;
					
					changeColorPaletteAction.AddText(m_optionTexts[i].GetTextMesh());
					
					// Word padding is measured after SetText, since it depends on the rendered
					// width.
					m_menuOptions[i].SetWordPadding(GetWordPadding(m_optionTexts[i].GetTextMesh()));
					
					GameMenuOption.PowerSquare powerSquare = m_menuOptions[i].GetHasPowerSquare();
					switch(powerSquare)
					{
					case GameMenuOption.PowerSquare.SquareCompleted:
						MenuLevelCompleteRank menuLevelCompleteRank = MenuLevelCompleteRank.GenerateObject();
						menuLevelCompleteRank.AttachToOption(m_optionParent[i].transform, m_optionTexts[i].GetTextMesh());
						ChangeColorPaletteAction.Get().AddLemonObject(menuLevelCompleteRank, Palette.ColorType.Special);
						m_optionsMiniRanks[i] = menuLevelCompleteRank;
						break;
					case GameMenuOption.PowerSquare.Rank1:
					case GameMenuOption.PowerSquare.Rank2:
					case GameMenuOption.PowerSquare.Rank3:
					case GameMenuOption.PowerSquare.Rank4:
						MenuLevelScoreRank menuLevelScoreRank = MenuLevelScoreRank.GenerateObject(((int)powerSquare) - (int)GameMenuOption.PowerSquare.Rank1 + 1);
						menuLevelScoreRank.AttachToOption(m_optionParent[i].transform, m_optionTexts[i].GetTextMesh());
						ChangeColorPaletteAction.Get().AddLemonObject(menuLevelScoreRank, Palette.ColorType.Special);
						m_optionsMiniRanks[i] = menuLevelScoreRank;
						break;
					default:
						break;
					}
					
					// Labels follow the option's parent transform.
					m_menuOptions[i].SetMenuLabelFollowObject(m_optionParent[i].transform);
				}
				
				
				
				// One position and one scale interpolation per square, run together by
				// m_changeOptionSquaresAction and retargeted by AnimateOptionChange.
				m_squareInterpolation = new PositionInterpolation[4];
				m_squareScaleInterpolation = new ScaleInterpolation[4];
				
				Camera myCam = Camera.main;
				float cameraWidth = myCam.pixelWidth;
				float cameraHeight = myCam.pixelHeight;
				
				const float interpolationTime = 0.1f;
				Ease interpolationEase = Ease.InCirc;
				
				// Same screen point as the icon node in OnStart.
				Vector3 cameraPos = myCam.ScreenToWorldPoint(new Vector3(0.5f * cameraWidth, 0.55f * cameraHeight, 2f));
				for(int i = 0; i < 4; ++i)
				{
					Vector3 pos = cameraPos + m_menuOptions[m_currMenuOption].GetPlayerPos(i);
					
					m_squareInterpolation[i] = new PositionInterpolation(m_playerSquares[i].transform, pos, interpolationTime, interpolationEase);
					m_squareInterpolation[i].SetLocal(true);
					m_squareScaleInterpolation[i] = new ScaleInterpolation(m_playerSquares[i].transform, Vector3.one * m_menuOptions[m_currMenuOption].GetPlayerScale(i) , interpolationTime, interpolationEase);
				}
				
				m_changeOptionSquaresAction = new ActionParallelList();
				m_changeOptionSquaresAction.name = "menu text animation";
				m_changeOptionSquaresAction.couldBeDuplicated = true;
				for(int i = 0; i < 4; ++i)
				{
					m_changeOptionSquaresAction.Add(m_squareInterpolation[i]);
					m_changeOptionSquaresAction.Add(m_squareScaleInterpolation[i]);
				}

				
				m_changeOptionTextAction = new ActionParallelList();
				for(int i = 0; i < m_optionTextsPosInterpolation.Length; ++i)
				{
					m_changeOptionTextAction.Add(m_optionTextsPosInterpolation[i]);
					m_changeOptionTextAction.Add(m_optionTextsScaleInterpolation[i]);
					m_changeOptionTextAction.Add(m_optionTextsColorInterpolation[i]);
				}
				// Runs the zero-duration text interpolations, so the texts start at their initial
				// targets.
				m_changeOptionTextAction.Execute();
			}

			/// <summary>
			/// Refreshes the text-width padding, labels and left bars of every option.
			/// AnimateOptionChange calls it first.
			/// </summary>
			private void UpdatePaddings()
			{
				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					m_menuOptions[i].SetWordPadding(GetWordPadding(m_optionTexts[i].GetTextMesh()));
					m_menuOptions[i].UpdateLabel(m_optionTexts[i], m_optionTexts[i].GetTextMesh());
					m_menuOptions[i].UpdateLeftBar(m_optionParent[i]);
				}
			}

			/// <summary>
			/// Half the rendered text width in the parent's unscaled units, minus 0.8 and never
			/// below 0. A half width of 1.2 at parent scale 1 gives 0.4 of extra space; short words
			/// give 0.
			/// </summary>
			private float GetWordPadding(TextMesh textMesh)
			{
				float extraPadding = textMesh.GetComponent<Renderer>().bounds.extents.x;
				float parentScale = textMesh.transform.parent.localScale.x;
				
				extraPadding /= parentScale;
				extraPadding = Mathf.Max(0f, extraPadding - 0.8f);
				
				return extraPadding;
			}
			
			/// <summary>
			/// Passes the offset down through all descendant levels, 0.5 lower per level, and
			/// re-animates. The animation returns early while the menu action is inactive.
			/// </summary>
			public void SetYOffset(float yOffset)
			{
				m_yOffset = yOffset;
				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					GameSubMenu subMenu = m_menuOptions[i].GetSubOption();
					if(subMenu  != null)
					{
						subMenu.SetYOffset(m_yOffset - 0.5f);
					}
				}
				AnimateOptionChange();
			}
			
			/// <summary>
			/// Visible position of an array index: the count of active or appearing options up to
			/// and including it, minus one. For [active, hidden, active], index 2 gives 1; an index
			/// before any visible option gives -1.
			/// </summary>
			public int GetOptionIndex(int arrayIndex)
			{
				int index = -1;
				for(int i = 0; i <= arrayIndex; ++i)
				{
					if(m_menuOptions[i].IsActive() || m_menuOptions[i].IsAppearing())
					{
						index++;
					}
				}
				
				return index;
			}
			public GameMenuOption GetMenuOptions(int index)
			{
				return m_menuOptions[index];
			}
			
			/// <summary>
			/// Counts only IsActive options, unlike GetOptionIndex, which also counts appearing
			/// ones.
			/// </summary>
			public int GetNumActiveOptions()
			{
				int numOptions = 0;
				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					if(m_menuOptions[i].IsActive())
					{
						numOptions++;
					}
				}
				
				return numOptions;
			}
			
			/// <summary>
			/// Controller that held Select when this level started taking input. Its release is
			/// ignored once, so the press that opened the level does not also pick an option.
			/// </summary>
			private int controllerIndexInitial = -1;
			private bool firstFrameInMenu = true;
			

			/// <summary>
			/// Returns true while navigation continues and false when Select picked a leaf. A level
			/// that is not open hands the frame to its open descendant.
			/// </summary>
			public bool Update(bool isInSurvivalStore)
			{
				// On the first frame the held Select is read, falling back to a release in that
				// same frame.
				if(firstFrameInMenu)
				{
					controllerIndexInitial = MenuInput.GetButton("Select");
					if(controllerIndexInitial == -1)
					{
						controllerIndexInitial = MenuInput.GetButtonUp("Select");
					}
					timeAccum = 0f;
				}
				firstFrameInMenu = false;
				timeAccum += Time.deltaTime;
				
				GameSubMenu subMenu = m_menuOptions[m_currMenuOption].GetSubOption();
				if(subMenu != null && subMenu.IsOpen(true) == true)
				{
					return subMenu.Update(isInSurvivalStore);
				}
				
				int previousMenuOption = m_currMenuOption;
				bool outOfBounds = false;
				bool notAllowed = false;
				if(MenuInput.Get().GetJoystickDirection(MenuInput.Joystick.Left, MenuInput.JoystickDirection.Right) ||  MenuInput.Get().GetJoystickDirection(MenuInput.Joystick.Right, MenuInput.JoystickDirection.Right))
				{
					// Moves right to the next active option, never past the last active one.
					// outOfBounds ends true only when the selection actually moved, which plays
					// the move sound.
					int lastActiveMenuOption = m_menuOptions.Length-1;
					while(m_menuOptions[lastActiveMenuOption].IsActive() == false)
					{
						lastActiveMenuOption--;
					}
					outOfBounds = (m_currMenuOption == lastActiveMenuOption) ? false : true;
					
					
					m_currMenuOption = Mathf.Min(m_currMenuOption + 1, lastActiveMenuOption);
					while(outOfBounds && (m_menuOptions[m_currMenuOption].IsActive() == false))
					{
						outOfBounds = (m_currMenuOption == lastActiveMenuOption) ? false : true;
						if(outOfBounds)
						{
							m_currMenuOption = Mathf.Min(m_currMenuOption + 1, lastActiveMenuOption);
						}
						else
						{
							m_currMenuOption--;
						}
					}
					
					// World and level lists also cap the index by what is unlocked. The world
					// index is limited to the unlocked world count. The level index is limited to
					// the unlocked level count in the parent's chosen world, so index n is level
					// n. A capped move plays the refusal sound.
					if(m_subMenuTitle.StartsWith("WorldMenu"))
					{
						int oldCurrentMenuOption = m_currMenuOption;
						m_currMenuOption = Mathf.Min(Mathf.Min(m_currMenuOption, Game.coopWaves.GetNumWorldsUnlocked()), m_menuOptions.Length-1);
						notAllowed = (m_currMenuOption == oldCurrentMenuOption) ? false : true;
					}
					else if(m_subMenuTitle.StartsWith("LevelNum"))
					{
						int oldCurrentMenuOption = m_currMenuOption;
						int world = m_parentMenu.GetChosenOption(0);
						m_currMenuOption = Mathf.Min(Mathf.Min(m_currMenuOption, Game.coopWaves.GetUnlockedLevelsInWorld(world)), m_menuOptions.Length-1);
						notAllowed = (m_currMenuOption == oldCurrentMenuOption) ? false : true;
					}
					
					// On the root, the icon turns 90 degrees per visible index, starting from its
					// current angle. Selecting the last entry (Exit) leaves it where it was.
					if(m_subMenuTitle == "MainMenu" && m_currMenuOption != m_menuOptions.Length-1)
					{
						int totalIndex = GetOptionIndex(m_currMenuOption);
						
						m_rotationAction.Set(m_playerSquares[0].transform.parent.eulerAngles, Vector3.back * totalIndex * 90f, 0.25f, Ease.InOutQuad);
						if(m_rotationAction.IsActive())
						{
							m_rotationAction.Start();
						}
						else
						{
							m_rotationAction.Execute();
						}
					}
				
				
					
					

				}
				else if(MenuInput.Get().GetJoystickDirection(MenuInput.Joystick.Left, MenuInput.JoystickDirection.Left) ||  MenuInput.Get().GetJoystickDirection(MenuInput.Joystick.Right, MenuInput.JoystickDirection.Left))
				{
					// Moving left mirrors moving right, stopping at index 0 and skipping inactive
					// entries.
					outOfBounds = (m_currMenuOption == 0) ? false : true;
					
					
					m_currMenuOption = Mathf.Max(m_currMenuOption - 1, 0);
					while(outOfBounds && (m_menuOptions[m_currMenuOption].IsActive() == false))
					{
						outOfBounds = (m_currMenuOption == 0) ? false : true;
						if(outOfBounds)
						{
							m_currMenuOption = Mathf.Max(m_currMenuOption - 1, 0);
						}
						else
						{
							m_currMenuOption++;
						}
					}

					// Uses the previous index, so leaving the last entry to the left does not turn
					// the icon.
					if(m_subMenuTitle == "MainMenu" && previousMenuOption != m_menuOptions.Length-1)
					{
						int totalIndex = GetOptionIndex(m_currMenuOption);
						
						m_rotationAction.Set(m_playerSquares[0].transform.parent.eulerAngles, Vector3.back * totalIndex * 90f, 0.25f, Ease.InOutQuad);
						if(m_rotationAction.IsActive())
						{
							m_rotationAction.Start();
						}
						else
						{
							m_rotationAction.Execute();
						}
					}
				}
				
				// Stereo pan follows the selected position: index / (count - 1) - 0.5. With five
				// options, index 0 pans to -0.5 and index 4 to 0.5.
				if(outOfBounds == true)
				{
					AudioSource playedSound = SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.MenuSelectOption);
					float soundPan = (m_currMenuOption / (float)(m_menuOptions.Length-1));
					soundPan = -(1f - soundPan - 0.5f);
					playedSound.panStereo = soundPan;
					
				}
				if(notAllowed == true)
				{
					SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.CantSelectOption);
				}
				
				int controllerIndex = MenuInput.GetButtonUp("Select");
				
				// A move takes priority. Otherwise a held Select buys in the survival store, or a
				// released Select from a new press opens the child level or reports a leaf.
				if(m_currMenuOption != previousMenuOption)
				{
					AnimateOptionChange();
				}
				else if(isInSurvivalStore)
				{
					int controllerIndexBuy = MenuInput.GetButton("Select");
					if(controllerIndexBuy != -1)
					{
						Game.challengeMode.HoldBuyThisFrame();
					}
				}
				else if(controllerIndex != -1 && controllerIndex != controllerIndexInitial)
				{
					// Closing this level before opening the child keeps exactly one level open.
					GameSubMenu subMenuOption = m_menuOptions[m_currMenuOption].GetSubOption();
					if(subMenuOption != null)
					{
						CloseMenu();
						subMenuOption.OpenMenu(true);
						AnimateOptionChange();
						return true;
					}
					else
					{
						// Resets the first-frame handling so this level ignores a Select that is
						// still held when it next runs.
						firstFrameInMenu = true;
						return false;
					}
				}
				
				// Previous returns to the parent; the root has no parent and ignores it.
				if(MenuInput.GetButtonUp("Previous") != -1 && m_parentMenu != null)
				{
					CloseMenu();
					m_parentMenu.OpenMenu(false);
					AnimateOptionChange();
					return true;
				}
				
				// Once the initial controller has released Select, its later presses count.
				if(controllerIndexInitial == controllerIndex)
				{
					controllerIndexInitial = -1;
				}
				
				// Labels and rank markers copy their option's current text colour every frame. A
				// marker exists for every option whose PowerSquare is not None.
				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					TextMesh textMesh = m_optionTexts[i].GetTextMesh();
					m_menuOptions[i].UpdateLabel(m_optionTexts[i], textMesh);
					
					if(m_menuOptions[i].GetHasPowerSquare() != GameMenuOption.PowerSquare.None)
					{
						m_optionsMiniRanks[i].color = textMesh.color;
					}
				}
				
				return true;
			}


			/// <summary>
			/// Used during the unlock sequence. It snaps text parents to their computed positions
			/// and applies the alpha from GetTextOptionColorAlpha, including the fade of appearing
			/// options.
			/// </summary>
			public void UpdateOptionsUnlocking()
			{
				for(int i = 0; i < m_optionTexts.Length; ++i)
				{
					m_optionParent[i].transform.position = GetTextOptionPos(i);
					
					Color myColor = m_optionTexts[i].GetTextMesh().color;
					myColor = new Color(myColor.r, myColor.g, myColor.b, GetTextOptionColorAlpha(i));
					m_optionTexts[i].SetTextColor(myColor);
				}
			}
			public void UnlockingOption(int optionIndex)
			{
				m_optionTexts[optionIndex].RotateToShowText(TwoSidedMeshControl.RotateDirection.HorizontalDown).Execute();
			}
			
			
			/// <summary>
			/// World and level lists first clamp the remembered index into the unlocked range. The
			/// level is then marked open and laid out; callers close the previous level first.
			/// </summary>
			public void OpenMenu(bool comingFromTop)
			{
				if(	m_subMenuTitle.StartsWith("WorldMenu"))
				{
					m_currMenuOption = Mathf.Clamp(m_currMenuOption, 0, Mathf.Min(Game.coopWaves.GetNumWorldsUnlocked(), m_menuOptions.Length-1));
				}
				else if(m_subMenuTitle.StartsWith("LevelNum"))
				{
					int world = m_parentMenu.GetChosenOption(0);
					m_currMenuOption = Mathf.Clamp(m_currMenuOption, 1, Mathf.Min(Game.coopWaves.GetUnlockedLevelsInWorld(world), m_menuOptions.Length-1)); //1 because 0 is the speedrun choice
				}
				
				// Hidden options pass their extra padding and left bar on to the next visible
				// option, so group separators survive. If Zones is hidden in the versus level, its
				// 0.72 gap moves to Versus, keeping the larger of the two values.
				for(int i = 0; i < m_menuOptions.Length; ++i)
				{
					GameMenuOption menuOptionI = m_menuOptions[i];
					if(menuOptionI.GetExtraPadding() > 0f && menuOptionI.IsActive() == false && menuOptionI.IsAppearing() == false)
					{
						for(int j = i+1; j < m_menuOptions.Length; ++j)
						{
							GameMenuOption extraPaddingOption = m_menuOptions[j];
							if(extraPaddingOption.IsActive() || extraPaddingOption.IsAppearing())
							{
								extraPaddingOption.SetExtraPadding(Mathf.Max(extraPaddingOption.GetExtraPadding(), menuOptionI.GetExtraPadding()));
								break;
							}
						}
					}

					if(menuOptionI.hasLeftBar && menuOptionI.IsActive() == false && menuOptionI.IsAppearing() == false)
					{
						for(int j = i+1; j < m_menuOptions.Length; ++j)
						{
							GameMenuOption leftBarOption = m_menuOptions[j];
							if(leftBarOption.IsActive() || leftBarOption.IsAppearing())
							{
								if(leftBarOption.hasLeftBar == false)
								{
									leftBarOption.AddLeftBar();
								}
								break;
							}
						}
					}
				}
				
				m_menuOptionOpened = true;
				
				
				AnimateOptionChange();

				OnMenuOpen(comingFromTop);
			}
			
			/// <summary>
			/// Runs the layout again after 0.3 s. It then walks up to the root to find the depth,
			/// collects the root's chosen index for each level above this one, and dispatches
			/// onMenuOpen.
			/// </summary>
			void OnMenuOpen(bool comingFromTop)
			{
				DelegateAction delegateAction = new DelegateAction(new VoidDelegate(AnimateOptionChange));
				DelayedAction triggerTextAction = new DelayedAction(delegateAction, 0.3f);
				triggerTextAction.Execute();
               
                GameSubMenu auxMenu = this;
                int depth = 0;
                while (auxMenu.m_parentMenu != null)
                {
                    auxMenu = auxMenu.m_parentMenu;
                    depth++;
                }
				
				// The event data object is static and reused on every dispatch, so listeners must
				// read it during the dispatch.
				ms_selectedEventData.selectedOptions.Clear();
				for(int i = 0; i < depth; i++)
				{
					ms_selectedEventData.selectedOptions.Add(auxMenu.GetChosenOption(i));
				}
				ms_selectedEventData.depth = depth;
				ms_selectedEventData.comingFromTop = comingFromTop;
				onMenuOpen.data = ms_selectedEventData;

				onMenuOpen.Dispatch();
			}
			private static EventSelectData ms_selectedEventData = new EventSelectData();
			/// <summary>
			/// depth counts the levels above the opened one (0 for the root). selectedOptions holds
			/// the chosen index of each of those levels, root first. comingFromTop is true when a
			/// parent opened this level and false when returning from a child.
			/// </summary>
			public class EventSelectData : EventData
			{
				public int depth;
				public List<int> selectedOptions = new List<int>(4);
				public bool comingFromTop;
			}
			/// <summary>
			/// Static event shared by all levels; GameMenuAction subscribes to it in its
			/// constructor.
			/// </summary>
			public static lemon.Event onMenuOpen = new lemon.Event();




            /// <summary>
            /// Re-lays out a level and then each level down the chain of current options. It is
            /// skipped when square 0 has no parent.
            /// </summary>
            public class AnimateAllOptionChanges : Action
			{
				private GameSubMenu m_menu;


				public AnimateAllOptionChanges(GameSubMenu menu)
				{
					m_menu = menu;
				}
				
				
				protected override void OnStart()
				{
					AnimateOptionRecursive(m_menu);
				}
				private void AnimateOptionRecursive(GameSubMenu menu)
				{
					if(menu != null && menu.m_playerSquares[0].transform.parent != null)
					{
						menu.AnimateOptionChange();
						
						if(menu.currentOption != null)
						{
							GameSubMenu subMenu = menu.currentOption.GetSubOption();
							if(subMenu != null)
							{
								AnimateOptionRecursive(subMenu);
							}
						}
					}
				}
			}
			void CloseMenu()
			{
				m_menuOptionOpened = false;
			}
			/// <summary>
			/// If this level is open, it closes and opens the parent. Otherwise the request goes to
			/// the current option's child, so a call on the root steps back from the deepest open
			/// level. In that case the current option must have a child.
			/// </summary>
			public void CloseMenuAndOpenParent()
			{
				if(m_menuOptionOpened)
				{
					if(m_parentMenu != null)
					{
						CloseMenu();
						m_parentMenu.OpenMenu(false);
						AnimateOptionChange();
					}
				}
				else
				{
					m_menuOptions[m_currMenuOption].GetSubOption().CloseMenuAndOpenParent();
				}
			}
			/// <summary>
			/// Level 0 is this level; higher levels go down through the current option's child,
			/// which must exist. Every level passed on the way is re-laid out.
			/// </summary>
			public void SetOpen(int level, bool open)
			{
				if(level == 0)
				{
					m_menuOptionOpened = open;
				}
				else
				{
					m_menuOptions[m_currMenuOption].GetSubOption().SetOpen(level-1, open);
				}
				
				
				AnimateOptionChange();
			}
			
			/// <summary>
			/// With checkSubMenu, also true if any level below, along the chain of current options,
			/// is open.
			/// </summary>
			public bool IsOpen(bool checkSubMenu)
			{
				if(m_menuOptionOpened)
				{
					return true;
				}
				else if(checkSubMenu)
				{
					GameSubMenu subMenu = m_menuOptions[m_currMenuOption].GetSubOption();
					if(subMenu != null)
					{
						return subMenu.IsOpen(true);
					}
				}
				
				return false;
			}
			
			
			public void SetChosenOption(int level, int option)
			{
				if(level == 0)
				{
					m_currMenuOption = option;
				}
				else
				{
					m_menuOptions[m_currMenuOption].GetSubOption().SetChosenOption(level-1, option);
				}
			}

			/// <summary>
			/// One-step action used by GenerateChooseOption. It selects an option, plays hover on
			/// it and unhover on the previous one, re-lays out, and turns the root icon as manual
			/// navigation does.
			/// </summary>
			private class SetCurrentOption : Action
			{
				private GameSubMenu m_menu;
				private int m_option;
				public SetCurrentOption(GameSubMenu menu, int option)
				{
					m_menu = menu;
					m_option = option;
				}
				
				protected override ActionStatus Step()
				{
					int previousOption = m_menu.GetChosenOption(0);
					
					m_menu.SetChosenOption(0, m_option);
					
					
					// An appearing option gets its hover from GenerateSetActive instead.
					if(m_menu.m_menuOptions[m_option].IsAppearing() == false)
					{
						m_menu.m_menuOptions[m_option].GetExtraHoverAction().Execute();
					}
					m_menu.m_menuOptions[previousOption].GetExtraUnHoverAction().Execute();

					m_menu.AnimateOptionChange();
					

					if(m_menu.m_subMenuTitle == "MainMenu" && m_menu.m_currMenuOption != m_menu.m_menuOptions.Length-1)
                    {
                        int totalIndex = m_menu.GetOptionIndex(m_menu.m_currMenuOption);
                        GameSubMenu.m_rotationAction.Set(m_menu.m_playerSquares[0].transform.parent.eulerAngles, Vector3.back * totalIndex * 90f, 0.25f, Ease.InOutQuad);
                        if (GameSubMenu.m_rotationAction.IsActive())
                        {
                            GameSubMenu.m_rotationAction.Start();
                        }
                        else
                        {
                            GameSubMenu.m_rotationAction.Execute();
                        }
                    }

					return ActionStatus.Stopped;
				}
			}
			
			/// <summary>
			/// Follows the chain of current options to the open level and returns its selected
			/// option. Step uses it to read the squares' base scales.
			/// </summary>
			public GameMenuOption GetChoosenOptionFromOpen()
			{
				if(m_currMenuOption == -1)
				{
					return null;
				}
				else if(IsOpen(false))
				{
					return m_menuOptions[m_currMenuOption];
				}
				else
				{
					return m_menuOptions[m_currMenuOption].GetSubOption().GetChoosenOptionFromOpen();
				}
			}
			
			/// <summary>
			/// Level 0 is this level's index, and each higher level goes one child down. Returns -1
			/// past a leaf.
			/// </summary>
			public int GetChosenOption(int level)
			{
				if(level == 0)
				{
					return m_currMenuOption;
				}
				else if(m_menuOptions[m_currMenuOption].GetSubOption() != null)
				{
					return m_menuOptions[m_currMenuOption].GetSubOption().GetChosenOption(level-1);
				}
				
				return -1;
			}
			private string GetChosenOptionString(int level)
			{
				if(level == 0)
				{
					return m_optionTexts[m_currMenuOption].GetTextMesh().text;
				}
				else if(m_menuOptions[m_currMenuOption].GetSubOption() != null)
				{
					return m_menuOptions[m_currMenuOption].GetSubOption().GetChosenOptionString(level-1);
				}
				
				return string.Empty;
			}


			/// <summary>
			/// Collects the displayed text of the chosen option at each level, stopping at the
			/// first empty string or after 100 levels.
			/// </summary>
			public List<string> GetSelectedMenuOptions()
			{
				List<string> selectedMenuOptions = new List<string>();
				
				GameSubMenu auxMenu = this;
				for(int i = 0; i < 100; i++)
				{
					string optionString = auxMenu.GetChosenOptionString(i);
					
					if(optionString.Length == 0)
					{
						break;
					}
					selectedMenuOptions.Add(optionString);
				}
				
				return selectedMenuOptions;
			}
			/// <summary>
			/// Builds a sequence that steps from initOption toward optionToChoose, one visible
			/// option at a time, including the target, with a 0.3 s wait after each step. From 0 to
			/// 3 with index 2 hidden, it selects 1, waits, selects 3 and waits. Equal indices give
			/// an empty list.
			/// </summary>
			public Action GenerateChooseOption(int initOption, int optionToChoose)
			{
				ActionList chooseOptionAction = new ActionList();
				
				int increment = Mathf.RoundToInt(Mathf.Sign(optionToChoose - initOption));
				
				for(int i = initOption + increment; i*increment <= optionToChoose*increment; i += increment)
				{
					if(m_menuOptions[i].IsActive() || m_menuOptions[i].IsAppearing())
					{
						chooseOptionAction.Add(new SetCurrentOption(this, i));
						chooseOptionAction.Add(new WaitAction(0.3f));
					}
				}
				
				return chooseOptionAction;
			}


			/// <summary>
			/// Shared by all levels. The first InitMenu creates it, and only the root level uses it
			/// to turn the icon.
			/// </summary>
			private static RotationInterpolation m_rotationAction = null;



			/// <summary>
			/// Stops this level's animations and tears it down. Each text hides and its parent
			/// object is destroyed after 1 s, labels and left bars are removed, and rank markers
			/// hide.
			/// </summary>
			public void DestroyInstances()
			{
				m_changeOptionTextAction.Stop();
				m_changeOptionSquaresAction.Stop();
				
				m_optionsTextRotationAction.Stop();
				
				ChangeColorPaletteAction changeColorPaletteAction = ChangeColorPaletteAction.Get();
				for(int i = 0; i < m_optionTexts.Length; ++i)
				{
					// Child levels are torn down first.
					GameSubMenu subMenu = m_menuOptions[i].GetSubOption();
					if(subMenu  != null)
					{
						subMenu.DestroyInstances();
					}
				
					Action hideTextAction = m_optionTexts[i].RotateToHideText(TwoSidedMeshControl.RotateDirection.HorizontalDown);
					hideTextAction.ExecuteMolon();
					
					DestroyGameObject destroyAction = new DestroyGameObject(m_optionParent[i].gameObject);
					destroyAction.SetDelay(1f);
					destroyAction.Execute();
					
					m_menuOptions[i].DestroyMenuLabel();
					m_menuOptions[i].DestroyLeftBar();

					changeColorPaletteAction.RemoveText(m_optionTexts[i].GetTextMesh());
				}
				
				for(int i = 0; i < m_optionsMiniRanks.Length; ++i)
				{
					if(m_optionsMiniRanks[i] != null)
					{
						m_optionsMiniRanks[i].Hide().Execute();
						ChangeColorPaletteAction.Get().RemoveLemonObject(m_optionsMiniRanks[i]);
					}
				}
			}
			
			
			private float timeAccum;
			
			/// <summary>
			/// Horizontal position of option i relative to the selected one: the difference in
			/// visible index times 2.2, plus the word and extra paddings of the active options in
			/// between. For selected index 0 and i = 1, with option 1's word padding 0.3 and no
			/// extra padding, and option 0's word padding 0.2, x = 2.2 + 0.5 = 2.7.
			/// </summary>
			private Vector3 GetTextOptionPos(int i)
			{
				float offset = 0f;
				for(int j = i+1; j <= m_currMenuOption; ++j)
				{
					if(m_menuOptions[j].IsActive())
					{
						offset += m_menuOptions[j].GetExtraPadding();
						offset += m_menuOptions[j].GetWordPadding();
					}
				}
				for(int j = i; j < m_currMenuOption; ++j)
				{
					if(m_menuOptions[j].IsActive())
					{
						offset += m_menuOptions[j].GetWordPadding();
					}
				}
				
				float offset2 = 0f;
				for(int j = m_currMenuOption+1; j <= i; ++j)
				{
					if(m_menuOptions[j].IsActive())
					{
						offset2 += m_menuOptions[j].GetExtraPadding();
						offset2 += m_menuOptions[j].GetWordPadding();
					}
				}
				for(int j = m_currMenuOption; j < i; ++j)
				{
					if(m_menuOptions[j].IsActive())
					{
						offset2 += m_menuOptions[j].GetWordPadding();
					}
				}
				
				// While the selected option is appearing, the other options shift by its
				// GetAppearingPadding.
				float animPadding = 0f;
				if(i != m_currMenuOption)
				{
					animPadding += m_menuOptions[m_currMenuOption].GetAppearingPadding();
				}
				
				float initialShift = GetOptionIndex(i) - GetOptionIndex(m_currMenuOption) + animPadding;
				
				// y is 1.7 below plus this level's offset, and the point is placed 16 units in
				// front of the camera position.
				Vector3 textPos = new Vector3(initialShift * GameMenuOption.s_defaultPadding + offset2 - offset , -1.7f + m_yOffset);
				
				
				
				Vector3 worldTextPos = textPos + Camera.main.transform.position + Vector3.forward * 16f;
				return worldTextPos;
			}
			/// <summary>
			/// Text scales are 1.12 for the selected option of the open level, 0.9 for its other
			/// options, and 0.7 for every option of a level that is not open.
			/// </summary>
			private static float scaleOpenSelected = 1.12f;
			private static float scaleOpenNotSelected = 0.9f;
			private static float scaleNotOpen = 0.7f;
			private float GetTextOptionScale(int i)
			{
				float scale = 0f;
				if(IsOpen(false))
				{
					if(i == m_currMenuOption)
					{
						scale = GameSubMenu.scaleOpenSelected;
					}
					else
					{
						scale = GameSubMenu.scaleOpenNotSelected;
					}
				}
				else
				{
					scale = GameSubMenu.scaleNotOpen;
				}
				
				
				return scale;
			}
			
			/// <summary>
			/// The selected option of the open level uses the palette's enemy colour and all others
			/// the special colour; an appearing option always uses special.
			/// </summary>
			private Color GetTextOptionColor(int i)
			{
				Color textColor;
				
				if(IsOpen(false))
				{
					if(i == m_currMenuOption)
					{
						textColor = StyleManager.currentPalette.enemy;
					}
					else
					{
						textColor = StyleManager.currentPalette.special;
					}
				}
				else
				{
					textColor = StyleManager.currentPalette.special;
				}
				
				float overridenAlpha = m_menuOptions[i].GetOverridenAlpha();
				if(overridenAlpha >= 0f)
				{
					textColor = StyleManager.currentPalette.special;
				}
				
				return textColor;
			}
			
			
			/// <summary>
			/// Alpha used during the unlock sequence: 1 for the selected option of the open level,
			/// 0.5 otherwise, or the appear animation's value.
			/// </summary>
			private float GetTextOptionColorAlpha(int i)
			{
				float textAlpha = 0f;
				
				if(IsOpen(false))
				{
					if(i == m_currMenuOption)
					{
						textAlpha = 1f;
					}
					else
					{
						textAlpha = 0.5f;
					}
				}
				else
				{
					textAlpha = 0.5f;
				}
				
				
				float overridenAlpha = m_menuOptions[i].GetOverridenAlpha();
				if(overridenAlpha >= 0f)
				{
					textAlpha = overridenAlpha;
				}
				
				
				return textAlpha;
			}
			/// <summary>
			/// Refreshes the layout after any change and is skipped while the menu action is
			/// inactive. In the open level the squares move to the selected option's layout, and
			/// texts flip in with a delay that grows with their distance from the selection. In a
			/// closed level all texts flip away, except the current one when a deeper level is
			/// open. Finally every active text eases to its new position, scale and colour.
			/// </summary>
			private void AnimateOptionChange()
			{
				if(GameMenu.GetMenuAction().isActive == false)
				{
					return; 
				}
				
				// Paddings are refreshed first because the positions depend on them.
				UpdatePaddings();
				
				
				float moveInterpolationTime = 0.18f;	
				Ease interpolationEase = Ease.InOutCubic;
				
				
				if(IsOpen(false))
				{
				
					// AnimatorMenu Squares
					Camera myCam = Camera.main;
					float cameraWidth = myCam.pixelWidth;
					float cameraHeight = myCam.pixelHeight;
					
					
					Vector3 cameraPos = myCam.ScreenToWorldPoint(new Vector3(0.5f * cameraWidth, 0.55f * cameraHeight, 2f));
					for(int i = 0; i < 4; ++i)
					{
						float animDelay = m_menuOptions[m_currMenuOption].GetPlayerAnimDelay(i);
	
						Vector3 from = m_playerSquares[i].transform.localPosition;
						// Converts the target from the screen anchor into an offset from the
						// squares' parent position. Each square starts after its option's delay.
						Vector3 to = cameraPos + m_menuOptions[m_currMenuOption].GetPlayerPos(i) - m_playerSquares[i].transform.parent.position;
							
		                m_squareInterpolation[i].Set(from, to, moveInterpolationTime, interpolationEase);
						m_squareInterpolation[i].SetDelay(animDelay);
						m_squareScaleInterpolation[i].Set(m_playerSquares[i].transform.localScale, Vector3.one * m_menuOptions[m_currMenuOption].GetPlayerScale(i), moveInterpolationTime, interpolationEase);
						m_squareScaleInterpolation[i].SetDelay(animDelay);
					}
				
					m_changeOptionSquaresAction.Execute();
				
					// AnimateSquaresEnded

					// AnimateTextOptions
					m_optionsTextRotationAction.Stop();
					// Pending text animations are stopped and cleared so the new change replaces
					// them.
					m_optionsTextRotationAction.Clear();
					for(int i = 0; i < m_optionTexts.Length; ++i)
					{
						if(m_menuOptions[i].IsActive() == false)
						{
							continue;
						}
						
						
						// With selected index 2, option 0 flips after 0.2 s and its decorations
						// start at 0.3 s.
						float textChangeDelay = Mathf.Abs(GetOptionIndex(i) - GetOptionIndex(m_currMenuOption)) * 0.1f;
						Action rotateTextAction = m_optionTexts[i].RotateToShowText(TwoSidedMeshControl.RotateDirection.HorizontalDown);
						m_optionsTextRotationAction.AddWithDelay(rotateTextAction, textChangeDelay);
						
						
						if(m_menuOptions[i].IsAppearing() == false)
						{
							// Unselected options show their decorations collapsed; the selected
							// one expands them.
							if(m_currMenuOption != i)
							{
								m_optionsTextRotationAction.AddWithDelay(m_menuOptions[i].GetExtraShowAction(), textChangeDelay + 0.1f);
								m_optionsTextRotationAction.AddWithDelay(m_menuOptions[i].GetExtraUnHoverAction(), textChangeDelay + 0.1f);
							}
							else
							{
								m_optionsTextRotationAction.AddWithDelay(m_menuOptions[i].GetExtraHoverAction(), textChangeDelay + 0.1f);
							}
						}
						
						// Rank markers appear with their option unless already shown.
						if(m_optionsMiniRanks[i] != null && m_optionsMiniRanks[i].lemonActive == false)
						{
							m_optionsTextRotationAction.AddWithDelay(new ExecuteAction(new ActivateAndShowAction(m_optionsMiniRanks[i])), textChangeDelay + 0.1f);
						}
					}
					
					m_optionsTextRotationAction.Execute();
				}
				else
				{
					m_optionsTextRotationAction.Stop();
					m_optionsTextRotationAction.Clear();
					
					for(int i = 0; i < m_optionTexts.Length; ++i)
					{
						if(m_menuOptions[i].IsActive() == false)
						{
							continue;
						}
						
						bool isSubMenuOpen = IsOpen(true);
						if(i != m_currMenuOption || isSubMenuOpen == false)
						{
							Action rotateTextAction = m_optionTexts[i].RotateToHideText(TwoSidedMeshControl.RotateDirection.HorizontalDown);
							m_optionsTextRotationAction.Add(rotateTextAction);
						}
						else
						{
							Action rotateTextAction = m_optionTexts[i].RotateToShowText(TwoSidedMeshControl.RotateDirection.HorizontalDown);
							m_optionsTextRotationAction.Add(rotateTextAction);
						}
						
						
						// Appearing options keep their decorations.
						if(m_menuOptions[i].IsAppearing() == false)
						{
							m_optionsTextRotationAction.Add(m_menuOptions[i].GetExtraHideAction());
						}


						// Rank markers hide right away instead of through the list.
						if(m_optionsMiniRanks[i] != null && m_optionsMiniRanks[i].lemonActive == true)
						{
							(new HideAndDeactivateAction(m_optionsMiniRanks[i])).Execute();
						}
					}
					
					m_optionsTextRotationAction.Execute();
				}
				
				for(int i = 0; i < m_optionTextsPosInterpolation.Length; ++i)
				{
					if(m_menuOptions[i].IsActive() == false)
					{
						continue;
					}
					m_optionTextsPosInterpolation[i].Set(GetTextOptionPos(i), moveInterpolationTime, interpolationEase);
		            m_optionTextsScaleInterpolation[i].Set(Vector3.one * GetTextOptionScale(i), moveInterpolationTime, interpolationEase);
		            m_optionTextsColorInterpolation[i].Set(GetTextOptionColor(i), moveInterpolationTime, interpolationEase);
				}
				m_changeOptionTextAction.ExecuteMolon();


			}
		};
	}
}
