/*
 * Turns the moment around a target player into a title-logo reveal built as a parallel action
 * list. The constructor hides the HUD and add-ons, creates the logo, slogan, info and discount
 * texts under a dummy object, and queues a child list. That list applies time multipliers to the
 * dummies, optionally disables CameraManager and pulls the camera back, and shows the slogan, with
 * a scenario hide running beside it. OnStart colors and places the texts, queues the logo's fly-in
 * and fade, and schedules an optional label. Each Step keeps the dummy on the player or anchor,
 * eases the camera toward it and adds shake.
 */
using UnityEngine;

using lemon;
using lemon.graphic;
using lemon.slide;
namespace flatHeroes
{
public class LogoEffect : ActionParallelList {

    public Transform m_anchor;

	PlayerStats m_target;
	GameObject m_playerPos;

	FlatHeroesTitle m_titleLogo;
	TextObject m_sloganText;
	TextObject m_infoText;
    TextObject m_discountText;
	TextureFrame m_textureFrame;

	ShakeVector3Action m_shakeAction;
    ShakeVector3Action m_shakeActionB;

	MenuLabel m_textLabel;

	
	public string labelText = "A minimalist super intense action game";
	public Color color;
	public bool showMediaIcons;
	
	public bool showLabel;


	public string promoImageResource = string.Empty;
	public Vector3 fromCameraImagePos = new Vector3(0.0f,-0.36f,0.0f);

	public Vector3 cameraOffset = new Vector3(-2.09f,-0.45f,0.0f);

    public bool useCurrentPaletteColor = true;

	/// <summary>
	/// An x of -1234 marks that no camera position has been recorded yet; Step checks for this
	/// value.
	/// </summary>
	Vector3 previusCameraOriginalPos = new Vector3(-1234,0,0);

