/*
 * Draws an on-screen input prompt: a rounded border (borderSquare) around one of several swappable
 * symbols (text, textures or custom objects), with an optional caption beside it. It also turns
 * live input into press, hold or delayed-confirm states. Init creates the child objects, and
 * InitAnimations wires them into reusable action graphs once. Symbols are then added, and wrapper
 * actions are re-pointed at whichever symbol is current, so the same graphs serve every symbol.
 * Each LateUpdate clears pressed, polls MenuInput or a Rewired player, and, by Mode, starts or
 * reverses the react, hold-countdown or delay animations while updating heldTime and
 * heldPercentage for callers. Show and Hide hand out conditional actions that reveal or sweep away
 * border, symbol and caption, and the static Get helpers assemble an icon from an XboxButton, its
 * PS4Button and a key letter.
 */
using System.Collections.Generic;
using flatHeroes;
using lemon.graphic;
using Rewired;
using UnityEngine;

namespace lemon.flat
{
    /// <summary>
    /// Lives on its own game object with a mesh renderer. The border, the pulse copy, the side text
    /// and every symbol node are made children of its transform.
    /// </summary>
    public class ButtonIcon : LemonObject
    {
        /// <summary>
        /// Chooses how LateUpdate treats input. Icon ignores input and keeps every press value
        /// cleared. Press reacts on press and on release. Hold runs a border countdown while held.
        /// Delayed starts a countdown on the first press and reports pressed only once it has
        /// finished.
        /// </summary>
        public enum Mode
        {
            Icon,
            Hold,
            Press,
            Delayed
        }

        /// <summary>
        /// One drawable the button can show inside its border, plus the shape the border takes
        /// while it is current: outer width and height, border thickness, and per-corner radii for
        /// the outer and inner outline. The button plays its show, hide and react actions through
        /// wrapper actions.
        /// </summary>
        public class Symbol
        {
            /// <summary>
            /// Shared by every symbol and multiplied into borderThickness when the creation helpers
            /// build a symbol, so changing it affects only symbols created afterwards.
            /// </summary>
            public static float borderThicknessFactor = 1f;

            public LemonObject symbol;

            /// <summary>
            /// Show and hide are taken from the wrapped object in the constructor. The react
            /// actions are filled by UpdateScale unless they were already set.
            /// </summary>
            public Action showAction;
            public Action hideAction;
            public Action reactInAction;
            public Action reactOutAction;

            // corners radius
            public float[] m_outCornerRadius = new float[]{0.5f,0.5f,0.5f,0.5f};
            /// <summary>
            /// Index mapping used by the properties below for both arrays: 0 top-left, 1 top-right,
            /// 2 down-left, 3 down-right.
            /// </summary>
            public float[] m_inCornerRadius = new float[]{0.5f,0.5f,0.5f,0.5f};

            /// <summary>
            /// Outer size of the border while this symbol is current. The inner outline is width
            /// and height minus borderThickness, e.g. 2 - 0.1 = 1.9 with these defaults.
            /// </summary>
            public float width = 2f;
            public float height = 2f;
            public float borderThickness = 0.1f;

            #region PROPERTIES
            public float outTopRightCornerRadius
            {
                get
                {
                    return m_outCornerRadius[1];
                }
                set
                {
                    m_outCornerRadius[1] = value;
                }
            }
            public float outDownRightCornerRadius
            {
                get
                {
                    return m_outCornerRadius[3];
                }
                set
                {
                    m_outCornerRadius[3] = value;
                }
            }
            public float outDownLeftCornerRadius
            {
                get
                {
                    return m_outCornerRadius[2];
                }
                set
                {
                    m_outCornerRadius[2] = value;
                }
            }
            public float outTopLeftCornerRadius
            {
                get
                {
                    return m_outCornerRadius[0];
                }
                set
                {
                    m_outCornerRadius[0] = value;
                }
            }
            public float inTopRightCornerRadius
            {
                get
                {
                    return m_inCornerRadius[1];
                }
                set
                {
                    m_inCornerRadius[1] = value;
                }
            }
            public float inDownRightCornerRadius
            {
                get
                {
                    return m_inCornerRadius[3];
                }
                set
                {
                    m_inCornerRadius[3] = value;
                }
            }
            public float inDownLeftCornerRadius
            {
                get
                {
                    return m_inCornerRadius[2];
                }
                set
                {
                    m_inCornerRadius[2] = value;
                }
            }
            public float inTopLeftCornerRadius
            {
                get
                {
                    return m_inCornerRadius[0];
                }
                set
                {
                    m_inCornerRadius[0] = value;
                }
            }

            /// <summary>
            /// Write-only shortcut that sets all four outer radii at once; inCornersRadius does the
            /// same for the inner outline. A radius of half the width on a square symbol gives a
            /// circle, which is how the text and texture helpers make round buttons.
            /// </summary>
            public float outCornersRadius
            {
                set
                {
                    m_outCornerRadius[0] = m_outCornerRadius[1] = m_outCornerRadius[2] = m_outCornerRadius[3] = value;
                }
            }
            public float inCornersRadius
            {
                set
                {
                    m_inCornerRadius[0] = m_inCornerRadius[1] = m_inCornerRadius[2] = m_inCornerRadius[3] = value;
                }
            }


            /// <summary>
            /// Reads and writes the wrapped object's local position. Once AddSymbol has parented
            /// the object under its symbol node, this is the offset from the button centre.
            /// </summary>
            public Vector3 symbolOffset
            {
                get
                {
                    return symbol.transform.localPosition;
                }
                set
                {
                    symbol.transform.localPosition = value;
                }
            }

            /// <summary>
            /// Setting the scale also retargets the react animations, so a press shrinks the symbol
            /// relative to this scale rather than the scale it was created with.
            /// </summary>
            public Vector3 symbolScale
            {
                get
                {
                    return symbol.transform.localScale;
                }
                set
                {
                    symbol.transform.localScale = value;
                    UpdateScale(value);
                }
            }

            /// <summary>
            /// Makes react-in shrink the symbol to 90% of originalSize over 0.2 s, and react-out
            /// return it to originalSize. Both start from whatever scale the symbol has at that
            /// moment. For example, symbolScale 0.08 gives targets 0.072 and 0.08. An existing
            /// action of another type is left as it is; only ScaleInterpolation actions are created
            /// or retargeted.
            /// </summary>
            void UpdateScale(Vector3 originalSize)
            {
                Vector3 reactScale = originalSize * 0.9f;

                ScaleInterpolation sI = reactInAction as ScaleInterpolation;
                ScaleInterpolation sO = reactOutAction as ScaleInterpolation;

                if (reactInAction == null)
                {
                    ScaleInterpolation symbolReactIn = new ScaleInterpolation(symbol.transform, reactScale, 0.2f, Ease.OutSin);
                    symbolReactIn.useCurrentValueAsStart = true;

                    reactInAction = symbolReactIn;
                }
                else if (sI != null)
                {
                    sI.end = reactScale;
                }

                if (reactOutAction == null)
                {
                    ScaleInterpolation symbolReactOut = new ScaleInterpolation(symbol.transform, originalSize, 0.2f, Ease.OutSin);
                    symbolReactOut.useCurrentValueAsStart = true;

                    reactOutAction = symbolReactOut;
                }
                else if (sO != null)
                {
                    sO.end = originalSize;
                }
            }

            #endregion

            #region CONSTRUCTOR
            /// <summary>
            /// Captures the object's show and hide actions once and builds the react actions from
            /// its current local scale.
            /// </summary>
            public Symbol(LemonObject lemonObject)
            {
                symbol = lemonObject;
                showAction = symbol.Show();
                hideAction = symbol.Hide();
                UpdateScale(lemonObject.transform.localScale);
            }
            #endregion


        }

        /// <summary>
        /// Read every LateUpdate to choose the input behaviour; it defaults to Icon, the first enum
        /// value.
        /// </summary>
        public Mode mode;

        public float extraWidth = 0f;

        /// <summary>
        /// Outline drawn around the current symbol. Its space value is animated to reveal it and
        /// sweep it away, and ApplyBorderSettings copies its shape from the current symbol.
        /// </summary>
        public RoundedQuad borderSquare;

        /// <summary>
        /// Copy of the border that the pulse action expands and fades as a repeating hint; it stays
        /// inactive until the pulse runs.
        /// </summary>
        public RoundedQuad m_borderPulse;

        /// <summary>
        /// Symbols and the nodes that parent them are parallel lists. AddSymbol appends to both, so
        /// one index addresses a symbol and its node, and currentSymbolIndex indexes into both.
        /// </summary>
        protected List<Symbol> m_symbols;

        protected List<Transform> m_symbolsNode;

        // state
        public bool justPressed = false; // for button that detect this var needs to be publicly readable
        /// <summary>
        /// Cleared at the start of every LateUpdate and set again only for that frame. In Press and
        /// Hold modes it is true on each frame the input is held. In Delayed mode it is true only
        /// on the frame the delay countdown completes.
        /// </summary>
        public bool pressed = false;

        /// <summary>
        /// Controller index reported by MenuInput, or -1; PrepareColorReact uses it to pick a react
        /// colour.
        /// </summary>
        public int pressedByController = -1;

        /// <summary>
        /// True from the first press of a Delayed button until its countdown finishes or AbortPress
        /// cancels it; releasing the input does not clear it.
        /// </summary>
        bool m_delayPressStarted = false;

        public bool delayPressStarted { get { return m_delayPressStarted; } }

        /// <summary>
        /// Input state from the previous frame, used to find the press and release edges that start
        /// and reverse animations.
        /// </summary>
        bool m_pressed = false;


