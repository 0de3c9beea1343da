/*
 * Builds a fixed, ordered list of colour palettes at startup, picks the active one from saved
 * preferences, and gives the rest of the game its colours and roundness values through a single
 * static instance. Awake registers the instance and fills the list through LoadPalettes and
 * AddPalette. It then selects a palette with LoadPalette, which saves the choice, notifies the
 * outgoing and incoming palettes and fires onPaletteChange. Background shader globals are pushed
 * from the selected palette, and input icon sets are chosen by runtime platform. Update pushes
 * corner radii to players, platforms and registered quads whenever the global roundness changes.
 * Nested interpolation actions take their target colour from the current palette when they start,
 * and one of them keeps blending toward it while a palette transition runs.
 */
using System.Collections.Generic;
using lemon;
using lemon.flat;
using UnityEngine;

namespace flatHeroes
{
    /// <summary>
    /// Manages styling aspects of the games, such as palettes, roundness of graphics etc.
    /// </summary>
    public class StyleManager : MonoBehaviour
    {
        /// <summary>
        /// Multiplier applied to the colours of several palettes, either inline or through
        /// ApplyLightCorrection. For example, a channel of 1.0 becomes about 0.901. Unity's
        /// Color-by-float multiply also scales alpha, which AddPalette later sets back to 1.
        /// </summary>
        private const float lightCorrection = 0.90118575f;
        /// @brief Dispatches when the palette or platforms' roundness changes.
        public static lemon.Event onPaletteChange = new lemon.Event();

        public float radiusWeno = 0f;
        public static bool useComicSansWithoutControl = false;

        /// @brief Controls the updating of values when roundness changes.
        public bool updateRoundnessStyle = true;
        /// @brief Lock the color palette of the game.
        public bool lockPalette = false;
        /// @brief Players roundness amount.
        [Range(0f, 0.5f)]
        public float playerRoundness = 0.05f;
        /// @brief POW platforms roundness amount.
        public float m_powRoundness = 0.18f;
        /// @brief Platforms roundness amount.
        private float m_platformRoundness = 0.03f;
        /// @brief Scenario platform roundness amount.
        public float m_scenarioRoundness = 0.5f;
        /// @brief Score bars roundness amount.
        private float m_scoreBarsRoundness = 0.008f;
        /// @brief Ticks roundness amount.
        public float tickRoundness = 0.05f;
        /// @brief Player swapper roundness amount.
        public float swapperRoundness = 0.05f;
        /// <summary>
        /// Global roundness of all platforms and entities.
        /// </summary>
        private float m_globalRoundness = 1.0f;
        /// <summary>
        /// Set in Awake and returned by Get. Every static property below dereferences it, so they
        /// fail with a null reference until some StyleManager has run Awake. If several instances
        /// exist, the last one to wake wins.
        /// </summary>
        private static StyleManager ms_styleManager;

        /// <summary>
        /// Returned unchanged by GetBackgroundInfoAlpha. Nothing in this class changes it after
        /// construction.
        /// </summary>
        private float m_backgroundInfoAlpha = 0.7f;

        /// <summary>
        /// Order matters: a palette's position in this list is the integer stored under the
        /// "palette" preference, the value cast to PaletteName, and the number compared against the
        /// default of 16. Inserting or reordering palettes in LoadPalettes shifts every later
        /// index, so saved preferences would then point at a different palette.
        /// </summary>
        private List<Palette> m_palettesList;
        /// <summary>
        /// Starts at 0 but is set to -1 in Awake before the first LoadPalette. That makes the first
        /// load pass the equality early-return and leaves the previous index at -1.
        /// </summary>
        private int m_currentPaletteIndex = 0;
        public Palette m_savedPalette;
        /// <summary>
        /// Always the same object as m_palettesList[m_currentPaletteIndex]. LoadPalette assigns
        /// both together.
        /// </summary>
        public Palette m_currentPalette;
        /// <summary>
        /// Holds -1 after the first load in Awake. From the second LoadPalette on, it holds the
        /// index of the palette that was just replaced.
        /// </summary>
        public int m_previousPaletteIndex = 0;

        /// <summary>
        /// The quads in these lists are not created here; they must be filled from outside. Update
        /// walks the player, pow and scenario lists whenever global roundness changes.
        /// </summary>
        public List<QuadRoundedCornersContour> playerQuadrilaterals;
        public List<QuadRoundedCornersContour> powQuadrilaterals;
        public List<QuadRoundedCornersContour> scenarioQuadrilaterals;
        public List<QuadRoundedCornersContour> scoreBarsQuadrilaterals;
        public List<QuadRoundedCornersContour> scoreTickQuadrilaterals;
        public List<QuadRoundedCornersContour> swapperQuadrilaterals;

        private FlatHeroesTitle.Style m_titleStyle;
        /// <summary>
        /// The global roundness value that Update last applied. Update compares against it to
        /// detect a change and only updates it once the radii have actually been pushed.
        /// </summary>
        private float m_prevGlobalRoundness;

        /// <summary>
        /// Returns the instance's own list object, not a copy. Adding to or reordering it through
        /// this property changes the indices used everywhere else in the class.
        /// </summary>
        public static List<Palette> palettesList { get { return Get().m_palettesList; } }

        public static int currentPaletteIndex
        {
            get { return Get().m_currentPaletteIndex; }
            // Assigning goes through LoadPalette rather than writing the field. Setting an index
            // therefore also saves the preference, calls OnFinishUse and OnUse, and fires
            // onPaletteChange. Assigning the current index does nothing.
            set { Get().LoadPalette(value); }
        }

        /// <summary>
        /// Reads the list by index instead of m_currentPalette. The two agree because LoadPalette
        /// sets both. Before the first LoadPalette the index is -1 (or 0 if Awake has not run), so
        /// this must not be read until Awake has selected a palette.
        /// </summary>
        public static Palette currentPalette { get { return Get().m_palettesList[Get().m_currentPaletteIndex]; } }
        /// <summary>
        /// Right after Awake the previous index is -1, and List indexing with -1 throws
        /// ArgumentOutOfRangeException. This is only readable after at least a second palette load.
        /// </summary>
        public static Palette previousPalette { get { return Get().m_palettesList[Get().m_previousPaletteIndex]; } }
        /// <summary>
        /// Each per-element roundness is scaled by the global roundness. For example, pow 0.18 with
        /// global 1.0 gives 0.18, and with global 0.5 gives 0.09.
        /// </summary>
        public static float powRoundness { get { return Get().m_powRoundness * globalRoundness; } }
        public static float platformRoundness { get { return Get().m_platformRoundness * globalRoundness; } }
        public static float scenarioRoundness { get { return Get().m_scenarioRoundness  * globalRoundness; } }
        public static float scoreBarsRoundness { get { return Get().m_scoreBarsRoundness  * globalRoundness; } }
        /// <summary>
        /// Writing here does not update meshes directly. Update notices the difference from
        /// m_prevGlobalRoundness on a later frame and pushes the new radii then.
        /// </summary>
        public static float globalRoundness { get { return Get().m_globalRoundness; } set { Get().m_globalRoundness = value; } }

        public static FlatHeroesTitle.Style titleStyle { get { return Get().m_titleStyle; } set { Get().m_titleStyle = value; } }

        /// <summary>
        /// These shader property IDs are filled in by SetShadersProperties during Awake. Until then
        /// they hold 0.
        /// </summary>
        public int backgroundVignetteWeightPropertyId { get; private set; }
        public int backgroundVignetteIntensityPropertyId { get; private set; }
        public int backgroundColorTopLeftPropertyId { get; private set; }
        public int backgroundColorTopRightPropertyId { get; private set; }
        public int backgroundColorDownLeftPropertyId { get; private set; }
        public int backgroundColorDownRightPropertyId { get; private set; }
        #region Public methods

