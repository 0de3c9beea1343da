/*
 * Builds and animates the square play area for a Unity scene: four walls, their sizes, the area's
 * rotation and the camera distance. Init gets the sibling platform and behaviour components,
 * creates the walls, then builds reusable action objects that are kept in fields and handed out
 * through getters. DetermineNextSize picks a target width, and GenerateScenario turns it into
 * per-wall targets, camera moves and danger-wall activations according to the current generate
 * mode. The appear, hide, impact and replica actions must be run by the caller. After
 * GenerateScenario, onSetScenarioSize is dispatched.
 */
using UnityEngine;
using lemon;
using Rewired;

namespace flatHeroes
{
public class ScenarioArea : MonoBehaviour {

    /// <summary>
    /// First instance to wake becomes the shared instance; later instances leave it unchanged.
    /// </summary>
    public static ScenarioArea main = null;
    public float wallThickness = 0.1f;
    public float wallDepth = 2f;
    public float rotationTime = 0.6f;
    public bool fitCamera = true;
    
    public enum DisapearMode
    {
         Decompose,
         ScaleDown,
         Snap 
    }

    public enum GenerateMode {
        Compose,
        Adapt,
        ScaleUp,
        Snap,
    }

    public enum ScenarioSize {
        Small,
        Medium,
        Big,
        Huge,
        Count
    }

    public float m_width;
    public float m_height;
    public Wall cubeWallPrefab;
    
    /// <summary>
    /// Wall i faces side i; the side order 0..3 is the same one GetSideDisplacementOutDirection
    /// uses (down, right, up, left).
    /// </summary>
    Wall[] m_walls;
    int m_numSides = 4;

    float m_animationTime;

    float[] m_musicSamples = new float[64];

    ActionParallelList m_appearAnimation;
    ActionList m_showInmediate;
    ActionParallelList m_deactiveRenderers;
    ActionParallelList m_activateRenderers;
    ActionList m_hideAnimation;
    ActionParallelList m_impactAnimation;
    ActionParallelList m_replaceByReplica;

    /// <summary>
    /// Selects the wall entry style in GenerateScenario; only 0 to 4 have a branch, and 3 is the
    /// one used unless changed.
    /// </summary>
    int m_animationType = 3;
    public ScenarioPlatforms c_scenarioPlatforms;
    public ScenarioBehaviour c_scenarioBehaviour;

    DelayedAction[] m_delayedWallPositionIn;
    PositionInterpolation[] m_interpolatePos;
    PositionInterpolation[] m_interpolateOutPos;
    PositionInterpolation[] m_impactReaction;
    PositionInterpolation[] m_impactCalmDown;
    Wall.SizeInterplation[] m_interpolateSize;

    /// <summary>
    /// Danger state of each wall from the last generation, so a wall is recoloured only when it
    /// newly becomes dangerous.
    /// </summary>
    bool[] m_previusDangerWallStatus;
    RotationInterpolation m_rotation;

    public static lemon.Event onSetScenarioSize = new lemon.Event();

    CameraPositionInterpolation m_cameraPositionInterpolationPrev;
    CameraPositionInterpolation m_cameraPositionInterpolationPost;
    ActionParallelList m_activateDangerElements;

    public ScenarioArea.GenerateMode m_generateMode;
    public Vector3 m_scaleUpStartPosition;
    public Vector3 m_scaleUpStartScale;

    public ScenarioReplica replica {get; private set;}
    public int colorOffset
    {
        get { return m_colorOffset; }
        set { SetColorOffset(value); }
    }

    void Awake()
    {
        if (main == null)
        {
            main = this;
        }
    }

    /// <summary>
    /// Order matters: the components are initialised before CreateWalls, and CreateAnimations needs
    /// both the walls and c_scenarioBehaviour. fitCamera is read while the animations are built, so
    /// changing it after Init does not change the appear animation.
    /// </summary>
    public void Init() {
        if (TestSettings.Get().trailerStageHowTo)
        {
            fitCamera = false;
        }
        transform.position = -Vector3.forward * 0.01f;
        // The backing field already starts at 0, so SetColorOffset sees no change and does not
        // touch m_walls, which is still null here.
        colorOffset = 0; //palletes are not initilaized yet
        c_scenarioPlatforms = GetComponent(typeof(ScenarioPlatforms)) as ScenarioPlatforms;
        c_scenarioBehaviour = GetComponent(typeof(ScenarioBehaviour)) as ScenarioBehaviour;
        c_scenarioPlatforms.Init(this);
        c_scenarioBehaviour.Init(this);
        CreateWalls();
        CreateAnimations();
        
    }