        /// <summary>
        /// When null, input comes from MenuInput across controllers; otherwise only this Rewired
        /// player's button is read.
        /// </summary>
        Player m_rewiredPlayer;

        // hold button
        public float heldTime = 0f;
        /// <summary>
        /// Seconds for a full hold or delay countdown; the countdowns are retimed from it on each
        /// press.
        /// </summary>
        public float holdTime = 1f;
        /// <summary>
        /// Equals heldTime / holdTime, computed before heldTime advances that frame. It is forced
        /// to 1 once the hold countdown has finished, and reset to 0 on release, in Icon mode and
        /// while inactive.
        /// </summary>
        public float heldPercentage = 0f;

        // button react color
        protected Color m_baseColor;
        /// <summary>
        /// Per-controller react colours, allocated with numReactColors entries in Init and read
        /// only when useReactColor is set.
        /// </summary>
        public Color[] reactColors;
        /// <summary>
        /// Weight of the react colour when it is blended with the base colour: 1 keeps the react
        /// colour unchanged, 0 keeps the base.
        /// </summary>
        public float reactColorAlpha = 0.9f;

        /// <summary>
        /// Controller indexes at or above this count share the last react colour.
        /// </summary>
        public const int numReactColors = 5;
        public bool useReactColor = false;
        public int defaultColorReactIndex = 0;
        /// <summary>
        /// Conditional wrappers returned by Show, Show(1) and Hide. Their branch is picked by
        /// ButtonActiveOrShowingConditionAction.ConditionCheck.
        /// </summary>
        protected ButtonActiveOrShowingConditionAction m_showAction;
        protected ButtonActiveOrShowingConditionAction m_immediateShow;
        protected ButtonActiveOrShowingConditionAction m_disapear;

        protected ActionList m_showList;
        protected ActionParallelList m_showButton;
        protected ActionParallelList m_showContentFade;

        protected RoundedQuad.SizeInterpolation m_pulse;
        protected ActionList m_pulseAction;

        bool m_showStarted = false;


        // layer transition stuff
        protected Action m_swapIconAction = Action.dummy;

        /// <summary>
        /// Wrappers placed once into the prebuilt animation graphs. SetupSymbolActions re-points
        /// them at the current symbol's actions, so the graphs never need rebuilding when the
        /// symbol changes.
        /// </summary>
        WrapAction m_showSymbolActionWrap = null;
        WrapAction m_hideSymbolActionWrap = null;
        WrapAction m_reactInSymbolActionWrap = null;
        WrapAction m_reactOutSymbolActionWrap = null;
        /// <summary>
        /// These point at the running icon swap and at the incoming symbol's hide action. A hide
        /// that starts during a swap can then stop the swap and hide the symbol that was fading in.
        /// </summary>
        StopAction m_stopIconTransition = null;
        WrapAction m_hideSecondIcon = null;
        protected SetMaterialRGBColorAction m_resetColor;

        protected ActionParallelList m_disapearList;

        protected ActionParallelList m_colorReactIn;

        protected ActionParallelList m_colorReactOut;

        protected ColorMaterialInterpolation m_colorReactCircleInNew;
        protected ColorMaterialInterpolation m_colorReactCircleOutNew;
        protected ColorObjectInterpolation m_reactInSymbolColor;
        protected ColorObjectInterpolation m_reactOutSymbolColor;

        ActionList m_pressReact;
        ActionParallelList m_hold;
        ActionParallelList m_revertHold;
        ActionList m_delayAnimation;
        ActionParallelList m_delayRevertAnimation;


        /// <summary>
        /// Passed to the colour interpolations when InitAnimations builds them, so changing it
        /// afterwards does not retime them.
        /// </summary>
        public float colorReactTime = 0.08f;

        protected ActionParallelList m_pressReactIn;
        protected ActionParallelList m_pressReactOut;

        protected PositionInterpolation m_textPositionIn;
        protected ActionParallelList m_sideTextTransitionIn;
        protected ActionParallelList m_sideTextTransitionOut;


        /// <summary>
        /// Controller indexes whose input is ignored; checked only on the MenuInput path.
        /// </summary>
        List<int> m_ignoredControllerIndexes;

        RoundedQuad.SpaceInterpolation m_holdRecoverNew;
        RoundedQuad.SpaceInterpolation m_holdCountdownNew;

        RoundedQuad.SpaceInterpolation m_delayedCountdownNew;
        RoundedQuad.SpaceInterpolation m_delayedRestoreNew;
        TextMeshColorInterpolation m_interpolateInSideTextColor;
        TextMeshColorInterpolation m_interpolateOutSideTextColor;


        RoundedQuad.SizeInterpolation m_borderOutExpand;
        RoundedQuad.SizeInterpolation m_borderInExpand;

        string m_inputAction;

        protected LemonObject m_lemonObject;

        TextMesh m_sideText;

        /// <summary>
        /// Horizontal distance the side text slides when shown. A negative value places it left of
        /// the icon, and SetSideText negates it for the right side.
        /// </summary>
        float m_sideTextOffset = -1.625f;

        ActionList m_changeSideText;

        TimeMode m_timeMode;
        /// <summary>
        /// The pulse grows to this multiple of the border's outer size, e.g. a border 2.060702 wide
        /// pulses out to about 5.77.
        /// </summary>
        public float pulseSizeFactor = 2.8f;

        AudioSource m_holdSource;

        /// <summary>
        /// On a Press react the border grows to this multiple of the current symbol's sizes, e.g.
        /// an outer width of 2.060702 grows to about 2.308.
        /// </summary>
        public float reactExpandFactor = 1.12f;

        #region PROPERTIES

        /// <summary>
        /// Stays -1 until the first symbol is added. currentSymbol, ApplyBorderSettings and the
        /// size getters index the lists with it, so they need at least one symbol.
        /// </summary>
        public int currentSymbolIndex { get; private set; }
        public Symbol currentSymbol { get { return m_symbols[currentSymbolIndex]; } }

        /// <summary>
        /// True only while an animated swap built by GenerateSwapIconAction is running.
        /// </summary>
        public bool swappingIcon { get { return m_swapIconAction != Action.dummy && m_swapIconAction.isActive; } }

        #endregion

        public static ButtonIcon GenerateGameObject(string actionCode)
        {
            return GenerateGameObject(actionCode, null);
        }
        /// <summary>
        /// Builds a bare game object with a mesh filter, a renderer and this component, then runs
        /// Init, so callers get an icon ready for symbols.
        /// </summary>
        public static ButtonIcon GenerateGameObject(string actionCode, Player rewiredPlayer)
        {
            // create the game object
            GameObject go = new GameObject();
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());

            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            ButtonIcon buttonIcon = go.AddComponent<ButtonIcon>();
            buttonIcon.Init(actionCode, rewiredPlayer);

            return buttonIcon;
        }

        public void Init()
        {
            Init(string.Empty, null, null);
        }
        public void Init(string inputAction, Player rewiredPlayer)
        {
            Init(inputAction, rewiredPlayer, null);
        }
        /// <summary>
        /// Must run before any symbol is added and before SetColor, Show or input handling. It
        /// creates the symbol lists, the side text, both borders and, through InitAnimations, every
        /// action those members use. The input action and player are only stored here; they are
        /// read in LateUpdate.
        /// </summary>
        public void Init(string inputAction, Player rewiredPlayer, LemonObject lemonObject)
        {

            name = "ButtonIcon (" + inputAction + ")";

            m_ignoredControllerIndexes = new List<int>();

            m_lemonObject = lemonObject;

            SetButtonCode(inputAction, rewiredPlayer);


            m_symbolsNode = new List<Transform>(2);
            m_symbols = new List<Symbol>(2);
            // No symbol yet; AddSymbol switches to index 0 when the first one arrives.
            currentSymbolIndex = -1;

            m_sideText = GamePrefabs.Get().GenerateTextMeshCorbetRegular();
            // The side text starts fully transparent; the show sequence fades it in.
            m_sideText.color = new Color(0, 0, 0, 0);
            m_sideText.fontSize = 60;
            m_sideText.transform.localScale = Vector3.one * 0.25f;
            m_sideText.transform.position = transform.position;
            m_sideText.transform.parent = transform;

            borderSquare = RoundedQuad.GenerateGameObject();
            borderSquare.name = "Squared Circle";
            borderSquare.Init();
            // A space of 2π is where the hide sweep ends and the show sweep starts, so the border
            // begins hidden until Show runs.
            borderSquare.space = Mathf.PI * 2;
            // More segments per rounded corner on screens wider than 2000 pixels, 8 otherwise.
            borderSquare.numSegmentsPerCorner = Screen.currentResolution.width > 2000 ? 16 : 8;
            borderSquare.transform.SetParentAndReset(transform);


            m_borderPulse = RoundedQuad.GenerateGameObject();
            m_borderPulse.name = "border pulse";
            m_borderPulse.Init();
            m_borderPulse.numSegmentsPerCorner = Screen.currentResolution.width > 2000 ? 16 : 8;
            m_borderPulse.transform.SetParentAndReset(transform);
            m_borderPulse.gameObject.SetActive(false);
            m_borderPulse.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;


            reactColors = new Color[numReactColors];

            // Runs last because the animations capture borderSquare, m_sideText, the side text
            // position and reactColors[0] as they are at this point.
            InitAnimations();
        }