        /// <summary>
        /// Returns null until an instance's Awake has run. Every static accessor in the class
        /// routes through this.
        /// </summary>
        public static StyleManager Get()
        {
            return ms_styleManager;
        }
        #endregion

        #region Unity Callbacks
        /// <summary>
        /// Awake this instance.
        /// </summary>
        void Awake ()
        {
            // The instance is registered before the palettes are built. Anything called from here
            // on that goes through Get, including the static currentPalette used in
            // SetShadersProperties, therefore resolves to this instance.
            ms_styleManager = this;
            m_palettesList = new List<Palette>();

            // Builds the 21 palettes at indices 0 to 20. With that list, the default index 16 is
            // the palette named "minimal" (p30).
            LoadPalettes();

            int defaultPalette = 16;
            // The saved index is clamped only from above. With 21 palettes, a stored 25 becomes
            // 20, and a missing preference yields 16.
            int initialPalette = Mathf.Min(PlayerPrefs.GetInt("palette", defaultPalette), m_palettesList.Count - 1);

            // The survival-demo distribution ignores the saved preference and always starts on
            // index 16. LoadPalettes checks the same distribution to reorder player colours in two
            // palettes.
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
            initialPalette = defaultPalette;
            }

            // Setting -1 means LoadPalette cannot return early on its equality check. It also
            // makes the previous index -1, so no palette gets OnFinishUse on this first load.
            m_currentPaletteIndex = -1;
            m_savedPalette = new Palette("reference");
            // Seeds the roundness tracker with the pow roundness (0.18). The global roundness
            // starts at 1.0, so the two differ, and the first Update that finds a scenario area
            // pushes all the radii.
            m_prevGlobalRoundness = m_powRoundness;
            // Selecting the initial palette saves it to PlayerPrefs when it allows that and fires
            // onPaletteChange once.
            LoadPalette(initialPalette);

            // This has to follow LoadPalette: it reads currentPalette, which indexes the list with
            // m_currentPaletteIndex, and that index is -1 before the load.
            SetShadersProperties();

            InterfaceManager interfaceManager = new InterfaceManager();
            interfaceManager.Init();
            interfaceManager.AddIconSet(InterfaceManager.IconSet.XboxController);
            interfaceManager.AddIconSet(InterfaceManager.IconSet.PlayStationController);
            interfaceManager.AddIconSet(InterfaceManager.IconSet.KeyboardAndMouse);

            // Picks one active icon set from the three added above. Two console-family runtimes
            // share one controller set, and Android, the other console runtime and any unlisted
            // platform use the other controller set. Desktop players and editors defer to
            // SetIconSetDetermined.
            switch (Application.platform)
            {
                case RuntimePlatform.PSP2:
                case RuntimePlatform.PS4:
                    interfaceManager.SetIconSet(InterfaceManager.IconSet.PlayStationController);
                    break;
                case RuntimePlatform.XboxOne:
                    interfaceManager.SetIconSet(InterfaceManager.IconSet.XboxController);
                    break;
                case RuntimePlatform.Android:
                    interfaceManager.SetIconSet(InterfaceManager.IconSet.XboxController);
                    break;
                // Only these desktop players and editors skip a fixed icon set.
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.LinuxPlayer:
                    interfaceManager.SetIconSetDetermined();
                    break;
                default:
                    interfaceManager.SetIconSet(InterfaceManager.IconSet.XboxController);
                    break;
            }

            // These are created last, after the palette list, the selected palette and the shader
            // globals are in place.
            ChangeColorPaletteAction.Create();
            PaletteChangeHint.Create();
            ChangePaletteHelper.Create();
        }
        /// <summary>
        /// Caches the integer IDs for the background shader properties and pushes the current
        /// palette's four corner colours and vignette weight as global shader values.
        /// Shader.SetGlobal values apply to every material whose shader declares those property
        /// names.
        /// </summary>
        private void SetShadersProperties()
        {
            backgroundColorTopLeftPropertyId = Shader.PropertyToID("_ColorTopLeft");
            backgroundColorTopRightPropertyId = Shader.PropertyToID("_ColorTopRight");
            backgroundColorDownLeftPropertyId = Shader.PropertyToID("_ColorDownLeft");
            backgroundColorDownRightPropertyId = Shader.PropertyToID("_ColorDownRight");
            backgroundVignetteWeightPropertyId = Shader.PropertyToID("_VignetteWeight");
            backgroundVignetteIntensityPropertyId = Shader.PropertyToID("_VignetteIntensity");

            Shader.SetGlobalColor(backgroundColorTopLeftPropertyId, currentPalette.backgroundTopLeft);
            Shader.SetGlobalColor(backgroundColorTopRightPropertyId, currentPalette.backgroundTopRight);
            Shader.SetGlobalColor(backgroundColorDownLeftPropertyId, currentPalette.backgroundDownLeft);
            Shader.SetGlobalColor(backgroundColorDownRightPropertyId, currentPalette.backgroundDownRight);
            Shader.SetGlobalFloat(backgroundVignetteWeightPropertyId, currentPalette.vignetteWeight);
            // Vignette intensity is a fixed 0.5 whatever the palette; only the weight comes from
            // the palette.
            Shader.SetGlobalFloat(backgroundVignetteIntensityPropertyId, 0.5f);
        }

        /// <summary>
        /// Scales the eight main colours of a palette in place. It leaves the four background
        /// corner colours and the vignette untouched. It must run before AddPalette, because the
        /// multiply also lowers alpha (for example 1.0 to about 0.901) and AddPalette is what sets
        /// alpha back to 1.
        /// </summary>
        private void ApplyLightCorrection(Palette palette, float lightCorrection)
        {
            palette.player1 = palette.player1 *lightCorrection;
            palette.player2 = palette.player2 *lightCorrection;
            palette.player3 = palette.player3 *lightCorrection;
            palette.player4 = palette.player4 *lightCorrection;
            palette.background = palette.background * lightCorrection;
            palette.special = palette.special *lightCorrection;
            palette.attack = palette.attack * lightCorrection;
            palette.enemy = palette.enemy * lightCorrection;
        }

        #endregion

