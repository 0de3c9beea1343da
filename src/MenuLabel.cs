/*
 * Turns a small dot into a rounded box showing text and back again, using a small state machine.
 * Init builds the text object, a circle contour and a rounded-quad contour, joins the two contours
 * in one shape, and prepares four parallel action lists. Callers only set the target state, either
 * through SetState or through the base object's show and hide lists. Each frame, Update compares
 * the target with the current state and, once no action is running, starts the list that moves one
 * step toward the target. Each of those lists writes its destination into the current state.
 */
using UnityEngine;

public class MenuLabel : lemon.LemonObject
{
	public enum State { Off, CircleShape, Expanded };

	/// <summary>
	/// Its outline blends between the circle contour and the box contour: expand drives the blend
	/// to 1 and unexpand drives it back to 0.
	/// </summary>
	public lemon.flat.Shape m_pointToBox;

	private lemon.flat.QuadRoundedCornersContour   m_labelContour;
	private lemon.flat.CircleContour			    m_pointContour;

	/// <summary>
	/// Offset already applied to the box and text, so the labelPositionOffset setter can move them
	/// by the difference only.
	/// </summary>
	public UnityEngine.Vector3 m_offset = UnityEngine.Vector3.zero;
	public TextObject text;

    /// <summary>
    /// Expand takes this full time, while unexpand uses 0.6 of it, 0.24 s with the default 0.4.
    /// </summary>
    float animationTime = 0.4f;

	// ACTIONS ------
	private lemon.ActionParallelList m_actuallyExpand;
	private lemon.ActionParallelList m_actuallyUnexpand;
	private lemon.ActionParallelList m_actuallyShow;
	private lemon.ActionParallelList m_actuallyHide;
	//

	private State 						m_currentState;
	private State 						m_targetState;
	/// <summary>
	/// Starts as the dummy action so Update's isActive check has an object to read on the first
	/// frame.
	/// </summary>
	public lemon.Action 				m_currentAction = lemon.Action.dummy;
    /// <summary>
    /// Copied onto each transition list just before Update executes it.
    /// </summary>
    public lemon.TimeMode               actionsTimeMode;

    private float previousAngleOffset;

    /// <summary>
    /// When set, Update clears the flag and runs Show once on the next frame.
    /// </summary>
    public bool                         fireUp;

    //@property
    public UnityEngine.Vector3 labelScale
    {
        get { return m_labelContour.transform.localScale; }
        // The text follows at a tenth of the box scale, matching the 0.1 text scale set in Init; a
        // box scale of 2 gives text at 0.2.
        set 
        {
            m_labelContour.transform.localScale = value;
            text.transform.localScale = 0.1f * value;
        }
    }

    public UnityEngine.Vector3 labelPositionOffset
    {
        get { return m_offset; }
        set 
        {
            // Only the change is applied, and m_offset is updated so the getter returns the
            // new value.
            UnityEngine.Vector3 difference = (value - m_offset);
            m_labelContour.transform.localPosition += difference;
            text.transform.localPosition += difference;
            m_offset = value;
        }
    }

    public UnityEngine.Vector3 textLocalPosition
    {
        get { return text.transform.localPosition; }
        set { text.transform.localPosition = value; }
    }
    //

    public static MenuLabel GenerateGameObject(string text, FontType fontType)
    {
        GameObject obj = new GameObject("menuLabel(" + text + ")");
        Destroy(obj.GetComponent<Collider>());
        MenuLabel menuLabel = obj.AddComponent<MenuLabel>();
        
        menuLabel.Init(text, fontType);
        return menuLabel;
    }

    /// <summary>
    /// Resolves the translated string once for the name and layout, then registers the text mesh
    /// under textId with the localization manager.
    /// </summary>
    public static MenuLabel GenerateGameObject(flatHeroes.LocalizationManager.FlatHeroesText textId, FontType fontType)
    {
        flatHeroes.LocalizationManager localiz = flatHeroes.LocalizationManager.Get();

        string text = localiz.GetTranslatedText(textId).stringText;

        GameObject obj = new GameObject("menuLabel(" + text + ")");
        Destroy(obj.GetComponent<Collider>());
        MenuLabel menuLabel = obj.AddComponent<MenuLabel>();
        
        menuLabel.Init(text, fontType);

        flatHeroes.LocalizationManager.Get().AddTranslatedTextMesh(menuLabel.text.textMesh, textId);
        return menuLabel;
    }

