/*
 * Plays a timed on-screen hint for switching colour palettes. The shared background plane slides
 * left to uncover a strip coloured with the previous palette's background, next to a button icon
 * for the switch input. Create builds the single instance, and the constructor lays out a fixed
 * sequence of show, wait, hide and park steps. OnStart measures the camera view and places the
 * plane, strip and icon before that sequence runs. The wait lasts showTime seconds and Abort can
 * cut it short; OnStop hides the button and deactivates the strip after a delay.
 */
using UnityEngine;

using lemon;
using flatHeroes;
using lemon.flat;

namespace flatHeroes
{
    public class PaletteChangeHint : ActionList
    {
        /// <summary>
        /// Set only by Create; Get returns null before Create has run.
        /// </summary>
        public static PaletteChangeHint ms_instance = null;

        GameObject m_backPannel;
        ButtonIcon m_buttonIcon;


        WaitAction m_waitTime;
        HideAndDeactivateAction m_hideButton;
        DelayedAction m_desactiveBackPannel;

        PositionInterpolation m_moveOut;
        PositionInterpolation m_moveBack;

        Vector2 m_initialPlaneSize;

        /// <summary>
        /// Copied into the wait step on each start, so a change applies from the next run.
        /// </summary>
        public float showTime = 2.5f;

        /// <summary>
        /// Private, so the instance can only come from Create.
        /// </summary>
        PaletteChangeHint()
        {
            name = "palette change hint";

            m_backPannel = GameObject.CreatePrimitive(PrimitiveType.Quad);
            m_backPannel.name = "hint new background";

            ChangeColorPaletteAction.Get().AddBackgroundObject(m_backPannel.gameObject);
            m_backPannel.gameObject.SetActive(false);

            Transform backgroundPlane = ChangeColorPaletteAction.Get().backgroundPlane;

            // Depth of a plane 0.1 in front of z = 0, measured from the camera.
            float distance = -Camera.main.transform.position.z + 0.1f;
            m_initialPlaneSize = CameraUtils.GetAreaSizeWRONG(Camera.main, distance) * 0.51f;

            Vector3 initialPlanePosition = Vector3.forward * distance;

            {
                // One icon carries the LB, L1 and Left Control symbols.
                m_buttonIcon = ButtonIcon.GenerateGameObject("ChangePaletteLeft");
                m_buttonIcon.name = "Change Palette Hint Button";
                m_buttonIcon.AddSymbol(GamePad.XboxButton.LB);
                m_buttonIcon.AddSymbol(GamePad.PS4Button.L1);
                m_buttonIcon.AddSymbol(KeyCode.LeftControl);

                m_buttonIcon.mode = ButtonIcon.Mode.Press;
                m_buttonIcon.gameObject.SetActive(false);
                m_buttonIcon.transform.localScale = Vector3.one * 0.32f;

                InterfaceManager.Get().RegisterButton( m_buttonIcon );
            }
            
            float moveDuration = 0.2f;
            // The end point is placed in OnStart, once the view width is known.
            m_moveOut = new PositionInterpolation(ChangeColorPaletteAction.Get().backgroundPlane, Vector3.zero, moveDuration, Ease.OutCubic);
            m_moveOut.useCurrentValueAsStart = true;

            // Animates the contour's lower side radius from -200 to -60 on the way out;
            // sidePannelBack returns it to -200.
            QuadCircledContour.SideRadiusInterpolation sidePannelOut = new QuadCircledContour.SideRadiusInterpolation( ChangeColorPaletteAction.Get().backgroundPlaneContour,
                                                                                                                         QuadCircledContour.Side.Down,
                                                                                                                         -200, 
                                                                                                                         -60,
                                                                                                                         moveDuration,
                                                                                                                         Ease.OutBackLight );
            QuadCircledContour.SideRadiusInterpolation sidePannelBack = new QuadCircledContour.SideRadiusInterpolation( ChangeColorPaletteAction.Get().backgroundPlaneContour,
                                                                                                                         QuadCircledContour.Side.Down,
                                                                                                                         -200,
                                                                                                                         moveDuration,
                                                                                                                         Ease.InBack );
        
            ActionParallelList showAction = new ActionParallelList ();
            showAction.Add( m_moveOut );
            showAction.Add( sidePannelOut );
            showAction.AddWithDelay (new ActivateAndShowAction (m_buttonIcon), 0);

            // This target is replaced in OnStart by the plane's starting position.
            m_moveBack = new PositionInterpolation(ChangeColorPaletteAction.Get().backgroundPlane, initialPlanePosition, 0.4f, Ease.InBackSuperLight);
            m_moveBack.useCurrentValueAsStart = true;

            m_hideButton = new HideAndDeactivateAction(m_buttonIcon);

            // The button hides at once, the contour side returns at 0.1 and the plane slides back
            // at 0.2 over 0.4s.
            ActionParallelList hideAction = new ActionParallelList();
            hideAction.Add(m_hideButton);
            hideAction.AddWithDelay( sidePannelBack, 0.1f );
            hideAction.AddWithDelay(m_moveBack, 0.2f);

            m_waitTime = new WaitAction(moveDuration);

            // Parks the plane at (-1000, -1000, 0) and deactivates the strip once the hint has
            // finished.
            ActionParallelList setBackPanelOff = new ActionParallelList();
            setBackPanelOff.Add(new SetPositionAction(backgroundPlane, new Vector3(-1000, -1000, 0), false));
            setBackPanelOff.Add(new ActivateGameObject(m_backPannel.gameObject, false)); 

            // Runs in order: slide out, wait, slide back, park.
            Add(showAction);
            Add(m_waitTime);
            Add(hideAction);
            Add(setBackPanelOff);

            // Run by OnStop to deactivate the strip 0.2s later.
            m_desactiveBackPannel = new DelayedAction(new ActivateGameObject(m_backPannel.gameObject, false), 0.2f);
        }

