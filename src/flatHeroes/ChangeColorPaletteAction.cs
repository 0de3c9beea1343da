/*
 * Animates a change from one colour palette to another across every object registered with a
 * single shared instance of this parallel action. Callers queue changes through the
 * AddChangeRequest methods. ExecuteRequest copies a request into the public fields and runs the
 * action. OnStart loads the new palette in StyleManager, points each per-object colour
 * interpolation at its new colour, and configures one background effect: a rotating plane, a
 * sliding plane, or an expanding or shrinking circle. Step then calls UpdateSlide or UpdatePoint
 * each frame to flip two-sided meshes and resize quad replacements as the moving edge passes them.
 * OnFinish settles final colours and starts the next queued request. The registration lists are
 * parallel and share indices, so every add and remove must touch all of its partner lists
 * together.
 */
using UnityEngine;
using lemon;
using lemon.flat;
using System.Collections.Generic;

namespace flatHeroes
{
    /// <summary>
    /// The constructor adds the style swapper, the background wrapper, the colour setters and one
    /// gamepad light per player to this list, so they all run side by side whenever Execute is
    /// called.
    /// </summary>
    public class ChangeColorPaletteAction : ActionParallelList
    {
       
        /// <summary>
        /// Picks which palette OnStart loads. SamePalette has no branch in OnStart's switch, so
        /// StyleManager is not asked to load anything and m_slideDir keeps its value from the
        /// previous run.
        /// </summary>
        public enum ChangeMode
        {
            NextPalette = 0,
            PreviousPalette = 1,
            SamePalette = 2,
            SpecificPalette = 3
        }
        /// <summary>
        /// Picks both the background effect set up in OnStart and the per-frame update in Step:
        /// Rotation and Slide share UpdateSlide, while Point and PointInverse share UpdatePoint.
        /// </summary>
        public enum ChangeStyle
        {
            Rotation,
            Slide,
            Point,
            PointInverse
        }
        /// <summary>
        /// Holds the parameters of one queued change. ExecuteRequest copies them into the action's
        /// fields just before running it, so a queued request cannot disturb a change that is
        /// already playing.
        /// </summary>
        public class Request{
            public ChangeMode changeMode;
            public ChangeStyle changeStyle;
            /// <summary>
            /// Only read as the slide direction when changeMode is SpecificPalette; Next and
            /// Previous derive their direction from the mode.
            /// </summary>
            public Vector3 direction = Vector3.zero;
            /// <summary>
            /// Given in viewport fractions: OnStart multiplies x by pixelWidth and y by pixelHeight
            /// to find the circle centre on screen.
            /// </summary>
            public Vector2 center = Vector2.zero;
            public PaletteName paletteIndex;
            /// <summary>
            /// Becomes objectDelayFactor, which scales the style swapper radius against the circle
            /// radius in UpdatePoint. The default of 1 keeps the two edges together.
            /// </summary>
            public float objectRelayFactor = 1.0f;

        }
       
        /// <summary>
        /// Filled once by Create and returned by Get; Get returns null until Create has run.
        /// </summary>
        private static ChangeColorPaletteAction ms_instance = null;
        private Camera m_camera;
        public static lemon.Event onPaletteChanged = new lemon.Event();
        /// <summary>
        /// Dispatched near the end of OnStart, after the new palette is loaded and every child
        /// action has its target, but before base.OnStart.
        /// </summary>
        public static lemon.Event onPaletteChangeStart = new lemon.Event();