    /// <summary>
    /// These getters return the same shared action instances each time, so running one twice reuses
    /// its state.
    /// </summary>
    public Action Hide()
    {
        return m_hideAnimation;
    }

    public Action ActivateRenderers()
    {
        return m_activateRenderers;
    }

    public Action DeactiveWallsRenderers()
    {
        return m_deactiveRenderers;
    }

    ScenarioSize m_scenarioSize;
    public float nextScenarioSize { get { return m_nextScenarioSize; } }
    public ScenarioSize scenarioSize { get { return m_scenarioSize; } }
    
    float m_nextIconScale;
    float m_nextScenarioSize;
    /// <summary>
    /// Picks a target width within ±20% of a base per size: Small gives 3.2 to 4.8 with icon scale
    /// 0.55, Medium 4.8 to 7.2, Big 7.2 to 10.8, Huge 9.6 to 14.4. Count matches no case and gives
    /// 0.8 to 1.2 with icon scale 1.
    /// </summary>
    public void DetermineNextSize(ScenarioSize scenarioSize)
    {
        m_scenarioSize = scenarioSize;
        m_nextIconScale = 1;
        float iWant = 1;
        switch (scenarioSize)
        {
            case ScenarioSize.Small:
                iWant = 4;
                m_nextIconScale = 0.55f;
                break;
            case ScenarioSize.Medium:
                iWant = 6;
                break;
            case ScenarioSize.Big:
                m_nextIconScale = 1.5f;
                iWant = 9;
                break;
            case ScenarioSize.Huge:
                m_nextIconScale = 2.2f;
                iWant = 12;
                break;
        }
        m_nextScenarioSize = UnityEngine.Random.Range((float)iWant * 0.8f, (float)iWant * 1.2f);
    }

    /// <summary>
    /// Uses the width as given and scales icons against a base of 6, so 12 gives icon scale 2.
    /// m_scenarioSize is left unchanged.
    /// </summary>
    public void DetermineNextSize(float scenarioSize)
    {
        m_nextIconScale = scenarioSize / 6;
        m_nextScenarioSize = scenarioSize;
    }

    /// <summary>
    /// Reads the live local position of wall 1 rather than m_width, so during an animation it
    /// reports the width in motion; max of |x| and |y| holds whichever axis the wall lies on.
    /// </summary>
    public float GetCurrentWidth()
    {
        return Mathf.Max(Mathf.Abs(m_walls[1].transform.localPosition.x), Mathf.Abs(m_walls[1].transform.localPosition.y));
    }

    /// <summary>
    /// Only wall 0's interpolations are checked, along with the whole impact animation.
    /// </summary>
    public bool IsExpanding()
    {
        return m_interpolateOutPos[0].IsActive() || m_interpolatePos[0].IsActive() || m_impactAnimation.IsActive();
    }