        #region Palette Methods
        /// <summary>
        /// Appends the selectable palettes through AddPalette, in a fixed order that defines each
        /// palette's index. Only the local variable names are shown; the list index is the count of
        /// palettes added before each one. p0 is index 0, p30 is 16 and p61 is 20. Corner colours
        /// that are not set here keep whatever the Palette constructor gives them.
        /// </summary>
        public void LoadPalettes()
        {
            // Most palettes set the four background corners to one colour, which makes the shader
            // background uniform. The only ones that differ are p19, with four distinct corners,
            // and the90s, with a top-to-bottom blend.
            Palette p0 = new Palette("prototype5");
            p0.players[0] = new Color32(230, 218, 218, 255);
            p0.players[1] = new Color32(75, 189, 132, 255);
            p0.players[2] = new Color32(189, 75, 75, 255);
            p0.players[3] = new Color32(63, 65, 66, 255);

            p0.special = new Color32(255, 216, 0, 255);
            p0.attack = new Color32(255, 0, 0, 255);
            p0.enemy = new Color32(255, 90, 62, 255);
            p0.background = new Color32(26, 22, 22, 255);

            p0.backgroundTopLeft = Color.black;
            p0.backgroundTopRight = p0.backgroundTopLeft;
            p0.backgroundDownLeft = p0.backgroundTopLeft;
            p0.backgroundDownRight = p0.backgroundTopLeft;
            p0.vignetteWeight = 0.5f;
            AddPalette(p0);

            Palette p1 = new Palette("80s");
            p1.players[0] = new Color(0.007843138f, 0.6509804f, 0.3058824f, 1);
            p1.players[1] = new Color(0, 0.6745098f, 0.9333334f, 1);
            p1.players[2] = new Color(0.9058824f, 0, 0.5568628f, 1);
            p1.players[3] = new Color(0.9647059f, 0.5647059f, 0.1215686f, 1);
            p1.special = new Color(0.9921569f, 0.9490196f, 0, 1);
            p1.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            p1.enemy = new Color32(255, 90, 62, 255);
            p1.background = new Color(0.2705882f, 0.2666667f, 0.2666667f, 1);

            p1.backgroundTopLeft = new Color(0, 0.2078431f, 0.2784314f, 1);
            p1.backgroundTopRight = p1.backgroundTopLeft;
            p1.backgroundDownLeft = p1.backgroundTopLeft;
            p1.backgroundDownRight = p1.backgroundTopLeft;
            p1.vignetteWeight = 0.02f;
            AddPalette(p1);

            Palette p2 = new Palette("neon punk");
            p2.players[0] = new Color32(200, 255, 0, 255);
            p2.players[1] = new Color32(250, 2, 60, 255);
            p2.players[2] = new Color32(75, 0, 15, 255);
            p2.players[3] = new Color32(4, 0, 4, 255);

            p2.background = new Color32(65, 61, 61, 255);
            p2.special = new Color32(250, 250, 250, 255);
            p2.attack = new Color32(255, 43, 0, 255);
            p2.enemy = new Color32(255, 90, 62, 255);
            p2.backgroundTopLeft = Color.black;
            p2.backgroundTopRight = p2.backgroundTopLeft;
            p2.backgroundDownLeft = p2.backgroundTopLeft;
            p2.backgroundDownRight = p2.backgroundTopLeft;
            AddPalette(p2);

            Palette p3 = new Palette("fast flow");

            p3.players[0] = new Color32(27, 13, 17, 255);
            p3.players[1] = new Color32(39, 152, 158, 255);
            p3.players[2] = new Color32(232, 227, 8, 255);
            p3.players[3] = new Color32(249, 61, 111, 255);
            // In the survival-demo distribution, two swaps reorder player colours. Starting from
            // [A,B,C,D], swapping 0 and 1 gives [B,A,C,D], then swapping 0 and 2 gives [C,A,B,D].
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                Color temp = p3.players[0];
                p3.players[0] = p3.players[1];
                p3.players[1] = temp;

                temp = p3.players[0];
                p3.players[0] = p3.players[2];
                p3.players[2] = temp;
            }
            p3.special = new Color32(237, 237, 230, 255);
            p3.attack = (Color)ColorUtils.FromHex(0xF46036);
            p3.enemy = (Color)ColorUtils.FromHex(0x294045);
            p3.background = new Color32(156, 119, 106, 255);

            p3.backgroundTopLeft = Color.black;
            p3.backgroundTopRight = p3.backgroundTopLeft;
            p3.backgroundDownLeft = p3.backgroundTopLeft;
            p3.backgroundDownRight = p3.backgroundTopLeft;
            AddPalette(p3);

            Palette p5 = new Palette("yumi");