        /// <summary>
        /// Builds the scene objects the effects drive and composes the reusable background
        /// sequences. It reads Camera.main, StyleManager.currentPalette and
        /// PlayerManager.numPlayers once, at construction.
        /// </summary>
        public ChangeColorPaletteAction()
        {
            m_camera = Camera.main;
            // Default duration. Slide, Point and PointInverse overwrite it in OnStart, while
            // Rotation leaves whatever value the last run set.
            this.transitionTime = 1.0f;
            m_requestList = new List<Request>(4);
            m_styleSwaper = new StyleSwapperAction();
            m_planePrefab = Resources.Load("simplePlane", typeof(Transform)) as Transform;
            m_trasitionNode = new GameObject("colorPaletteTransittionNode");
            m_backgroundContour = new QuadCircledContour();
            m_backgroundContour.sideRadius = 0.0f;
            m_backgroundContour.numSegmentsPerSide = 32;
            Shape planeBackground = Shape.GenerateGameObject();
            planeBackground.name = "background plane palette transition";
            planeBackground.SetOutContour(m_backgroundContour);
            m_planeBackground = planeBackground.transform;
            // Parks the plane far off screen. Slide's OnStart treats an x below -100 as the parked
            // state and moves the plane in front of the camera, and the slide sequence parks it
            // here again at its end.
            m_planeBackground.position = new Vector3(-1000.0f, -1000.0f, 0.0f);
            m_planeBackground.transform.parent = m_trasitionNode.transform;
            m_styleSwaper.AddBackgroundObject(m_planeBackground.GetComponent<Renderer>());
            // A wrapper whose inner action OnStart swaps for each style, so a single child slot of
            // this list serves all four background effects.
            m_backgroundAction = new WrapAction(lemon.Action.dummy);
            m_positionBackgroundAction = new PositionInterpolation(m_planeBackground.transform, Vector3.zero, 0.0f, Ease.Linear);
            // The slide begins from wherever the plane is now rather than from a fixed start
            // point.
            m_positionBackgroundAction.useCurrentValueAsStart = true;
            m_rotationBackgroundAction = new ActionParallelList();
            // Turns the transition node from -90 degrees about z (Vector3.back * 90) back to zero
            // over 0.2 s. The background plane is a child of that node, so it rotates with it.
            RotationInterpolation rot = new RotationInterpolation(m_trasitionNode.transform, Vector3.back * 90.0f, Vector3.zero, 0.2f, Ease.OutSin);
            m_rotationBackgroundAction.Add(rot);

           

            m_circleBackground = Circle.GenerateGameObject();
            m_circleBackground.name = "Change Palette Circle";
            m_circleBackground.numSegments = 128;
            m_circleBackground.Init();
            m_circleBackground.gameObject.SetActive(false);
            // Parented to the camera so the circle follows it; the camera setter repeats this
            // re-parenting whenever the camera is replaced.
            m_circleBackground.transform.parent = m_camera.transform;
            m_styleSwaper.AddBackgroundObject(m_circleBackground.GetComponent<Renderer>());

            m_textMeshArray = new List<TextMesh>();
            m_rendererArray = new List<Renderer>();
            m_objectsArray = new List<LemonObject>();
            m_buttonArray = new List<ButtonIcon>();
            m_twoSidedArray = new List<TwoSidedMeshControl>();
            m_twoSidedRotated = new List<bool>();
            m_twoSidedNoPoint = new List<bool>();
            m_twoSidedPlayer = new List<int>();
            m_quadArray = new List<GameObject>();
            m_quadReplacement = new List<GameObject>();
            m_quadPlayerIndex = new List<int>();
            m_rendererArrayColorInterpolation = new List<ColorMaterialInterpolation>();
            m_objectArrayColorInterpolation = new List<LemonObject.ColorOpaqueInterpolation>();
            m_objectArrayColorToSwap = new List<Palette.ColorType>();
            m_textMeshArrayColorInterpolation = new List<TextMeshColorInterpolation>();
            m_buttonArrayColorInterpolation = new List<IconColorInterpolationAction>();

            // The two contour changes act on the bottom side of the plane's outline and run one
            // after the other inside an ActionList, while the plane moves in parallel. OnStart
            // sets their durations to 20% and 80% of the slide time.
            m_backgroundCircledDentIn = new QuadCircledContour.SideRadiusInterpolation(m_backgroundContour, QuadCircledContour.Side.Down, -2.0f, 0.0f, Ease.OutSin);
            m_backgroundCircledDentOut = new QuadCircledContour.SideRadiusInterpolation(m_backgroundContour, QuadCircledContour.Side.Down, -20.0f, 0.0f, Ease.OutQuad);
            ActionList countourChange = new ActionList();
            countourChange.Add(m_backgroundCircledDentIn);
            countourChange.Add(m_backgroundCircledDentOut);
            ActionParallelList slideBackground = new ActionParallelList();
            slideBackground.Add(countourChange);
            slideBackground.Add(m_positionBackgroundAction);
            m_slideBackgorund = new ActionList();
            m_slideBackgorund.Add(slideBackground);
            // After the slide ends, the plane snaps back to its parked position, ready for the
            // next Slide start to detect it.
            m_slideBackgorund.Add(new SetPositionAction(m_planeBackground.transform, new Vector3(-1000.0f, -1000.0f, 0.0f), true));

            Action turnCircleOn = new ActivateGameObject(m_circleBackground.gameObject, true);
            Action turnCircleOff = new ActivateGameObject(m_circleBackground.gameObject, false);
            m_setMainBackgroundColorAction = new LemonObject.SetColorObjectAction(BackgroundFill.Get(), Color.black);
            // Runs in strict order: show the circle, expand it, set the main background fill, hide
            // the circle. The fill therefore takes its new colour only after the circle has
            // finished growing, so the hidden circle and the fill match.
            m_expandCircleBackground = new ActionList();
            m_expandCircleBackground.Add(turnCircleOn);
            m_expandCircleBackground.Add(m_circleBackground.Expand(0.0f,0.0f, 0.0f, 1.0f, 1.0f, 0.0f, 0.0f, Ease.Linear));
            m_expandCircleBackground.Add(m_setMainBackgroundColorAction);
            m_expandCircleBackground.Add(turnCircleOff);

            // Unlike the expand sequence, showing, shrinking and setting the fill all start
            // together, so the fill holds the new colour from the start while the circle shrinks
            // over it.
            ActionParallelList executeinCircle = new ActionParallelList();
            executeinCircle.Add(turnCircleOn);
            executeinCircle.Add(m_circleBackground.Expand(0.0f, 0.0f, 0.0f, 1.0f, 1.0f, 0.0f, 0.0f, Ease.Linear));
            executeinCircle.Add(m_setMainBackgroundColorAction);
            m_contractCircleBackground = new ActionList();
            m_contractCircleBackground.Add(executeinCircle);
            m_contractCircleBackground.Add(turnCircleOff);
            
         
            // Both setters paint the background plane. The late one is added with a 0.52 s delay,
            // and OnStart gives it the new background colour, so the plane ends on the new palette
            // whatever the early setter was given.
            m_setColorAction = new SetColor(m_planeBackground.GetComponent<Renderer>(), m_camera.backgroundColor);
            m_setColorActionLate = new SetColor(m_planeBackground.GetComponent<Renderer>(), m_camera.backgroundColor);
            m_planeBackground.GetComponent<Renderer>().material.color = StyleManager.currentPalette.background;
            this.Add(m_styleSwaper);
            this.Add(m_backgroundAction);
            this.Add(m_setColorAction);
            this.AddWithDelay(m_setColorActionLate, 0.52f);


            // Five slots, one for each gamepad index UpdateButtonColors handles. Only four are
            // filled here, so the fifth is default (all-zero) Color until UpdateButtonColors runs.
            m_buttonReactColors = new Color[5];
            m_buttonReactColors[0] = StyleManager.currentPalette.players[0];
            m_buttonReactColors[1] = StyleManager.currentPalette.players[1];
            m_buttonReactColors[2] = StyleManager.currentPalette.players[2];
            m_buttonReactColors[3] = StyleManager.currentPalette.players[3];

            int numPlayers =  PlayerManager.numPlayers;

            // Sized by the player count at construction. OnStart indexes it with the player count
            // at start time.
            m_gamepadsLightColorInterpolation = new GamepadLightInterpolation[numPlayers];

            for(int i = 0; i < numPlayers; i++)
            {
                // Placeholder controller index and colour; OnStart overwrites both before each
                // run.
                m_gamepadsLightColorInterpolation[i] = new GamepadLightInterpolation(0, Color.black, 0.4f, Ease.InOutQuad);
                Add(m_gamepadsLightColorInterpolation[i]);
            }

            // Keeps the button colour mapping in step with controller assignment between palette
            // changes.
            PlayerManager.onPlayersControllersChanged.Subscribe(OnPlayerGamePadIndexChanged);
        }

        public Camera camera
        {
            // Re-parents the circle so it keeps following the active camera. OnStart passes the
            // camera to the style swapper.
            set { this.m_camera = value;
                this.m_circleBackground.transform.parent = m_camera.transform;}
            get { return m_camera; }
        }

        public QuadCircledContour backgroundPlaneContour
        {
            get { return m_backgroundContour; }
        }

        public Transform backgroundPlane
        {
            get { return m_planeBackground; }
        }

        /// <summary>
        /// Set at the start of OnStart to the palette active before that change was loaded.
        /// </summary>
        public Palette previusPalette
        {
            get;
            private set;
        }

        public Palette upcomingPalette
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by OnStart to 0.6 s for Slide, 1.2 s for Point and 0.8 s for PointInverse.
        /// </summary>
        public float transitionTime
        {
            get;
            private set;
        }


        public Vector3 swapDirection = Vector3.up;
        public Vector2 swapCenter = Vector2.zero;
        /// <summary>
        /// Index into StyleManager.palettesList used only with SpecificPalette. OnFinish resets it
        /// to -1 and ExecuteRequest sets it from the request.
        /// </summary>
        public int specificPalette = -1;
        /// <summary>
        /// Reports the target palette for the current mode without loading it. With SpecificPalette
        /// it indexes the list directly, so it throws while specificPalette is still -1. The final
        /// return is reached only for a value outside the four enum members.
        /// </summary>
        public Palette palleteToChange
        {
            get
            {
                switch(changeMode)
                {
                case ChangeMode.NextPalette:
                    return StyleManager.Get().GetNextAvailablePalette();
                case ChangeMode.PreviousPalette:
                    return StyleManager.Get().GetPreviousAvailablePalette();
                case ChangeMode.SamePalette:
                    return StyleManager.currentPalette;
                    case ChangeMode.SpecificPalette:
                    return StyleManager.palettesList[specificPalette];
                }
                return StyleManager.Get().GetNextPalette();
            }
        }