    /// <summary>
    /// Sets up the shared actions for the next appearance but does not run them, except the walls
    /// that Snap places directly and the deactivation of walls that stop being dangerous. It needs
    /// a prior DetermineNextSize; otherwise width and icon scale are 0.
    /// </summary>
    public void GenerateScenario()
    {
        float width = m_nextScenarioSize;
        float iconScale = m_nextIconScale;
        Quaternion currentRotation = transform.rotation;
        // The rotation is reset while walls are placed and is set or restored at the end.
        transform.rotation = Quaternion.identity;
        ModifierManager.Get().SetIconScale(iconScale);
        
        // True only when growing; for example 6 to 9 is true, 9 to 6 or an equal size is false.
        bool changedSize = width > m_width;       
        
        m_width = width * 1f;
        m_height = width * 1f;
        // The camera sits back by twice the width, so width 6 gives z = -12.
        Vector3 near = new Vector3(0, 0, -m_width * 2);

        switch (m_generateMode)
        {
            case GenerateMode.Compose:
                if (!TestSettings.Get().trailerStageHowTo) 
                {
                    CameraManager.Get().SetCameraPosition(new Vector3(0, 0, -m_width * 2));
                }
                m_cameraPositionInterpolationPrev.SetTime(0);
                m_cameraPositionInterpolationPost.SetTime(0);
                m_cameraPositionInterpolationPrev.Set(near, near);
                m_cameraPositionInterpolationPost.Set(near, near);
                break;
            // Growing moves the camera out through the Prev interpolation over 0.3 s and holds
            // Post; shrinking holds Prev and moves the camera in through Post.
            case GenerateMode.Adapt:
                if (changedSize)
                {
                    m_cameraPositionInterpolationPrev.Set(CameraManager.Get().GetCameraPosition(), near);
                    m_cameraPositionInterpolationPost.Set(near, near);
                    m_cameraPositionInterpolationPrev.SetTime(0.3f);
                    m_cameraPositionInterpolationPost.SetTime(0f);
                }
                else
                {
                    m_cameraPositionInterpolationPrev.Set(CameraManager.Get().GetCameraPosition(), CameraManager.Get().GetCameraPosition());
                    m_cameraPositionInterpolationPost.Set(CameraManager.Get().GetCameraPosition(), near);
                    m_cameraPositionInterpolationPrev.SetTime(0f);
                    m_cameraPositionInterpolationPost.SetTime(0.3f);
                }
                break;
            // Both interpolations get zero duration, and the camera jumps to the final distance
            // when fitCamera is on.
            case GenerateMode.Snap:
                if (changedSize)
                {
                    m_cameraPositionInterpolationPrev.Set(CameraManager.Get().GetCameraPosition(), near);
                    m_cameraPositionInterpolationPost.Set(near, near);
                }
                else
                {
                    m_cameraPositionInterpolationPrev.Set(CameraManager.Get().GetCameraPosition(), CameraManager.Get().GetCameraPosition());
                    m_cameraPositionInterpolationPost.Set(CameraManager.Get().GetCameraPosition(), near);
                }
                m_cameraPositionInterpolationPrev.SetTime(0f);
                m_cameraPositionInterpolationPost.SetTime(0);
                if(fitCamera) CameraManager.Get().SetCameraPosition(near);
                break;
        }


        // Emptied so that only walls dangerous in this generation get activation actions.
        m_activateDangerElements.Clear();
        
        // Integer division: 360 / 4 = 90, so wall i turns to i*90 + 180 degrees (180, 270, 360,
        // 450).
        float angle = 360 / m_numSides;
        
        for (int i = 0; i < m_walls.Length; i++)
        {
            int sideIndex = i;

            if (i == 2) sideIndex = 2;
            else if (i == 2) sideIndex = 2;
            
            float dimension = i % 2 == 0 ? m_height: m_width;
            Vector3 offset = i % 2 == 0 ? Vector3.up : Vector3.right;
            offset *= Utils.BoolToSign(i == 0 || i == 3);
            
            Vector3 offset2 = i % 2 == 0 ? Vector3.right : Vector3.up;
            offset2 *= Utils.BoolToSign(i == 0 || i == 1);
            
            m_walls[i].transform.parent = transform;    
            m_walls[i].transform.rotation = Quaternion.identity;          
            m_walls[i].transform.Rotate(0, 0, i * angle + 180);
            // Uses the target width and height, not the current ones, so toPos is where the wall
            // ends up.
            Vector3 toPos = CalculateWallPos(sideIndex, m_width, m_height, wallThickness);
            Transform wall = m_walls[i].transform;
            
            
            Vector3 from = Vector3.zero;
            m_animationTime = 0.6f;
            m_delayedWallPositionIn[i].delayTime = 0;          
            
            if (m_animationType == 0)
            {
                from = new Vector3(toPos.x, toPos.y, UnityEngine.Random.Range(50f, 200f));                
            }
            else if (m_animationType == 1)
            {
                from = new Vector3(toPos.x, toPos.y, 0) + (offset2 * 20);
                m_animationTime = 1.2f;
            }
            else if (m_animationType == 2)
            {
                from = new Vector3(toPos.x, toPos.y, 0) + GetSideDisplacementOutDirection(sideIndex) * m_width * 1.4f;   
                m_animationTime = 0.5f;
            }
            else if (m_animationType == 3)
            {
                // Walls start outward by 1.2 widths; with width 6, wall 0 starts 7.2 units below
                // its target. Outside Adapt, the delays stagger the walls: 0, 0.08, 0.16 and 0.24
                // s.
                from = new Vector3(toPos.x, toPos.y, 0) + GetSideDisplacementOutDirection(sideIndex) * m_width * 1.2f; 
                if (m_generateMode != GenerateMode.Adapt) m_delayedWallPositionIn[i].delayTime = i * 0.08f;
                else
                    m_delayedWallPositionIn[i].delayTime = 0f;
                m_animationTime = 0.4f;
            }
            else if (m_animationType == 4)
            {
                from = new Vector3(toPos.x, toPos.y, 0) + GetSideDisplacementInDirection(sideIndex) * 20;   
                m_animationTime = 1.2f;
            }





            Vector3 localToPos = new Vector3(toPos.x, toPos.y, 0);
            // An impact pushes the wall outward by 5% of its length (0.3 units for length 6) and
            // then settles it back at toPos.
            m_impactReaction[i].Set(toPos + GetSideDisplacementOutDirection(sideIndex) * dimension * 0.05f);
            m_impactCalmDown[i].Set(toPos);

            switch (m_generateMode)
            {
                // Compose clears the previous danger state, so a dangerous wall is recoloured
                // again.
                case GenerateMode.Compose:
                    m_previusDangerWallStatus[i] = false;
                    // This sets the world position, while the interpolation itself works on local
                    // values.
                    wall.position = from;
                    m_interpolatePos[i].Set(from, localToPos, m_animationTime, Ease.OutQuad);
                    break;
                case GenerateMode.Adapt:
                    m_interpolatePos[i].Set(wall.position, localToPos, m_animationTime, Ease.Linear);
                    if (Mathf.Abs((wall.position - localToPos).sqrMagnitude) < 0.001f) //cuando es igual la posicion a la que tiene que llegar, despues de multiplicar el positionInterpolation nos sale -0.000001276 por el factor de interpolacion
                        m_interpolatePos[i].SetTime(0f);
                    break;
                case GenerateMode.Snap:
                    m_interpolatePos[i].Set(wall.position, localToPos, m_animationTime, Ease.Linear);
                    m_interpolatePos[i].SetTime(0f);
                    m_delayedWallPositionIn[i].delayTime = 0f;
                    // Snap places the wall now; the zero-time interpolation then only confirms the
                    // target.
                    m_walls[i].transform.localPosition = localToPos;
                    break;

            }

            // Hiding sends each wall back out to its entry point and starts from wherever the wall
            // is at that moment.
            m_interpolateOutPos[i].Set(from, m_animationTime, Ease.InQuad);
            m_interpolateOutPos[i].useCurrentValueAsStart = true;

            // The duration is chosen here and the endpoints are set after the switch, so for
            // Compose and Snap the start already equals the target.
            switch (m_generateMode)
            {
                case GenerateMode.Compose:
                    m_walls[i].SetSize(new Vector3(dimension, wallThickness, wallDepth));
                    m_interpolateSize[i].SetTime(0f);
                    break;
                case GenerateMode.Adapt:
                    // Exact vector equality skips the resize when the wall already has the target
                    // size.
                    m_interpolateSize[i].SetTime(m_animationTime);
                    if (m_walls[i].GetSize() == new Vector3(dimension, wallThickness, wallDepth))
                    {
                        m_interpolateSize[i].SetTime(0f);
                    }
                    break;
                case GenerateMode.Snap:
                    m_walls[i].SetSize(new Vector3(dimension, wallThickness, wallDepth));//sets the size of the wall directly
                    m_interpolateSize[i].SetTime(0f);
                    break;
            }

            m_interpolateSize[i].Set(m_walls[i].GetSize(), new Vector3(dimension, wallThickness, wallDepth));//interpolates to the final size

            bool isDangerWall = false;
            // The danger flags come from the level in Challenges, TrialsSingle and Coop, and from
            // the game mode otherwise.
            switch (Game.Get().GetMode())
            {
                case Game.Mode.Challenges:
                case Game.Mode.TrialsSingle:
                case Game.Mode.Coop:
                    isDangerWall = LevelManager.current.dangerWalls[i];
                break;
              default:
                isDangerWall = GameMode.current.dangerWalls[i];
                break;
            }

            if (isDangerWall)
            {
                if (!m_previusDangerWallStatus[i])
                {
                    m_walls[i].SetColor();
                }
                // The activation is queued, not run; the appear animation starts it after a 1 s
                // delay.
                m_activateDangerElements.Add(m_walls[i].c_dangerObject.GetActivateAction());
            }
            else
            {
                // A wall that is no longer dangerous is switched off immediately, outside any
                // animation.
                if (m_walls[i].c_dangerObject.m_active)
                {
                    m_walls[i].c_dangerObject.GetDeactivateAction().Execute();
                }
                m_walls[i].SetColor();
            }
            
            m_previusDangerWallStatus[i] = isDangerWall;
        }

        // Platforms use mainSide before it is remapped; the swap of 1 and 3 applies only to the
        // rotation, and the field keeps the swapped value afterward.
        c_scenarioPlatforms.SetupPlatforms(mainSide);
        if (mainSide == 1) {
            mainSide = 3;
        } else if (mainSide == 3) {
            mainSide = 1;
        }
        // mainSide 1 becomes 3 and gives 270 degrees; 0 gives 0 and 2 gives 180.
        Vector3 eulerRotation = new Vector3(0, 0, 90 * mainSide);  
        if (mainSide != m_previousSide) {      
            m_rotation.Set(currentRotation, Quaternion.Euler(eulerRotation));
            switch (m_generateMode)
            {             
                // Adapt restores the old rotation and turns over 0.4 s; the other listed modes
                // jump to the target.
                case GenerateMode.Adapt:
                    transform.rotation = currentRotation;
                    m_rotation.SetTime(0.4f);
                    break;
                case GenerateMode.Compose:
                case GenerateMode.Snap:
                case GenerateMode.ScaleUp:
                    transform.rotation = Quaternion.Euler(eulerRotation);
                    m_rotation.SetTime(0f);
                    break;
            }
        } else {
            // The rotation was reset to identity earlier, so this lands on the target directly,
            // and the zero-time interpolation keeps it there.
            transform.Rotate(eulerRotation);
            m_rotation.Set(transform.rotation, Quaternion.Euler(eulerRotation));
            m_rotation.SetTime(0f);
        }
        m_previousSide = mainSide;
        // Listeners are notified after every target has been set, but before any animation has
        // run.
        onSetScenarioSize.Dispatch();
    }