	/// <summary>
	/// Targets the player at index TestSettings.logoTargetPlayer and moves the camera.
	/// </summary>
	public LogoEffect() : this(PlayerManager.main.GetAllPlayers()[TestSettings.Get().logoTargetPlayer],true){

	}
	public LogoEffect(PlayerStats target, bool moveCamera ) : base() {

		Game.gameHUD.gameObject.SetActive(false);
		AddOnManager.Get().gameObject.SetActive(false);

		 // The title logo is parented to this dummy, which Step moves onto the target or the
		 // anchor every step.
		 m_playerPos = new GameObject("slowMo dummy"); 
         GameObject centerPosition = new GameObject("slowMo dummy2");      

		m_target = target;

		m_titleLogo = FlatHeroesTitle.GenerateGameObject(StyleManager.titleStyle,true);
		m_titleLogo.name ="logo effect title";
		m_titleLogo.transform.localScale = Vector3.one*6.5f;
		m_titleLogo.transform.localPosition = Vector3.up * 0.36f;

        m_titleLogo.transform.parent = m_playerPos.transform;
        m_titleLogo.transform.localPosition = Vector3.left*2.236f;
        m_titleLogo.transform.localScale = Vector3.one * 8.5f;
        m_titleLogo.m_player.gameObject.SetActive(false);
        m_titleLogo.winnerSquare.followFactor = 64;
        m_titleLogo.winnerSquare.gameObject.SetActive(false);

        m_sloganText = TextObject.GenerateObject(FontType.CorbertRegular);
        m_sloganText.name = "slogan text";

        m_sloganText.SetShowOverrideTimeMode(true);
        m_sloganText.SetShowTimeMode(TimeMode.Real);
        m_sloganText.textMesh.anchor = TextAnchor.MiddleCenter;

        m_infoText = TextObject.GenerateObject(FontType.CorbertRegular);
        m_infoText.name = "info text";
        m_infoText.text = "Out now at";

        m_discountText = TextObject.GenerateObject(FontType.CorbertMedium);
        m_discountText.name = "discount text";
        m_discountText.text = "15%";

		if(promoImageResource!=null && promoImageResource!=string.Empty)
		{
			m_textureFrame = TextureFrame.GenerateGameObject(promoImageResource);
			m_textureFrame.transform.SetParentAndReset(m_titleLogo.transform); 
			m_textureFrame.transform.localPosition = fromCameraImagePos;
			m_textureFrame.transform.localScale = Vector3.one * 0.15f;
			m_textureFrame.GenerateFadeMovementShow3(0.4f,0.2f,Ease.OutQuad,Ease.Explosion,Vector3.up*0.2f);
			m_textureFrame.color = new Color(1,1,1,0.0f);
			m_textureFrame.Show().timeOptionsCanBeOverriden = false;
            m_textureFrame.Show().timeMode = TimeMode.Real;
		}

		Renderer r = m_titleLogo.text.GetComponent<Renderer>();
		// The logo text starts fully transparent; the appear list built in OnStart fades its alpha
		// from 0 to 1.
		r.material.color = new Color(r.material.color.r,r.material.color.g,r.material.color.b,0);


		float cameraStart = 5;

        ActionParallelList startZoom = new ActionParallelList();

        startZoom.Add(new PositionZInterpolation(Camera.main.transform, cameraStart, 0.06f, Ease.OutCubic));

        ActionParallelList a = new ActionParallelList();

        float newCameraZ = -16.6f;
        PositionZInterpolation moveCam = null;
        if(moveCamera)
        {
            moveCam = new PositionZInterpolation(Camera.main.transform,newCameraZ,0.06f,Ease.OutCubic);
            // Starts from whatever z the camera has when it runs and moves it to -16.6 over 0.06.
            moveCam.useCurrentValueAsStart = true;
        }


        ActionParallelList hideScenarioList = new ActionParallelList();
        hideScenarioList.Add(Game.Get().GetScenarioArea().Hide());
        hideScenarioList.timeFactor = 8;

        
        if(moveCamera)
        {
            a.Add(new ActivateScript(CameraManager.Get(),false));
        }
        if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
        {
            // In TrailerBigger mode the time multiply waits 0.05 instead of starting at once.
            a.AddWithDelay(new MultiplyTimeAction(m_playerPos, 0.05f), 0.05f);
        }else{
            a.Add(new MultiplyTimeAction(m_playerPos, 0.05f));
        }

        // Added to this list rather than to a, so the scenario hide runs in parallel with a, after
        // a 0.04 delay and at a time factor of 8.
        AddWithDelay(hideScenarioList, 0.04f);
        if(moveCamera)
        {
            a.Add(moveCam);
        }

        if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
        {
            a.AddWithDelay(new SetActionTimeFactor(target.c_attackCircle.m_circleInterpolationOutside, 0.1f), 0.05f);
            a.AddWithDelay(new SetActionTimeFactor(target.c_attackCircle.m_circleInterpolationInside, 0.1f), 0.05f);
        }
        else
        {
            a.AddWithDelay(new SetActionTimeFactor(target.c_attackCircle.m_circleInterpolationOutside, 0.1f), 0.05f);
            a.AddWithDelay(new SetActionTimeFactor(target.c_attackCircle.m_circleInterpolationInside, 0.1f), 0.05f);
        }

		a.AddWithDelay(m_sloganText.Show(),0.02f);
		if(promoImageResource!=null && promoImageResource!=string.Empty)
		{
			a.AddWithDelay(m_textureFrame.Show(),0.09f);
		}

		// Step adds each shake's GetShake offset to the camera while that shake reports active.
		// Their time mode is fixed to real time.
		m_shakeAction = new ShakeVector3Action(0.04f, Vector2.one*7,Vector2.one*0.08f);
        m_shakeAction.timeOptionsCanBeOverriden = false;
        m_shakeAction.timeMode = TimeMode.Real;
        m_shakeActionB = new ShakeVector3Action(0.04f, Vector2.one*7,Vector2.one*0.08f);
        m_shakeActionB.timeOptionsCanBeOverriden = false;
        m_shakeActionB.timeMode = TimeMode.Real;
        if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
        {
            a.AddWithDelay(new MultiplyTimeAction(centerPosition, 0.5f),0.3f);
        }else{
            a.AddWithDelay(new MultiplyTimeAction(centerPosition, 0.5f),0.2f);
        }


		//label
		if(showLabel)
		{
            // Built here only if showLabel is already true when the constructor runs; otherwise
            // OnStart builds it.
            m_textLabel = MenuLabel.GenerateGameObject(labelText, FontType.OpenSansRegular);
			m_textLabel.name = "title text label";
            m_textLabel.transform.localScale = Vector3.one*0.2f;
			m_textLabel.transform.parent = m_titleLogo.transform;
			m_textLabel.labelScale = Vector3.one*1.9f;
			m_textLabel.labelPositionOffset =  Vector3.left*2.9f;
			m_textLabel.textLocalPosition = new Vector3(-5.88f,1.16f,0);

            m_textLabel.gameObject.SetActive(false);
            m_textLabel.Show().Execute();
            m_convertedToLabel = false;
		}

		

		Add(a);

	}