        /// <summary>
        /// Calling it more than once keeps the first instance.
        /// </summary>
        static public void Create()
        {
            if (ms_instance == null)
            {
                ms_instance = new ChangeColorPaletteAction();
            }
        }

        public static ChangeColorPaletteAction Get()
        {
            return ms_instance;
        }

        /// <summary>
        /// Must be given at least four entries before the action runs: OnStart and OnFinish index
        /// slots 0 to 3 directly.
        /// </summary>
        public void SetPlayers(PlayerStats[] playerSquares)
        {
            m_playerSquares = playerSquares;
        }

        /// <summary>
        /// The interpolation starts from the icon's current colour. The white end is a placeholder
        /// that OnStart replaces with the special colour. The button receives a reference to the
        /// shared colour array, so later changes made by UpdateButtonColors reach it.
        /// </summary>
        public void AddButton(ButtonIcon button)
        {
            m_buttonArray.Add(button);
            IconColorInterpolationAction interpolation = new IconColorInterpolationAction(button, Color.white, 0.2f, Ease.InBack);
            interpolation.useCurrentValue = true;
            m_buttonArrayColorInterpolation.Add(interpolation);
            this.Add(interpolation);
            button.reactColors = m_buttonReactColors;
        }

        /// <summary>
        /// The button and its interpolation share an index. A button that was never added gives
        /// IndexOf -1, and RemoveAt then throws.
        /// </summary>
        public void RemoveButton(ButtonIcon button)
        {
            int index = m_buttonArray.IndexOf(button);
            m_buttonArray.RemoveAt(index);
            IconColorInterpolationAction interpolation = m_buttonArrayColorInterpolation[index];
            m_buttonArrayColorInterpolation.Remove(interpolation);
            this.Remove(interpolation);
        }

        /// <summary>
        /// White is a placeholder end colour; OnStart retargets the interpolation to the special
        /// colour while keeping the text's own alpha.
        /// </summary>
        public void AddText(TextMesh text)
        {
            m_textMeshArray.Add(text);
            TextMeshColorInterpolation interpolation = new TextMeshColorInterpolation(text, Color.white, 0.2f, Ease.InBack);
            m_textMeshArrayColorInterpolation.Add(interpolation);
            this.Add(interpolation);
        }

        /// <summary>
        /// Relies on text and interpolation sharing an index, so an unregistered text makes
        /// RemoveAt throw.
        /// </summary>
        public void RemoveText(TextMesh text)
        {
            int index = m_textMeshArray.IndexOf(text);
            m_textMeshArray.RemoveAt(index);
            TextMeshColorInterpolation interpolation = m_textMeshArrayColorInterpolation[index];
            m_textMeshArrayColorInterpolation.Remove(interpolation);
            this.Remove(interpolation);
        }

        /// <summary>
        /// The interpolation holds the renderer's material, which OnStart retargets to the special
        /// colour with the material's current alpha.
        /// </summary>
        public void AddRenderer(Renderer renderer)
        {
            m_rendererArray.Add(renderer);
            ColorMaterialInterpolation interpolation = new ColorMaterialInterpolation(renderer.material, Color.white, 0.2f, Ease.InBack);
            m_rendererArrayColorInterpolation.Add(interpolation);
            this.Add(interpolation);
        }

        /// <summary>
        /// Without an explicit colour type the object follows the palette's Special colour. All
        /// three lists grow together so their indices stay aligned.
        /// </summary>
        public void AddLemonObject(LemonObject lemonObject)
        {
            m_objectsArray.Add(lemonObject);
            LemonObject.ColorOpaqueInterpolation interpolation = new LemonObject.ColorOpaqueInterpolation(lemonObject, Color.white, 0.2f, Ease.InBack);
            m_objectArrayColorToSwap.Add(Palette.ColorType.Special);
            m_objectArrayColorInterpolation.Add(interpolation);
            this.Add(interpolation);
        }

        public void AddLemonObject(LemonObject lemonObject, Palette.ColorType colorToSwap)
        {
            m_objectsArray.Add(lemonObject);
            LemonObject.ColorOpaqueInterpolation interpolation = new LemonObject.ColorOpaqueInterpolation(lemonObject, Color.white, 0.2f, Ease.InBack);
            m_objectArrayColorInterpolation.Add(interpolation);
            m_objectArrayColorToSwap.Add(colorToSwap);
            this.Add(interpolation);
        }


        /// <summary>
        /// Removes the entry at the same index from all three parallel lists, then detaches the
        /// interpolation from this action.
        /// </summary>
        public void RemoveLemonObject(LemonObject lemonObject)
        {
            int index = m_objectsArray.IndexOf(lemonObject);
            m_objectsArray.RemoveAt(index);
            m_objectArrayColorToSwap.RemoveAt(index);
            LemonObject.ColorOpaqueInterpolation interpolation = m_objectArrayColorInterpolation[index];
            this.Remove(interpolation);
            m_objectArrayColorInterpolation.Remove(interpolation);
        }


        public void RemoveRenderer(Renderer renderer)
        {
            int index = m_rendererArray.IndexOf(renderer);
            m_rendererArray.RemoveAt(index);
            ColorMaterialInterpolation interpolation = m_rendererArrayColorInterpolation[index];
            m_rendererArrayColorInterpolation.Remove(interpolation);
            this.Remove(interpolation);
        }

        /// <summary>
        /// A player index of -1 makes the mesh rotate to the special colour instead of a player
        /// colour. Meshes added here react to both the slide edge and the point circle.
        /// </summary>
        public void AddTwoSided(TwoSidedMeshControl twoSided)
        {
            m_twoSidedArray.Add(twoSided);
            m_twoSidedRotated.Add(false);
            m_twoSidedNoPoint.Add(false);
            m_twoSidedPlayer.Add(-1);
        }

        /// <summary>
        /// Marked so UpdatePoint skips it; UpdateSlide still flips it.
        /// </summary>
        public void AddTwoSidedNoPoint(TwoSidedMeshControl twoSided)
        {
            m_twoSidedArray.Add(twoSided);
            m_twoSidedRotated.Add(false);
            m_twoSidedNoPoint.Add(true);
            m_twoSidedPlayer.Add(-1);
        }

        public void AddTwoSided(TwoSidedMeshControl twoSided, int playerIndex)
        {
            m_twoSidedArray.Add(twoSided);
            m_twoSidedRotated.Add(false);
            m_twoSidedNoPoint.Add(false);
            m_twoSidedPlayer.Add(playerIndex);
        }