        /// <summary>
        /// Adds a symbol and returns its index. The symbol takes the button's colour and is
        /// reparented under a new node; the swap animation slides the node, not the symbol. The
        /// first symbol added becomes current and shapes the border. Later ones stay idle until
        /// SetSymbol or a swap selects them.
        /// </summary>
        public int AddSymbol(Symbol symbol)
        {
            m_symbols.Add(symbol);
            symbol.symbol.SetOpaqueColor(color);
            // add the symbol node
            Transform symbolNode = new GameObject("Symbol Node").transform;
            symbolNode.SetParentAndReset(transform);
            symbol.symbol.transform.parent = symbolNode;
            m_symbolsNode.Add(symbolNode);
            // set animations set

            if (m_symbols.Count == 1)
            {
                SetSymbol(0, true);
                ApplyBorderSettings();
            }

            // Index of the new symbol, usable with SetSymbol and GenerateSwapIconAction.
            return m_symbols.Count - 1;
        }

        /// <summary>
        /// Creates a centred text symbol and adds it at once. Width 2.060702 with an outer radius
        /// of half the width makes a circular border. The inner radius is half the inner width,
        /// e.g. (2.060702 - 0.11999929) × 0.5 ≈ 0.970 with a thickness factor of 1.
        /// </summary>
        public Symbol AddTextSymbol(string text)
        {
            TextObject textGO = TextObject.GenerateObject(FontType.CorbertRegular);
            textGO.transform.localScale = Vector3.one * 0.1f;
            textGO.textMesh.fontSize = 150;
            textGO.textMesh.anchor = TextAnchor.MiddleCenter;
            textGO.textMesh.alignment = TextAlignment.Center;
            textGO.text = text;
            textGO.GenerateFadeShow(0.2f, 0.5f, Ease.InQuartic, Ease.InQuartic);

            Symbol symbol = new Symbol(textGO);
            symbol.width = 2.060702f;
            symbol.height = symbol.width;
            symbol.borderThickness = 0.11999929f * Symbol.borderThicknessFactor;

            symbol.outCornersRadius = symbol.width * 0.5f;
            symbol.inCornersRadius = (symbol.width - symbol.borderThickness) * 0.5f;
            AddSymbol(symbol);
            return symbol;
        }

        /// <summary>
        /// Same round border as AddTextSymbol, around a texture drawn with the transparent diffuse
        /// shader. The texture starts fully transparent so its show action can fade it in.
        /// </summary>
        public Symbol AddTextureSymbol(Texture2D simbolTexture)
        {
            TextureFrame textureGO = TextureFrame.GenerateGameObject(simbolTexture);
            textureGO.SetShader(ShaderUtils.transparentDiffuse);
            textureGO.GenerateFadeShow(0.2f, 0.5f, Ease.InQuartic, Ease.InQuartic);
            textureGO.color = new Color(1, 1, 1, 0);




            Symbol symbol = new Symbol(textureGO);
            symbol.width = 2.060702f;
            symbol.height = symbol.width;
            symbol.borderThickness = 0.11999929f * Symbol.borderThicknessFactor;
            symbol.outCornersRadius = symbol.width * 0.5f;
            symbol.inCornersRadius = (symbol.width - symbol.borderThickness) * 0.5f;
            AddSymbol(symbol);
            return symbol;
        }

        /// <summary>
        /// Wraps an existing object with the same round border settings as the other helpers, but
        /// its border thickness is not multiplied by borderThicknessFactor.
        /// </summary>
        public Symbol AddObjectSymbol(LemonObject LemonObject)
        {


            Symbol symbol = new Symbol(LemonObject);
            symbol.width = 2.060702f;
            symbol.height = symbol.width;
            symbol.borderThickness = 0.11999929f;
            symbol.outCornersRadius = symbol.width * 0.5f;
            symbol.inCornersRadius = (symbol.width - symbol.borderThickness) * 0.5f;
            AddSymbol(symbol);
            return symbol;
        }
        /// <summary>
        /// Like AddTextureSymbol but with different fade timings, and it does not add the symbol.
        /// Callers reshape it first and then call AddSymbol, so a first symbol applies its final
        /// values to the border.
        /// </summary>
        public Symbol CreateTextureSymbol(Texture2D simbolTexture)
        {
            TextureFrame textureGO = TextureFrame.GenerateGameObject(simbolTexture);
            textureGO.SetMaterial(ShaderUtils.transparentDiffuseMaterial);
            textureGO.GenerateFadeShow(0.2f, 0.2f, Ease.InQuartic, Ease.InQuartic);
            textureGO.color = new Color(1, 1, 1, 0);

            Symbol symbol = new Symbol(textureGO);
            symbol.width = 2.060702f;
            symbol.height = symbol.width;
            symbol.borderThickness = 0.11999929f * Symbol.borderThicknessFactor;
            symbol.outCornersRadius = symbol.width * 0.5f;
            symbol.inCornersRadius = (symbol.width - symbol.borderThickness) * 0.5f;
            return symbol;


        }

        /// <summary>
        /// Unadded counterpart of AddTextSymbol, for callers that reshape the symbol before adding
        /// it.
        /// </summary>
        public Symbol CreateTextSymbol(string text)
        {
            TextObject textGO = TextObject.GenerateObject(FontType.CorbertRegular);
            textGO.transform.localScale = Vector3.one * 0.1f;
            textGO.textMesh.fontSize = 150;
            textGO.textMesh.anchor = TextAnchor.MiddleCenter;
            textGO.textMesh.alignment = TextAlignment.Center;
            textGO.text = text;
            textGO.GenerateFadeShow(0.2f, 0.5f, Ease.InQuartic, Ease.InQuartic);

            Symbol symbol = new Symbol(textGO);
            symbol.width = 2.060702f;
            symbol.height = symbol.width;
            symbol.borderThickness = 0.11999929f * Symbol.borderThicknessFactor;

            symbol.outCornersRadius = symbol.width * 0.5f;
            symbol.inCornersRadius = (symbol.width - symbol.borderThickness) * 0.5f;
            return symbol;
        }

        /// <summary>
        /// Switches symbol at once, without animation. It hides the previous symbol, re-points the
        /// wrapper actions, and recentres the target's node, which a swap may have left offset.
        /// Selecting the current index does nothing.
        /// </summary>
        public void SetSymbol(int index, bool applyBorderSettings)
        {
            if (index == currentSymbolIndex) return;
            if (currentSymbolIndex != -1) m_symbols[currentSymbolIndex].hideAction.Execute();
            currentSymbolIndex = index;

            SetupSymbolActions();
            m_symbolsNode[currentSymbolIndex].transform.localPosition = Vector3.zero;

            if (applyBorderSettings) ApplyBorderSettings();
        }

        /// <summary>
        /// Re-points the show, hide and react wrappers at the current symbol and retargets the
        /// press border grow and shrink to its sizes. It is also the first step of an animated
        /// swap, so the wrappers follow the new symbol as soon as the swap starts.
        /// </summary>
        protected void SetupSymbolActions()
        {
            Symbol s = m_symbols[currentSymbolIndex];
            m_showSymbolActionWrap.action = s.showAction;
            m_hideSymbolActionWrap.action = s.hideAction;
            m_reactInSymbolActionWrap.action = s.reactInAction;
            m_reactOutSymbolActionWrap.action = s.reactOutAction;



            // Grow target: each size times reactExpandFactor, e.g. inner width (2.060702 -
            // 0.11999929) × 1.12 ≈ 2.174.
            m_borderOutExpand.outWidthInterpolation.end = GetOutSquareWidth() * reactExpandFactor;
            m_borderOutExpand.outHeightInterpolation.end = GetOutSquareHeight() * reactExpandFactor;
            m_borderOutExpand.inWidthInterpolation.end = GetInSquareWidth() * reactExpandFactor;
            m_borderOutExpand.inHeightInterpolation.end = GetInSquareHeight() * reactExpandFactor;


            // Shrink target: the symbol's own sizes, restoring the border after a react.
            m_borderInExpand.outWidthInterpolation.end = GetOutSquareWidth();
            m_borderInExpand.outHeightInterpolation.end = GetOutSquareHeight();
            m_borderInExpand.inWidthInterpolation.end = GetInSquareWidth();
            m_borderInExpand.inHeightInterpolation.end = GetInSquareHeight();

            m_reactOutSymbolColor.target = s.symbol;
            m_reactInSymbolColor.target = s.symbol;
        }

        /// <summary>
        /// Copies the current symbol's corner radii and sizes onto the border, then mirrors the
        /// shape onto the pulse copy. Inner sizes are the outer ones minus borderThickness,
        /// matching GetInSquareWidth and GetInSquareHeight. Used for instant changes; animated
        /// swaps interpolate these values instead.
        /// </summary>
        protected void ApplyBorderSettings()
        {
            Symbol s = m_symbols[currentSymbolIndex];

            // re apply size
            borderSquare.outTopLeftCornerRadius = s.outTopLeftCornerRadius;
            borderSquare.outTopRightCornerRadius = s.outTopRightCornerRadius;
            borderSquare.outDownLeftCornerRadius = s.outDownLeftCornerRadius;
            borderSquare.outDownRightCornerRadius = s.outDownRightCornerRadius;

            borderSquare.inTopLeftCornerRadius = s.inTopLeftCornerRadius;
            borderSquare.inTopRightCornerRadius = s.inTopRightCornerRadius;
            borderSquare.inDownLeftCornerRadius = s.inDownLeftCornerRadius;
            borderSquare.inDownRightCornerRadius = s.inDownRightCornerRadius;



            borderSquare.outWidth = s.width;
            borderSquare.inWidth = s.width - s.borderThickness;

            borderSquare.outHeight = s.height;
            borderSquare.inHeight = s.height - s.borderThickness;

            m_borderPulse.CopyShapeProperties(borderSquare);
        }