	/// <summary>
	/// Write-only. It sets the slogan text and can be used right after construction, since the text
	/// object already exists.
	/// </summary>
	public string slogan {
		set {m_sloganText.text = value;}
	}


    protected override void OnStart()
    {

    	BackgroundFill.Get().mode = BackgroundFill.Mode.Innactive;

        // When useCurrentPaletteColor is true the palette color is used, and the inspector color
        // when it is false.
        Color newColor = useCurrentPaletteColor?StyleManager.currentPalette.special:color;
        // Keeps the chosen hue but zeroes alpha; the label later reuses this color.
        newColor = new Color(newColor.r, newColor.g, newColor.b, 0);

        m_titleLogo.color = newColor;
     

        float appearDuration = 0.08f;

        float preDuration = 0.4f;
        Vector3 dest = m_titleLogo.transform.localPosition;
		// The logo starts offset from its final local position by 0.4 s of the player's velocity,
		// backwards. With velocity (10,0,0) and dest (-2.236,0,0), origin is (-6.236,0,0), and the
		// logo slides to dest in 0.08.
		Vector3 origin = m_target.GetComponent<Rigidbody>().velocity * (-preDuration) + dest;
        
        
        PositionInterpolation p = new PositionInterpolation(m_titleLogo.transform, origin, dest, appearDuration, Ease.OutCubic);
        // dest was read as a local position, so the interpolation must also work in local values.
        p.useLocalValues = true;

        ActionParallelList appear = new ActionParallelList();
        appear.Add(new ColorAlphaMaterialInterpolation(m_titleLogo.text.GetComponent<Renderer>().material,0,1,appearDuration,Ease.InQuad));
        appear.Add(p);
        

        //slogan
        m_sloganText.transform.parent = m_titleLogo.transform;
			m_sloganText.transform.localPosition = new Vector3(0.14f,-0.11f,0.0f);
			m_sloganText.transform.localScale = Vector3.one*0.0068f;
        m_sloganText.color = new Color(StyleManager.currentPalette.special.r,StyleManager.currentPalette.special.g,StyleManager.currentPalette.special.b,0);

        m_sloganText.GenerateFadeMovementShow3(0.2f, 0.2f, Ease.OutQuad, Ease.OutQuad, 
            Vector3.up * 0.02f, Vector3.down * 0.02f);
        m_sloganText.Show().timeOptionsCanBeOverriden = false;
        m_sloganText.Show().timeMode = TimeMode.Real;

        //infoText
        m_infoText.transform.parent = m_titleLogo.transform;
			m_infoText.transform.localPosition = new Vector3(-0.34f,-0.247f,0.0f);
			m_infoText.transform.localScale = Vector3.one*0.0068f;
           m_infoText.color = new Color(StyleManager.currentPalette.special.r,StyleManager.currentPalette.special.g,StyleManager.currentPalette.special.b,0);

        m_infoText.GenerateFadeMovementShow3(0.2f, 0.2f, Ease.OutQuad, Ease.OutQuad, 
            Vector3.up * 0.02f, Vector3.down * 0.02f);
        m_infoText.Show().timeOptionsCanBeOverriden = false;
        m_infoText.Show().timeMode = TimeMode.Real;

        //discountText
        m_discountText.transform.parent = m_titleLogo.transform;
        m_discountText.transform.localPosition = new Vector3(-0.06f, -0.42f, 0.0f);
        m_discountText.transform.localScale = Vector3.one * 0.008f;
        // Only the discount text uses the palette's attack color, and its show is shorter: 0.04
        // instead of 0.2.
        m_discountText.color = new Color(StyleManager.currentPalette.attack.r, StyleManager.currentPalette.attack.g, StyleManager.currentPalette.attack.b, 0);
        m_discountText.GenerateFadeMovementShow3(0.04f, 0.04f, Ease.OutQuad, Ease.OutQuad, 
            Vector3.right * 0.01f, Vector3.down * 0.01f);

        m_discountText.Show().timeOptionsCanBeOverriden = false;
        m_discountText.Show().timeMode = TimeMode.Real;

		// Covers showLabel being set after the constructor ran, in which case no label was built
		// there.
		if(showLabel && m_textLabel == null)
		{
            m_textLabel = MenuLabel.GenerateGameObject(labelText, FontType.OpenSansRegular);
			m_textLabel.name = "title text label";
            m_textLabel.transform.localScale = Vector3.one*0.2f;
			m_textLabel.transform.parent = m_titleLogo.transform;
			m_textLabel.labelScale = Vector3.one*1.9f;
			m_textLabel.labelPositionOffset =  Vector3.left*2.9f;
			m_textLabel.textLocalPosition = new Vector3(-5.88f,1.16f,0);

            m_textLabel.gameObject.SetActive(false);
            m_textLabel.Show().Execute();
            m_convertedToLabel = false;
		}

		if(showLabel)
		{
			m_textLabel.color = newColor;

            float duration = 1.0f;
            Vector3 finalPos = new Vector3(0.3473f,-0.109f,-0);
            PositionInterpolation movement = new PositionInterpolation(m_textLabel.transform,finalPos,duration,Ease.InOutBack);
            movement.useLocalValues = true;
            movement.useCurrentValueAsStart = true;

            m_textLabel.actionsTimeMode = TimeMode.Real;
            Action a = m_textLabel.SetState(MenuLabel.State.Expanded);

            ActionParallelList p2 = new ActionParallelList();
            p2.timeMode = TimeMode.Real;
            // The schedule runs in real time. At 1.8 s, HackLabel releases the label from the
            // winner square and movement starts. The Expanded state follows at 1.8 + 1.0 × 0.85 =
            // 2.65 s, which is 85% of the way into the one-second move. p2 runs on its own, not as
            // a child of this list.
            p2.AddWithDelay(new DelegateAction(HackLabel),1.8f);
            p2.AddWithDelay(movement, 1.8f);
            p2.AddWithDelay(a, 1.8f + (duration * 0.85f));
            p2.Execute();
    		
            // Enabled only after its actions are scheduled; it has been disabled since it was
            // created.
            m_textLabel.gameObject.SetActive(true);
		}

        m_target.c_attackCircle.holdAttack = true;

        Add(appear);

        base.OnStart();
    }