        /// <summary>
        /// Removes the same index from all four parallel lists. An unregistered mesh gives IndexOf
        /// -1, and RemoveAt then throws.
        /// </summary>
        public void RemoveTwoSided(TwoSidedMeshControl twoSided)
        {
            int index = m_twoSidedArray.IndexOf(twoSided);
            m_twoSidedArray.RemoveAt(index);
            m_twoSidedRotated.RemoveAt(index);
            m_twoSidedNoPoint.RemoveAt(index);
            m_twoSidedPlayer.RemoveAt(index);
        }
        /// <summary>
        /// Clones the quad into a replacement that grows over the original during a slide, painted
        /// in the new colour. The name carries the replacement's list index. OnStart shows the
        /// clone and OnFinish hides it.
        /// </summary>
        public void AddQuad(GameObject quad, int playerIndex)
        {
            m_quadArray.Add(quad);
            m_quadPlayerIndex.Add(playerIndex);
            GameObject replacement = (GameObject)Object.Instantiate(quad);
            replacement.name = "change palette replacement quad " + (m_quadArray.Count - 1);
            m_quadReplacement.Add(replacement);
        }

        public void AddRendererShader(Renderer renderer, Palette.ColorType colorToSwap)
        {
            m_styleSwaper.AddObject(renderer, colorToSwap);
        }

        public void AddGameObjectShader(GameObject gameObject, Palette.ColorType colorToSwap)
        {
            m_styleSwaper.AddObject(gameObject, colorToSwap);
        }

        /// <summary>
        /// Returns the swapper's handle for the whole group of renderers registered under one
        /// colour type.
        /// </summary>
        public StyleSwapperAction.RegisteredObjectsBunch AddRenderersShader(List<Renderer> renderers, Palette.ColorType colorToSwap)
        {
            return m_styleSwaper.AddBunch(renderers, colorToSwap);
        }

        public void AddBackgroundObject(GameObject gameObject)
        {
            m_styleSwaper.AddBackgroundObject(gameObject.GetComponent<Renderer>());
        }

        /// <summary>
        /// Changes which player colour the quad and its replacement take. The quad must already be
        /// registered through AddQuad.
        /// </summary>
        public void SetPlayerIndex(GameObject quad, int playerIndex)
        {
            int index = m_quadArray.IndexOf(quad);
            m_quadPlayerIndex[index] = playerIndex;
        }