    public int mainSide;
    int m_previousSide;
    int m_colorOffset;

    /// <summary>
    /// Walls are parked 1000 units along x, out of view, until the first generation moves them.
    /// </summary>
    void CreateWalls() {

        m_walls = new Wall[m_numSides];
        for (int i = 0; i < m_walls.Length; i++)
        {            
            m_walls[i] = Wall.GenerateObject(i, this);
            m_walls[i].transform.localPosition = new Vector3(1000, 0, 0);
        }
        
        replica = ScenarioReplica.GenerateObject(this);
        replica.gameObject.SetActive(false);
        ActivateBouncyWalls(false);
    }

    /// <summary>
    /// Puts the wall's centre half the side length away from the origin along offset, and shifts it
    /// by half the thickness along offset2, so the thin walls meet at the corners. The signs come
    /// from Utils.BoolToSign on the wall index.
    /// </summary>
    public static Vector3 CalculateWallPos(int wallIndex, float width, float height, float wallThickness)
    {
        float dimension = wallIndex % 2 == 0 ? height : width;
        Vector3 offset = wallIndex % 2 == 0 ? Vector3.up : Vector3.right;
        offset *= Utils.BoolToSign(wallIndex == 0 || wallIndex == 3);
        
        Vector3 offset2 = wallIndex % 2 == 0 ? Vector3.right : Vector3.up;
        offset2 *= Utils.BoolToSign(wallIndex == 0 || wallIndex == 1);
        
        
        return -offset * dimension * 0.5f + offset2 * wallThickness * 0.5f;
    }