        /// <summary>
        /// Returns the action that moves the icon to symbol toIndex; the caller runs it.
        /// currentSymbolIndex changes immediately. If toIndex is already current, or the button is
        /// mid show or hide, no animation is built and the dummy action is returned. Otherwise the
        /// old node slides out, the new one slides in from the opposite side, the symbols
        /// cross-fade and the border reshapes over 0.5 s.
        /// </summary>
        public Action GenerateSwapIconAction(int toIndex)
        {
            Action swapAction = Action.dummy;
            m_swapIconAction = Action.dummy;
            if (currentSymbolIndex != toIndex)
            {



                // While showing or hiding, those sequences play the symbol's show or hide through
                // the wrappers, so re-pointing the wrappers is enough.
                if (Hide().isActive || Show().isActive)
                {
                    currentSymbolIndex = toIndex;
                    SetupSymbolActions();
                }
                else
                {



                    int fromIndex = currentSymbolIndex;
                    currentSymbolIndex = toIndex;
                    Symbol fromSymbol = m_symbols[fromIndex];
                    Symbol toSymbol = m_symbols[toIndex];

                    Transform fromSymbolNode = m_symbolsNode[fromIndex];
                    Transform toSymbolNode = m_symbolsNode[toIndex];
                    float animDuration = 0.5f;
                    Vector3 offset = Vector3.left * 1.5f;
                    // Direction follows index order. Going from 0 to 1, the old node moves to x =
                    // -1.5 and the new node enters from x = +1.5 to 0; going down, the signs flip.
                    if (toIndex < fromIndex) offset = -offset;

                    // transition
                    PositionInterpolation fromInter = new PositionInterpolation(fromSymbolNode, offset, animDuration, Ease.OutQuad);
                    fromInter.useCurrentValueAsStart = true;
                    PositionInterpolation toInter = new PositionInterpolation(toSymbolNode, -offset, Vector3.zero, animDuration, Ease.OutQuad);


                    // The old symbol's hide runs with timeFactor 2.5, while the new symbol's show
                    // waits 0.1 s.
                    WrapAction hideFrom = new WrapAction(fromSymbol.hideAction);
                    hideFrom.timeFactor = 2.5f;

                    // swap action





                    ActionParallelList swapAction_ = new ActionParallelList();
                    swapAction_.name = "Swap Button Icon";
                    // Runs first so the wrapper actions target the incoming symbol for the rest of
                    // the swap.
                    swapAction_.Add(new DelegateAction(SetupSymbolActions));

                    swapAction_.Add(hideFrom);
                    swapAction_.AddWithDelay(toSymbol.showAction, 0.1f);
                    swapAction_.Add(fromInter);
                    swapAction_.Add(toInter);
                    // Border corners take the target's top-left inner and outer radii; the size
                    // interpolation takes its inner and outer width and height.
                    swapAction_.Add(borderSquare.GenerateCornerRadiusInterpolation(
                        toSymbol.inTopLeftCornerRadius,
                        toSymbol.outTopLeftCornerRadius, animDuration, 0, Ease.OutQuad));
                    swapAction_.Add(new RoundedQuad.SizeInterpolation(borderSquare,
                        toSymbol.width - toSymbol.borderThickness, toSymbol.height - toSymbol.borderThickness,
                        toSymbol.width, toSymbol.height, animDuration, 0, Ease.OutBackSuperLight));
                    m_swapIconAction = swapAction_;

                    // Kept so a hide during the swap also hides the symbol being faded in.
                    swapAction = toSymbol.hideAction;
                }
            }

            // Always reassigned, to the dummy when no animation was built, so a later hide never
            // stops or hides a stale swap.
            m_stopIconTransition.action = m_swapIconAction;
            m_hideSecondIcon.action = swapAction;

            return m_swapIconAction;
        }