        /// <summary>
        /// Loads the new palette, retargets every registered object and picks the background effect
        /// before base.OnStart. The order matters: values read from StyleManager before the mode
        /// switch refer to the old palette, and values read after it refer to the new one.
        /// </summary>
        protected override void OnStart()
        {
            // Read before the switch below loads the new palette, so this is the old background
            // colour.
            Color actualBackColor = StyleManager.Get().GetBackgroundColour();
            m_styleSwaper.camera = m_camera;
            // Player squares are registered on every start and removed again in OnFinish.
            m_styleSwaper.AddObject(m_playerSquares[0].GetRenderer(), Palette.ColorType.Player1);
            m_styleSwaper.AddObject(m_playerSquares[1].GetRenderer(), Palette.ColorType.Player2);
            m_styleSwaper.AddObject(m_playerSquares[2].GetRenderer(), Palette.ColorType.Player3);
            m_styleSwaper.AddObject(m_playerSquares[3].GetRenderer(), Palette.ColorType.Player4);
            Palette previousPalette = StyleManager.currentPalette;
            // Placeholder. Each branch of the mode switch below replaces it with the palette being
            // loaded.
            Palette upcomingPalette = StyleManager.palettesList[0];
            previusPalette = previousPalette;
            this.upcomingPalette = upcomingPalette;

            switch(changeMode)
            {
            case ChangeColorPaletteAction.ChangeMode.PreviousPalette:
                    m_slideDir = Vector3.left;
                    // The identity rotation for Previous. Next below uses (0,0,1,0), a 180-degree
                    // turn about z, so the plane faces the other way.
                    m_planeBackground.transform.localRotation = new Quaternion(0,0,0,1);
                    upcomingPalette = StyleManager.Get().GetPreviousAvailablePalette();
                    StyleManager.Get().LoadPreviusPalette();
                    break;
                case ChangeColorPaletteAction.ChangeMode.NextPalette:
                    m_slideDir = Vector3.right;
                    m_planeBackground.transform.localRotation = new Quaternion(0, 0, 1, 0);
                    upcomingPalette = StyleManager.Get().GetNextAvailablePalette();
                    StyleManager.Get().LoadNextPalette();
                    break;
                case ChangeColorPaletteAction.ChangeMode.SpecificPalette:
                    m_slideDir = swapDirection;
                    upcomingPalette = StyleManager.palettesList[specificPalette];
                    StyleManager.Get().LoadPalette(specificPalette);
                    break;
            }

            // For PointInverse the swapper goes from the new palette back to the old one, matching
            // a circle of the old background that shrinks away.
            if(changeStyle == ChangeStyle.PointInverse)
            {
                Palette temp = previousPalette;
                previousPalette = upcomingPalette;
                upcomingPalette = temp;
            }

            m_styleSwaper.paletteA = previousPalette;
            m_styleSwaper.paletteB = upcomingPalette;

            
            // After the PointInverse swap, previousPalette holds the new palette, so in every
            // style objects are retargeted to the palette just loaded.
            Palette colorSourcePalette = changeStyle == ChangeStyle.PointInverse ? previousPalette : upcomingPalette;


            // Text, renderers and buttons all move to the special colour but keep their own alpha.
            Color colorToChange = StyleManager.Get().GetSpecialColor();
            for(int i = 0; i < m_textMeshArray.Count; i++)
            {
                float alpha = m_textMeshArray[i].color.a;
                m_textMeshArrayColorInterpolation[i].Set(m_textMeshArray[i], new Color(colorToChange.r, colorToChange.g, colorToChange.b, alpha), colorInterpTime, colorInterpStyle);
            }

            for(int i = 0; i < m_rendererArray.Count; i++)
            {
                float alpha = m_rendererArray[i].material.color.a;
                m_rendererArrayColorInterpolation[i].Set(m_rendererArray[i].material, new Color(colorToChange.r, colorToChange.g, colorToChange.b, alpha), colorInterpTime, colorInterpStyle);
            }

            // Recomputes the five reaction colours from the newly loaded palette before the button
            // fades are retargeted.
            UpdateButtonColors();

            for (int i = 0; i < m_buttonArray.Count; i++)
            {
                ButtonIcon icon = m_buttonArray[i];
                float alpha = icon.GetColor().a;
                m_buttonArrayColorInterpolation[i].Set(new Color(colorToChange.r, colorToChange.g, colorToChange.b, alpha));
            }

            for (int i = 0; i < m_objectsArray.Count; i++)
            {
                float alpha = m_objectsArray[i].color.a;
                Color color = StyleSwapperAction.GetColor(m_objectArrayColorToSwap[i], colorSourcePalette);
                m_objectArrayColorInterpolation[i].Set(color, colorInterpTime, colorInterpStyle);
            }

            int numPlayers = PlayerManager.numPlayers;

            for (int i = 0; i < numPlayers; i++)
            {
                PlayerStats player = PlayerManager.main.allPlayers[i];
                // Controller indices are 1-based here, so they are shifted to 0-based. Players
                // without a controller fade their light to the background colour. After the
                // PointInverse swap, the local upcomingPalette holds the palette active before the
                // change.
                m_gamepadsLightColorInterpolation[i].controllerIndex = player.GetControllerIndex() - 1;
                if (player.c_playerController.isControllerAssigned)
                {
                    m_gamepadsLightColorInterpolation[i].end = upcomingPalette.players[player.GetPlayerIndex()];
                }
                else
                {
                    m_gamepadsLightColorInterpolation[i].end = upcomingPalette.background;
                }
            }
            


            // Clears the flags so each two-sided mesh flips at most once per transition.
            for (int i = 0; i < m_twoSidedArray.Count; i++)
            {
                m_twoSidedRotated[i] = false;
            }

            for(int i = 0; i < m_quadArray.Count; i++)
            {
                m_quadReplacement[i].gameObject.SetActive(true);
                // Starts the replacement at the quad's trailing edge with zero scale. Example: a
                // quad centred at x = 3 with width 2, sliding right, places its replacement at x =
                // 2.
                m_quadReplacement[i].transform.localPosition = m_quadArray[i].transform.position - m_slideDir * (m_quadArray[i].transform.localScale.x * 0.5f);
                m_quadReplacement[i].transform.rotation = m_quadArray[i].transform.rotation;
                m_quadReplacement[i].transform.localScale = Vector3.zero;
                m_quadReplacement[i].GetComponent<Renderer>().material.color = StyleManager.currentPalette.players[m_quadPlayerIndex[i]];
            }



            Vector3 cameraPos = m_camera.transform.position;
            // Distance from the camera to just behind the world z = 0 plane. A camera at z = -10
            // gives 10.1, so the plane sits at z = 0.1.
            float distBackgroundPlane = -(m_camera.transform.position.z) + 0.1f;
            Vector2 rectanglePlaneSize = CameraUtils.GetAreaSizeWRONG(m_camera, distBackgroundPlane) * 0.51f;


            float screenSwapZ = 16.2f;
            Vector2 screenSwapSize = CameraUtils.GetAreaSize2(m_camera, screenSwapZ);
            float centralPointDistanceX = (Mathf.Abs(swapCenter.x - 0.5f) + 0.5f) * screenSwapSize.x;
            float centralPointDistanceY = (Mathf.Abs(swapCenter.y - 0.5f) + 0.5f) * screenSwapSize.y;
            // The circle radius reaches the screen corner farthest from the centre. A centre of
            // (0.5, 0.5) gives half the screen diagonal, and a corner centre of (0, 0) gives the
            // full diagonal.
            float circleSwapMaxRadius = Mathf.Sqrt(centralPointDistanceX * centralPointDistanceX + centralPointDistanceY * centralPointDistanceY);
            Vector3 centralPoint = m_camera.ScreenToWorldPoint(new Vector3(swapCenter.x * m_camera.pixelWidth, swapCenter.y * m_camera.pixelHeight, screenSwapZ));



            // The delayed setter always ends the plane on the new background colour, whatever the
            // early setter was given.
            m_setColorActionLate.Set(StyleManager.Get().GetBackgroundColour());
             switch (changeStyle)
             {
                case ChangeStyle.Rotation:
                    m_backgroundAction.action = m_rotationBackgroundAction;
                    Vector2 backgroundSize = CameraUtils.GetCameraAreaSize(m_camera, m_planeBackground.transform.position.z);
                    Vector3 rotationNodeOffset = new Vector3(0,0,0);
                    // Moves the rotation pivot to half the camera area, with the plane at the
                    // node's origin. The contour is scaled up by 1.001 so it covers the screen
                    // edges.
                    m_trasitionNode.transform.position = new Vector3(backgroundSize.x * 0.5f, backgroundSize.y * 0.5f, 0.0f) + rotationNodeOffset;
                    m_planeBackground.position = Vector3.zero;
                    m_backgroundContour.width = backgroundSize.x * 1.001f;
                    m_backgroundContour.height = backgroundSize.y * 1.001f;
                    BackgroundFill.Get().SetColor(actualBackColor);
                    m_setColorAction.Set(StyleManager.Get().GetBackgroundColour());
                    break;
                case ChangeStyle.Slide:
                    float timeUsed = 0.6f;
                    transitionTime = timeUsed;
                    m_backgroundAction.action = m_slideBackgorund;
                    m_backgroundContour.width = rectanglePlaneSize.x;
                    m_backgroundContour.height = rectanglePlaneSize.y * 1.1f;
                    // Moves the plane one plane-width along the slide axis, or 1.045 plane-heights
                    // vertically. For a 0.6 s slide the dent phases last 0.12 s and 0.48 s.
                    Vector3 offsetBackgroundMovement = new Vector3(m_slideDir.x * rectanglePlaneSize.x, m_slideDir.y * rectanglePlaneSize.y * 1.045f, m_slideDir.z);
                    m_positionBackgroundAction.Set(cameraPos + Vector3.forward * distBackgroundPlane, cameraPos + Vector3.forward * distBackgroundPlane + offsetBackgroundMovement,
                                                   timeUsed, Ease.OutCubic);
                    m_backgroundCircledDentIn.time = timeUsed * 0.2f;
                    m_backgroundCircledDentOut.time = timeUsed * 0.8f;
                    // Only a parked plane is moved in front of the camera; a plane left on screen
                    // keeps its position as the slide's start.
                    if(m_planeBackground.transform.position.x < -100.0f)
                    {
                        m_planeBackground.transform.position = cameraPos + Vector3.forward * distBackgroundPlane;
                    }

                    m_styleSwaper.expandMode = StyleSwapperAction.ExpandMode.Band;
                    // The band starts at the plane's current edge and grows along the slide
                    // direction. UpdateSlide widens it each frame.
                    m_styleSwaper.centerPos = GetCurrentEdgePos();
                    m_styleSwaper.direction = m_slideDir;
                    m_styleSwaper.waitTime = timeUsed;
                    m_styleSwaper.swapMode = StyleSwapperAction.SwapMode.PerObject;
                    BackgroundFill.Get().SetColor(StyleManager.Get().GetBackgroundColour());
                    m_setColorAction.Set(actualBackColor);
                    break;
                case ChangeStyle.Point:
                    float timePoint = 1.2f;
                    transitionTime = timePoint;
                    m_circleBackground.color = upcomingPalette.background;
                    m_circleBackground.inRadius = 0.0f;
                    m_circleBackground.outRadius = 0.0f;
                    m_circleBackground.transform.position = centralPoint;
                    // The circle starts at radius 0 at the chosen screen point and expands to the
                    // far-corner radius over 1.2 s.
                    m_circleBackground.Expand(0.0f, 0.0f, 0.0f, circleSwapMaxRadius, timePoint, 0.0f, 0.0f, Ease.OutCubic);
                    m_backgroundAction.action = m_expandCircleBackground;
                    m_styleSwaper.expandMode = StyleSwapperAction.ExpandMode.Circle;
                    m_styleSwaper.swapMode = StyleSwapperAction.SwapMode.General;
                    m_styleSwaper.centerPos = m_circleBackground.transform.position;
                    m_styleSwaper.direction = Vector3.up;
                    // Starts at 0 here; UpdatePoint replaces it every frame with the circle's
                    // current outer radius times objectDelayFactor.
                    m_styleSwaper.radius = m_circleBackground.inRadius;
                    m_styleSwaper.waitTime = timePoint;
                    m_setMainBackgroundColorAction.tarjet = BackgroundFill.Get();
                    m_setMainBackgroundColorAction.color = StyleManager.Get().GetBackgroundColour();
                    m_setColorAction.Set(actualBackColor);
                    break;
                case ChangeStyle.PointInverse:
                    float timePointInv = 0.8f;
                    transitionTime = timePointInv;
                    m_circleBackground.color = upcomingPalette.background;
                    m_circleBackground.inRadius = 0.0f;
                    m_circleBackground.outRadius = circleSwapMaxRadius;
                    m_circleBackground.transform.position = centralPoint;
                    // The reverse of Point: the circle starts at full radius and shrinks to zero
                    // over 0.8 s. m_setColorAction is not set in this branch and keeps its
                    // previous value.
                    m_circleBackground.Expand(0.0f, circleSwapMaxRadius, 0.0f, 0.0f, timePointInv, 0.0f, 0.0f, Ease.OutSin);
                    m_backgroundAction.action = m_contractCircleBackground;
                    m_styleSwaper.expandMode = StyleSwapperAction.ExpandMode.Circle;
                    m_styleSwaper.swapMode = StyleSwapperAction.SwapMode.General;
                    m_styleSwaper.centerPos = m_circleBackground.transform.position;
                    m_styleSwaper.direction = Vector3.up;
                    m_styleSwaper.radius = circleSwapMaxRadius;
                    m_styleSwaper.waitTime = timePointInv;
                    m_setMainBackgroundColorAction.tarjet = BackgroundFill.Get();
                    m_setMainBackgroundColorAction.color = StyleManager.Get().GetBackgroundColour();
                    break;
             }
            onPaletteChangeStart.Dispatch();
            // Flags the background fill while the transition runs; OnFinish clears the flag.
            BackgroundFill.Get().outOfScreen = true;
            base.OnStart();
        }