    /// <summary>
    /// Walls are notified only when the value really changes.
    /// </summary>
    void SetColorOffset(int newOffset)
    {
        bool changed = m_colorOffset != newOffset;
        m_colorOffset = newOffset;
        if (changed)
        {
            for (int i = 0; i < m_walls.Length; i++)
            {
                m_walls[i].OnColorOffsetChanged();
            }
        }
    }

    public void SetGenerateModeSnap()
    {
        this.m_generateMode = GenerateMode.Snap;
    }

    public void SetGenerateModeGenerate()
    {
        this.m_generateMode = GenerateMode.Compose;
    }

    public void SetGenerateModeAdapt()
    {
        this.m_generateMode = GenerateMode.Adapt;
    }

    /// <summary>
    /// Stores where and how large the area starts for the ScaleUp mode. In GenerateScenario,
    /// ScaleUp has no case in the camera, position or size switches, so those interpolations keep
    /// their previous settings.
    /// </summary>
    public void SetGenerateModeScaleUp(Vector3 startPosition, Vector3 startScale)
    {
        this.m_scaleUpStartPosition = startPosition;
        this.m_scaleUpStartScale = startScale;
        m_generateMode = GenerateMode.ScaleUp;
    }

    public void ActivateBouncyWalls(bool active)
    {
        for (int i = 0; i < m_walls.Length; i++)
        {
            m_walls[i].c_bouncyWall.enabled = active;
        }
    }

