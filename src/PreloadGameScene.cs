/*
 * Shows an animated logo while the "game" scene loads in the background, and holds back the scene
 * switch until the logo animation ends. Start builds the logo actions, a delay before the progress
 * circle starts, and the async load with activation turned off. Update then allows activation once
 * the logo action is inactive and eases the circle's gap toward the load progress. It also
 * restores the camera's depth-only clear once loading is done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using lemon;
using lemon.flat;

public class PreloadGameScene : MonoBehaviour
{
    private AsyncOperation m_sceneLoaded;
    
    private CalreMexLogo m_logo;
    private ActionParallelList m_showLogoAction;
    private WaitAction m_startCircleAnimation;
    public Color backgroundColor = Color.white;

    public float logoTime = 4.5f;

    //Loading indicator
    public Circle loadProgressCircle;
    
    private static PreloadGameScene ms_instance;
    
    public static PreloadGameScene Get() 
    { 
        return ms_instance;
    }
    
    void Start() 
    {
        Camera.main.clearFlags = CameraClearFlags.SolidColor;

        Cursor.visible = false;
        
        ms_instance = this;
        m_logo = CalreMexLogo.GenerateGameObject(CalreMexLogo.Version.v0);
        m_logo.transform.SetParentAndReset(Camera.main.transform);
        m_logo.transform.localPosition = Vector3.forward * 8;

        
        Vector3 posA = new Vector3 (0, 0, 3.53f);
        Vector3 posB = new Vector3 (0, 0, 4.31f);

        m_showLogoAction = new ActionParallelList ();
        m_showLogoAction.name = "show logo";

        // The slide takes 0.3 s less than logoTime; with 4.5 it moves from z 3.53 to 4.31 over 4.2
        // s.
        m_showLogoAction.Add (new PositionInterpolation (m_logo.transform, posA, posB, logoTime - 0.3f,
                                                                   Ease.OutQuadCubic));
        m_showLogoAction.AddWithDelay (m_logo.Show(), 0.2f);

        Camera.main.backgroundColor = backgroundColor;
        
        // The circle starts after 70% of the slide: (4.5 - 0.3) * 0.7 = 2.94 s.
        m_startCircleAnimation = new WaitAction((logoTime - 0.3f)*0.7f);
        
        
        m_showLogoAction.Execute ();

        m_startCircleAnimation.Execute();
        
        m_sceneLoaded = SceneManager.LoadSceneAsync ("game", LoadSceneMode.Single);
        // With activation turned off, Unity's progress stops at 0.9 until allowSceneActivation is
        // set.
        m_sceneLoaded.allowSceneActivation = false;
         
        loadProgressCircle.Init();
        loadProgressCircle.color = Color.white * 0.2f;
        // A gap of 2π matches zero progress in Update's formula, so the circle starts from the
        // same state Update would compute.
        loadProgressCircle.space = Mathf.PI*2f;
        
        float depth = 20;
        Vector2 screen = CameraUtils.GetAreaSize(Camera.main, depth);
        float distToCorner = 0.8f;
        // Places the circle 0.8 units in from the bottom-right corner of the view, at depth 20.
        loadProgressCircle.transform.localPosition = new Vector3(screen.x/2 - distToCorner, -screen.y/2 + distToCorner, depth);
    }

    void Update()
    {
        if (!m_showLogoAction.isActive)  /* The logo animation has finished */
        {
            m_sceneLoaded.allowSceneActivation = true; 
        }
        
        //Circle loading indicator
        if (!m_startCircleAnimation.isActive)
        {
        	// Progress is divided by 0.7 and capped at 1, so the circle closes fully once progress
        	// reaches 0.7; for example, 0.35 gives 0.5 and a target gap of π.
        	float sceneLoaded  = Mathf.Min( m_sceneLoaded.progress / 0.7f , 1f );
            float targetSpace = Mathf.PI*2f*(1f-sceneLoaded);
            // A lerp factor of deltaTime * 2 eases the gap toward its target each frame instead of
            // jumping.
            loadProgressCircle.space = Mathf.Lerp(loadProgressCircle.space, targetSpace, Time.deltaTime*2f );
            
            loadProgressCircle.transform.Rotate (new Vector3 (0, 0, Time.timeSinceLevelLoad * 0.4f));
        }
        
        if (m_sceneLoaded.isDone)
        {
			Camera.main.clearFlags = CameraClearFlags.Depth;
            Debug.Log ("Vamos que nos vamos");
        } 
    }
}