        /// <summary>
        /// The style-specific update runs before base.Step advances the children, and the
        /// children's status is returned unchanged.
        /// </summary>
        protected override ActionStatus Step()
        {


            switch (changeStyle)
            {
                case ChangeStyle.Rotation:
                case ChangeStyle.Slide:
                    UpdateSlide();
                    break;
                case ChangeStyle.Point:
                    UpdatePoint();
                    break;
                case ChangeStyle.PointInverse:
                    UpdatePoint();
                    break;
            }

            return base.Step();
        }

        /// <summary>
        /// Works in viewport space and keeps only the axis of motion: the mask is the absolute
        /// slide direction, so (1,0,0) compares x only.
        /// </summary>
        private void UpdateSlide()
        {
            TwoSidedMeshControl.RotateDirection dir = TwoSidedMeshControl.RotateDirection.VerticalLeft;
            Vector3 currentEdgePos = m_camera.WorldToViewportPoint(GetCurrentEdgePos());
            Vector3 mask = MathUtils.Abs(m_slideDir);
            Vector3 currentMaskPos = MaskVector(currentEdgePos, mask);

            // Chooses the direction each flipping mesh rotates. SamePalette keeps VerticalLeft.
            switch(changeMode)
            {
                case ChangeMode.PreviousPalette:
                    dir = TwoSidedMeshControl.RotateDirection.VerticalLeft;
                    break;
                case ChangeMode.NextPalette:
                    dir = TwoSidedMeshControl.RotateDirection.VerticalRight;
                    break;
                case ChangeMode.SpecificPalette:
                    dir = TwoSidedMeshControl.RotateDirection.HorizontalUp;
                    break;
            }


            for (int i = 0; i < m_twoSidedArray.Count; i++)
            {
                TwoSidedMeshControl twoSided = m_twoSidedArray[i];
                if (!m_twoSidedRotated[i])
                {
                    Vector3 currentPos = m_camera.WorldToViewportPoint(twoSided.transform.position);
                    Vector3 currentPosMask = MaskVector(currentPos, mask);
                    // A mesh counts as crossed when it lies behind the edge along the slide
                    // direction. Sliding right with the edge at x = 0.6, a mesh at x = 0.4 gives
                    // -0.2 < 0. Meshes at or past the left or right screen edge flip at once.
                    bool crossed = Vector3.Dot(m_slideDir, currentPosMask - currentMaskPos) < 0.0f;
                    if ((crossed && twoSided.GetFrontRenderer().isVisible) || currentPos.x <= 0.0f || currentPos.x >= 1.0f)
                    {
                        // StyleManager already holds the new palette, so the flip lands on the new
                        // special or player colour.
                        Color color = m_twoSidedPlayer[i] == -1 ? StyleManager.currentPalette.special : StyleManager.currentPalette.players[m_twoSidedPlayer[i]];
                        twoSided.RotateToColor(color, dir).Execute();
                        m_twoSidedRotated[i] = true;
                    }
                }
            }

            for (int i = 0; i < m_quadArray.Count; i++)
            {
                Vector3 quadSize = m_camera.WorldToViewportPoint(m_quadArray[i].transform.localScale);
                Vector3 sizeLeftPoint = m_camera.WorldToViewportPoint(m_quadArray[i].transform.position + m_quadArray[i].transform.localScale * 0.5f) - currentEdgePos;
                sizeLeftPoint = MaskVector(sizeLeftPoint, -m_slideDir);
                Vector3 sizeMask = MaskVector(sizeLeftPoint, mask);
                float x = m_quadArray[i].transform.localScale.x;
                float y = m_quadArray[i].transform.localScale.y;
                // The covered fraction of the quad along the slide axis, clamped to 0–1. An axis
                // outside the slide keeps a full factor of 1.
                float xReplacement = mask.x == 0.0f ? 1.0f : Mathf.Clamp01(sizeMask.x / quadSize.x);
                float yReplacement = mask.y == 0.0f ? 1.0f : Mathf.Clamp01(sizeMask.y / quadSize.y);
                m_quadReplacement[i].transform.localScale = new Vector3(xReplacement * x, yReplacement * y, 1);
                Vector3 quadPosOffset = m_quadArray[i].transform.position; 
                // Shifts the replacement by half of the uncovered length, against the slide
                // direction, so it grows from the trailing side. The tiny Vector3.back nudge keeps
                // it off the exact depth of the original quad.
                Vector3 quadOffSet = MaskVector(m_quadArray[i].transform.localScale, new Vector3(0.5f * (1 - xReplacement), 0.5f * (1 - yReplacement), 0));
                quadOffSet = MaskVector(quadOffSet, -m_slideDir);
                quadPosOffset += quadOffSet + Vector3.back * 0.000001f;
                
                  
                m_quadReplacement[i].transform.position = quadPosOffset;
                m_quadReplacement[i].transform.rotation = m_quadArray[i].transform.rotation;
            }

            // The swapper band's radius is the distance along the slide axis from its start point
            // to the current edge.
            if (m_slideDir.x != 0)
            {
                m_styleSwaper.radius = Mathf.Abs(GetCurrentEdgePos().x - m_styleSwaper.centerPos.x);
            }
            else
            {
                m_styleSwaper.radius = Mathf.Abs(GetCurrentEdgePos().y - m_styleSwaper.centerPos.y);
            }
        }