    /// <summary>
    /// There is no range check; valid indices are 0 to 3.
    /// </summary>
    public Wall GetWall(int index)
    {
        return m_walls[index];
    }

    /// <summary>
    /// Builds every reusable action once. The per-wall arrays are filled in wall order, so index i
    /// always refers to wall i.
    /// </summary>
    void CreateAnimations()
    {
        m_appearAnimation = new ActionParallelList();
        m_appearAnimation.name = "scenario appear animation";
        m_showInmediate = new ActionList();
        m_activateRenderers = new ActionParallelList();

        m_hideAnimation = new ActionList();
        m_impactAnimation = new ActionParallelList();

        m_previusDangerWallStatus = new bool[m_numSides];

        // Groups the area rotation with every wall's delayed move-in and resize, so
        // GenerateScenario only changes their targets and durations.
        m_rotation = new RotationInterpolation(transform, Vector3.zero, 0.6f, Ease.InOutCubic);
        ActionParallelList rotateControll = new ActionParallelList();
        rotateControll.Add(m_rotation);


        ActionParallelList hideAnimationContent = new ActionParallelList();
        // With logoOnKill, the hide content and the platform deactivation get larger time factors
        // (30 and 5).
        if (TestSettings.Get().logoOnKill) {
            hideAnimationContent.timeFactor = 30;
        }
        m_deactiveRenderers = new ActionParallelList();

        // Hiding adds the fly-out content, then renderer deactivation, then stopping the
        // behaviour's rotation, in that order.
        m_hideAnimation.Add(hideAnimationContent);
        m_hideAnimation.Add(m_deactiveRenderers);
        m_hideAnimation.Add(new StopAction(c_scenarioBehaviour.GetRotateAction()));

        m_delayedWallPositionIn = new DelayedAction[m_numSides];
        m_interpolatePos = new PositionInterpolation[m_numSides];
        m_interpolateOutPos = new PositionInterpolation[m_numSides];
        m_interpolateSize = new Wall.SizeInterplation[m_numSides];

        m_impactReaction = new PositionInterpolation[m_numSides];
        m_impactCalmDown = new PositionInterpolation[m_numSides];
        m_activateDangerElements = new ActionParallelList();
        for (int i = 0; i < m_walls.Length; i++)
        {
            m_activateRenderers.Add(new ActivateRenderer(m_walls[i].gameObject, true, true));

            m_deactiveRenderers.Add(new ActivateRenderer(m_walls[i].gameObject, false, true));

            m_interpolatePos[i] = new PositionInterpolation(m_walls[i].transform, Vector3.zero, 0, Ease.Linear);
            m_interpolatePos[i].useLocalValues = true;

            m_delayedWallPositionIn[i] = new DelayedAction(m_interpolatePos[i], 0);
            rotateControll.Add(m_delayedWallPositionIn[i]);

            m_interpolateOutPos[i] = new PositionInterpolation(m_walls[i].transform, Vector3.zero, 0, Ease.Linear);
            m_interpolateOutPos[i].useCurrentValueAsStart = true;
            m_interpolateOutPos[i].useLocalValues = true;
            hideAnimationContent.Add(m_interpolateOutPos[i]);

            m_interpolateSize[i] = new Wall.SizeInterplation(m_walls[i], Vector3.one, 0, Ease.Linear);
            rotateControll.Add(m_interpolateSize[i]);
            // Each wall's impact is its own ActionList, with the 0.15 s outward kick followed by a
            // 0.3 s settle back to toPos.
            ActionList wallImpactContent = new ActionList();
            m_impactAnimation.Add(wallImpactContent);
            m_impactReaction[i] = new PositionInterpolation(m_walls[i].transform, Vector3.zero, 0.15f, Ease.Explosion);
            m_impactReaction[i].useCurrentValueAsStart = true;
            m_impactReaction[i].useLocalValues = true;
            wallImpactContent.Add(m_impactReaction[i]);

            m_impactCalmDown[i] = new PositionInterpolation(m_walls[i].transform, Vector3.zero, 0.3f, Ease.InOutQuad);
            m_impactCalmDown[i].useCurrentValueAsStart = true;
            m_impactCalmDown[i].useLocalValues = true;
            wallImpactContent.Add(m_impactCalmDown[i]);

            
        }

        ActionList deactivatePlatformsHide = new ActionList();
        deactivatePlatformsHide.Add(c_scenarioPlatforms.DeactivateAction());
        if (TestSettings.Get().logoOnKill) {
            deactivatePlatformsHide.timeFactor = 5;
        }
        hideAnimationContent.Add(deactivatePlatformsHide);

        ActionParallelList parentPlayers = new ActionParallelList();
        
        PlayerStats[] players = PlayerManager.main.allPlayers;
        ActionParallelList setPlayersDiePosition = new ActionParallelList();
        for (int i = 0; i < players.Length; i++)
        {
            parentPlayers.Add(new SetParentAction(players[i].transform, transform));
            setPlayersDiePosition.Add(new DelegateAction(players[i].SetDiePosition));
        }
        
        // Shows the replica, takes its snapshot, and turns off the real wall renderers after a
        // 0.001 s delay.
        m_replaceByReplica = new ActionParallelList();
        m_replaceByReplica.Add(new ActivateGameObject(replica.gameObject, true));
        m_replaceByReplica.Add(replica.GenerateSnapshotAction());
        m_replaceByReplica.AddWithDelay(m_deactiveRenderers, 0.001f);

        

        m_cameraPositionInterpolationPrev = new CameraPositionInterpolation(Vector3.zero, 0.3f, Ease.InQuad);
        m_cameraPositionInterpolationPost = new CameraPositionInterpolation(Vector3.zero, 0.3f, Ease.InQuad);

        // The same m_activateRenderers instance is shared by the appear and show-immediate
        // actions.
        m_appearAnimation.Add(m_activateRenderers);
        m_showInmediate.Add(m_activateRenderers);
        // The camera interpolations are included only if fitCamera was set when this ran.
        if (fitCamera) m_appearAnimation.Add(m_cameraPositionInterpolationPrev);
        m_appearAnimation.Add(rotateControll);
        if (fitCamera) m_appearAnimation.Add(m_cameraPositionInterpolationPost);
        m_appearAnimation.AddWithDelay(c_scenarioPlatforms.SpawnAnimation(), 0.2f);
        m_showInmediate.Add(c_scenarioPlatforms.ShowInmediate());
        m_appearAnimation.Add(setPlayersDiePosition);
        // Danger elements turn on 1 s into the appearance, using whatever GenerateScenario last
        // queued.
        m_appearAnimation.AddWithDelay(m_activateDangerElements, 1f);


    }