            // The channels are written as byte value over 255 and then scaled by lightCorrection.
            // For example, 203/255 ≈ 0.796, which times 0.901 gives about 0.717.
            p5.players[0] = new Color(203f / 255f, 54f / 255f, 88f / 255f, 1) * lightCorrection;
            p5.players[1] = new Color(196f / 255f, 194f / 255f, 146f / 255f, 1) * lightCorrection;
            p5.players[2] = new Color(61f / 255f, 55f / 255f, 62f / 255f, 1) * lightCorrection;
            p5.players[3] = new Color(228f / 255f, 130f / 255f, 84f / 255f, 1) * lightCorrection;
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
            Color temp = p5.players[0];
            p5.players[0] = p5.players[3];
            p5.players[3] = temp;
            }
            p5.special = new Color(1, 1, 1, 1) * lightCorrection;
            p5.attack = new Color(1, 0.9803922f, 0.2313726f, 1)*lightCorrection;
            p5.enemy = new Color(38f / 255f, 0f / 255f, 29f / 255f, 1) * lightCorrection;
            p5.background = new Color(77f / 255f, 145f / 255f, 150f / 255f, 1) * lightCorrection;
            // The corner colours are assigned without lightCorrection, so the shader background
            // keeps these exact byte values.
            p5.backgroundTopLeft = new Color32(246, 255, 255, 255);
            p5.backgroundTopRight = p5.backgroundTopLeft;
            p5.backgroundDownLeft = p5.backgroundTopLeft;
            p5.backgroundDownRight = p5.backgroundTopLeft;
            AddPalette(p5);

            Palette p6 = new Palette("emoKid");
            p6.player1 = new Color32(199, 244, 100, 255);
            p6.player2 = new Color32(255, 107, 107, 255);
            p6.player3 = new Color32(85, 98, 112, 255);
            p6.player4 = new Color32(78, 205, 196, 255);
            p6.special = new Color32(0, 0, 0, 255);
            p6.attack = new Color32(255, 0, 0, 255);
            p6.enemy = new Color32(255, 90, 62, 255);
            p6.background = new Color32(166, 167, 166, 255);

            p6.backgroundTopLeft = Color.black;
            p6.backgroundTopRight = p6.backgroundTopLeft;
            p6.backgroundDownLeft = p6.backgroundTopLeft;
            p6.backgroundDownRight = p6.backgroundTopLeft;
            AddPalette(p6);

            Palette p12 = new Palette("play");
            p12.player1 = new Color(0f / 255f, 152f / 255f, 177f / 255f, 1) * lightCorrection;
            p12.player2 = new Color(239f / 255f, 143f / 255f, 174f / 255f, 1) * lightCorrection;
            p12.player3 = new Color(230f / 255f, 64f / 255f, 106f / 255f, 1) * lightCorrection;
            p12.player4 = new Color(94f / 255f, 140f / 255f, 191f/255f, 1) * lightCorrection;
            p12.background = new Color(78f / 255f, 76f / 255f, 77f / 255f, 1) * lightCorrection;
            p12.special = new Color(220f / 255f, 255f / 255f, 0f / 255f, 1f) * lightCorrection;
            p12.attack = new Color(1f, 0f/255f, 0f/255f, 1) * lightCorrection;
            p12.enemy = new Color(255f / 255f, 90f / 255f, 62f / 255f, 1) * lightCorrection;

            p12.backgroundTopLeft = Color.black;
            p12.backgroundTopRight = p12.backgroundTopLeft;
            p12.backgroundDownLeft = p12.backgroundTopLeft;
            p12.backgroundDownRight = p12.backgroundTopLeft;
            AddPalette(p12);

            Palette p16 = new Palette("neat");
            p16.players[0] = new Color(92f / 255f, 194f / 255f, 144f / 255f, 1) * lightCorrection;
            p16.players[1] = new Color(244f / 255f, 186f / 255f, 85f / 255f, 1) * lightCorrection;
            p16.players[2] = new Color(239f / 255f, 110f / 255f, 82f / 255f, 1) * lightCorrection;
            p16.players[3] = new Color(64f / 255f, 133f / 255f, 197f / 255f, 1) * lightCorrection;
            p16.special = new Color(243f / 255f, 250f / 255f, 1f, 1) * lightCorrection;
            p16.attack = new Color(0.8f, 0.2f, 0.2470588f, 1) * lightCorrection;
            p16.enemy = new Color32(57, 164, 208, 255);
            p16.background = new Color(52f / 255f, 51f / 255f, 76f / 255f, 1) * lightCorrection;

            p16.backgroundTopLeft = new Color32(23, 22, 28, 255);
            p16.backgroundTopRight = p16.backgroundTopLeft;
            p16.backgroundDownLeft = p16.backgroundTopLeft;
            p16.backgroundDownRight = p16.backgroundTopLeft;
            AddPalette(p16);

            Palette p17 = new Palette("tropical");
            // darken scales only the background, and only through a byte conversion that
            // truncates. 216 × 0.8 = 172.8 → 172, 239 × 0.8 = 191.2 → 191, and 224 × 0.8 = 179.2 →
            // 179.
            float darken = 0.8f;
            p17.players[0] = new Color(4f / 255f, 57f / 255f, 78f / 255f, 1);
            p17.players[1] = new Color(4f / 255f, 135f / 255f, 94f / 255f, 1);
            p17.players[2] = new Color(246f / 255f, 98f / 255f, 23f / 255f, 1);
            p17.players[3] = new Color(201f / 255f, 1f, 0, 1);
            p17.special = new Color(67f / 255f, 36f / 255f, 19f/255f, 1) ;
            p17.attack = new Color(0.8f, 0.2f, 0.2470588f, 1) ;
            p17.enemy = new Color32(180, 28, 50, 255);
            p17.background = new Color32((byte)(216f * darken), (byte)(239f * darken), (byte)(224f * darken), 255);
            p17.backgroundTopLeft = new Color32(84, 84, 84, 255);
            p17.backgroundTopRight = p17.backgroundTopLeft;
            p17.backgroundDownLeft = p17.backgroundTopLeft;
            p17.backgroundDownRight = p17.backgroundTopLeft;
            AddPalette(p17);

            Palette p19 = new Palette("vanilla");
            p19.players[0] = new Color(78f / 255f, 85f / 255f, 150f / 255f, 1) * lightCorrection;
            p19.players[1] = new Color(179f / 255f, 60f / 255f, 60f / 255f, 1) * lightCorrection;
            p19.players[2] = new Color(69f / 255f, 143f / 255f, 93f / 255f, 1) * lightCorrection;
            p19.players[3] = new Color(181f / 255f, 119f / 255f, 62f / 255f, 1) * lightCorrection;
            p19.special = new Color(67f / 255f, 36f / 255f,  19f/255f, 1) * lightCorrection;
            p19.attack = new Color(0.8f, 0.2f, 0.2470588f, 1) * lightCorrection;
            p19.enemy = new Color32(180, 28, 70, 255);
            p19.background = new Color(240f / 255f, 236f / 255f, 216f / 255f, 1) * lightCorrection;
            p19.backgroundTopLeft = Color.black;
            // Each corner gets its own colour here, so the four globals pushed by
            // SetShadersProperties differ, unlike the single-colour palettes.
            p19.backgroundTopRight = Color.red;
            p19.backgroundDownLeft = Color.blue;
            p19.backgroundDownRight = Color.cyan;
            AddPalette(p19);

            Palette p20 = new Palette("April's 1st");
            // Because this palette is flagged this way, LoadPalette never writes its index to
            // PlayerPrefs. Selecting it leaves the previously saved palette as the one restored
            // next launch.
            p20.couldBeInitialPalette = false;
            p20.players[0] = new Color(0f, 0f, 255f / 255f, 1);
            p20.players[1] = new Color(0f, 255f / 255f, 0f, 1);
            p20.players[2] = new Color(255f / 255f, 0f, 0f, 1);
            p20.players[3] = new Color(134f / 255f, 0f, 150f / 255f, 1);
            p20.special = new Color(0, 255f / 255f, 255f / 255f, 1);
            p20.attack = new Color(255f / 255f, 0f, 0f, 1);
            // An alpha of 255 is legal here because AddPalette sets every main colour's alpha back
            // to 1 before the palette is stored.
            p20.enemy = new Color(0f / 255f, 0f / 255f, 0f / 255f, 255);
            p20.background = new Color(1, 1, 1, 1);

            p20.backgroundTopLeft = Color.white;
            p20.backgroundTopRight = Color.white;
            p20.backgroundDownLeft = Color.white;
            p20.backgroundDownRight = Color.white;
            AddPalette(p20);

            Palette p23 = new Palette("Imperial");
            p23.players[0] = new Color32(200, 51, 71, 255);
            p23.players[1] = new Color32(54, 44, 22, 255);
            p23.players[2] = new Color32(232, 216, 153, 255);
            p23.players[3] = new Color32(176, 155, 154, 255);
            p23.special = new Color32(49, 49, 96, 255);
            p23.attack = new Color32(248, 51, 63, 255);
            p23.enemy = new Color32(125, 54, 141, 255);
            p23.background = new Color32(247, 247, 243, 255);
            p23.backgroundTopLeft = Color.black;
            p23.backgroundTopRight = p23.backgroundTopLeft;
            p23.backgroundDownLeft = p23.backgroundTopLeft;
            p23.backgroundDownRight = p23.backgroundTopLeft;
            // This palette uses 0–255 byte colours and applies the correction afterwards in one
            // pass. The result is the same as multiplying each colour inline, as the other
            // palettes do.
            ApplyLightCorrection(p23, lightCorrection);
            AddPalette(p23);

            Palette p24 = new Palette("winter");
            p24.players[0] = new Color(168f / 255, 132f/255, 94f/255, 1);
            p24.players[1] = new Color(39f/255, 112f / 255, 148f/255, 1);
            p24.players[2] = new Color(98f/255f, 106f/255, 128f/255, 1);
            p24.players[3] = new Color(89f/255, 144f/255, 123f/255, 1);
            p24.special = new Color(56f/255, 63f/255, 137f/255, 1);
            p24.attack = new Color(239f / 255, 224f / 255, 219f / 255, 1);
            p24.enemy = new Color(0,0,0,1);
            p24.background = new Color(162f / 255, 179f / 255, 207f / 255, 1);
            p24.backgroundTopLeft = Color.black;
            p24.backgroundTopRight = p24.backgroundTopLeft;
            p24.backgroundDownLeft = p24.backgroundTopLeft;
            p24.backgroundDownRight = p24.backgroundTopLeft;
            AddPalette(p24);

            Palette p26 = new Palette("ice cream");
            p26.players[0] = new Color(213f / 255, 226f / 255, 182f/255, 1);
            p26.players[1] = new Color(249f / 255, 152f / 255, 163f/255, 1);
            p26.players[2] = new Color(191f/255f, 169f/255, 234f/255, 1);
            p26.players[3] = new Color(241f/255, 219f/255, 133f/255, 1);
            p26.special = new Color(1f, 230f / 255, 208f/255, 1);
            p26.attack = new Color(116f / 255, 58f / 255, 16f/255, 1);
            p26.enemy = new Color(173f/255, 0, 18f/255, 1);
            p26.background = new Color(202f / 255, 130f / 255, 71f/255, 1);
            p26.backgroundTopLeft = Color.black;
            p26.backgroundTopRight = p26.backgroundTopLeft;
            p26.backgroundDownLeft = p26.backgroundTopLeft;
            p26.backgroundDownRight = p26.backgroundTopLeft;
            AddPalette(p26);

            Palette p27 = new Palette("fall");
            p27.players[0] = new Color(103f / 255, 51f / 255, 48f/255, 1);
            p27.players[1] = new Color(233f / 255, 136f / 255, 55f/255, 1);
            p27.players[2] = new Color(179f/255f, 110f/255, 55f/255, 1);
            p27.players[3] = new Color(161f/255, 145f/255, 49f/255, 1);
            p27.special = new Color(57f/255, 81f/255, 59f/255, 1);
            p27.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            p27.enemy = new Color32(255, 90, 62, 255);
            p27.background = new Color(240f / 255, 210f / 255, 98f / 255, 1);
            p27.backgroundTopLeft = Color.black;
            p27.backgroundTopRight = p27.backgroundTopLeft;
            p27.backgroundDownLeft = p27.backgroundTopLeft;
            p27.backgroundDownRight = p27.backgroundTopLeft;
            AddPalette(p27);

            Palette emo = new Palette("emo");
            emo.players[0] = new Color(6f / 255, 139f / 255, 60f/255, 1);
            emo.players[1] = new Color(86f / 255, 8f / 255, 66f/255, 1);
            emo.players[2] = new Color(51f/255f, 51f/255, 51f/255, 1);
            emo.players[3] = new Color(161f/255, 51f/255, 71f/255, 1);
            emo.special = new Color(231f/255, 230f/255, 231f/255, 1);
            emo.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            emo.enemy = new Color32(255, 90, 62, 255);
            emo.background = new Color(129f / 255, 123f / 255, 123f / 255, 1);
            emo.backgroundTopLeft = Color.black;
            emo.backgroundTopRight = emo.backgroundTopLeft;
            emo.backgroundDownLeft = emo.backgroundTopLeft;
            emo.backgroundDownRight = emo.backgroundTopLeft;
            AddPalette(emo);

            Palette p30 = new Palette("minimal");
            p30.players[0] = new Color(130 / 255f, 171 / 255f, 70 / 255f, 1);
            p30.players[1] = new Color(71f / 255f, 57f / 255f, 44f / 255f, 1);
            p30.players[2] = new Color(254 / 255f, 89 / 255f, 53 / 255f, 1);
            p30.players[3] = new Color(199 / 255f, 176 / 255f, 57 / 255f, 1);
            p30.special = new Color32(42, 42, 42, 255);
            p30.attack = new Color(51 / 255f, 78 / 255f, 178 / 255f, 1);
            p30.attack = new Color32(240, 10, 0, 255);
            p30.enemy = new Color32(168, 75, 89, 255);
            p30.background = new Color32(220, 220, 220, 255);
            p30.backgroundTopLeft = Color.black;
            p30.backgroundTopRight = p30.backgroundTopLeft;
            p30.backgroundDownLeft = p30.backgroundTopLeft;
            p30.backgroundDownRight = p30.backgroundTopLeft;
            AddPalette(p30);

            Palette the90s = new Palette("the90s");
            the90s.players[0] = new Color(56f / 255f, 24f / 255f, 82f / 255f, 1);
            the90s.players[1] = new Color(247f / 255f, 10f / 255f, 99f / 255f, 1);
            the90s.players[2] = new Color(5f / 255f, 102f / 255f, 97f / 255f, 1);
            the90s.players[3] = new Color(246f / 255f, 120f / 255f, 10f / 255f, 1);
            the90s.special = new Color32(63, 63, 63, 255);
            the90s.attack = new Color(1f, 0f, 0f, 1);
            the90s.enemy = new Color32(168, 75, 89, 255);
            the90s.background = new Color32(255, 255, 255, 255);

            // The background corners reuse player colours: the top pair takes players[2] and the
            // bottom pair takes players[3], giving a vertical blend between them.
            the90s.backgroundTopLeft = the90s.players[2];
            the90s.backgroundTopRight = the90s.players[2];
            the90s.backgroundDownLeft = the90s.players[3];
            the90s.backgroundDownRight = the90s.players[3];
            the90s.vignetteWeight = 0.308f;
            AddPalette(the90s);

            Palette p58 = new Palette("excitement");
            p58.players[0] = new Color(2f / 255f, 166f / 255f, 78f / 255f, 1);
            p58.players[1] = new Color(0f / 255f, 172f / 255f, 238f / 255f, 1);
            p58.players[2] = new Color(231f / 255f, 0f / 255f, 142f / 255f, 1);
            p58.players[3] = new Color(246f / 255f, 144f / 255f, 31f / 255f, 1);
            p58.special = new Color(253f / 255f, 242f / 255f, 0f / 255f, 1);
            p58.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            p58.enemy = new Color32(255, 90, 62, 255);
            p58.background = new Color(36f / 255f, 32f / 255f, 33f / 255f, 1);

            p58.backgroundTopLeft = Color.grey;
            p58.backgroundTopRight = p58.backgroundTopLeft;
            p58.backgroundDownLeft = p58.backgroundTopLeft;
            p58.backgroundDownRight = p58.backgroundTopLeft;
            p58.vignetteWeight = 0;
            // p58 and p60 set roundnessLevel to 0 and p58 also sets vignetteWeight to 0; every
            // other palette keeps the constructor values for whichever of these it does not set.
            p58.roundnessLevel = 0;
            AddPalette(p58);

            Palette p60 = new Palette("stylish");
            p60.players[0] = new Color(8f / 255f, 8f / 255f, 8f / 255f, 1);
            p60.players[1] = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1);
            p60.players[2] = new Color(92f / 255f, 92f / 255f, 92f / 255f, 1);
            p60.players[3] = new Color(122f / 255f, 122f / 255f, 122f / 255f, 1);
            p60.background = new Color(1, 1, 1, 1);
            p60.special = new Color(32f / 255f, 32f / 255f, 32f / 255f, 1);
            p60.attack = new Color(1f, 0f, 0f, 1);
            p60.enemy = new Color32(255, 90, 62, 255);
            p60.backgroundTopLeft = Color.grey;
            p60.backgroundTopRight = p60.backgroundTopLeft;
            p60.backgroundDownLeft = p60.backgroundTopLeft;
            p60.backgroundDownRight = p60.backgroundTopLeft;
            p60.roundnessLevel = 0;
            AddPalette(p60);

            Palette p61 = new Palette("steampunk");
            p61.players[0] = new Color(128f / 255f, 172f / 255f, 170f / 255f, 1);
            p61.players[1] = new Color(253f / 255f, 217f / 255f, 120f / 255f, 1);
            p61.players[2] = new Color(110f / 255f, 47f / 255f, 59f / 255f, 1);
            p61.players[3] = new Color(0, 0, 0, 1);
            p61.special = new Color(222f / 255f, 164f / 255f, 56f / 255f, 1);
            p61.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            p61.enemy = new Color32(255, 90, 62, 255);
            // The channels are written as 0–255 and the whole colour is multiplied by 1/255. That
            // gives about (0.376, 0.333, 0.259, 1), and the alpha of 255 becomes 1.
            p61.background = new Color(96, 85, 66, 255) * (1f / 255f);
            p61.backgroundTopLeft = new Color32(141, 190, 188, 255);
            p61.backgroundTopRight = p61.backgroundTopLeft;
            p61.backgroundDownLeft = p61.backgroundTopLeft;
            p61.backgroundDownRight = p61.backgroundTopLeft;
            p61.vignetteWeight = 0.2f;
            AddPalette(p61);
        }
        /// <summary>
        /// Builds a separate set of palettes with the same AddPalette path. They are appended after
        /// whatever is already in the list and take the next indices. None of them sets background
        /// corners or vignette, so those keep the Palette constructor values.
        /// </summary>
        public void LoadPalettesTrailer()
        {
        Palette p6 = new Palette("emoKid");
            p6.player1 = new Color32(199, 244, 100, 255);
            p6.player2 = new Color32(255, 107, 107, 255);
            p6.player3 = new Color32(178, 183, 183, 255);
            p6.player4 = new Color32(78, 205, 196, 255);
            p6.background = new Color32(64, 77, 90, 255);
            p6.special = new Color32(173, 126, 67, 255);
            p6.attack = new Color32(242, 43, 61, 255);
            p6.enemy = new Color32(200, 81, 162, 255);
            AddPalette(p6);

            Palette p19 = new Palette("vanilla");
            p19.players[0] = new Color(78f / 255f, 85f / 255f, 150f / 255f, 1) * lightCorrection;
            p19.players[1] = new Color(179f / 255f, 60f / 255f, 60f / 255f, 1) * lightCorrection;
            p19.players[2] = new Color(69f / 255f, 143f / 255f, 93f / 255f, 1) * lightCorrection;
            p19.players[3] = new Color(181f / 255f, 119f / 255f, 62f / 255f, 1) * lightCorrection;
            p19.special = new Color(67f / 255f, 36f / 255f, 19f/255f, 1) * lightCorrection;
            p19.attack = new Color(0.8f, 0.2f, 0.2470588f, 1) * lightCorrection;
            p19.enemy = new Color32(180, 28, 70, 255);
            p19.background = new Color(240f / 255f, 236f / 255f, 216f / 255f, 1) * lightCorrection;
            AddPalette(p19);

            Palette p20 = new Palette("emo");
            p20.players[0] = new Color(6f / 255, 139f / 255, 60f/255, 1);
            p20.players[1] = new Color(86f / 255, 8f / 255, 66f/255, 1);
            p20.players[2] = new Color(51f/255f, 51f/255, 51f/255, 1);
            p20.players[3] = new Color(161f/255, 51f/255, 71f/255, 1);
            p20.background = new Color(129f / 255, 123f / 255, 123f / 255, 1);
            p20.special = new Color(231f/255, 230f/255, 231f/255, 1);
            p20.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            p20.enemy = new Color32(255, 90,62, 255);
            AddPalette(p20);

            Palette p61 = new Palette("steampunk");
            p61.players[0] = new Color(128f / 255f, 172f / 255f, 170f / 255f, 1);
            p61.players[1] = new Color(253f / 255f, 217f / 255f, 120f / 255f, 1);
            p61.players[2] = new Color(110f / 255f, 47f / 255f, 59f / 255f, 1);
            p61.players[3] = new Color(0, 0, 0, 1);
            p61.background = new Color(96, 85, 66, 255)*(1f/255f);
            p61.special = new Color(222f/255f, 164f/255f, 56f/255f, 1);
            p61.attack = new Color(0.8f, 0.2f, 0.2470588f, 1);
            p61.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p61);
        }

        /// <summary>
        /// Appends more palettes after the existing ones, the same way LoadPalettesTrailer does.
        /// p10 and p11 share a name string, which is harmless here because lookups such as
        /// GetPaletteName compare object references, not names.
        /// </summary>
        public void LoadUnusedPalettes()
        {
            // p is 1/255, so 37f*p means 37/255 in the p15 colours below.
            float p = 1.0f/255.0f;
            Palette p7 = new Palette("ovall4");
            p7.players[0] = new Color(244f / 255f, 186f / 255f, 85f / 255f, 1) * lightCorrection;
            p7.players[1] = new Color(92f / 255f, 194f / 255f, 144f / 255f, 1) * lightCorrection;
            p7.players[2] = new Color(239f / 255f, 110f / 255f, 82f / 255f, 1) * lightCorrection;
            p7.players[3] = new Color(64f / 255f, 133f / 255f, 197f / 255f, 1) * lightCorrection;
            p7.background = new Color(243f / 255f, 250f / 255f, 1f, 1) * lightCorrection;
            p7.special = new Color(52f / 255f, 51f / 255f, 76f / 255f, 1) * lightCorrection;
            p7.attack = new Color(0.8f, 0.2f, 0.2470588f, 1) * lightCorrection;
            p7.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p7);

            Palette p8 = new Palette("violet");
            p8.players[0] = new Color(113f / 255f, 164f / 255f, 255f / 255f, 1) * lightCorrection;
            p8.players[1] = new Color(233f / 255f, 101f / 255f, 165f / 255f, 1) * lightCorrection;
            p8.players[2] = new Color(109f / 255f, 228f / 255f, 1, 1) * lightCorrection;
            p8.players[3] = new Color(244f / 255f, 155f / 255f, 72f / 255f, 1) * lightCorrection;
            p8.background = new Color(72f / 255f, 51f / 255f, 71f / 255f, 1) * lightCorrection;
            p8.special = new Color(226f / 255f, 227f / 255f, 242f / 255f, 1) * lightCorrection;
            p8.attack = new Color(0.8f, 0.2f, 0.2470588f, 1) * lightCorrection;
            p8.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p8);

            Palette p9 = new Palette("rio");
            p9.players[0] = new Color32(201, 43, 40, 255);
            p9.players[1] = new Color32(106, 179, 38, 255);
            p9.players[2] = new Color32(1, 124, 194, 255);
            p9.players[3] = new Color32(255, 223, 14, 255);
            p9.background = new Color32(210, 210, 210, 255);
            p9.attack = new Color32(255, 0, 0, 255);
            p9.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p9);

            Palette p10 = new Palette("neatNaitPinkTheme");
            p10.players[0] = new Color32(48, 52, 64, 255);
            p10.players[1] = new Color32(255, 0, 102, 255);
            p10.players[2] = new Color32(226, 226, 226, 255);
            p10.players[3] = new Color32(92, 96, 109, 255);
            p10.background = new Color32(180, 190, 180, 255);
            p10.special = new Color32(15, 2, 2, 255);
            p10.attack = new Color32(255, 0, 10, 255);
            p10.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p10);

            Palette p11 = new Palette("neatNaitPinkTheme");
            p11.players[0] = new Color32(0, 0, 0, 255);
            p11.players[1] = new Color32(0, 0, 0, 255);
            p11.players[2] = new Color32(0, 0, 0, 255);
            p11.players[3] = new Color32(0, 0, 0, 255);
            p11.background = new Color32(255, 255, 255, 255);
            p11.special = new Color32(0, 0, 0, 255);
            p11.attack = new Color32(0, 0, 0, 255);
            p11.enemy = new Color32(0, 0, 0, 255);
            AddPalette(p11);

            Palette p13 = new Palette("olliOlli");
            p13.players[0] = new Color32(68, 55, 216, 255);
            p13.players[1] = new Color32(0, 223, 81, 255);
            p13.players[2] = new Color32(218, 32, 150, 255);
            p13.players[3] = new Color32(253, 154, 7, 255);
            p13.background = new Color32(66, 66, 66, 255);
            p13.special = new Color32(255, 255, 255, 255);
            p13.attack = new Color32(255, 0, 0, 255);
            p13.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p13);

            Palette p14 = new Palette("morvan3");
            p14.players[0] = new Color32(184,182,185,255);
            p14.players[1] = new Color32(114,114,114,255);
            p14.players[2] = new Color32(183,25,30,255);
            p14.players[3] = new Color32(53,49,50,255);
            p14.background = new Color32(240, 240, 240, 255);
            p14.special = new Color32(255, 216, 0, 255);
            p14.special = Color.white*0.080f;
            p14.attack = new Color32(255, 0, 0, 255);
            p14.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p14);

            Palette p15 = new Palette("olliOlli2");
            // The alpha of 255 and the ×0.5 factors also touch alpha (255 × 0.5 = 127.5).
            // AddPalette then sets every player alpha to 1, so only the RGB halving has any
            // effect.
            p15.players[0] = new Color(37f*p, 207f * p, 223f*p, 255);
            p15.players[1] = new Color(0f*p, 223f * p, 81f*p, 255)*0.5f;
            p15.players[2] = new Color(218f*p, 32f * p, 150f*p, 255)*0.5f;
            p15.players[3] = new Color(253f*p, 154f * p, 7f*p, 255)*0.5f;
            p15.background = new Color(80 * p, 80 * p, 100 * p, 255)*0.5f;
            p15.special = new Color32(255, 216, 0, 255);
            p15.attack = new Color32(255, 0, 0, 255);
            p15.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p15);

            Palette p16 = new Palette("flatUIColors");
            p16.players[0] = new Color32(26, 188, 156, 255);
            p16.players[1] = new Color32(46, 204, 113, 255);
            p16.players[2] = new Color32(230, 126, 34, 255);
            p16.players[3] = new Color32(155, 89, 182, 255);
            p16.background = new Color32(44, 62, 80, 255);
            p16.special = new Color32(52, 152, 219, 255);
            p16.attack = new Color32(255, 0, 0, 255);
            p16.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p16);

            Palette p17 = new Palette("oceansFive");
            p17.players[0] = new Color32(0, 160, 176, 255);
            p17.players[1] = new Color32(106, 74, 60, 255);
            p17.players[2] = new Color32(235, 104, 65, 255);
            p17.players[3] = new Color32(90, 183, 51, 255);
            p17.background = new Color32(0, 0, 0, 255);
            p17.special = new Color32(237, 201, 81, 255);
            p17.attack = new Color32(204, 51, 63, 255);
            p17.enemy = new Color32(255, 90, 62, 255);
            AddPalette(p17);
        }


        /// <summary>
        /// Every palette goes through here before it can be selected. Each palette's eight main
        /// colours get alpha 1, which undoes any alpha change made by lightCorrection, ×0.5 factors
        /// or literal 255 alphas. The palette is then appended, so its index is the list count
        /// before the call.
        /// </summary>
        public void AddPalette(Palette palette)
        {
            // CopyWithAlpha is used through the player1 to player4 properties, while LoadPalettes
            // mostly writes players[i]. The alpha fix therefore depends on those properties and
            // that array reaching the same colours inside Palette.
            palette.player1 = palette.player1.CopyWithAlpha(1);
            palette.player2 = palette.player2.CopyWithAlpha(1);
            palette.player3 = palette.player3.CopyWithAlpha(1);
            palette.player4 = palette.player4.CopyWithAlpha(1);
            palette.background = palette.background.CopyWithAlpha(1);
            palette.special = palette.special.CopyWithAlpha(1);
            palette.attack = palette.attack.CopyWithAlpha(1);
            palette.enemy = palette.enemy.CopyWithAlpha(1);
            m_palettesList.Add(palette);
        }

        /// <summary>
        /// Selects a palette by list index. The steps run in this order: skip if the index is
        /// unchanged, remember the old index, save the preference if allowed, tell the old palette
        /// it is finished, tell the new one it is in use, and finally dispatch onPaletteChange. The
        /// index is not range-checked here, so an index outside 0..Count−1 throws on the list
        /// access.
        /// </summary>
        public void LoadPalette(int paletteIndex)
        {
            // Reloading the current palette is a no-op: no event, no OnUse and no preference
            // write.
            if (m_currentPaletteIndex == paletteIndex)
            {
                return;
            }

            // The previous index has to be captured before the current one is overwritten;
            // OnFinishUse below depends on it.
            m_previousPaletteIndex = m_currentPaletteIndex;
            m_currentPaletteIndex = paletteIndex;

            m_currentPalette = m_palettesList[m_currentPaletteIndex];

            // The preference is written only in play mode and only for palettes that allow being
            // the initial one. Awake's first load also saves, so a clamped preference value is
            // stored back in its clamped form.
            if (Application.isPlaying && m_currentPalette.couldBeInitialPalette)
            {
                PlayerPrefs.SetInt("palette", m_currentPaletteIndex);
                PlayerPrefs.Save();
            }

            // -1 only happens on the first load from Awake, where there is no outgoing palette to
            // finish.
            if (m_previousPaletteIndex != -1)
            {
                m_palettesList[m_previousPaletteIndex].OnFinishUse();
            }

            m_currentPalette.OnUse();
            // Dispatched last, so listeners see the new index, m_currentPalette and OnUse already
            // applied.
            onPaletteChange.Dispatch();
        }

        /// <summary>
        /// Wraps with modulo and ignores unlock state. With 21 palettes and current index 20: 21 %
        /// 21 = 0, so the first palette comes back.
        /// </summary>
        public Palette GetNextPalette()
        {
            int nextIndex = m_currentPaletteIndex + 1;
            nextIndex %= m_palettesList.Count;

            return m_palettesList[nextIndex];
        }
        /// <summary>
        /// Wraps from index 0 back to Count−1 and ignores unlock state, unlike the Available
        /// variants.
        /// </summary>
        public Palette GetPreviousPalette()
        {
            int previousIndex = m_currentPaletteIndex - 1;
            if (previousIndex < 0)
            {
                previousIndex = m_palettesList.Count - 1;
            }

            return m_palettesList[previousIndex];
        }

        /// <summary>
        /// Peeks at the next unlocked palette without selecting it; LoadNextPalette uses the same
        /// index search and selects the result.
        /// </summary>
        public Palette GetNextAvailablePalette()
        {
            return m_palettesList[GetNextAvalaiblePaletteIndex()];
        }

        public Palette GetPreviousAvailablePalette()
        {
            return m_palettesList[GetPreviousAvalaiblePaletteIndex()];
        }

        public void LoadNextPalette()
        {
            LoadPalette(GetNextAvalaiblePaletteIndex());
        }
        public void LoadPreviusPalette()
        {
            LoadPalette(GetPreviousAvalaiblePaletteIndex());
        }
        public Palette GetPalette(PaletteName paletteName)
        {
            return m_palettesList[(int)paletteName];
        }

        /// <summary>
        /// Finds the palette by reference identity and casts its list index to PaletteName. A
        /// palette object that is not in the list, such as an equal copy, returns
        /// PaletteName.Count.
        /// </summary>
        public PaletteName GetPaletteName(Palette palette)
        {
            for (int i = 0; i < m_palettesList.Count; i++)
            {
                // The object casts force reference comparison, so any == overload on Palette
                // cannot match two distinct objects.
                if ((object)m_palettesList[i] == (object)palette)
                {
                    return (PaletteName)i;
                }
            }

            return PaletteName.Count;
        }
        /// <summary>
        /// Walks backwards from the current index, wrapping below 0 to Count−1, and stops at the
        /// first index UnlockableManager reports as unlocked. For example, with current 0, Count
        /// 21, and 20 locked but 19 unlocked, it returns 19.
        /// </summary>
        private int GetPreviousAvalaiblePaletteIndex()
        {
            bool accept = false;
            int index = m_currentPaletteIndex;
            do
            {
                index--;
                if (index < 0)
                {
                    index = m_palettesList.Count - 1;
                }

                // The integer index is cast straight to PaletteName, so unlock checks rely on the
                // enum order matching the list order built in LoadPalettes.
                accept = UnlockableManager.Get().IsPalletteUnlocked((PaletteName)index);

            } while (!accept);
            return index;
        }
        /// <summary>
        /// Walks forwards with wrap-around until an unlocked index is found. If the current palette
        /// is the only unlocked one, the search comes back to it after one full lap, and
        /// LoadNextPalette then returns early in LoadPalette.
        /// </summary>
        private int GetNextAvalaiblePaletteIndex()
        {
            bool accept = false;
            int index = m_currentPaletteIndex;
            do
            {
                index++;
                // Modulo keeps the index inside the list. For example, 20 + 1 = 21, and 21 % 21 =
                // 0.
                index %= m_palettesList.Count;

                accept = UnlockableManager.Get().IsPalletteUnlocked((PaletteName)index);

            } while (!accept);

            return index;
        }
        public Color GetBackgroundColour()
        {
            return currentPalette.background;
        }
        public Color GetEnemyColour()
        {
            return currentPalette.enemy;
        }
        public Color GetSpecialColor()
        {
            return currentPalette.special;
        }
        public Color GetAttackColor(int playerIndex = -1)
        {
            return currentPalette.attack;
        }

        public float GetBackgroundInfoAlpha()
        {
            return m_backgroundInfoAlpha;
        }

        /// <summary>
        /// Index goes straight into the players collection of the current palette; 0 to 3 cover the
        /// four player colours set in every palette.
        /// </summary>
        public Color GetPlayerColour(int index)
        {
            return currentPalette.players[index];
        }

        /// <summary>
        /// Swaps the colours for sides 1 and 2 and passes every other index through. Side 1 returns
        /// players[2], side 2 returns players[1], and side 3 returns players[3].
        /// </summary>
        public Color GetSideColor(int index)
        {
            int colorIndex = index;
            switch (index)
            {
                case 1:
                    colorIndex = 2;
                    break;
                case 2:
                    colorIndex = 1;
                    break;
            }
            return currentPalette.players[colorIndex];
        }

        /// <summary>
        /// Maps compass directions to player colour slots: North 0, East 2, South 1, West 3. Any
        /// other Direction value falls back to slot 0.
        /// </summary>
        public Color GetDirectionColor(Direction dir)
        {
            int index = 0;
            switch (dir)
            {
                case Direction.North:
                    index = 0; break;
                case Direction.East:
                    index = 2; break;
                case Direction.South:
                    index = 1; break;
                case Direction.West:
                    index = 3; break;
            }
            return currentPalette.players[index];
        }

        #endregion

        #region Update
        /// <summary>
        /// Pushes corner radii only when global roundness has changed since it was last applied and
        /// a scenario area exists. Without a scenario area, the change stays pending and is retried
        /// every frame.
        /// </summary>
        void Update()
        {
            if (globalRoundness != m_prevGlobalRoundness && Game.Get().GetScenarioArea() != null)
            {
                // The tracker is updated before the loops, so the push happens once per change
                // rather than every frame.
                m_prevGlobalRoundness = globalRoundness;
                foreach (PlayerStats player in PlayerManager.main.allPlayers)
                {
                    player.c_twoSidedMeshControl.roundedQuadrilateralContourA.cornerRadius = playerRoundness * globalRoundness;
                    player.c_twoSidedMeshControl.roundedQuadrilateralContourB.cornerRadius = playerRoundness * globalRoundness;
                    // The spawn preview gets playerRoundness without the global factor. With
                    // playerRoundness 0.05 and global 0.5, the player contours get 0.025 while the
                    // preview keeps 0.05.
                    player.c_spawnPreview.quadrilateral.cornerRadius = playerRoundness;

                }
                foreach (QuadRoundedCornersContour q in playerQuadrilaterals)
                {
                    q.cornerRadius = playerRoundness * globalRoundness;
                }
                // Platforms use the private m_platformRoundness times global. The default 0.03
                // with global 1.0 gives 0.03 on both contours.
                foreach (Platform p in Game.Get().GetScenarioArea().c_scenarioPlatforms.GetPlatforms())
                {
                    p.twoSidedMesh.roundedQuadrilateralContourA.cornerRadius = m_platformRoundness * globalRoundness;
                    p.twoSidedMesh.roundedQuadrilateralContourB.cornerRadius = m_platformRoundness * globalRoundness;
                }
                foreach (QuadRoundedCornersContour q in powQuadrilaterals)
                {
                    // Pow quads receive the raw m_powRoundness with no global factor, so they stay
                    // at 0.18 whatever the global roundness is.
                    q.cornerRadius = m_powRoundness;
                }
                foreach (QuadRoundedCornersContour q in scenarioQuadrilaterals)
                {
                    // Only the top-left corner radius of scenario quads is written, scaled by
                    // global; the default 0.5 with global 0.5 gives 0.25.
                    q.cornerTopLeftRadius = m_scenarioRoundness * globalRoundness;
                }
            }
        }
        #endregion

        #region Actions
        public static bool allowColorPaletteChange = true;

        /// <summary>
        /// A colour interpolation whose end colour is named by Palette.ColorType instead of a fixed
        /// Color. The base end colour given in the constructors is overwritten in OnStart, so the
        /// target comes from whichever palette is current when the action starts, not when it was
        /// built.
        /// </summary>
        public class ColorFHObjectInterpolation : LemonObject.ColorObjectInterpolation
        {
            public Palette.ColorType colorTypeEnd;

            public ColorFHObjectInterpolation(LemonObject target, Palette.ColorType end, float time, Ease style) : base(target, Color.black, time, style)
            {
                colorTypeEnd = end;
            }
            public ColorFHObjectInterpolation(LemonObject target, Color start, Palette.ColorType end, float time, Ease style) : base(target, start, Color.black, time, style)
            {
                colorTypeEnd = end;
            }

            /// <summary>
            /// The end colour must be resolved before base.OnStart runs so that the base class
            /// starts from the updated end value.
            /// </summary>
            protected override void OnStart()
            {
                end = StyleManager.currentPalette.GetColor(colorTypeEnd);
                base.OnStart();
            }
        }

        /// <summary>
        /// Like ColorFHObjectInterpolation, but while ChangeColorPaletteAction is active each step
        /// moves the end colour along the palette transition. The animation then follows the
        /// old-to-new palette blend instead of jumping to the new palette's colour.
        /// </summary>
        public class ColorFHObjectInterpolationTracker : LemonObject.ColorObjectInterpolation
        {
            public Palette.ColorType colorTypeEnd;

            public ColorFHObjectInterpolationTracker(LemonObject target, Palette.ColorType end, float time, Ease style) : base(target, Color.black, time, style)
            {
                colorTypeEnd = end;
            }

            public ColorFHObjectInterpolationTracker(LemonObject target, Color start, Palette.ColorType end, float time, Ease style) : base(target, start, Color.black, time, style)
            {
                colorTypeEnd = end;
            }

            protected override void OnStart()
            {
                end = StyleManager.currentPalette.GetColor(colorTypeEnd);
                base.OnStart();
            }

            /// <summary>
            /// Each step recalculates end before the base step interpolates toward it. When no
            /// palette transition is active, end keeps the value set in OnStart.
            /// </summary>
            protected override ActionStatus Step()
            {
                var changeColorPaletteAction = ChangeColorPaletteAction.Get();
                if (changeColorPaletteAction.isActive)
                {
                    Color previusEnd = changeColorPaletteAction.previusPalette.GetColor(colorTypeEnd);
                    Color start = StyleManager.currentPalette.GetColor(colorTypeEnd);
                    // This is the transition's progress from accumulated time over total time. For
                    // example, 0.25 s into a 1 s transition gives 0.25.
                    float percent = changeColorPaletteAction.accumTime / changeColorPaletteAction.transitionTime;

                    // The blend runs from the previous palette's colour to the current palette's
                    // colour. The local named start holds the current palette's colour, so at 0.25
                    // progress the end colour lies a quarter of the way toward it.
                    end = Color.Lerp(previusEnd, start, percent);
                }

                return base.Step();
            }
        }
        #endregion
    }
}