        /// <summary>
        /// Builds every reusable action once. The press react grows the border and plays the colour
        /// react and symbol react-in in parallel, then the reverse. The pulse is a self-looping
        /// expand-and-fade of the border copy. Show reveals the border and fades in the symbol and
        /// side text; disappear sweeps them away. Hold and delay are border countdowns. Per-symbol
        /// parts go through wrapper actions.
        /// </summary>
        private void InitAnimations()
        {
            m_showSymbolActionWrap = new WrapAction();
            m_hideSymbolActionWrap = new WrapAction();
            m_reactInSymbolActionWrap = new WrapAction();
            m_reactOutSymbolActionWrap = new WrapAction();
            m_stopIconTransition = new StopAction(Action.dummy);
            m_hideSecondIcon = new WrapAction(Action.dummy);

            // Start values are read from the material when the action runs; UpdateColorReact
            // replaces the end colours before each use.
            m_colorReactCircleInNew = new ColorMaterialInterpolation(borderSquare.GetComponent<Renderer>().material, reactColors[0], colorReactTime, Ease.InQuad);
            m_colorReactCircleInNew.useCurrentValueAsStart = true;

            m_colorReactCircleOutNew = new ColorMaterialInterpolation(borderSquare.GetComponent<Renderer>().material, color, colorReactTime, Ease.InQuad);
            m_colorReactCircleOutNew.useCurrentValueAsStart = true;

            ButtonIcon thisButtonIcon = this;
            // Built with this ButtonIcon as the coloured object; SetupSymbolActions retargets both
            // to the current symbol.
            m_reactInSymbolColor = new ColorObjectInterpolation(thisButtonIcon, reactColors[0], colorReactTime, Ease.InQuad);
            m_reactOutSymbolColor = new ColorObjectInterpolation(thisButtonIcon, color, colorReactTime, Ease.InQuad);


            // hold action color react

            m_colorReactIn = new ActionParallelList();
            m_colorReactIn.name = "button color react in";
            m_colorReactIn.Add(m_reactInSymbolColor);
            // The border colour follows the symbol colour 0.04 s later.
            m_colorReactIn.Add(new DelayedAction(m_colorReactCircleInNew, 0.04f));

            m_colorReactOut = new ActionParallelList();
            m_colorReactOut.Add(m_reactOutSymbolColor);
            m_colorReactOut.Add(new DelayedAction(m_colorReactCircleOutNew, 0.04f));

            // Built with zero sizes; SetupSymbolActions fills in the real targets when a symbol
            // becomes current.
            m_borderOutExpand = borderSquare.GenerateResizeInterpolation(0f, 0f, 0f, 0f,
            0.12f, 0, Ease.OutCirc);
            m_borderOutExpand.preserveCornerRadius = true;



            m_borderInExpand = borderSquare.GenerateResizeInterpolation(0f, 0f, 0f, 0f,
         0.12f, 0, Ease.OutCirc);
            m_borderInExpand.preserveCornerRadius = true;


            m_pressReactIn = new ActionParallelList();
            m_pressReactIn.Add(m_borderOutExpand);
            m_pressReactIn.Add(m_colorReactIn);
            m_pressReactIn.Add(m_reactInSymbolActionWrap);



            m_pressReactOut = new ActionParallelList();
            m_pressReactOut.Add(m_borderInExpand);
            m_pressReactOut.Add(m_colorReactOut);
            m_pressReactOut.Add(m_reactOutSymbolActionWrap);


            // Plays the release half after the press half. LateUpdate drives the two halves
            // separately; SetTimeMode and OnDestroy use this list.
            m_pressReact = new ActionList();
            m_pressReact.Add(m_pressReactIn);
            m_pressReact.Add(m_pressReactOut);



            float textOffset = m_sideTextOffset;
            if (m_sideText.anchor == TextAnchor.MiddleLeft) textOffset = -textOffset;
            Vector3 textOffsetPos = m_sideText.transform.position + Vector3.right * textOffset;
            Vector3 textPos = m_sideText.transform.position;


            float pulseTime = 1.2f;

            // Initial sizes come from the still-empty pulse copy; CopyBorderPropertiesToWave
            // resets start and end from the real border at the start of each cycle.
            m_pulse = m_borderPulse.GenerateResizeInterpolation(m_borderPulse.outWidth * pulseSizeFactor, m_borderPulse.outHeight * pulseSizeFactor,
                        m_borderPulse.outWidth * pulseSizeFactor, m_borderPulse.outHeight * pulseSizeFactor,
                            pulseTime, 0, Ease.OutCubic);

            m_pulse.inCornersReference = RoundedQuad.SizeInterpolation.RadiusReference.OutWidth;
            m_pulse.useCurrentValueAsStart = false;
            m_pulse.preserveCornerRadius = true;

            ActionParallelList pulseParallel = new ActionParallelList();
            // Alpha falls from 1 to 0 in 0.9 × 1.2 = 1.08 s, ending before the 1.2 s expansion
            // does.
            pulseParallel.Add(new ColorAlphaObjectInterpolation(m_borderPulse, 1f, 0f, pulseTime * 0.9f, Ease.Linear));
            pulseParallel.Add(m_pulse);

            m_pulseAction = new ActionList();
            // The list marks itself looped as its first step. Once executed it repeats: activate
            // the copy, match the border, expand and fade for 1.2 s, then wait 1.8 s, about 3 s
            // per cycle. Show and disappear switch its looping on and off.
            m_pulseAction.Add(new SetActionLoopedAction(m_pulseAction, true));
            m_pulseAction.Add(new ActivateGameObject(m_borderPulse.gameObject, true));
            m_pulseAction.Add(new DelegateAction(CopyBorderPropertiesToWave));
            m_pulseAction.Add(pulseParallel);
            m_pulseAction.Add(new WaitAction(1.8f));

            m_showList = new ActionList();
            m_showContentFade = new ActionParallelList();

            // Show wraps m_showList and immediate show wraps m_showContentFade, both in the second
            // slot; disappear puts its list in the first slot. ConditionCheck is true while the
            // button is active or the show list is running.
            m_showAction = new ButtonActiveOrShowingConditionAction(this, null, m_showList);
            m_immediateShow = new ButtonActiveOrShowingConditionAction(this, null, m_showContentFade);
            m_disapearList = new ActionParallelList();

            m_disapear = new ButtonActiveOrShowingConditionAction(this, m_disapearList, null);

            // common content fade in
            m_interpolateInSideTextColor = new TextMeshColorInterpolation(m_sideText, GetColor(), 0.2f, Ease.InQuintic);
            m_interpolateInSideTextColor.useCurrentValueAsStart = true;
            m_sideText.transform.localPosition = textPos;
            m_textPositionIn = new PositionInterpolation(m_sideText.transform, textOffsetPos, 0.2f, Ease.InQuintic);
            m_textPositionIn.useCurrentValueAsStart = true;

            m_sideTextTransitionIn = new ActionParallelList();
            m_sideTextTransitionIn.Add(m_interpolateInSideTextColor);
            m_sideTextTransitionIn.Add(m_textPositionIn);

            float disapearTime = 0.5f;
            // Hide sweep: border space runs from its current value to 2π over 0.5 s.
            RoundedQuad.SpaceInterpolation squareClock = new RoundedQuad.SpaceInterpolation(borderSquare, 0f, 2f * Mathf.PI, disapearTime, Ease.OutSin);
            squareClock.useCurrentValueAsStart = true;

            ActionParallelList resetShowParallel = new ActionParallelList();
            // Starting a show stops any disappear still running and restores full alpha through
            // Reset.
            resetShowParallel.Add(new StopAction(m_disapear));
            resetShowParallel.Add(new DelegateAction(Reset));
            // show button action
            m_showButton = new ActionParallelList();
            m_showButton.Add(resetShowParallel);

            m_resetColor = new SetMaterialRGBColorAction(borderSquare.GetComponent<Renderer>().material, Color.white);

            // show button
            m_showButton.Add(new RoundedQuad.SpaceInterpolation(borderSquare, 2f * Mathf.PI, 0f, 0.5f, Ease.OutSin));

            // The symbol's show starts 0.3 s into the 0.5 s border reveal, which runs space from
            // 2π to 0.
            m_showButton.Add(new DelayedAction(m_showSymbolActionWrap, 0.3f));
            m_showButton.Add(new SetActionLoopedAction(m_pulseAction, true));

            // show step
            m_showList.Add(new DelegateAction(OnStartShow));
            // The button is marked active only after border and symbol reveal, and the side text
            // fades in after that; OnStartShow and OnFinishShow bracket the sequence.
            m_showList.Add(m_showButton);
            m_showList.Add(new Activate(this, true));
            m_showList.Add(m_sideTextTransitionIn);
            m_showList.Add(new DelegateAction(OnFinishShow));


            // immediate content fade action
            m_showContentFade.Add(new ActivateGameObject(gameObject, true));
            // Immediate show: the border jumps to space 0 and the button becomes active, with no
            // sweep or fade.
            m_showContentFade.Add(new RoundedQuad.SetSpace(borderSquare, 0));
            m_showContentFade.Add(new Activate(this, true));




            //hide
            ActionParallelList toIconComplete = new ActionParallelList();
            // Together these stop an icon swap and hide its incoming symbol; they run 0.3 s (0.6 ×
            // 0.5) into the hide.
            toIconComplete.Add(m_stopIconTransition);
            toIconComplete.Add(m_hideSecondIcon);
            // Deactivation comes first, and the running show is stopped so it does not keep
            // revealing during the hide.
            m_disapearList.Add(new Activate(this, false));
            m_disapearList.Add(new StopAction(m_showAction));
            m_disapearList.Add(squareClock);
            m_disapearList.Add(m_hideSymbolActionWrap);

            m_disapearList.Add(new DelayedAction(toIconComplete, disapearTime * 0.6f));

            m_disapearList.Add(new SetActionLoopedAction(m_pulseAction, false));

            m_interpolateOutSideTextColor = new TextMeshColorInterpolation(m_sideText, new Color(0, 0, 0, 0), 0.2f, Ease.InQuintic);
            m_interpolateOutSideTextColor.useCurrentValueAsStart = true;

            PositionInterpolation textPositionOut = new PositionInterpolation(m_sideText.transform, textPos, 0.2f, Ease.InQuintic);
            textPositionOut.useCurrentValueAsStart = true;

            m_sideTextTransitionOut = new ActionParallelList();
            m_sideTextTransitionOut.Add(m_interpolateOutSideTextColor);
            m_sideTextTransitionOut.Add(textPositionOut);

            m_disapearList.Add(m_sideTextTransitionOut);





            // hold and press animations
            m_holdCountdownNew = new RoundedQuad.SpaceInterpolation(borderSquare, 0f, holdTime, Ease.OutSin);
            // LateUpdate calls Set on this on each Hold press with the current space, 2π and the
            // remaining hold time.
            m_holdCountdownNew.useCurrentValueAsStart = false;


            // Recovery back to space 0; its time is set from the held fraction on release.
            m_holdRecoverNew = new RoundedQuad.SpaceInterpolation(borderSquare, 0f, holdTime, Ease.OutSin);

            m_hold = new ActionParallelList();
            m_hold.Add(m_holdCountdownNew);
            m_hold.Add(m_reactInSymbolActionWrap);

            m_revertHold = new ActionParallelList();
            m_revertHold.Add(m_holdRecoverNew);
            m_revertHold.Add(m_reactOutSymbolActionWrap);




            // for delayed button
            m_delayedCountdownNew = new RoundedQuad.SpaceInterpolation(borderSquare, 0f, holdTime, Ease.OutSin);
            // LateUpdate sets this to run from the current space to -2π over holdTime when a
            // delayed press starts.
            m_delayedCountdownNew.useCurrentValueAsStart = false;


            m_delayedRestoreNew = new RoundedQuad.SpaceInterpolation(borderSquare, 0f, holdTime, Ease.OutSin);
            m_delayedRestoreNew.useCurrentValueAsStart = false;

            m_delayAnimation = new ActionList();
            m_delayAnimation.Add(m_delayedCountdownNew);
            // After the countdown, an ExecuteAction launches the symbol hide with a 0.2 s delay.
            m_delayAnimation.Add(new ExecuteAction(new DelayedAction(m_hideSymbolActionWrap, 0.2f)));

            m_delayRevertAnimation = new ActionParallelList();
            m_delayRevertAnimation.Add(m_delayedRestoreNew);



            m_changeSideText = new ActionList();
        }

        /// <summary>
        /// Runs at the start of each pulse cycle. The expansion starts from the border's current
        /// outer and inner sizes, and both end at pulseSizeFactor times the outer size, so the ring
        /// thins to nothing as it grows. For example, inner 1.94 and outer 2.06 both end near 5.77.
        /// The copy then takes the border's shape.
        /// </summary>
        void CopyBorderPropertiesToWave()
        {
            m_pulse.outWidthInterpolation.Set(borderSquare.outWidth, borderSquare.outWidth * pulseSizeFactor);
            m_pulse.outHeightInterpolation.Set(borderSquare.outHeight, borderSquare.outHeight * pulseSizeFactor);
            m_pulse.inWidthInterpolation.Set(borderSquare.inWidth, borderSquare.outWidth * pulseSizeFactor);
            m_pulse.inHeightInterpolation.Set(borderSquare.inHeight, borderSquare.outHeight * pulseSizeFactor);
            m_borderPulse.CopyShapeProperties(borderSquare);
        }

        public void SetButtonCode(string buttonCode, Player rewiredPlayer)
        {

            m_inputAction = buttonCode;

            m_rewiredPlayer = rewiredPlayer;
        }

        public TextMesh GetSideText()
        {
            return m_sideText;
        }




        /// <summary>
        /// If visible text is being replaced by different text, plays fade-out, set-text, fade-in,
        /// unless that sequence is already running. It then returns without touching anchor or
        /// side. Otherwise it sets the text at once: Left anchors the text's right edge so it
        /// extends left of the icon, Right anchors its left edge. The slide-in target is retargeted
        /// to -1.625 or +1.625 on x.
        /// </summary>
        public void SetSideText(string text, Horizontal side)
        {
            if (m_sideText.color.a > 0.1f && m_sideText.text != string.Empty && m_sideText.text != text)
            {
                if (!m_changeSideText.isActive)
                {
                    m_changeSideText.Clear();
                    m_changeSideText.Add(m_sideTextTransitionOut);
                    m_changeSideText.Add(new lemon.TextMeshSetText(m_sideText, text));
                    m_changeSideText.Add(m_sideTextTransitionIn);
                    m_changeSideText.Execute();
                }
                return;
            }
            m_sideText.text = text;

            if (side == Horizontal.Left)
            {
                m_sideText.anchor = TextAnchor.MiddleRight;

            }
            else
            {
                m_sideText.anchor = TextAnchor.MiddleLeft;
            }

            float textOffset = m_sideTextOffset;
            if (side == Horizontal.Right) textOffset = -textOffset;
            Vector3 textOffsetPos = Vector3.right * textOffset;
            m_textPositionIn.Set(textOffsetPos);
        }