    /// <summary>
    /// The properties, UpdateWidth and SetColor all use the text and contours created here, so they
    /// only work after Init.
    /// </summary>
    public void Init(string text, FontType fontType)
	{
		// Generate Text

        this.text = TextObject.GenerateObject(fontType);
        this.text.text = text;
        this.text.SetOpaqueColor(flatHeroes.StyleManager.currentPalette.background);
		this.text.transform.localScale = Vector3.one*0.1f;
		this.text.transform.parent = base.transform;
		this.text.transform.localPosition = new Vector3(-0.298f, 0.637f, -0.1f);
        this.text.GenerateFadeShow(0.3f, 0.2f, lemon.Ease.OutCubic, lemon.Ease.OutCubic);

        // Box width follows the measured text; two trailer test states and the survival demo
        // replace it with a fixed width and move the text to x = 0.
        float labelWidth = ComputeLabelWidth();
        if (flatHeroes.TestSettings.Get().initialState == flatHeroes.TestSettings.InitialState.TrailerBetterWithFriends)
        {
            labelWidth = 5f;
            this.text.transform.localPosition = new Vector3(0f, 0.637f, -0.1f);
        }
        else if (flatHeroes.TestSettings.Get().initialState == flatHeroes.TestSettings.InitialState.TrailerImpossibleIsNothing || flatHeroes.Publishing.Get().distribution == flatHeroes.Publishing.Distribution.SurvivalDemo)
        {
            labelWidth = 6f;
            this.text.transform.localPosition = new Vector3(0f, 0.637f, -0.1f);
        }
		
		m_pointContour = new lemon.flat.CircleContour();
		m_pointContour.Init();
		m_pointContour.numSegments = 32;
		m_pointContour.radious = 1.0f;
		m_pointContour.transform.Rotate(Vector3.forward*45.0f);
        // A circle of radius 1 scaled by 0.25 gives a dot of radius 0.25.
        m_pointContour.transform.localScale = Vector3.one * 0.25f;
		
		m_labelContour = new lemon.flat.QuadRoundedCornersContour();	
		m_labelContour.Init();		
		m_labelContour.width = labelWidth;
		m_labelContour.height = 1.0f;
		m_labelContour.cornerRadius = 0.2f;
        // Centring the box at width/2 − 0.5 keeps its left edge at x = −0.5 for any width; width 4
        // puts the centre at 1.5, so the box spans −0.5 to 3.5.
        m_labelContour.transform.position = Vector3.right * (labelWidth * 0.5f - 0.5f);

		m_pointToBox = lemon.flat.Shape.GenerateGameObject();
        m_pointToBox.name = "label shape";
		m_pointToBox.SetOutContours(m_pointContour, m_labelContour);
		// The shape starts inactive and almost zero in scale; the show list activates it and grows
		// it to full size.
		m_pointToBox.gameObject.SetActive(false);

        // The shape starts at −offset; show slides it by +offset back to the label origin and hide
        // slides it by −offset again.
        Vector3 offset = new Vector3(0.4f, 0.4f, 0.0f);
        m_pointToBox.SetColor(flatHeroes.StyleManager.Get().GetSpecialColor());
        m_pointToBox.transform.localScale = Vector3.one * 0.000001f;
		m_pointToBox.transform.parent = base.transform;
		m_pointToBox.transform.position = -offset;

		m_actuallyExpand = new lemon.ActionParallelList();
		m_actuallyUnexpand = new lemon.ActionParallelList();
		m_actuallyShow = new lemon.ActionParallelList();
		m_actuallyHide = new lemon.ActionParallelList();

        // expand
        m_actuallyExpand.Add(new SetStateAction(this, State.Expanded, true));
        m_actuallyExpand.Add(m_pointToBox.GenerateBlendInterpolation(1.0f, animationTime, lemon.Ease.OutQuad));
        m_actuallyExpand.AddWithDelay(this.text.Show(), 0.1f);

        // unexpand
        m_actuallyUnexpand.Add(new SetStateAction(this, State.CircleShape, true));
		m_actuallyUnexpand.Add(m_pointToBox.GenerateBlendInterpolation(0.0f, animationTime*0.6f, lemon.Ease.OutQuad));
        m_actuallyUnexpand.Add(this.text.Hide());

		// show
		m_actuallyShow.Add(new SetStateAction(this, State.CircleShape, true));
		m_actuallyShow.Add(new lemon.ActivateGameObject(m_pointToBox.gameObject, true));
		m_actuallyShow.Add(new lemon.ScaleInterpolation(m_pointToBox.transform, 0.00001f, 1.0f, 0.4f, lemon.Ease.OutQuintic));
        m_actuallyShow.Add(new lemon.PositionInterpolationRelative(m_pointToBox.transform, offset, 0.4f, lemon.Ease.OutBackStrong));

		// hide
        m_actuallyHide.Add(new SetStateAction(this, State.Off, true));
		m_actuallyHide.Add(new lemon.ActivateGameObject(m_pointToBox.gameObject, true));
		m_actuallyHide.Add(new lemon.ScaleInterpolation(m_pointToBox.transform, 1.0f, 0.00001f, 0.2f, lemon.Ease.InQuintic));
		m_actuallyHide.Add(new lemon.PositionInterpolationRelative(m_pointToBox.transform, -offset, 0.2f, lemon.Ease.InBack));
		
		// The inherited show and hide lists only set the target state, so an outside Show or Hide
		// becomes a request that Update later carries out.
		m_show.Add(new SetStateAction(this, State.CircleShape, false));
		m_hide.Add(new SetStateAction(this, State.Off, false));
	}

