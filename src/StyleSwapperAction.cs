/*
 * Swaps the colors of registered renderers from one palette to another by giving them a swap
 * shader whose boundary grows out from a center point, either as a circle or as a band along a
 * direction. Renderers are kept in eight lists indexed by palette color type, either one by one or
 * as bunches sharing one radius tween. OnStart starts the background corner tweens, swaps in the
 * shared swap material and writes each renderer's two colors, center and direction. It then runs
 * Step once. Each Step, in PerObject mode, starts a radius tween for every object the moving front
 * has newly reached. The action stops once waitTime has passed and the tracked tweens are idle.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;
using flatHeroes;

/// <summary>
/// Action that drives the whole swap; positions, direction and radius are read from its public
/// fields every step, so they can be animated while it runs.
/// </summary>
public class StyleSwapperAction : Action {

    //--------------------------------------------------------------------//
    // EXPAND MODES
    //--------------------------------------------------------------------//
    public enum ExpandMode
    {
        /// <summary>
        /// Selects the circle swap shader and the circular reach test in Step.
        /// </summary>
        Circle,
        /// <summary>
        /// Selects the band swap shader and the reach test that projects onto the direction; only
        /// this mode tests bunches in Step.
        /// </summary>
        Band
    }

    //--------------------------------------------------------------------//
    // SWAP MODES
    //--------------------------------------------------------------------//
    public enum SwapMode
    {
        /// <summary>
        /// Each object gets its own radius tween, started when the front first covers it.
        /// </summary>
        PerObject,
        /// <summary>
        /// Every single object gets the action's own centerPos and radius each step, with no
        /// per-object tween.
        /// </summary>
        General
    }

    /// <summary>
    /// Palette the objects start in; its colors go to the _Color property and its background
    /// corners are the tween start values.
    /// </summary>
    public Palette paletteA;
    public Palette paletteB;
    /// <summary>
    /// Taken from Camera.main in the constructor and used for all world/screen conversions, so it
    /// must be set before the action starts.
    /// </summary>
    public Camera camera;

    /// <summary>
    /// World position the swap grows from; written into the xyz of _SwapPositionAndSize on every
    /// material.
    /// </summary>
    public Vector3 centerPos = Vector3.zero;
    public float radius;         // In theory is constant but better to have this value as variable for animation
    /// <summary>
    /// Chosen once in OnStart to pick the swap material; changing it mid-run only changes the reach
    /// test in Step.
    /// </summary>
    public ExpandMode expandMode = ExpandMode.Circle;
    public SwapMode swapMode = SwapMode.PerObject;


    /// <summary>
    /// Always stored normalized by SetDirection; a zero vector stays zero.
    /// </summary>
    Vector3 m_direction;

    /// <summary>
    /// Global shader color tweens for the four background corners and the vignette weight, built in
    /// black in the constructor and given real endpoints in OnStart.
    /// </summary>
    ShaderGlobalColorInterpolation m_interpolateBackgroundTopLeftColor;
    ShaderGlobalColorInterpolation m_interpolateBackgroundTopRightColor;
    ShaderGlobalColorInterpolation m_interpolateBackgroundDownLeftColor;
    ShaderGlobalColorInterpolation m_interpolateBackgroundDownRightColor;
    ShaderGlobalFloatInterpolation m_interpolateBackgroundVignetteWeight;

    /// <summary>
    /// Eight lists, one per Palette.ColorType value cast to int, so every color type used must fall
    /// in 0 to 7.
    /// </summary>
    List<RegisteredObject>[] m_registeredObjects;
    /// <summary>
    /// Same eight-slot indexing as m_registeredObjects, holding bunches that share one expand
    /// tween.
    /// </summary>
    List<RegisteredObjectsBunch>[] m_registeredObjectsBunch;
    /// <summary>
    /// Renderers switched to the background gradient shader; they take no part in the material
    /// swap.
    /// </summary>
    List<Renderer> m_registeredBackgroundObjects;
    /// <summary>
    /// Built once in the constructor and assigned to many renderers; per-renderer values are
    /// written through renderer.material, which Unity turns into a per-renderer instance.
    /// </summary>
    Material m_swapMaterialCircle;
    Material m_swapMaterialBand;
    /// <summary>
    /// Cached shader property IDs so the per-step SetColor and SetVector calls avoid string
    /// lookups.
    /// </summary>
    int m_colorAPropertyId;
    int m_colorBPropertyId;
    int m_swaperPosPropertyId;
    int m_swaperVectorPropertyId;
    /// <summary>
    /// Looked up by name in the constructor and given to each background object in
    /// AddBackgroundObject.
    /// </summary>
    Shader m_backgroundShader;

    public float timeAnimationFactor = 0.789f;
    public float objectExpandTime = 0.2f;
    /// <summary>
    /// Minimum running time before Step may return Stopped, compared against m_acccumTime.
    /// </summary>
    public float waitTime = 5;
    /// <summary>
    /// When false, OnStart leaves the background corner and vignette tweens idle, so they count as
    /// finished right away.
    /// </summary>
    public bool updateBackgroundCorners = true;

    /// <summary>
    /// Easing shared by every per-object and per-bunch expand tween.
    /// </summary>
    static Ease expandStyle = Ease.OutQuintic;


    /// <summary>
    /// One renderer in the swap, holding the material it had before the swap and its own radius
    /// tween.
    /// </summary>
    class RegisteredObject
    {
        public Material originalMaterial;
        public Renderer renderer;
        public ExpandMaterialRadius expand;
        /// <summary>
        /// Set once Step has started this object's tween, so its reach test runs only once per
        /// swap; cleared by SetSwapMaterial.
        /// </summary>
        public bool reached; // Flag used for know that this object has been expanded

        /// <summary>
        /// Takes the GameObject's Renderer component and forwards to the Renderer constructor.
        /// </summary>
        public RegisteredObject( GameObject gameObject, StyleSwapperAction styleSwaper) : this( gameObject.GetComponent<Renderer>(), styleSwaper)
        { }

        public RegisteredObject(Renderer renderer, StyleSwapperAction styleSwaper)
        {
            this.renderer = renderer;
            this.originalMaterial=null;
            // The tween's 0 to 1 over 0.8 seconds is a placeholder; Step overwrites start, end and
            // time before executing it.
            this.expand = new ExpandMaterialRadius(styleSwaper, renderer, Vector3.zero, 0.0f, 1.0f, 0.8f, expandStyle);
            this.reached = false;
        }


        /// <summary>
        /// Saves the current material so RestoreMaterial can put it back, and clears reached so the
        /// new swap can reach this object again.
        /// </summary>
        public void SetSwapMaterial( Material material)
        {
            originalMaterial = renderer.material;
            renderer.material = material;
            reached = false;
        }

        /// <summary>
        /// Puts back the saved material and drops the reference; calling it without a prior
        /// SetSwapMaterial assigns null.
        /// </summary>
        public void RestoreMaterial()
        {
            renderer.material = originalMaterial;
            originalMaterial = null;
        }

    }

    /// <summary>
    /// A group of renderers that expand together with one radius tween sized from their combined
    /// bounds; returned by AddBunch so callers can change its members.
    /// </summary>
    public class RegisteredObjectsBunch
    {
        public List<Material> originalMaterials;
        public List<Renderer> renderers;
        ExpandBunchRadius m_expand;
        public bool reached; // Flag used for know that this object has been expanded

        /// <summary>
        /// Keeps the caller's list itself, so later Add, Remove and Clear calls also change the
        /// list the caller holds.
        /// </summary>
        public RegisteredObjectsBunch(List<Renderer> renderers, StyleSwapperAction styleSwaper)
        {
            this.renderers = renderers;
            // Filled with one null per renderer so that index n always lines up with renderers[n]
            // for save and restore.
            this.originalMaterials = new List<Material>(renderers.Count + 2);

            for ( int i = 0, count = renderers.Count; i < count; ++i)
            {
                this.originalMaterials.Add(null);
            }

            this.m_expand = new ExpandBunchRadius(styleSwaper, renderers, Vector3.zero, 0.0f, 1.0f, 0.8f, expandStyle);
            this.reached = false;
        }

        /// <summary>
        /// Adds a null slot along with the renderer so the two lists keep the same length.
        /// </summary>
        public void Add(Renderer renderer)
        {
            this.renderers.Add(renderer);
            this.originalMaterials.Add(null);
        }

        public void Remove(Renderer renderer)
        {
            this.renderers.Remove(renderer);
            this.originalMaterials.RemoveAt(this.originalMaterials.Count-1);
        }

        public void Clear()
        {
            this.renderers.Clear();
            this.originalMaterials.Clear();
        }

        /// <summary>
        /// Points the shared tween at new start and end radii and runs it straight away, with every
        /// member's shader reading its value.
        /// </summary>
        public void Expand( float start, float end, float time)
        {
            this.m_expand.Set(start, end);
            this.m_expand.time = time;
            this.m_expand.ExecuteNow();
        }

        public bool IsExpanding()
        {
            return this.m_expand.isActive;
        }

        /// <summary>
        /// Saves each member's material and assigns the swap material; reading renderer.material
        /// afterwards gives each member its own instance, which per-member colors are written to.
        /// </summary>
        public void SetSwapMaterial(Material material)
        {
            for ( int i = renderers.Count, n = 0; n<i; ++n)
            {
                this.originalMaterials[n] = renderers[n].material;
                renderers[n].material = material;
            }
            // Gives the tween the current renderer list before the expand starts.
            this.m_expand.renderers = this.renderers;
            this.reached = false;
        }

        /// <summary>
        /// Puts each member's saved material back by index and clears the slot.
        /// </summary>
        public void RestoreMaterial()
        {
            for (int i = renderers.Count, n = 0; n < i; ++n)
            {
                renderers[n].material = this.originalMaterials[n];
                this.originalMaterials[n] = null;
            }            
        }

        /// <summary>
        /// Builds an axis-aligned box around all members' world bounds. For bounds (0,0,0)-(1,1,1)
        /// and (2,-1,0)-(3,0,1) it gives min (0,-1,0), max (3,1,1), so center (1.5,0,0.5) and size
        /// (3,2,1). With no members the mins stay +infinity and the maxes -infinity, so the center
        /// becomes NaN.
        /// </summary>
        public Bounds GetBounds()
        {
            float minX = float.PositiveInfinity;
            float minY = float.PositiveInfinity;
            float minZ = float.PositiveInfinity;
            float maxX = float.NegativeInfinity;
            float maxY = float.NegativeInfinity;
            float maxZ = float.NegativeInfinity;

            for (int i = renderers.Count, n = 0; n < i; ++n)
            {
                minX = Mathf.Min(minX, renderers[n].bounds.min.x);
                minY = Mathf.Min(minY, renderers[n].bounds.min.y);
                minZ = Mathf.Min(minZ, renderers[n].bounds.min.z);
                maxX = Mathf.Max(maxX, renderers[n].bounds.max.x);
                maxY = Mathf.Max(maxY, renderers[n].bounds.max.y);
                maxZ = Mathf.Max(maxZ, renderers[n].bounds.max.z);
            }

            // Midpoint of min and max on each axis.
            var center = new Vector3( minX + maxX, minY + maxY, minZ+maxZ) * 0.5f;
            var size = new Vector3( maxX-minX, maxY-minY, maxZ-minZ );

            return new Bounds(center, size);
        }
    }

    /// <summary>
    /// Tween whose current value is written each step as the swap radius in the w of one renderer's
    /// _SwapPositionAndSize.
    /// </summary>
    class ExpandMaterialRadius : lemon.FloatInterpolation
    {
        public Vector3 center;
        public Renderer renderer;
        public StyleSwapperAction styleSwaper;

        public ExpandMaterialRadius(StyleSwapperAction styleSwaper, Renderer renderer, Vector3 center, float start, float end, float time, Ease ease) : base( start, end, time, ease)
        {
            this.styleSwaper = styleSwaper;
            this.center = center;
            this.renderer = renderer;
        }

        /// <summary>
        /// Starts the renderer at radius 0 around the action's current centerPos.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            this.renderer.material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, 0.0f));
        }

        protected override void OnFinish()
        {
            base.OnFinish();

            // Writes the final radius enlarged by a fifth, e.g. a value of 3 becomes 3.6.
            this.renderer.material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, this.val*1.2f));
        }

        protected override void OnStop()
        {
            this.Stop();
            // Leaves the radius at the value the tween had reached.
            this.renderer.material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, this.val));
        }


        /// <summary>
        /// Recomputes the tween's endpoints whenever the renderer's transform has changed, using
        /// the same band projection as the action's Step. It then advances the tween and pushes the
        /// new radius to the material.
        /// </summary>
        protected override ActionStatus Step()
        {
            if (this.renderer.transform.hasChanged)
            {
                Vector3 pos1 = styleSwaper.camera.WorldToScreenPoint(styleSwaper.centerPos);
                Vector3 dir = (styleSwaper.camera.WorldToScreenPoint(styleSwaper.centerPos + styleSwaper.direction)- pos1).normalized;
                // Per-axis factor from the screen direction's x and y components, with z zeroed so
                // the corner choice stays on the screen plane.
                Vector3 factor = new Vector3(dir.x.FloatToSign(), dir.y.FloatToSign(), 0.0f);
                Vector3 pos2 = styleSwaper.camera.WorldToScreenPoint(this.renderer.bounds.max);
                Vector3 center = styleSwaper.camera.WorldToScreenPoint(this.renderer.bounds.center);
                Vector3 size = pos2 - center;
                // Picks a corner of the object's projected bounds on the side opposite factor;
                // center1 below takes the corner on the factor side.
                Vector3 far = center + Vector3.Scale(size, -factor);
                Vector3 diff = far - pos1;

                // Distance of that corner along the screen direction from the swap center, in
                // pixels.
                float dot = Vector3.Dot(diff, dir);
                Vector3 center1 = center + Vector3.Scale(size, factor);
                float dot1 = Vector3.Dot(center1 - pos1, dir);
                // Turns a pixel distance into a world radius by offsetting from the middle of the
                // screen at the center's depth and taking the world point's length from the
                // origin. With a 1920x1080 view and dot 100, the screen point is (1060, 540).
                Vector3 start = this.styleSwaper.camera.ScreenToWorldPoint(new Vector3(dot + this.styleSwaper.camera.pixelWidth * 0.5f, this.styleSwaper.camera.pixelHeight * 0.5f, pos1.z));
                Vector3 end = this.styleSwaper.camera.ScreenToWorldPoint(new Vector3(dot1 + this.styleSwaper.camera.pixelWidth * 0.5f, this.styleSwaper.camera.pixelHeight * 0.5f, pos1.z));
                float startRadius = start.magnitude;
                float endRadius = end.magnitude;
                // Replaces the endpoints in place, so a moving object's tween follows it mid-run.
                this.start = startRadius;
                this.end = endRadius;
            }

            // Step the base first so the value written below is this frame's.
            var status = base.Step();
            this.renderer.material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, this.val));
            return status;
        }
    }

    /// <summary>
    /// Bunch version of ExpandMaterialRadius: one tween value written as the radius to every
    /// renderer in the list, with endpoints fixed when Expand is called.
    /// </summary>
    class ExpandBunchRadius : lemon.FloatInterpolation
    {
        public Vector3 center;
        public List<Renderer> renderers;
        public StyleSwapperAction styleSwaper;

        public ExpandBunchRadius(StyleSwapperAction styleSwaper, List<Renderer> renderers, Vector3 center, float start, float end, float time, Ease ease) : base(start, end, time, ease)
        {
            this.styleSwaper = styleSwaper;
            this.center = center;
            this.renderers = renderers;
        }

        /// <summary>
        /// Starts every member at radius 0 around the current centerPos.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            for (int i = renderers.Count, n = 0; n < i; ++n)
            {
                this.renderers[n].material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, 0.0f));
            }
        }

        /// <summary>
        /// Writes the final radius enlarged by a fifth to every member.
        /// </summary>
        protected override void OnFinish()
        {
            base.OnFinish();
            for (int i = renderers.Count, n = 0; n < i; ++n)
            {
                this.renderers[n].material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, this.val * 1.2f));
            }
        }

        protected override void OnStop()
        {
            this.Stop();
            for (int i = renderers.Count, n = 0; n < i; ++n)
            {
                this.renderers[n].material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, this.val * 1.0f));
            }
        }

        /// <summary>
        /// Advances the shared value and writes it to each member; members added to the list later
        /// also receive it from the next step.
        /// </summary>
        protected override ActionStatus Step()
        {
            var status = base.Step();
            for (int i = renderers.Count, n = 0; n < i; ++n)
            {
                this.renderers[n].material.SetVector(styleSwaper.m_swaperPosPropertyId, new Vector4(styleSwaper.centerPos.x, styleSwaper.centerPos.y, styleSwaper.centerPos.z, this.val));
            }
            return status;
        }
    }

    /// <summary>
    /// Loads both swap shaders from Resources, builds the per-color lists, captures Camera.main,
    /// and creates the background tweens with 0.4 second InOutQuad timing.
    /// </summary>
    public StyleSwapperAction()
    {
        var circleShader = Resources.Load("shaders/Alpha-SwapColorCircle", typeof(Shader)) as Shader;
        m_swapMaterialCircle = new Material(circleShader);

        var bandShader = Resources.Load("shaders/Alpha-SwapColorBand", typeof(Shader)) as Shader;
        m_swapMaterialBand = new Material(bandShader);

        // Eight slots, matching the eight color types GetColor handles.
        m_registeredObjects = new List<RegisteredObject>[8];
        m_registeredObjectsBunch = new List<RegisteredObjectsBunch>[8];
        for ( int i=0; i<8; ++i)
        {
            m_registeredObjects[i] = new List<RegisteredObject>();
            m_registeredObjectsBunch[i] = new List<RegisteredObjectsBunch>();
        }

        m_registeredBackgroundObjects = new List<Renderer>();

        // Captured once here; assign camera afterwards if the main camera changes.
        camera = Camera.main;

        // Background tweens start and end at black or zero until OnStart sets them from the
        // palettes.
        float backgroundSpeedTime = 0.4f;
        Ease backgroundEase = Ease.InOutQuad;
        m_interpolateBackgroundTopLeftColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorTopLeftPropertyId, Color.black, Color.black, backgroundSpeedTime, backgroundEase);
        m_interpolateBackgroundTopRightColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorTopRightPropertyId, Color.black, Color.black, backgroundSpeedTime, backgroundEase);
        m_interpolateBackgroundDownLeftColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorDownLeftPropertyId, Color.black, Color.black, backgroundSpeedTime, backgroundEase);
        m_interpolateBackgroundDownRightColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorDownRightPropertyId, Color.black, Color.black, backgroundSpeedTime, backgroundEase);
        m_interpolateBackgroundVignetteWeight = new ShaderGlobalFloatInterpolation(StyleManager.Get().backgroundVignetteWeightPropertyId, 0.0f, 0.0f, backgroundSpeedTime, backgroundEase);

        // _Color carries paletteA's color and _ColorB paletteB's color on the swap material.
        m_colorAPropertyId = Shader.PropertyToID("_Color");
        m_colorBPropertyId = Shader.PropertyToID("_ColorB");
        m_swaperPosPropertyId = Shader.PropertyToID("_SwapPositionAndSize");
        m_swaperVectorPropertyId = Shader.PropertyToID("_SwapVector");

        // Shader given to every renderer registered as background.
        m_backgroundShader = Shader.Find("FlatHeroes/BackgroundGradient");
    }

    /// <summary>
    /// Setting this goes through SetDirection, which normalizes it and, while the action is active,
    /// pushes it to every registered material.
    /// </summary>
    public Vector3 direction
    {
        get
        {
            return m_direction;
        }
        set
        {
            SetDirection(value);
        }
    }

    /// <summary>
    /// Counts single objects plus bunches across all eight slots; bunch members and background
    /// renderers are not counted. For 3 single objects in slot 0 and 2 bunches in slot 5 it returns
    /// 5.
    /// </summary>
    public int numObjects
    {
        get
        {
            int result = 0;
            for (int i=0; i < 8; ++i)
            {
                result += m_registeredObjects[i].Count;
                result += m_registeredObjectsBunch[i].Count;
            }
            return result;
        }
    }

    /// <summary>
    /// Registers the GameObject's renderer under the given color type. Unlike the Renderer
    /// overload, a Background color type goes into the per-color list.
    /// </summary>
    public void AddObject(GameObject gameObject, Palette.ColorType colorToSwap)
    {
        CheckIsInTheList(gameObject.GetComponent<Renderer>(), false);

        // Nothing here rejects a renderer that is already registered, so adding one twice yields
        // two entries.
        m_registeredObjects[(int)colorToSwap].Add( new RegisteredObject(gameObject, this));
    }

    /// <summary>
    /// Background renderers are sent to the background list and given the gradient shader; any
    /// other color type becomes a single swap object in its color slot.
    /// </summary>
    public void AddObject(Renderer renderer, Palette.ColorType colorToSwap)
    {
        CheckIsInTheList(renderer, false);

        if (colorToSwap == Palette.ColorType.Background)
        {
            AddBackgroundObject(renderer);
        }
        else
        {
            m_registeredObjects[(int)colorToSwap].Add(new RegisteredObject(renderer, this));
        }
    }

    /// <summary>
    /// Adds a bunch under the color type and returns it so its renderers can be added, removed or
    /// cleared later.
    /// </summary>
    public RegisteredObjectsBunch AddBunch(List<Renderer> renderers, Palette.ColorType colorToSwap)
    {
        var bach = new RegisteredObjectsBunch(renderers, this);
        m_registeredObjectsBunch[(int)colorToSwap].Add(bach);
        return bach;
    }

    /// <summary>
    /// Changes the shader on the renderer's own material instance; the renderer is not swapped or
    /// restored by OnStart, OnFinish or OnStop.
    /// </summary>
    public void AddBackgroundObject(Renderer renderer)
    {
        m_registeredBackgroundObjects.Add(renderer);
        renderer.material.shader = m_backgroundShader;
    }

    /// <summary>
    /// Removes the first matching single object in each color slot; bunch members and background
    /// renderers are not searched.
    /// </summary>
    public void RemoveObject(Renderer renderer)
    {
        CheckIsInTheList(renderer, true);
        for (int colorType = 0; colorType<m_registeredObjects.Length; ++colorType)
        {
            for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
            {
                if (m_registeredObjects[colorType][i].renderer == renderer)
                {
                    m_registeredObjects[colorType].RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Moves a single object to another color slot, keeping its tween and reached flag. The ro ==
    /// null conditions end both loops at the first match.
    /// </summary>
    public void ChangeColorToSwap(Renderer renderer, Palette.ColorType newColorToSwap)
    {
        RegisteredObject ro = null;
        for (int colorType = 0; colorType < m_registeredObjects.Length && ro == null; ++colorType)
        {
            for (int i = 0; i < m_registeredObjects[colorType].Count && ro == null; ++i)
            {
                if (m_registeredObjects[colorType][i].renderer == renderer)
                {
                    ro = m_registeredObjects[colorType][i];
                    m_registeredObjects[colorType].RemoveAt(i);
                }
            }
        }

        lemon.DebugTools.Assert(ro!=null, "Couldn't find registered object for passed renderer");

        m_registeredObjects[(int)newColorToSwap].Add(ro);
    }

    private void CheckIsInTheList(Renderer renderer, bool shouldBe)
    {
    }

    /// <summary>
    /// Scans slots 0 to 7 in order and returns the first single object using this renderer, or
    /// null; bunches are not searched.
    /// </summary>
    private RegisteredObject FindObjectIsInTheList(Renderer renderer)
    {
        for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
        {
            for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
            {
                if (m_registeredObjects[colorType][i].renderer == renderer)
                {
                    return m_registeredObjects[colorType][i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// True when the renderer is registered as a single object.
    /// </summary>
    private bool CheckIsInTheList(Renderer renderer)
    {
        return FindObjectIsInTheList(renderer) != null;
    }

    /// <summary>
    /// Normalizes and stores the direction and, only while the action is active, writes it with the
    /// camera aspect in w to every single object and bunch member.
    /// </summary>
    private void SetDirection(Vector3 direction)
    {
        // Vector3.normalized returns a zero vector for a zero input.
        this.m_direction = direction.normalized;

        var aspect = camera.aspect;

        // When not active, the stored direction is written by the next OnStart, with w set to 0
        // instead of the aspect.
        if (this.isActive)
        {
            for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
            {
                for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
                {
                    var renderer = m_registeredObjects[colorType][i].renderer;
                    renderer.GetComponent<Renderer>().material.SetVector(m_swaperVectorPropertyId, new Vector4(m_direction.x, m_direction.y, m_direction.z, aspect));
                }

                for (int i = 0; i < m_registeredObjectsBunch[colorType].Count; ++i)
                {
                    var renderers = m_registeredObjectsBunch[colorType][i].renderers;

                    for (int n=0, count = renderers.Count; n < count; ++n)
                    {
                        var renderer = renderers[n];
                        renderer.material.SetVector(m_swaperVectorPropertyId, new Vector4(m_direction.x, m_direction.y, m_direction.z, aspect));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the background tweens, gives every single object and bunch the swap material with
    /// both palette colors, the direction and the starting radius, then runs Step once. The
    /// palettes, camera and direction must be set before the action starts.
    /// </summary>
    protected override void OnStart()
    {
        Material material = null;

        // Each tween only runs when the two palettes differ for that corner; an unchanged corner
        // stays idle and counts as finished in Step.
        if (this.updateBackgroundCorners)
        {
            // Update background swapper
            if (paletteA.backgroundTopLeft != paletteB.backgroundTopLeft)
            {
                m_interpolateBackgroundTopLeftColor.Set(paletteA.backgroundTopLeft, paletteB.backgroundTopLeft);
                m_interpolateBackgroundTopLeftColor.Execute();
            }

            if (paletteA.backgroundTopRight != paletteB.backgroundTopRight)
            {
                m_interpolateBackgroundTopRightColor.Set(paletteA.backgroundTopRight, paletteB.backgroundTopRight);
                m_interpolateBackgroundTopRightColor.Execute();
            }

            if (paletteA.backgroundDownLeft != paletteB.backgroundDownLeft)
            {
                m_interpolateBackgroundDownLeftColor.Set(paletteA.backgroundDownLeft, paletteB.backgroundDownLeft);
                m_interpolateBackgroundDownLeftColor.Execute();
            }

            if (paletteA.backgroundDownRight != paletteB.backgroundDownRight)
            {
                m_interpolateBackgroundDownRightColor.Set(paletteA.backgroundDownRight, paletteB.backgroundDownRight);
                m_interpolateBackgroundDownRightColor.Execute();
            }

            if (paletteA.vignetteWeight != paletteB.vignetteWeight)
            {
                m_interpolateBackgroundVignetteWeight.Set(paletteA.vignetteWeight, paletteB.vignetteWeight);
                m_interpolateBackgroundVignetteWeight.Execute();
            }
        }


        // With neither mode matched, material stays null and renderers would be given no material.
        switch (expandMode)
        {
            case ExpandMode.Circle:
                material = m_swapMaterialCircle;
                break;
            case ExpandMode.Band:
                material = m_swapMaterialBand;
                break;
        }

        // Written into the w of _SwapVector at start; SetDirection and General mode write the
        // camera aspect there instead.
        var angle = 0.0f;

        for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
        {
            for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
            {
                // Swap before reading renderer.material below so the colors go onto this
                // renderer's own instance of the swap material.
                m_registeredObjects[colorType][i].SetSwapMaterial(material);

                var renderer = m_registeredObjects[colorType][i].renderer;
                // The index in the list is the color type, so slot 2 reads the palettes' color for
                // type 2 in both palettes.
                var mat = renderer.GetComponent<Renderer>().material;
                mat.SetColor(m_colorAPropertyId, (GetColor((Palette.ColorType)colorType, paletteA)));
                mat.SetColor(m_colorBPropertyId, (GetColor((Palette.ColorType)colorType, paletteB)));
                mat.SetVector(m_swaperVectorPropertyId, new Vector4( m_direction.x, m_direction.y, m_direction.z, angle));
                // Every object starts with the action's current radius; PerObject tweens overwrite
                // it once the object is reached.
                renderer.material.SetVector(m_swaperPosPropertyId, new Vector4(centerPos.x, centerPos.y, centerPos.z, radius));
            }

            for (int i = 0; i < m_registeredObjectsBunch[colorType].Count; ++i)
            {
                m_registeredObjectsBunch[colorType][i].SetSwapMaterial(material);

                var renderers = m_registeredObjectsBunch[colorType][i].renderers;

                for (int n = 0, count = renderers.Count; n < count; ++n)
                {
                    var renderer = renderers[n];
                    var mat = renderer.GetComponent<Renderer>().material;
                    mat.SetColor(m_colorAPropertyId, (GetColor((Palette.ColorType)colorType, paletteA)));
                    mat.SetColor(m_colorBPropertyId, (GetColor((Palette.ColorType)colorType, paletteB)));
                    mat.SetVector(m_swaperVectorPropertyId, new Vector4(m_direction.x, m_direction.y, m_direction.z, angle));
                    renderer.material.SetVector(m_swaperPosPropertyId, new Vector4(centerPos.x, centerPos.y, centerPos.z, radius));
                }
            }
        }

        // Execute first step to init properly the position of all object
        Step();
    }

    /// <summary>
    /// Puts each single object's saved material back and sets its color to paletteB's color for its
    /// slot, so it keeps the new look without the swap shader.
    /// </summary>
    protected override void OnFinish()
    {
        for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
        {
            for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
            {
                m_registeredObjects[colorType][i].RestoreMaterial();
                m_registeredObjects[colorType][i].renderer.material.color = GetColor((Palette.ColorType)colorType, paletteB);
            }
        }
    }

    /// <summary>
    /// Same restore as OnFinish: saved material back and paletteB's color set.
    /// </summary>
    protected override void OnStop()
    {
        for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
        {
            for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
            {
                m_registeredObjects[colorType][i].RestoreMaterial();
                m_registeredObjects[colorType][i].renderer.material.color = GetColor((Palette.ColorType)colorType, paletteB);
            }
        }
    }

    /// <summary>
    /// Starts as finished and is cleared by any running background tween or by any object reached
    /// or still expanding. PerObject mode tests unreached objects against the current front and
    /// starts their tweens. Stopped is returned only after waitTime and when nothing is still
    /// running.
    /// </summary>
    protected override lemon.ActionStatus Step()
    {
        // Each check below can only clear this flag, never set it back to true.
        bool allObjectsExpanded = true;

        // Check if background is finished
        allObjectsExpanded &= !m_interpolateBackgroundTopLeftColor.isActive;
        allObjectsExpanded &= !m_interpolateBackgroundTopRightColor.isActive;
        allObjectsExpanded &= !m_interpolateBackgroundDownLeftColor.isActive;
        allObjectsExpanded &= !m_interpolateBackgroundDownRightColor.isActive;
        allObjectsExpanded &= !m_interpolateBackgroundVignetteWeight.isActive;

        // Any other mode value does nothing here, and only the background tweens and waitTime
        // decide the end.
        switch( this.swapMode)
        {
            // Only single objects are updated in this mode.
            case SwapMode.General:
                {
                    for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
                    {
                        for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
                        {
                            m_registeredObjects[colorType][i].renderer.material.SetVector(m_swaperPosPropertyId, new Vector4(centerPos.x, centerPos.y, centerPos.z, radius));
                            // Zero direction with the camera aspect in w.
                            m_registeredObjects[colorType][i].renderer.material.SetVector(m_swaperVectorPropertyId, new Vector4(0.0f, 0.0f, 0.0f, camera.aspect));
                        }
                    }
                }
                break;

                case SwapMode.PerObject:
                {
                        // Swap center and unit direction in screen pixels, used by both reach
                        // tests below.
                        Vector3 center = camera.WorldToScreenPoint(this.centerPos);
                        Vector3 direction = (camera.WorldToScreenPoint(this.centerPos + this.direction) - center).normalized;
                        Vector3 factor = new Vector3(direction.x.FloatToSign(), direction.y.FloatToSign(), 0.0f);
                        // Screen vector from the center to the point radius along the direction,
                        // which gives the front's reach in pixels for this step.
                        Vector3 posAux = camera.WorldToScreenPoint(this.centerPos + this.direction * this.radius) - center;


                        switch (this.expandMode)
                        {
                            case ExpandMode.Circle:
                                {
                                    // Squared reach, compared with squared distances so no square
                                    // root is needed per object.
                                    float sqrMagnitude = posAux.sqrMagnitude;

                                    // Check which objects are covered by current swapper radius
                                    for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
                                    {
                                        for (int i = 0; i < m_registeredObjects[colorType].Count; ++i)
                                        {
                                            var object2 = m_registeredObjects[colorType][i];
                                            if (!object2.reached)
                                            {
                                                Vector3 pos2 = camera.WorldToScreenPoint(object2.renderer.bounds.max);
                                                Vector3 objectCenter = camera.WorldToScreenPoint(object2.renderer.bounds.center);
                                                Vector3 size = pos2 - objectCenter;
                                                // Corner of the object's screen bounds opposite
                                                // factor, used as the point the front must reach.
                                                Vector3 far = objectCenter + Vector3.Scale(size, -factor);

                                                // True once that corner is nearer the center than
                                                // the reach, e.g. a corner 30 pixels away with a 40
                                                // pixel reach gives 900 < 1600.
                                                if ((center - far).sqrMagnitude < sqrMagnitude)
                                                {
                                                    float diffMag = (far - center).magnitude;

                                                    {
                                                        // Pixel distances become world radii by offsetting
                                                        // from the middle of the screen at the center's
                                                        // depth and taking the world point's length.
                                                        Vector3 start = camera.ScreenToWorldPoint(new Vector3((center - far).magnitude + camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, center.z));
                                                        Vector3 end = camera.ScreenToWorldPoint(new Vector3(diffMag + camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, center.z));
                                                        float startRadius = start.magnitude;
                                                        float endRadius = end.magnitude;

                                                        object2.expand.start = startRadius;
                                                        object2.expand.end = endRadius;
                                                        object2.expand.time = this.objectExpandTime;
                                                        object2.expand.Execute();
                                                        object2.reached = true;
                                                        allObjectsExpanded = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;

                            case ExpandMode.Band:
                                {
                                    // Band reach is measured along the direction, so the plain
                                    // length is used rather than its square.
                                    float mag = posAux.magnitude;

                                    // Check which objects are covered by current swapper radius
                                    for (int colorType = 0; colorType < m_registeredObjects.Length; ++colorType)
                                    {
                                        for (int i=0; i < m_registeredObjects[colorType].Count; ++i)
                                        {
                                            var object2 = m_registeredObjects[colorType][i];
                                            if (!object2.reached)
                                            {
                                                {
                                                    Vector3 pos2 = camera.WorldToScreenPoint(object2.renderer.bounds.max);
                                                    Vector3 objectCenter = camera.WorldToScreenPoint(object2.renderer.bounds.center);
                                                    Vector3 size = pos2 - objectCenter;
                                                    Vector3 far = objectCenter + Vector3.Scale(size, -factor);
                                                    Vector3 diff = far - center;

                                                    {
                                                        // Signed distance of the near corner along the
                                                        // screen direction; the absolute value below also
                                                        // lets the band reach objects behind the center.
                                                        float dot = Vector3.Dot(diff, direction);
                                                        // For example, with a reach of 200 pixels a corner
                                                        // at -150 along the direction is reached and one at
                                                        // 250 is not.
                                                        if (Mathf.Abs(dot) < mag)
                                                        {
                                                            // Opposite corner, giving the distance the tween
                                                            // must grow to for the band to cover the whole
                                                            // object.
                                                            Vector3 center1 = objectCenter + Vector3.Scale(size, factor);
                                                            float dot1 = Vector3.Dot(center1 - center, direction);

                                                            // Same pixel to world conversion as
                                                            // ExpandMaterialRadius.Step, so the two give
                                                            // matching radii.
                                                            Vector3 start = camera.ScreenToWorldPoint(new Vector3(dot + camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, center.z));
                                                            Vector3 end = camera.ScreenToWorldPoint(new Vector3(dot1 + camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, center.z));
                                                            float startRadius = start.magnitude;
                                                            float endRadius = end.magnitude;

                                                            object2.expand.start = startRadius;
                                                            object2.expand.end = endRadius;
                                                            object2.expand.time = this.objectExpandTime;
                                                            object2.expand.Execute();
                                                            object2.reached = true;
                                                            allObjectsExpanded = false;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A reached object holds back the finish until its
                                                // tween is no longer active.
                                                allObjectsExpanded &= !object2.expand.isActive;
                                            }
                                        }

                                        for (int i = 0; i < m_registeredObjectsBunch[colorType].Count; ++i)
                                        {
                                            var object2 = m_registeredObjectsBunch[colorType][i];
                                            if (!object2.reached)
                                            {
                                                // The bunch is tested as one box around all of its
                                                // members.
                                                var bounds = object2.GetBounds();

                                                Vector3 pos2 = camera.WorldToScreenPoint(bounds.max);
                                                Vector3 objectCenter = camera.WorldToScreenPoint(bounds.center);
                                                Vector3 size = pos2 - objectCenter;
                                                Vector3 far = objectCenter + Vector3.Scale(size, -factor);
                                                Vector3 diff = far - center;

                                                float dot = Vector3.Dot(diff, direction);
                                                if (Mathf.Abs(dot) < mag)
                                                {
                                                    Vector3 center1 = objectCenter + Vector3.Scale(size, factor);
                                                    float dot1 = Vector3.Dot(center1 - center, direction);

                                                    Vector3 start = camera.ScreenToWorldPoint(new Vector3(dot + camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, center.z));
                                                    Vector3 end = camera.ScreenToWorldPoint(new Vector3(dot1 + camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, center.z));
                                                    float startRadius = start.magnitude;
                                                    float endRadius = end.magnitude;

                                                    var time = this.objectExpandTime;
                                                    // Starts the shared tween at once with ExecuteNow,
                                                    // so every member's radius begins changing together.
                                                    object2.Expand(startRadius, endRadius, time);
                                                    object2.reached = true;
                                                    allObjectsExpanded = false;
                                                }
                                            }
                                            else
                                            {
                                                // A reached bunch holds back the finish while its
                                                // shared tween is running.
                                                allObjectsExpanded &= !object2.IsExpanding();
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                 }
                break;
        }

        // Return finished after an extra time
        return m_acccumTime >= waitTime && allObjectsExpanded ? ActionStatus.Stopped : ActionStatus.Started;
    }

    /// <summary>
    /// Maps a color type to the matching palette field; used with the list slot index cast to a
    /// color type.
    /// </summary>
    public static Color GetColor(Palette.ColorType colorToSwap, Palette palette)
    {
        switch (colorToSwap)
        {
            case Palette.ColorType.Player1:
                return palette.player1;
            case Palette.ColorType.Player2:
                return palette.player2;
            case Palette.ColorType.Player3:
                return palette.player3;
            case Palette.ColorType.Player4:
                return palette.player4;
            case Palette.ColorType.Special:
                return palette.special;
            case Palette.ColorType.Attack:
                return palette.attack;
            case Palette.ColorType.Background:
                return palette.background;
            case Palette.ColorType.Enemy:
                return palette.enemy;
        }

        // Any color type not listed falls back to black.
        return Color.black;
    }

    //--------------------------------------------------------------------//
    // SWAPPER
    //--------------------------------------------------------------------//

    private void SetCircleMode(Vector3 origin)
    {
    }


}