        public static void Create()
        {
            if (ms_instance == null)
                ms_instance = new PaletteChangeHint();
        }

        public static PaletteChangeHint Get()
        {
            return ms_instance;
        }

        protected override void OnStart()
        {
            Camera cam = Camera.main;

            Vector3 gameplayPosition = new Vector3(0, 0, 0.1f);
            
            Palette previousPalette = StyleManager.Get ().GetPreviousAvailablePalette ();
            
            // Example: a camera at z = -10 gives a distance of 10.1.
            float distance = gameplayPosition.z - cam.transform.position.z;

            Vector2 areaSize = CameraUtils.GetAreaSize(cam, distance);

            // The strip is 14% of the visible width, for example 2.8 for a view 20 wide.
            float pannelWidht = areaSize.x * 0.14f;

            Transform backgroundPlane = ChangeColorPaletteAction.Get().backgroundPlane;
            QuadCircledContour bkPlaneContour = ChangeColorPaletteAction.Get().backgroundPlaneContour;

            // The contour is made 1% larger than the view so its edges stay off screen.
            bkPlaneContour.width = (areaSize.x * 1.01f);
            bkPlaneContour.height = (areaSize.y * 1.01f);

            backgroundPlane.transform.position = gameplayPosition;

            backgroundPlane.GetComponent<Renderer>().material.color = StyleManager.Get().GetBackgroundColour();
            
            // The plane slides left by exactly the strip width.
            m_moveOut.end = backgroundPlane.transform.position + Vector3.left * pannelWidht;
            m_moveBack.end = backgroundPlane.transform.position;

            float secondaryPlaneDistance = 0.02f;
            Vector2 secondaryPlaneSize = CameraUtils.GetAreaSize(cam, distance + secondaryPlaneDistance);

            m_backPannel.gameObject.SetActive(true);
            // The strip is 0.02 behind the plane. Its centre sits 0.48 of its width in from the
            // right edge, so it overhangs the edge slightly: a view 20 wide gives width 3.36,
            // centre 8.39 and right edge about 10.07.
            m_backPannel.transform.localScale = new Vector3(pannelWidht * 1.2f, secondaryPlaneSize.y * 1.01f, 1);
            m_backPannel.transform.position = gameplayPosition + Vector3.right * (secondaryPlaneSize.x * 0.5f - m_backPannel.transform.localScale.x * 0.48f) + Vector3.forward * secondaryPlaneDistance;
            m_backPannel.GetComponent<Renderer>().material.color = previousPalette.background;

            m_waitTime.waitTime = showTime;


            // Places the icon at 94% across and 42% up the screen, just behind the plane's depth.
            Vector3 buttonPosition = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth * 0.94f, cam.pixelHeight * 0.42f, distance + 0.001f));
            m_buttonIcon.color = previousPalette.special;
            m_buttonIcon.transform.position = buttonPosition;
            m_buttonIcon.gameObject.SetActive(true);



            // Runs the sequence only after layout, so the first step uses these positions.
            base.OnStart();
        }

        protected override void OnStop()
        {
            m_desactiveBackPannel.Execute();
            base.OnStop();

            m_hideButton.Execute();
        }

        /// <summary>
        /// Cuts the wait short; does nothing when the hint isn't running.
        /// </summary>
        public void Abort()
        {
            if(IsActive())
            {
                m_waitTime.Abort();
            }
        }
    }
}