    /// <summary>
    /// Recomputes the width after the text has changed. The centre uses 0.45 here instead of 0.5,
    /// so width 4 puts the centre at 1.55.
    /// </summary>
    public void UpdateWidth()
    {
        float labelWidth = ComputeLabelWidth();
        m_labelContour.width = labelWidth;
        m_labelContour.transform.position = Vector3.right * (labelWidth * 0.5f - 0.45f);
    }

    /// <summary>
    /// Divides the text's world half-width by its 0.1 local scale and adds 0.3 padding; extents of
    /// 0.2 give 0.2 / 0.1 + 0.3 = 2.3.
    /// </summary>
    float ComputeLabelWidth()
    {
        return text.GetComponent<Renderer>().bounds.extents.x / text.transform.localScale.x + 0.3f;
    }

	/// <summary>
	/// The returned action changes only the target state, and only when it is executed; the visible
	/// change follows through Update.
	/// </summary>
	public lemon.Action SetState(State targetState)
	{
		return new SetStateAction(this, targetState, false);
	}

	public State GetCurrentState()
	{
		return m_currentState;
	}

	public State GetTargetState()
	{
		return m_targetState;
	}

	public void SetFollowObject(Transform objectTransform, Vector3 offset)
	{
		base.transform.parent = objectTransform;
		base.transform.localPosition = offset;
	}

	//--
	
	void Update()
	{
		// Only one transition runs at a time. Going from Off to Expanded takes two passes: show
		// first reaches CircleShape, then on a later frame the expand list runs.
		if(m_currentAction.isActive == false)
		{
			if(m_targetState != m_currentState)
			{
				switch(m_currentState)
				{
				case State.Off:
                {
					m_currentAction = m_actuallyShow;
					break;
                }
				case State.CircleShape:
				{
					// No CircleShape target arm is needed, because this code is only reached when
					// the target differs from the current state.
					switch(m_targetState)
					{
					case State.Off:
						m_currentAction = m_actuallyHide;
						break;
					
					case State.Expanded:
						m_currentAction = m_actuallyExpand;
						break;
					}
					break;
				}
				
				case State.Expanded:
                {
					m_currentAction = m_actuallyUnexpand;
					break;
                }
				}

                m_currentAction.timeMode = actionsTimeMode;
				m_currentAction.Execute();
			}
		}

        if (fireUp)
        {
            fireUp = false;
            Show().Execute();
        }
	}

    //--

    public override void SetColor(Color color)
    {
        base.SetColor(color);

        m_pointToBox.color = color;
        text.SetOpaqueColor(flatHeroes.StyleManager.currentPalette.background);
    }

    /// <summary>
    /// Builds a new list on every call that fades the alpha of the shape and the text together;
    /// neither state field is changed.
    /// </summary>
    public lemon.Action GenerateFadeOutAction(float time, lemon.Ease easing)
    {
        lemon.ActionParallelList list = new lemon.ActionParallelList();
        list.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(m_pointToBox,0.0f,time,easing));
        list.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(text,0.0f,time,easing));

        return list;
    }

    //-

    private class SetStateAction : lemon.Action
	{
		private MenuLabel 		m_menuLabel;
		private State			m_newState;
		private bool			m_current;
		
		public SetStateAction(MenuLabel menuLabel, State newState, bool current)
		{
			m_menuLabel = menuLabel;
			m_newState = newState;
			m_current = current;
		}
		
		protected override lemon.ActionStatus Step()
		{
			if(m_current)
			{
				m_menuLabel.m_currentState = m_newState;
			}
			else
			{
				m_menuLabel.m_targetState = m_newState;
			}
			
			return lemon.ActionStatus.Stopped;
		}
	}	
}