        /// <summary>
        /// Compares positions in viewport space. The circle's world radius is converted by
        /// projecting its centre and a point one radius to its right.
        /// </summary>
        private void UpdatePoint()
        {
            TwoSidedMeshControl.RotateDirection dir = TwoSidedMeshControl.RotateDirection.VerticalLeft;
            float outRadius = m_circleBackground.outRadius;
            Vector3 centralPointViewport = m_camera.WorldToViewportPoint(m_circleBackground.transform.position);
            centralPointViewport = new Vector3(centralPointViewport.x, centralPointViewport.y, 0);
            Vector3 edgePointViewport = m_camera.WorldToViewportPoint(m_circleBackground.transform.position + Vector3.right * outRadius);
            edgePointViewport = new Vector3(edgePointViewport.x, edgePointViewport.y, 0);
            // Squared distances avoid a square root. Depth is zeroed first so only screen position
            // counts.
            float circlePointSqrRadius = Vector3.SqrMagnitude(edgePointViewport - centralPointViewport);

            for (int i = 0; i < m_twoSidedArray.Count; i++)
            {
                TwoSidedMeshControl twoSided = m_twoSidedArray[i];
                Vector3 currentPos = m_camera.WorldToViewportPoint(twoSided.transform.position);
                currentPos = new Vector3(currentPos.x, currentPos.y, 0);
                if (!m_twoSidedRotated[i] && !m_twoSidedNoPoint[i])
                {
                    switch (changeMode)
                    {
                        case ChangeMode.PreviousPalette:
                            dir = TwoSidedMeshControl.RotateDirection.VerticalLeft;
                            break;
                        case ChangeMode.NextPalette:
                            dir = TwoSidedMeshControl.RotateDirection.VerticalRight;
                            break;
                        case ChangeMode.SpecificPalette:
                            dir = TwoSidedMeshControl.RotateDirection.HorizontalUp;
                            break;
                    }
                    float blow = 0.0f;
                    bool crossed = Vector3.SqrMagnitude(currentPos - centralPointViewport) < circlePointSqrRadius;
                    if ((crossed && twoSided.GetFrontRenderer().isVisible) || currentPos.x <= blow || currentPos.x >= 1.0f - blow)
                    {
                        Color color = m_twoSidedPlayer[i] == -1 ? StyleManager.currentPalette.special : StyleManager.currentPalette.players[m_twoSidedPlayer[i]];
                        twoSided.RotateToColor(color, dir).Execute();
                        m_twoSidedRotated[i] = true;
                    }
                }
            }

            // A factor below 1 makes objects trail the circle. For example 0.5 with an outer
            // radius of 8 gives a swapper radius of 4.
            m_styleSwaper.radius = outRadius * objectDelayFactor;
        }

        /// <summary>
        /// Returns the plane's trailing edge on the z = 0 plane. The offset uses 2.2 times the
        /// plane's x scale, or 0.5 times its y scale, against the slide direction. Example: sliding
        /// right with the plane at x = 5 and x scale 1 puts the edge at x = 2.8.
        /// </summary>
        private Vector3 GetCurrentEdgePos()
        {
            Vector3 center = m_planeBackground.position + new Vector3(-m_slideDir.x * m_planeBackground.localScale.x * 2.2f, -m_slideDir.y * m_planeBackground.localScale.y * 0.5f, m_slideDir.z);
            return new Vector3(center.x, center.y, 0.0f);
        }

        /// <summary>
        /// Multiplies component by component, so a zero in the mask drops that axis.
        /// </summary>
        private Vector3 MaskVector(Vector3 vec, Vector3 mask)
        {
            return new Vector3(mask.x * vec.x, mask.y * vec.y, mask.z * vec.z);
        }

        public void OnPlayerGamePadIndexChanged(lemon.Event caller)
        {
            UpdateButtonColors();
        }


        /// <summary>
        /// Maps five gamepad slots to player colours. Slots with a controller take that player's
        /// colour, and the rest are filled from a list of leftover indices. It does nothing while
        /// any of the first numPlayers players is still null.
        /// </summary>
        public void UpdateButtonColors()
        {
            PlayerStats[] players = PlayerManager.main.GetAllPlayers();
            int[] buttonColors = new int[5];
            List<int> colorsLeft = new List<int>(5);
            bool playerIsNull = false;
            for(int i = 0; i < PlayerManager.numPlayers; i++)
            {
                playerIsNull = playerIsNull || players[i] == null;
            }

            if(playerIsNull)
            {
                return;
            }

            for (int i = 0; i < 5; i++)
            {
                buttonColors[i] = -1;
                // Leftover indices are capped at the last player. With two players the list is
                // [0,1,1,1,1].
                colorsLeft.Add(Mathf.Min(i, PlayerManager.numPlayers - 1));
            }

            for (int i = 0; i < PlayerManager.numPlayers; i++)
            {
                // Controller indices are 1-based. A result below 0 means the player has no
                // controller and leaves every slot unassigned.
                int gamePadIndex = players[i].GetControllerIndex() - 1;
                if (gamePadIndex >= 0)
                {
                    buttonColors[gamePadIndex] = players[i].GetPlayerIndex();
                }
            }

            for (int i = 0; i < 5; i++)
            {
                if (buttonColors[i] == -1)
                {
                    buttonColors[i] = colorsLeft[0];
                    // Remove(0) deletes the first element equal to 0, not the element at index 0.
                    // With two players and slots 2 to 4 free, slot 2 gets 0 and slots 3 and 4 get
                    // 1.
                    colorsLeft.Remove(0);
                }
            }

            for (int i = 0; i < 5; i++)
            {
                m_buttonReactColors[i] = StyleManager.Get().GetPlayerColour(buttonColors[i]);
            }

            // Every button receives the same shared array reference.
            for(int i = 0; i < m_buttonArray.Count; i++)
            {
                m_buttonArray[i].reactColors = m_buttonReactColors;
            }
        }