    /// <summary>
    /// Unit vector pointing away from the centre for each side; any index outside 0..3 falls back
    /// to left.
    /// </summary>
    Vector3 GetSideDisplacementOutDirection(int side) 
    {
        
        switch (side)
            {
                case 0: return Vector3.down;
                case 1: return Vector3.right;
                case 2: return Vector3.up;
                case 3: return Vector3.left;

                default: return Vector3.left;
            }
        
    }

    Vector3 GetSideDisplacementInDirection(int side) 
    {
        return -GetSideDisplacementOutDirection(side);
    }

    public Action GetSpawnAction() 
    {
        return m_appearAnimation;
    }

    public Action ShowInmediate() {
        return m_showInmediate;
    }

    public Action GetImpactAction() 
    {
        return m_impactAnimation;
    }

    /// <summary>
    /// Returns a new action on every call, unlike the shared getters above.
    /// </summary>
    public ActionParallelList GenerateClearAction(float time, float sendAwayFactor, Ease ease)
    {            
        return new ClearWallsAction(this, time, sendAwayFactor, ease);
    }

    /// <summary>
    /// Moves every wall outward relative to its current position, by sendAwayFactor times the
    /// width; with width 6 and factor 2, wall 0 moves 12 units down.
    /// </summary>
    public class ClearWallsAction : ActionParallelList
    {
        public float sendAwayFactor;
        public ScenarioArea scenarioArea;
        public ClearWallsAction(ScenarioArea scenarioArea, float time, float sendAwayFactor, Ease ease)
        {
            this.sendAwayFactor = sendAwayFactor;
            this.scenarioArea = scenarioArea;
            for (int i = 0; i < scenarioArea.m_walls.Length; i++)
            {
                Vector3 direction = scenarioArea.GetSideDisplacementOutDirection(i) * scenarioArea.GetWidth() * sendAwayFactor;
                Add(new PositionInterpolationRelative(scenarioArea.m_walls[i].transform, direction, time, ease));
            }
        }