    /// <summary>
    /// While this is false, Step pins the label to the first winning square's position and
    /// rotation. HackLabel sets it, so the label's own movement can take over.
    /// </summary>
    bool m_convertedToLabel = false;


    protected override ActionStatus Step()
    {
        Camera c = Camera.main;

        m_playerPos.transform.position = m_target.transform.position;

        // Restores the camera xy recorded before the last step's shake, so shake offsets never
        // accumulate across steps.
        if(previusCameraOriginalPos.x!=-1234)
        {
         	c.transform.position = new Vector3(previusCameraOriginalPos.x,previusCameraOriginalPos.y,c.transform.position.z);
        }

        // Lerp clamps its factor to 1. At 60 fps the factor is 0.5, so the camera covers half the
        // remaining distance each step; at 30 fps or slower it snaps. z is left to moveCam.
        Vector3 newPos = Vector3.Lerp(c.transform.position,m_target.transform.position+cameraOffset,Time.deltaTime*30.0f);
        c.transform.position = new Vector3(newPos.x,newPos.y,c.transform.position.z);

        // With an anchor, the dummy follows the anchor instead. A second lerp, starting from the
        // first one's result, then pulls the camera toward the anchor.
        if(m_anchor!=null)
        {
        	m_playerPos.transform.position = m_anchor.transform.position;
        	 newPos = Vector3.Lerp(c.transform.position,m_anchor.transform.position+cameraOffset,Time.deltaTime*30.0f);
        	c.transform.position = new Vector3(newPos.x,newPos.y,c.transform.position.z);
        }


        if(showLabel && !m_convertedToLabel)
        {
            // Requires at least one winning square.
            WinerSquare s = Game.Get().GetWinningSquares()[0];
            m_textLabel.transform.position = s.transform.position;
            m_textLabel.transform.rotation = s.transform.rotation;
        }

        // Recorded before shake is added, so the next step can undo the shake.
        previusCameraOriginalPos = c.transform.position;

        if (m_shakeAction.IsActive())
        {
            c.transform.position += m_shakeAction.GetShake();
        }
        if (m_shakeActionB.IsActive())
        {
            c.transform.position += m_shakeActionB.GetShake();
        }
        

        // Child actions run after the camera has been placed for this step.
        return base.Step();

    }

	/// <summary>
	/// Called from p2 at 1.8 s. It ends Step's pinning of the label and hides the winner square.
	/// </summary>
	void HackLabel()
	{
        m_convertedToLabel = true;

        //disable winner square
        Game.Get().GetWinningSquares()[0].gameObject.SetActive(false);
	}
}
}