        /// <summary>
        /// Runs when all children end: it notifies the game and stats, paints the quads in the new
        /// colour, unregisters the player squares and resets specificPalette. Any queued request
        /// starts only now, so requests play one at a time in order.
        /// </summary>
        protected override void OnFinish()
        {
            Game.Get().OnPaletteChange();
            GameStats.OnPaletteChange();
            for(int i = 0; i < m_quadArray.Count; i++)
            {
                m_quadReplacement[i].gameObject.SetActive(false);
                // Hides the replacement and gives the original quad the colour the replacement was
                // showing.
                m_quadArray[i].GetComponent<Renderer>().material.color = StyleManager.currentPalette.players[m_quadPlayerIndex[i]];
            }
         
            m_planeBackground.GetComponent<Renderer>().material.color = StyleManager.currentPalette.background;
            m_styleSwaper.RemoveObject(m_playerSquares[0].GetRenderer());
            m_styleSwaper.RemoveObject(m_playerSquares[1].GetRenderer());
            m_styleSwaper.RemoveObject(m_playerSquares[2].GetRenderer());
            m_styleSwaper.RemoveObject(m_playerSquares[3].GetRenderer());
            specificPalette = -1;
            BackgroundFill.Get().outOfScreen = false;
            if (m_requestList.Count > 0)
            {
                Request request = m_requestList[0];
                m_requestList.RemoveAt(0);
                ExecuteRequest(request);
            }
        }

        /// <summary>
        /// Next and Previous requests always slide; their direction comes from the mode, not from
        /// the request.
        /// </summary>
        public void AddChangeRequestNext()
        {
            Request request = new Request();
            request.changeMode = ChangeMode.NextPalette;
            request.changeStyle = ChangeStyle.Slide;
            PushRequest(request);
        }

        public void AddChangeRequestPrevious()
        {
            Request request = new Request();
            request.changeMode = ChangeMode.PreviousPalette;
            request.changeStyle = ChangeStyle.Slide;
            PushRequest(request);
        }

        /// <summary>
        /// The only request builder that sets a style, direction, centre, palette and delay factor.
        /// </summary>
        public void AddChangeRequestSpecific(ChangeStyle style, Vector3 direction, Vector2 position, float objectsDelayFactor, PaletteName paletteName)
        {
            Request request = new Request();
            request.changeMode = ChangeMode.SpecificPalette;
            request.changeStyle = style;
            request.direction = direction;
            request.center = position;
            request.paletteIndex = paletteName;
            request.objectRelayFactor = objectsDelayFactor;
            PushRequest(request);
        }

        public void AddCustomRequest(Request request)
        {
            PushRequest(request);
        }

        /// <summary>
        /// Queues the request if one is already waiting or a change is playing, so order is
        /// preserved. Otherwise it starts at once.
        /// </summary>
        private void PushRequest(Request request)
        {
            if (m_requestList.Count > 0 || this.isActive)
            {
                m_requestList.Add(request);
            }
            else
            {
                ExecuteRequest(request);
            }
        }

        /// <summary>
        /// Copies every field, including the zero direction and centre of Next and Previous
        /// requests, then runs the action.
        /// </summary>
        private void ExecuteRequest(Request request)
        {
            changeMode = request.changeMode;
            changeStyle = request.changeStyle;
            swapDirection = request.direction;
            swapCenter = request.center;
            specificPalette = (int)request.paletteIndex;
            objectDelayFactor = request.objectRelayFactor;
            Execute();
        }


        /// <summary>
        /// First-in first-out queue drained one request at a time by OnFinish.
        /// </summary>
        private List<Request> m_requestList;

        public PlayerStats[] m_playerSquares;


        private Transform m_planePrefab;
        private QuadCircledContour m_backgroundContour;
        private Transform m_planeBackground;
        public Circle m_circleBackground;
        private GameObject m_trasitionNode;
        public Vector3 nodeOffset;
        private WrapAction m_backgroundAction;
        private ActionList m_slideBackgorund;
        private ActionList m_expandCircleBackground;
        private ActionList m_contractCircleBackground;
        private PositionInterpolation m_positionBackgroundAction;
        private ActionParallelList m_rotationBackgroundAction;
        private QuadCircledContour.SideRadiusInterpolation m_backgroundCircledDentIn;
        private QuadCircledContour.SideRadiusInterpolation m_backgroundCircledDentOut;
        private SetColor m_setColorAction;
        private SetColor m_setColorActionLate;
        private LemonObject.SetColorObjectAction m_setMainBackgroundColorAction;

        public StyleSwapperAction m_styleSwaper;

        public float objectDelayFactor;

        private List<TextMesh> m_textMeshArray;
        private List<Renderer> m_rendererArray;
        private List<LemonObject> m_objectsArray;
        private List<ButtonIcon> m_buttonArray;
        /// <summary>
        /// These four lists are parallel: one entry per two-sided mesh, with its rotated flag, its
        /// point-exclusion flag and its player index or -1.
        /// </summary>
        private List<TwoSidedMeshControl> m_twoSidedArray;
        private List<bool> m_twoSidedRotated;
        private List<bool> m_twoSidedNoPoint;
        private List<int> m_twoSidedPlayer;
        /// <summary>
        /// Parallel lists: the original quad, its replacement clone and its player index share an
        /// index.
        /// </summary>
        private List<GameObject> m_quadArray;
        private List<GameObject> m_quadReplacement;
        private List<int> m_quadPlayerIndex;

        private List<TextMeshColorInterpolation> m_textMeshArrayColorInterpolation;
        private List<ColorMaterialInterpolation> m_rendererArrayColorInterpolation;
        private List<LemonObject.ColorOpaqueInterpolation> m_objectArrayColorInterpolation;
        /// <summary>
        /// Colour type for each registered LemonObject, at the same index as its interpolation.
        /// </summary>
        private List<Palette.ColorType> m_objectArrayColorToSwap;
        private List<IconColorInterpolationAction> m_buttonArrayColorInterpolation;
        public GamepadLightInterpolation[] m_gamepadsLightColorInterpolation;
        /// <summary>
        /// A single array shared by reference with every registered button. UpdateButtonColors
        /// rewrites it in place.
        /// </summary>
        private Color[] m_buttonReactColors;
        public Ease colorInterpStyle = Ease.InCirc;
        /// <summary>
        /// Duration and easing applied when OnStart retargets text, renderer and LemonObject fades.
        /// </summary>
        public float colorInterpTime = 0.2f;
        public ChangeMode changeMode;
        public ChangeStyle changeStyle = ChangeStyle.Slide;
        
      
        /// <summary>
        /// Set by OnStart from the mode: left for Previous, right for Next, swapDirection for
        /// Specific.
        /// </summary>
        private Vector3 m_slideDir = Vector3.zero; 

    }
}