        /// <summary>
        /// Also stores the mode used for the delta time that advances heldTime.
        /// </summary>
        public void SetTimeMode(TimeMode mode)
        {
            m_showAction.timeMode = mode;
            m_disapear.timeMode = mode;

            m_pressReact.timeMode = mode;
            m_hold.timeMode = mode;
            m_revertHold.timeMode = mode;

            m_colorReactIn.timeMode = mode;
            m_colorReactOut.timeMode = mode;

            m_timeMode = mode;

        }

        public void SetPosition2D(float x, float y)
        {
            SetPosition2D(x, y, 2f);
        }

        /// <summary>
        /// Converts screen coordinates to a world point at the given depth from the camera; the
        /// two-argument form uses depth 2.
        /// </summary>
        public void SetPosition2D(float x, float y, float depth)
        {
            SetPosition3D(CameraManager.Get().ScreenToWorldPoint(new Vector3(x, y, depth)));
        }

        public void SetPosition3D(Vector3 pos)
        {

            transform.position = pos;

            // Puts the side text back on the icon's centre; the show sequence slides it out to its
            // offset.
            m_sideText.transform.position = pos;
        }


        /// <summary>
        /// Inner height is the symbol height minus its border thickness, e.g. 2 - 0.1 = 1.9 with
        /// default values. These getters read the current symbol only.
        /// </summary>
        float GetInSquareHeight()
        {
            return m_symbols[currentSymbolIndex].height - m_symbols[currentSymbolIndex].borderThickness;
        }

        float GetOutSquareHeight()
        {
            return m_symbols[currentSymbolIndex].height;
        }

        float GetInSquareWidth()
        {
            return m_symbols[currentSymbolIndex].width - m_symbols[currentSymbolIndex].borderThickness;
        }

        float GetOutSquareWidth()
        {
            return m_symbols[currentSymbolIndex].width;
        }

