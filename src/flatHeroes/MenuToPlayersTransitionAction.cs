/*
 * Moves the title logo and four player shapes between the menu layout and a player-selection
 * layout, and runs in reverse to move them back. The constructor builds one fixed sequence: show
 * the title, wait, run the square moves, shape conversions and title tween in parallel, toggle the
 * title, then wait. OnStart reconfigures those same action objects before each run and picks the
 * direction from GameMenu's current action. A forward run saves square positions, title position
 * and square scale so a later reverse run can restore them. It also creates the selected mode
 * texts and fills hideTexts and destroyTexts with their exit actions; a reverse run executes
 * hideTexts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

using lemon;
using lemon.input;
using lemon.id;

namespace flatHeroes
{
public class MenuToPlayersTransitionAction : lemon.ActionList
{
	private FlatHeroesTitle m_titleLogo;
	private PlayerStats[] m_playerSquares;
	/// <summary>
	/// Square positions saved by a forward run and used as reverse destinations; null when no
	/// forward run is pending, so a reverse run then leaves the squares where they are.
	/// </summary>
	private Vector3[] m_previousPositions;
	private Vector3 m_previousTitlepos;
	private Vector3 m_previousSquareScale;
	private lemon.PositionInterpolation m_titlePositionAction;
	private lemon.PositionInterpolation[] m_playerSquaresMoveToPos;
	private lemon.ScaleInterpolation[] m_playerSquaresScaleDown;
	private lemon.Action[] m_convertPlayersToCircles;
	private lemon.Action[] m_convertPlayersToSquares;
	private lemon.ActivateGameObject m_activeDeactiveTitle;
	private lemon.LemonObject.ColorObjectInterpolation[] m_colorActionsIn;
	private lemon.LemonObject.ColorObjectInterpolation[] m_colorActionsOut;
	/// <summary>
	/// Sits inside the parallel move list; OnStart swaps its wrapped action between m_transitionIn
	/// (to circles) and m_transitionOut (back to squares).
	/// </summary>
	private lemon.WrapAction m_transitionAction;
	public lemon.ActionParallelList m_transitionIn;
	public lemon.ActionParallelList m_transitionOut;
	public List<TwoSidedWithTextControl> modeTextList;

	public ActionParallelList modeTextSlideAction;

	public ActionParallelList hideTexts;
	/// <summary>
	/// Offset and duration of the upward slide each mode text makes before its object is destroyed.
	/// </summary>
	public Vector3 exitDisplacement = Vector3.up*1f;
	public float exitTime = 0.4f;

	/// <summary>
	/// Rebuilt on every forward run: it first stops the slide-in list, then runs each text's exit
	/// slide and destroy.
	/// </summary>
	public ActionParallelList destroyTexts;
	/// <summary>
	/// playerSquares must hold at least four entries, because every array and loop here is sized
	/// for four squares.
	/// </summary>
	public MenuToPlayersTransitionAction(FlatHeroesTitle titleLogo,PlayerStats[] playerSquares)
	{
		this.m_titleLogo = titleLogo;
		this.m_playerSquares = playerSquares;
		this.m_titlePositionAction = new lemon.PositionInterpolation(this.m_titleLogo.transform,Vector3.zero,0.1f,lemon.Ease.InCirc);
		this.m_titlePositionAction.useCurrentValueAsStart = true;
		this.m_playerSquaresMoveToPos = new lemon.PositionInterpolation[4];
		this.m_playerSquaresScaleDown = new lemon.ScaleInterpolation[4];
		this.m_convertPlayersToCircles = new lemon.Action[4];
		this.m_convertPlayersToSquares = new lemon.Action[4];
		this.m_colorActionsIn = new lemon.LemonObject.ColorObjectInterpolation[4];
		this.m_colorActionsOut = new lemon.LemonObject.ColorObjectInterpolation[4];
		this.m_transitionAction = new lemon.WrapAction();
		this.m_transitionIn = new lemon.ActionParallelList();
		this.m_transitionOut = new lemon.ActionParallelList();
		this.destroyTexts = new ActionParallelList();

		this.hideTexts = new ActionParallelList();
		this.hideTexts.name = "Hide Player Selection Texts";

		lemon.ActionParallelList moveCirclesToPlayers = new lemon.ActionParallelList();
		moveCirclesToPlayers.Add(this.m_transitionAction);

		float animationTime = 0.7f;
		float delayIncrement = 0.1f;
		float delay = 0;

		for(int i =0;i<4;i++)
		{
			this.m_playerSquaresMoveToPos[i] = new lemon.PositionInterpolation(this.m_playerSquares[i].transform,Vector3.zero,animationTime,lemon.Ease.InOutBackLight);
			this.m_playerSquaresScaleDown[i] = new lemon.ScaleInterpolation(this.m_playerSquares[i].transform,Vector3.zero,animationTime,lemon.Ease.InCirc);
			// The out parameters fill the colour interpolations so OnStart can set their end
			// colours before each run.
			this.m_convertPlayersToCircles[i] = this.m_playerSquares[i].ConvertToCircle(animationTime,Color.black,out this.m_colorActionsIn[i]);
			this.m_convertPlayersToSquares[i] = this.m_playerSquares[i].ConvertToSquaredShape(animationTime,0.1f,false,out this.m_colorActionsOut[i]);

			moveCirclesToPlayers.Add(this.m_playerSquaresMoveToPos[i]);
			this.m_transitionIn.Add(this.m_convertPlayersToCircles[i]);
			this.m_transitionOut.Add(this.m_convertPlayersToSquares[i]);
			delay += delayIncrement;
		}

		moveCirclesToPlayers.Add(this.m_titlePositionAction);

		// Its active flag is set in OnStart: false on forward runs to hide the title, true on
		// reverse runs to show it again.
		this.m_activeDeactiveTitle = new lemon.ActivateGameObject(this.m_titleLogo.gameObject,false);

		// Only the parallel list holds the square moves, the wrapped conversion and the title
		// tween, so they all run between the two waits.
		this.Add(new lemon.ActivateGameObject(this.m_titleLogo.gameObject,true));
		this.Add(new lemon.WaitAction(0.35f));
		this.Add(moveCirclesToPlayers);
		this.Add(this.m_activeDeactiveTitle);
		this.Add(new lemon.WaitAction(0.1f));
	}
	/// <summary>
	/// Returns the palette background nudged toward mid-grey, with alpha unchanged. For example, a
	/// background of (0.1, 0.1, 0.1) sums to 0.3, which is below the threshold, so each channel
	/// gains about 0.078 and the result is about (0.178, 0.178, 0.178).
	/// </summary>
	private Color GetInactiveColor()
	{
		Color c = StyleManager.currentPalette.background;

		if(c.r+c.g+c.b>0.3921568627f)
		{
			c.r -= 0.05882352941f;
			c.g -= 0.05882352941f;
			c.b -= 0.05882352941f;
		}
		else 
		{
			c.r += 0.07843137255f;
			c.g += 0.07843137255f;
			c.b += 0.07843137255f;
		}
		return c;
	}
	protected override void OnStart()
	{
		Color offColor = GetInactiveColor();
		Color tColor= StyleManager.currentPalette.special;
		Camera cam = Camera.main;
		float width = cam.pixelWidth;
		float height = cam.pixelHeight;
		float rightPos = 0.75f;
		float leftPos = 0.25f;
		float bottomPos = 0.5f*height;
		// Screen points at half height and at a quarter and three quarters of the width, 2.35
		// units deep, mark the ends of the row where the player circles line up.
		Vector3 bottomLeft = cam.ScreenToWorldPoint(new Vector3(leftPos*width, bottomPos, 2.35f));
		Vector3 bottomRight = cam.ScreenToWorldPoint(new Vector3(rightPos*width, bottomPos, 2.35f));
		Vector3[] playerDestinations = new Vector3[4];
		Vector3[] playerSources = new Vector3[4];

		// The loops below index four-element arrays by player count, so this must not exceed four.
		int numPlayers = GameMode.current.GetMaxNumPlayers();
		float delay = 0;
		float delayIncrement = 0.1f;
		if(!GameMenu.GetAction().IsReversed())
		{
			this.m_transitionAction.action = this.m_transitionIn;
			this.m_previousPositions = new Vector3[4];
			// Staggers the squares by 0.1 s each: square 0 starts at 0 s and square 3 at 0.3 s.
			for(int i =0;i<4;i++)
			{
				this.m_playerSquaresMoveToPos[i].SetDelay(delay);
				this.m_playerSquaresScaleDown[i].SetDelay(delay);
				this.m_convertPlayersToCircles[i].SetDelay(delay);
				this.m_colorActionsIn[i].end = offColor;
				delay += delayIncrement;
			}
			for(int i =0;i<numPlayers;i++)
			{
				playerSources[i] = this.m_playerSquares[i].transform.position;

				if(numPlayers == 1)
				{
					playerDestinations[i] = Vector3.Lerp(bottomLeft,bottomRight,0.5f);
				}
				else 
				{
					// Spreads players evenly along the row. With three players, t is 0, 0.5 and 1.
					// A single player is handled separately and centred, since numPlayers - 1
					// would be zero.
					playerDestinations[i] = Vector3.Lerp(bottomLeft,bottomRight,((float)i)/((float)numPlayers-1f));
				}
				this.m_previousPositions[i] = this.m_playerSquares[i].transform.position;
			}
			// Unused squares are parked at (1000, 1000, 1000), off screen.
			for(int i = numPlayers;i<4;i++)
			{
				playerSources[i] = Vector3.one*1000f;
				playerDestinations[i] = Vector3.one*1000f;
				this.m_previousPositions[i] = Vector3.one*1000f;
			}
			this.m_activeDeactiveTitle.active = false;
		}
		else if(this.m_previousPositions!=null)
		{
			this.m_transitionAction.action = this.m_transitionOut;
			// Runs the stagger from the last square back, so square 3 starts at 0 s and square 0
			// at 0.3 s.
			for(int i=4-1;i>=0;i--)
			{
				this.m_playerSquaresMoveToPos[i].SetDelay(delay);
				this.m_playerSquaresScaleDown[i].SetDelay(delay);
				this.m_convertPlayersToCircles[i].SetDelay(delay);
				this.m_colorActionsOut[i].end = StyleManager.currentPalette.players[i];
				delay += delayIncrement;
			}

			for(int i =0;i<4;i++)
			{
				playerSources[i] = this.m_playerSquares[i].transform.position;
				playerDestinations[i] = this.m_previousPositions[i];
			}

			for(int i = numPlayers;i<4;i++)
			{
				playerSources[i] = Vector3.one*1000f;
				playerDestinations[i] = this.m_previousPositions[i];
			}
			// Clearing the saved positions means a second reverse run without a forward run in
			// between falls to the else branch.
			this.m_previousPositions = null;
			this.m_activeDeactiveTitle.active = true;
		}
		else
		{
			for(int i =0;i<4;i++)
			{
				playerSources[i] = this.m_playerSquares[i].transform.position;
				playerDestinations[i] = playerSources[i];
			}
		}

		Vector3 startPosition,endPosition,tweenScale;

		// endPosition is passed below as the scale target. Forward, squares scale from their
		// current size to 0.2 uniform; in reverse, they go from 0.2 back to the scale saved on the
		// forward run.
		if(GameMenu.GetAction().IsReversed())
		{
			startPosition = this.m_previousTitlepos;
			tweenScale = Vector3.one*0.2f;
			endPosition = this.m_previousSquareScale;
		}
		else 
		{
			tweenScale = this.m_playerSquares[0].transform.localScale;
			this.m_previousTitlepos = this.m_titleLogo.transform.position;
			this.m_previousSquareScale = this.m_playerSquares[0].transform.localScale;
			startPosition = this.m_titleLogo.transform.localPosition + Vector3.up*0.3f;
			endPosition = Vector3.one*0.2f;
			// The SurvivalDemo distribution gives the title an offset of 1 instead of 0.3.
			if(Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
			{
				startPosition = this.m_titleLogo.transform.localPosition + Vector3.up*1f;
			}
		}

		this.m_titlePositionAction.Set(startPosition,0.3f,lemon.Ease.InOutSin);

		for(int i = 0;i<4;i++)
		{
			// Squares are snapped to their sources before the tweens start, so in reverse the
			// unused squares begin from the parked position.
			this.m_playerSquares[i].transform.position = playerSources[i];
			this.m_playerSquaresMoveToPos[i].Set(playerSources[i],playerDestinations[i],0.2f,lemon.Ease.OutBackLight);
			this.m_playerSquaresScaleDown[i].Set(tweenScale,endPosition,0.2f,lemon.Ease.OutBackLight);
		}
		for(int i =0;i<4;i++)
		{
			this.m_playerSquares[i].SetTeam(-1,Color.black);
		}


		if(!GameMenu.GetAction().IsReversed())
		{
			this.modeTextList = new List<TwoSidedWithTextControl>();

			List<string> options = GameMenu.GetSelectedMenuOptions();
			Vector3 menuTextStart = cam.ScreenToWorldPoint(new Vector3(0.2f*width, 0.76f*height, 2.191f));
			float translate = 0;

			this.modeTextSlideAction = new ActionParallelList();

			hideTexts.Clear();
			destroyTexts.Clear();

			destroyTexts.Add(new lemon.StopAction(this.modeTextSlideAction));

			float delayTexts = 0.8f;

			for(int i =0;i<options.Count;i++)
			{
				TwoSidedWithTextControl modeText = TwoSidedWithTextControl.GenerateObject(FontType.OpenSansLight);
				modeText.name = "modeText";
				modeText.transform.position = menuTextStart + translate*Vector3.right;
				// Later options are smaller and fainter. Scale is 0.15, 0.1 and about 0.083 for i
				// = 0, 1, 2, and alpha is 1, 0.7 and 0.4.
				modeText.transform.localScale = (Vector3.one*(0.05f + 0.1f/(i+1)));
				modeText.SetText(options[i]);
				modeText.GetTextMesh().anchor = TextAnchor.MiddleLeft;
				modeText.GetTextMesh().color = new Color(tColor.r,tColor.g,tColor.b, 1 - 0.3f*i);

				// Registers the text so later palette changes recolour it.
				ChangeColorPaletteAction.Get().AddText(modeText.GetTextMesh());

				lemon.ActionList ra = new lemon.ActionList();
				ra.Add(new lemon.WaitAction(0.2f*i + delayTexts));
				ra.Add(modeText.Rotate(TwoSidedMeshControl.RotateDirection.HorizontalDown));

				// Each text's delayed flip (0.8 s plus 0.2 s per index) runs on its own, outside
				// this action list.
				ra.Execute();

				Vector3 textEnd = modeText.transform.position;


				// Every option after the first starts 0.2 to the left and fully transparent, then
				// slides and fades in over 0.1 s after a delay of 0.8 s plus 0.5 s per index.
				if(i!= 0)
				{
					
					Vector3 textStart = modeText.transform.position - 0.2f*Vector3.right;

					lemon.ActionParallelList slideText = new ActionParallelList();

					slideText.Add(new lemon.PositionInterpolation(
						modeText.transform, 
						textStart, 
						textEnd, 
						0.1f, 
						lemon.Ease.OutSin));
					slideText.Add(new lemon.TextMeshColorAlphaInterpolation(
						modeText.GetTextMesh(), 
						0, 
						1 - 0.3f*i, 
						0.1f, 
						lemon.Ease.OutSin));
					slideText.SetDelay(i*0.5f + delayTexts);

					this.modeTextSlideAction.Add(slideText);
					modeText.transform.position = textStart;
					modeText.GetTextMesh().color = new Color(tColor.r,tColor.g,tColor.b,0);
				}

				this.modeTextList.Add(modeText);

				Bounds b = modeText.GetTextMesh().GetComponent<Renderer>().bounds;
				// Lays texts out left to right; each one advances by its rendered width plus a
				// 0.01 gap.
				translate += (b.max.x - b.min.x + 0.01f);

				DestroyGameObject kill = new DestroyGameObject(modeText.gameObject);

				// The exit starts from the final text position, so it looks right even if
				// destroyTexts stopped the slide-in partway.
				ActionList exit = new ActionList();
				exit.Add(new lemon.PositionInterpolation(modeText.transform,
					textEnd,
					textEnd + this.exitDisplacement,
					this.exitTime,
					lemon.Ease.InCirc));
				exit.Add(kill);

				this.destroyTexts.Add(exit);

				// Hiding flips the text back, then runs the same exit used by destroyTexts.
				ActionList hideTextAction = new ActionList();
				hideTextAction.Add(new RotateTwoSidedAction(modeText,TwoSidedMeshControl.RotateDirection.HorizontalDown));
				hideTextAction.Add(exit);

				this.hideTexts.Add(hideTextAction);
			}

			this.modeTextSlideAction.Execute();
		}
		else
		{
			// A reverse run removes the texts created by the preceding forward run.
			this.hideTexts.Execute();
		}

		// Called last, so the sequence starts only after every action above has been reconfigured.
		base.OnStart();
	}
}
}