        /// <summary>
        /// The distances are recomputed at start because the width may change between construction
        /// and running. Get(i) matches wall i because only the wall moves were added, in order.
        /// </summary>
        protected override void OnStart()
        {
            for (int i = 0; i < scenarioArea.m_walls.Length; i++)
            {
                Vector3 direction = scenarioArea.GetSideDisplacementOutDirection(i) * scenarioArea.GetWidth() * sendAwayFactor;
                (Get(i) as PositionInterpolationRelative).end = direction;
            }
            base.OnStart();
        }
    }
    public float GetWidth()
    {
        return m_width;
    }
    public float GetHeight()
    {
        return m_height;
    }

    /// <summary>
    /// The offset is added to the world position without applying the area's rotation; with width
    /// 6, x is ±3.
    /// </summary>
    public Vector3 GetCornerPos(Vertical vertical, Horizontal side)
    {
        Vector3 offset = new Vector3((m_width * 0.5f) * Utils.SideToSign(side), (m_height * 0.5f) * Utils.VerticalToSign(vertical), 0);
        return transform.position + offset;
    }

    public Vector3 scenarioCenter
    {
        get { return Vector3.zero; }
    }

    public Vector3 GetRandomPositionInside(float boundaryMargins)
    {
        return GetRandomPositionInside(boundaryMargins, 1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// Each factor multiplies the edge coordinate, including the transform position, before the
    /// margin is applied. With width 6, margin 0.5 and all factors 1 near the origin, x falls in
    /// -2.5 to 2.5.
    /// </summary>
    public Vector3 GetRandomPositionInside(float boundaryMargins, float rightFactor, float leftFactor, float topFactor, float downFactor) {
        float x = UnityEngine.Random.Range((transform.position.x - m_width * 0.5f) * leftFactor + boundaryMargins, (transform.position.x + m_width * 0.5f) * rightFactor - boundaryMargins);
        float y = UnityEngine.Random.Range((transform.position.y - m_height * 0.5f) * downFactor + boundaryMargins, (transform.position.y + m_height * 0.5f) * topFactor - boundaryMargins);
        float z = 0;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Checks against bounds centred on the origin, ignoring the transform position and rotation,
    /// with the margin narrowing them. Touching the edge still counts as inside: with width 6 and
    /// margin 0.5, x = 2.5 passes and 2.6 fails.
    /// </summary>
    public bool IsInsideScenario(Vector3 position, float boundaryMargins) {
        if (position.x + boundaryMargins > m_width * 0.5f) 
        {
            return false;
        }
        if (position.x - boundaryMargins < -m_width * 0.5f) 
        {
            return false;
        }
        if (position.y + boundaryMargins > m_height * 0.5f) 
        {
            return false;
        }
        if (position.y - boundaryMargins < -m_height * 0.5f) 
        {
            return false;
        }
        
        return true;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        // The box is drawn with zero depth, at the current target size rather than the animated
        // wall positions.
        Gizmos.DrawWireCube(transform.position, new Vector3(m_width, m_height));
    }
    public void SetPlatfomsBounciness(float linearLimit, float spring, float damper, float mass)
    {
        c_scenarioPlatforms.SetPlatfomsBounciness(linearLimit, spring, damper, mass);
    }

    public Action GetReplaceByReplicaAction()
    {
        return m_replaceByReplica;
    }

    public void OnPaletteChange()
    {
        for (int i = 0; i < m_walls.Length; i++)
        {
            m_walls[i].OnPaletteChange();
        }
        c_scenarioPlatforms.OnPaletteChange();
    }

    /// <summary>
    /// Applies the palette to every wall and then to the platforms.
    /// </summary>
    public void ApplyPalette(Palette palette)
    {
        for (int i = 0; i < m_walls.Length; i++)
        {
            m_walls[i].ApplyPalette(palette);
        }
        c_scenarioPlatforms.ApplyPalette(palette);
    }
}
}