        /// <summary>
        /// Polls input every frame. pressed is recomputed from scratch, while m_pressed keeps the
        /// previous frame's value so edges can be found. No press is taken while the show or hide
        /// wrapper runs, so a press cannot start react animations during them.
        /// </summary>
        void LateUpdate()
        {

            pressed = false;
            justPressed = false;

            // Not cleared while a delayed press runs; on the MenuInput path it is reassigned below
            // every frame anyway.
            if (!m_delayPressStarted) pressedByController = -1;

            // An inactive button only zeroes heldPercentage; heldTime and m_pressed keep their
            // values.
            if (!lemonActive)
            {
                heldPercentage = 0f;
                return;
            }

            if (mode != Mode.Icon)
            {
                if (m_rewiredPlayer == null)
                {

                    // MenuInput.GetButton gives the index of the controller holding the action, or
                    // -1. Ignored controllers do not count as a press.
                    pressedByController = MenuInput.GetButton(m_inputAction);
                    pressed = pressedByController != -1 && !m_ignoredControllerIndexes.Contains(pressedByController);

                }
                else
                {


                    pressed = m_rewiredPlayer.GetButton(m_inputAction);
                }

                pressed &= !m_showAction.IsActive() && !m_disapear.IsActive();

                if (pressed)
                {
                    // Uses heldTime from before this frame's increment. With holdTime 1 at 60
                    // frames per second, heldPercentage reaches 0.5 on the 31st pressed frame
                    // (30/60).
                    heldPercentage = heldTime / holdTime;
                    heldTime += TimeManager.Get().GetDeltaTime(m_timeMode);
                    Mathf.Clamp01(heldTime);



                    // Rising edge: the first pressed frame since release starts the mode's
                    // animation.
                    if (!m_pressed)
                    {


                        m_pressed = pressed;



                        if (mode == Mode.Press)
                        {
                            // The react colour is chosen before the colour react starts so its
                            // start and end colours are current.
                            PrepareColorReact();
                            // react content, plus press colors
                            m_pressReactIn.ExecuteMolon();
                            SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.PressButton);

                        }
                        else if (mode == Mode.Hold)
                        {
                            // Stops any running recovery, then continues the countdown from the
                            // border's present space to 2π. It takes only the remaining part of
                            // holdTime, e.g. 0.7 s with holdTime 1 and heldPercentage 0.3.
                            m_revertHold.Stop();
                            m_holdCountdownNew.Set(borderSquare.space, Mathf.PI * 2, holdTime * (1 - heldPercentage), Ease.OutSin);
                            m_hold.Execute();
                            PrepareColorReact();

                            m_colorReactIn.ExecuteMolon();
                            // The hold sound source is kept so AbortPress can stop it.
                            m_holdSource = SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.HoldButton);

                        }
                        else if (mode == Mode.Delayed)
                        {
                            // A delayed press never reports pressed on the frame it starts; the
                            // countdown toward -2π starts only if none is already running.
                            pressed = false;
                            if (!m_delayPressStarted)
                            {
                                m_delayPressStarted = true;
                                m_delayedCountdownNew.Set(borderSquare.space, -Mathf.PI * 2, holdTime, Ease.OutSin);

                                m_delayAnimation.Execute();
                                PrepareColorReact();
                                m_colorReactIn.ExecuteMolon();

                                m_holdSource = SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.HoldButton);
                            }
                        }


                    }
                    else if (mode == Mode.Hold)
                    {
                        // Once the hold countdown has finished while the input is still held,
                        // heldPercentage is forced to 1.
                        if (!m_hold.IsActive())
                        {
                            heldPercentage = 1f;
                        }


                    }
                    else if (mode == Mode.Delayed)
                    {
                        // While held, pressed stays false until the delay countdown ends. On that
                        // frame it is true once, the delay state clears and the symbol hides.
                        if (m_delayPressStarted)
                        {
                            pressed = false;
                            if (!m_delayAnimation.IsActive())
                            {
                                pressed = true;
                                m_delayPressStarted = false;
                                currentSymbol.hideAction.Execute();
                            }
                        }
                    }

                }
                else // button is not pressed
                {
                    // Falling edge. Press plays the react-out. Hold stops the countdown and sets
                    // the recovery time from the held fraction, e.g. 0.4 for holdTime 1 and
                    // heldPercentage 0.4.
                    if (m_pressed)
                    {
                        m_pressed = pressed;
                        if (mode == Mode.Press)
                        {

                            m_pressReactOut.ExecuteMolon();
                        }
                        else if (mode == Mode.Hold)
                        {
                            if (!m_showAction.IsActive() && !m_disapear.IsActive())
                            {
                                m_hold.Stop();
                                m_holdRecoverNew.time = holdTime * heldPercentage;
                                m_revertHold.Execute();
                                m_colorReactOut.ExecuteMolon();
                            }
                        }
                    }

                    // Releasing does not cancel a delayed press. Its countdown keeps running, and
                    // pressed becomes true on the frame it finishes, even with the input up.
                    if (m_delayPressStarted && mode == Mode.Delayed)
                    {
                        pressed = false;
                        if (!m_delayAnimation.IsActive())
                        {
                            pressed = true;
                            m_delayPressStarted = false;
                        }
                    }
                    // Any release resets the hold progress, so the next press starts from zero.
                    heldTime = 0f;
                    heldPercentage = 0f;

                }
            }
            else
            {

                // Icon mode never reports a press.
                heldPercentage = 0f;
                heldTime = 0f;
                pressed = false;
                m_pressed = pressed;
            }

        }

        /// <summary>
        /// Stops the long-lived actions this icon built so none of them is left running over its
        /// destroyed objects.
        /// </summary>
        void OnDestroy()
        {
            m_showAction.Stop();
            m_disapear.Stop();
            m_pressReact.Stop();
            m_hold.Stop();
            m_revertHold.Stop();
            m_interpolateInSideTextColor.Stop();
            m_interpolateOutSideTextColor.Stop();
            m_pressReactIn.Stop();
            m_pressReactOut.Stop();
            m_pulseAction.Stop();
        }


        /// <summary>
        /// -1, the no-controller value, and duplicates are not stored.
        /// </summary>
        public void AddIgnoredController(int index)
        {
            if (!m_ignoredControllerIndexes.Contains(index) && index != -1)
            {
                m_ignoredControllerIndexes.Add(index);
            }
        }

        public void RemoveIgnoredController(int index)
        {
            m_ignoredControllerIndexes.Remove(index);
        }

        /// <summary>
        /// Applies the base colour everywhere it is used. Side text fades now run between a fully
        /// transparent and an opaque version of it, and the side text keeps its current alpha.
        /// Every symbol and both borders take the colour, and the symbol react-out returns to it.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);
            m_resetColor.color = color;
            Color textClearColor = new Color(color.r, color.g, color.b, 0f);
            m_interpolateInSideTextColor.Set(textClearColor, color);
            m_interpolateOutSideTextColor.Set(color, textClearColor);
            Color colorAlpha = new Color(color.r, color.g, color.b, m_sideText.color.a);
            m_sideText.color = colorAlpha;



            for (int i = 0; i < m_symbols.Count; ++i)
            {
                m_symbols[i].symbol.SetOpaqueColor(color);
            }


            borderSquare.color = color;
            m_borderPulse.color = color;

            m_reactOutSymbolColor.end = color;
        }


        /// <summary>
        /// Blends the chosen react colour toward it by reactColorAlpha: base white and react red
        /// with 0.9 give (1, 0.1, 0.1). The border react-in and react-out then run between base and
        /// that blend, and the symbol react-in targets the blend.
        /// </summary>
        protected virtual void UpdateColorReact(Color reactColor)
        {
            Color circleBaseColor = m_baseColor;

            reactColor = Color.Lerp(circleBaseColor, reactColor, reactColorAlpha);

            m_colorReactCircleInNew.Set(circleBaseColor, reactColor);
            m_colorReactCircleOutNew.Set(reactColor, circleBaseColor);
            m_reactInSymbolColor.end = reactColor;
        }

        /// <summary>
        /// Toggles renderers only; actions and input keep running while hidden.
        /// </summary>
        public void SetVisible(bool visible)
        {



            GetComponent<Renderer>().enabled = visible;
            borderSquare.GetComponent<Renderer>().enabled = visible;
            if (m_sideText != null)
            {
                m_sideText.GetComponent<Renderer>().enabled = visible;
            }
            if (currentSymbolIndex != -1)
            {
                m_symbols[currentSymbolIndex].symbol.activateRenderers = visible;
            }

            if (m_lemonObject != null)
            {
                m_lemonObject.ActivateRenderer(visible);
            }

        }
        /// <summary>
        /// Reads the border material's colour, which during a colour react is the mid-react value.
        /// </summary>
        public Color GetColor()
        {
            return borderSquare.GetComponent<Renderer>().material.color;
        }


        public override Action Show()
        {
            return m_showAction;
        }

        public override Action Hide()
        {
            return m_disapear;
        }

        /// <summary>
        /// The disappear list itself, without the active-or-showing condition that Hide applies.
        /// </summary>
        public Action HideCore()
        {
            return m_disapearList;
        }

        /// <summary>
        /// Mode 1 returns the immediate show that skips the reveal animation; any other value
        /// returns the normal show.
        /// </summary>
        public Action Show(int mode)
        {
            switch (mode)
            {
                case 1:
                    return m_immediateShow;
                default:
                    return m_showAction;
            }
        }

        /// <summary>
        /// The looping pulse action; once executed it repeats, and show and hide switch its
        /// looping.
        /// </summary>
        public ActionList GetPulseHintAction()
        {
            return m_pulseAction;
        }

        /// <summary>
        /// Runs at the start of each show: restores full alpha to the button and current symbol,
        /// and clears the side text so its fade-in starts from transparent.
        /// </summary>
        void Reset()
        {
            color = new Color(color.r, color.g, color.b, 1f);
            currentSymbol.symbol.SetOpaqueColor(color);
            m_sideText.color = new Color(color.r, color.g, color.b, 0f);
        }

        /// <summary>
        /// OnStartShow and OnFinishShow bracket the show list and toggle m_showStarted.
        /// </summary>
        private void OnStartShow()
        {
            m_showStarted = true;
        }
        public void OnFinishShow()
        {
            m_showStarted = false;
        }

        /// <summary>
        /// An extra show action joins the reveal with the same 0.3 s delay as the symbol; an extra
        /// hide joins the disappear list.
        /// </summary>
        protected void SetShowHideActions(Action show, Action hide)
        {
            m_showButton.Add(new DelayedAction(show, 0.3f));
            m_disapearList.Add(hide);
        }

        /// <summary>
        /// Adds the press and release actions to both the Hold and the Press react graphs, so they
        /// play in either mode.
        /// </summary>
        protected void AddPressReacionAction(Action press, Action release)
        {
            m_hold.Add(press);
            m_revertHold.Add(release);

            m_pressReactIn.Add(press);
            m_pressReactOut.Add(release);
        }

        /// <summary>
        /// Cancels a press from outside without firing it. Press plays the react-out. Hold reverses
        /// the countdown and stops the hold sound. A delayed press stops its countdown, restores
        /// the border to space 0 over holdTime, plays the cancel sound and clears the controller.
        /// pressed stays false until the next LateUpdate.
        /// </summary>
        public void AbortPress()
        {
            pressed = false;
            if (m_pressed)
            {
                m_pressed = pressed;
                if (mode == Mode.Press)
                {

                    m_pressReactOut.ExecuteMolon();
                }
                else if (mode == Mode.Hold)
                {
                    if (!m_showAction.IsActive() && !m_disapear.IsActive())
                    {
                        m_hold.Stop();
                        // Unlike a normal release, the recovery time is the whole holdTime rather
                        // than the held fraction.
                        m_holdRecoverNew.time = holdTime;
                        m_revertHold.Execute();
                        m_colorReactOut.ExecuteMolon();

                        if (m_holdSource != null && m_holdSource.isPlaying)
                        {
                            m_holdSource.Stop();
                        }
                        m_holdSource = null;


                    }
                }
            }

            if (m_delayPressStarted && mode == Mode.Delayed)
            {
                pressed = false;
                m_delayPressStarted = false;
                pressedByController = -1;
                m_delayAnimation.Stop();
                m_delayedRestoreNew.Set(borderSquare.space, 0, holdTime, Ease.OutSin);
                m_delayRevertAnimation.Execute();
                m_colorReactOut.ExecuteMolon();
                SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.CancelButton);

                if (m_holdSource != null && m_holdSource.isPlaying)
                {
                    m_holdSource.Stop();
                }
                m_holdSource = null;
            }
            heldTime = 0f;
            heldPercentage = 0f;
        }

        /// <summary>
        /// Chooses the react colour and sets up the react actions. The base colour is captured only
        /// when no colour react is running, so a press during a react does not take the mid-react
        /// colour as its base. Without useReactColor, the react colour is the border's current
        /// material colour. With it, a known MenuInput controller picks reactColors at min(index,
        /// 4), e.g. controller 6 uses entry 4; anything else uses defaultColorReactIndex.
        /// </summary>
        void PrepareColorReact()
        {
            Color circleColorReact = borderSquare.GetComponent<Renderer>().material.color;
            if (!m_colorReactIn.IsActive() && !m_colorReactOut.IsActive())
            {
                m_baseColor = color;
            }

            if (useReactColor)
            {

                int reactColorPressedIndex = Mathf.Min(pressedByController, ButtonIcon.numReactColors - 1);
                if (m_rewiredPlayer == null && pressedByController != -1)
                {
                    circleColorReact = reactColors[reactColorPressedIndex];
                }
                else
                {
                    circleColorReact = reactColors[defaultColorReactIndex];
                }
            }
            UpdateColorReact(circleColorReact);
        }

        // for menu
        public static ButtonIcon Get(GamePad.XboxButton button, string inputAction)
        {
            // The key letter defaults to "*", which AddKeySymbol adds as a text symbol.
            Player rewiredPlayer = null;
            return Get(button, "*", inputAction, rewiredPlayer);
        }

        public static ButtonIcon Get(GamePad.XboxButton button, string keyLetter, string inputAction)
        {
            return Get(button, keyLetter, inputAction, null);
        }

        public static ButtonIcon Get(GamePad.XboxButton button, string inputAction, Player rewiredPlayer)
        {
            return Get(button, "*", inputAction, rewiredPlayer);
        }

        /// <summary>
        /// Adds the symbol for an XboxButton. Face buttons are round text symbols raised 0.06. LB,
        /// Start and Back build the symbol unadded, reshape it into a wider rounded rectangle and
        /// set its scale, then add it. Buttons not listed add nothing and return null.
        /// </summary>
        public Symbol AddSymbol(GamePad.XboxButton button)
        {
            Symbol symbol = null;
            switch (button)
            {
                case (GamePad.XboxButton.A):
                    symbol = AddTextSymbol("A");
                    symbol.symbolOffset = Vector3.up * 0.06f;
                    break;
                case (GamePad.XboxButton.B):
                    symbol = AddTextSymbol("B");
                    symbol.symbolOffset = Vector3.up * 0.06f;
                    break;
                case (GamePad.XboxButton.X):
                    symbol = AddTextSymbol("X");
                    symbol.symbolOffset = Vector3.up * 0.06f;
                    break;
                case (GamePad.XboxButton.Y):
                    symbol = AddTextSymbol("Y");
                    symbol.symbolOffset = Vector3.up * 0.06f;
                    break;
                case (GamePad.XboxButton.LB):
                    symbol = CreateTextSymbol("LB");
                    symbol.symbolOffset = new Vector3(0.5f, 0.06f, 0);
                    symbol.outCornersRadius = 0.3f;
                    symbol.inCornersRadius = 0.3f;
                    symbol.width = 3f;
                    symbol.height = 1.8f;
                    symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                    symbol.symbolScale = Vector3.one * 0.06f;
                    AddSymbol(symbol);
                    break;
                case (GamePad.XboxButton.Start):
                    Texture2D triangle = Resources.Load("triangleBorder", typeof(Texture2D)) as Texture2D;
                    symbol = CreateTextureSymbol(triangle);
                    symbol.width = 2.38f;
                    symbol.height = 1.7f;
                    symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                    symbol.outCornersRadius = 0.85f;
                    symbol.inCornersRadius = 0.85f;
                    symbol.symbolOffset = new Vector3(0.17f, 0f, 0);
                    symbol.symbolScale = Vector3.one * 0.9f;
                    AddSymbol(symbol);
                    break;
                case (GamePad.XboxButton.Back):
                    Texture2D triangle2 = Resources.Load("triangleBorder", typeof(Texture2D)) as Texture2D;
                    symbol = CreateTextureSymbol(triangle2);
                    symbol.width = 2.38f;
                    symbol.height = 1.7f;
                    symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                    symbol.outCornersRadius = 0.85f;
                    symbol.inCornersRadius = 0.85f;
                    symbol.symbolOffset = new Vector3(0.17f, 0, 0);
                    symbol.symbolScale = Vector3.one * 0.9f;
                    AddSymbol(symbol);
                    // Back reuses the Start triangle turned 180° about z, with its offset mirrored
                    // to -0.17.
                    symbol.symbol.transform.rotation = Quaternion.Euler(Vector3.forward * 180);
                    symbol.symbolOffset = new Vector3(-0.17f, 0, 0);
                    break;
            }


            return symbol;
        }

        /// <summary>
        /// PS4 counterpart. The cross is a custom object; circle, square, triangle and Share are
        /// round texture symbols. Options matches the Xbox Start shape, and L1 has larger lower
        /// corners (outer 1.0, inner 0.9) than upper ones (0.3). Unlisted buttons return null.
        /// </summary>
        public Symbol AddSymbol(GamePad.PS4Button button)
        {
            Symbol symbol = null;
            switch (button)
            {
                case (GamePad.PS4Button.X):
                    ButtonCrossSymbol cross = ButtonCrossSymbol.GenerateGameObject();
                    cross.transform.localScale = new Vector3(1.12f, 1.12f, 1.12f);
                    cross.Init();
                    symbol = AddObjectSymbol(cross);
                    break;
                case (GamePad.PS4Button.Circle):
                    Texture2D circle = Resources.Load("buttonCircle", typeof(Texture2D)) as Texture2D;
                    symbol = AddTextureSymbol(circle);
                    break;
                case (GamePad.PS4Button.Square):
                    Texture2D square = Resources.Load("buttonSquare", typeof(Texture2D)) as Texture2D;
                    symbol = AddTextureSymbol(square);
                    break;
                case (GamePad.PS4Button.Triangle):
                    Texture2D triangle = Resources.Load("buttonTriangle", typeof(Texture2D)) as Texture2D;
                    symbol = AddTextureSymbol(triangle);
                    break;
                case (GamePad.PS4Button.Options):
                    Texture2D triangle2 = Resources.Load("triangleBorder", typeof(Texture2D)) as Texture2D;
                    symbol = CreateTextureSymbol(triangle2);
                    symbol.width = 2.38f;
                    symbol.height = 1.7f;
                    symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                    symbol.outCornersRadius = 0.85f;
                    symbol.inCornersRadius = 0.85f;
                    symbol.symbolOffset = new Vector3(0.17f, 0f, 0);
                    symbol.symbolScale = Vector3.one * 0.9f;
                    AddSymbol(symbol);
                    break;
                case (GamePad.PS4Button.Share):
                    Texture2D triangleShare = Resources.Load("triangleBorder", typeof(Texture2D)) as Texture2D;
                    symbol = AddTextureSymbol(triangleShare);
                    break;
                case (GamePad.PS4Button.L1):
                    symbol = CreateTextSymbol("L1");
                    symbol.symbolOffset = new Vector3(0f, 0.1f, 0f);
                    symbol.outCornersRadius = 0.3f;
                    symbol.inCornersRadius = 0.3f;
                    symbol.outDownLeftCornerRadius = 1.0f;
                    symbol.inDownLeftCornerRadius = 0.9f;
                    symbol.outDownRightCornerRadius = 1.0f;
                    symbol.inDownRightCornerRadius = 0.9f;
                    symbol.width = 3f;
                    symbol.height = 1.6f;
                    symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                    symbol.symbolScale = Vector3.one * 0.06f;
                    AddSymbol(symbol);
                    break;
            }

            return symbol;
        }

        /// <summary>
        /// Keyboard counterpart. A to Z, matched by enum range, show their own name as text. Space
        /// and Return use custom key objects; Escape and either Control key use text labels. Other
        /// key codes add nothing and return null.
        /// </summary>
        public Symbol AddSymbol(KeyCode keyCode)
        {
            Symbol symbol = null;
            // letters
            if ((int)keyCode >= (int)KeyCode.A && (int)keyCode <= (int)KeyCode.Z)
            {
                symbol = CreateTextSymbol(keyCode.ToString());
                symbol.outCornersRadius = 0.3f;
                symbol.inCornersRadius = 0.3f;
                symbol.width = 1.8f;
                symbol.height = 1.8f;
                symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                symbol.symbolScale = Vector3.one * 0.08f;
                AddSymbol(symbol);
            }
            // space
            else if (keyCode == KeyCode.Space)
            {
                SpaceKeySymbol space = SpaceKeySymbol.GenerateGameObject();
                space.Init();
                symbol = new Symbol(space);
                symbol.outCornersRadius = 0.3f;
                symbol.inCornersRadius = 0.3f;
                symbol.width = 1.8f;
                symbol.height = 1.8f;
                symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                symbol.symbolScale = Vector3.one * 0.2f;
                symbol.symbolOffset = Vector3.down * 0.53f;
                AddSymbol(symbol);
            }
            else if (keyCode == KeyCode.Escape)
            {

                symbol = CreateTextSymbol("Esc");
                symbol.outCornersRadius = 0.3f;
                symbol.inCornersRadius = 0.3f;
                symbol.width = 1.8f;
                symbol.height = 1.8f;
                symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                symbol.symbolScale = Vector3.one * 0.35f;

                AddSymbol(symbol);
            }
            else if (keyCode == KeyCode.Return)
            {
                EnterKeySymbol space = EnterKeySymbol.GenerateGameObject();
                space.Init();
                symbol = new Symbol(space);
                symbol.outCornersRadius = 0.3f;
                symbol.inCornersRadius = 0.3f;
                symbol.width = 1.8f;
                symbol.height = 1.8f;
                symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                symbol.symbolScale = Vector3.one * 0.25f;
                AddSymbol(symbol);
            }
            else if ((int)keyCode == (int)KeyCode.LeftControl || (int)keyCode == (int)KeyCode.RightControl)
            {


                symbol = CreateTextSymbol("Ctrl");
                symbol.outCornersRadius = 0.3f;
                symbol.inCornersRadius = 0.3f;
                symbol.width = 2.38f;
                symbol.height = 1.7f;
                symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
                symbol.symbolScale = Vector3.one * 0.06f;

                AddSymbol(symbol);
            }

            return symbol;
        }

        /// <summary>
        /// "__" selects the space key. Any other string is added first as a round text symbol, then
        /// reshaped to a 1.8 square with 0.3 radii. The ApplyBorderSettings call reshapes the
        /// border only if this symbol is the current one.
        /// </summary>
        public Symbol AddKeySymbol(string keyLetter)
        {
            if (keyLetter.Equals("__"))
                return AddSymbol(KeyCode.Space);

            Symbol symbol = AddTextSymbol(keyLetter);

            symbol.outCornersRadius = 0.3f;
            symbol.inCornersRadius = 0.3f;
            symbol.width = 1.8f;
            symbol.height = 1.8f;
            symbol.borderThickness = 0.12f * Symbol.borderThicknessFactor;
            ApplyBorderSettings();

            // "Esc" and "+" get their own text scales; other strings use 0.08.
            if (keyLetter == "Esc")
            {
                symbol.symbolScale = Vector3.one * 0.05f;
            }
            else if (keyLetter == "+")
            {
                symbol.symbolScale = Vector3.one * 0.11f;
            }
            else
            {
                symbol.symbolScale = Vector3.one * 0.08f;
            }

            return symbol;
        }

        /// <summary>
        /// Builds a complete prompt from up to three symbols added in order: the XboxButton, its
        /// PS4Button from GamePad.GetPS4Button, and the key letter. The first symbol added becomes
        /// current, so an XboxButton with no symbol leaves the PS4 symbol at index 0. The object is
        /// scaled to 0.04.
        /// </summary>
        public static ButtonIcon Get(GamePad.XboxButton button, string keyLetter, string inputAction, Player rewiredPlayer)
        {
            ButtonIcon buttonIcon = null;
            buttonIcon = ButtonIcon.GenerateGameObject(inputAction, rewiredPlayer);
            buttonIcon.AddSymbol(button);
            buttonIcon.AddSymbol(GamePad.GetPS4Button(button));
            buttonIcon.AddKeySymbol(keyLetter);
            buttonIcon.transform.localScale = Vector3.one * 0.04f;

            return buttonIcon;
        }

        #region USEFUL METHODS

        /// <summary>
        /// Fade actions of the current symbol; subclasses can override them for other content.
        /// </summary>
        public virtual Action GetContentFadeIn()
        {
            return m_symbols[currentSymbolIndex].showAction;
        }

        public virtual Action GetContentFadeOut()
        {
            return m_symbols[currentSymbolIndex].hideAction;
        }
        #endregion

        /// <summary>
        /// Condition: the button is active or its show list is running. The base ConditionalAction
        /// chooses between the two actions passed to the constructor.
        /// </summary>
        protected class ButtonActiveOrShowingConditionAction : ConditionalAction
        {
            ButtonIcon m_buttonIcon;
            public ButtonActiveOrShowingConditionAction(ButtonIcon buttonIcon, Action actionA, Action actionB)
                : base(actionA, actionB)
            {
                m_buttonIcon = buttonIcon;
            }

            protected override bool ConditionCheck()
            {
                return m_buttonIcon.lemonActive || m_buttonIcon.m_showList.IsActive();
            }
        }

        /// <summary>
        /// Action form of SetSideText, so a caption change can be queued in an action list. It
        /// applies the text when stepped and leaves the status to the base Step.
        /// </summary>
        public class SetIconSideTextAction : Action
        {
            ButtonIcon m_buttonIcon;
            string m_text;
            Horizontal m_side;

            public SetIconSideTextAction(ButtonIcon buttonIcon, string sideText, Horizontal side)
            {
                m_buttonIcon = buttonIcon;
                m_text = sideText;
                m_side = side;
            }

            protected override ActionStatus Step()
            {
                m_buttonIcon.SetSideText(m_text, m_side);
                return base.Step();
            }
        }


    }
}
