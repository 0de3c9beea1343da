/*
 * Lays out stats panels side by side for scrolling, swiping and zooming. Start gathers the
 * accumulated data and builds up to four chart panels through AddElement, which places each 15
 * units right of the last and records its scroll limits, palette and animated title. It then
 * starts the queued reveal animations. Update turns mouse and key input into damped vertical
 * scrolling of the panel in view, into SwapStats calls that move the camera and recolor the
 * background, and into ResolveZoom on a double click. AddStatsSession merges new data, which
 * Update pushes to the charts later.
 */
using lemon;
using UnityEngine;
using FHStatisticsClient;

namespace flatHeroes
{
    public class StatsTest : MonoBehaviour
    {
        /// <summary>
        /// Only m_serverCharts can stay null, when no enabled StatsServer is found; UpdateStats
        /// refreshes only the general and versus charts.
        /// </summary>
        private ServerCharts m_serverCharts;
        private GeneralCharts m_generalCharts;
        private VersusCharts m_versusCharts;
        private WavesCharts m_wavesCharts;

        /// <summary>
        /// Added to the panel in view each frame and then damped; while unzoomed its x and z are
        /// cleared.
        /// </summary>
        private Vector3 m_elementsVelocity;
        /// <summary>
        /// Parallel arrays indexed by panel slot, sized for four in Start and filled in AddElement
        /// order; slots from m_elementCount on stay empty.
        /// </summary>
        private GameObject[] m_movableElements;
        private float[] m_minScroll;
        private float[] m_maxScroll;
        private Palette[] m_palette;
        /// <summary>
        /// Slot of the panel in view; SwapStats clamps it to 0..m_elementCount-1, and Update reads
        /// each array at it.
        /// </summary>
        private int m_currentIndex;

        /// <summary>
        /// Panel n sits n times 15 to the right of this start, e.g. the third at (30, 4, 0);
        /// SwapStats and ResolveZoom use the same multiples for the camera x.
        /// </summary>
        private Vector3 m_elementStartPosition = new Vector3(0, 4, 0);
        private float m_positionStep = 15;

        private bool m_updateThisFrame;


        #region Zoom
        private float zoomVal = 10;
        private bool zoomed;

        #region Simple Solution
        /// <summary>
        /// ResolveZoom does nothing while m_cameraMoveAction is active, so a zoom cannot start
        /// during a panel change.
        /// </summary>
        private CameraPositionInterpolation m_cameraMoveAction;
        private CameraPositionInterpolation m_cameraZoomAction;
        #endregion

        #endregion
        #region Shows
        private ActionParallelList m_show;
        #endregion

        #region Titles
        /// <summary>
        /// Titles advance by the same 15 on x as the panels, so each title keeps one fixed offset
        /// from its panel.
        /// </summary>
        private Vector3 m_titlePosition = new Vector3(-5f, 3.64f, -2);
        private Vector3 m_titlePositionStep = new Vector3(15, 0, 0);
        #endregion
        #region HORRIBLE INPUT
        private int m_elementCount;
        private StatsData m_dataAccum;
        /// <summary>
        /// touchId counts presses; SwapStats stores the current one in movedTouchId, so one press
        /// changes panel at most once.
        /// </summary>
        private int movedTouchId;
        private int touchId;
        /// <summary>
        /// Real time of the last single press; a new press within doubleClickWindow seconds of it
        /// counts as a double click.
        /// </summary>
        private float doubleStartTime;
        private float doubleClickWindow = 0.2f;
        private Vector3 touchStartPos;
        /// <summary>
        /// Axis a drag is locked to once it passes 0.8 mm, cleared on each press; zero means not
        /// locked yet.
        /// </summary>
        private Vector3 dirMask;
        private Vector3 lastFrameMousePos;
        #endregion

        private void Start()
        {
            Debug.Log("Hola 1");
            StyleManager.Get().LoadUnusedPalettes();

            // Array Init
            int numElements = 4;
            BackgroundFill bg = FindObjectOfType<BackgroundFill>();
            if(bg != null)
                bg.gameObject.SetActive(false);

            // Room for four panels, the most Start adds.
            m_elementsVelocity = Vector3.zero;
            m_movableElements = new GameObject[numElements];
            m_minScroll = new float[numElements];
            m_maxScroll = new float[numElements];
            m_palette = new Palette[numElements];
            m_show = new ActionParallelList();

            
            m_dataAccum = ProcessDataManager.GenerateStatsOfAllData();
            StatsServer server = FindObjectOfType<StatsServer>();
            // The server panel comes first only when found and enabled, taking slot 0 and shifting
            // the others one slot right.
            if (server != null && server.isActiveAndEnabled)
            {
                Palette serverPalette = StyleManager.palettesList[5];
                m_serverCharts = ServerCharts.GenerateGameObject(server, serverPalette);
            
                // The two numbers are the lowest and highest y the panel may be scrolled to.
                AddElement("Server", m_serverCharts, 3.5f, 5, serverPalette);
            }

            m_generalCharts = GeneralCharts.GenerateGameObject();
            m_generalCharts.Init(m_dataAccum);


            AddElement("General", m_generalCharts, 3.5f, 22, StyleManager.palettesList[0]);


            m_versusCharts = VersusCharts.GenerateGameObject();
            m_versusCharts.Init(m_dataAccum);


            AddElement("Versus Mode", m_versusCharts, 3.5f, 22, StyleManager.palettesList[2]);


            m_wavesCharts = WavesCharts.GenerateGameObject();
            m_wavesCharts.Init(m_dataAccum);


            AddElement("Waves", m_wavesCharts, 3.5f, 280, StyleManager.palettesList[1]);



            // Chart reveals begin 0.1, 0.4 and 0.8 s after Execute, alongside the title animations
            // AddElement queued; the server charts get no reveal here.
            m_show.Add(new DelayedAction(m_generalCharts.Show(), 0.1f));
            m_show.Add(new DelayedAction(m_versusCharts.Show(), 0.4f));
            m_show.Add(new DelayedAction(m_wavesCharts.Show(), 0.8f));


            GetBackground().GetComponent<Renderer>().material.color = m_palette[m_currentIndex].background;


            m_show.Execute();

            GameStats.sendStats = false;
        }

        private void AddElement(string title, LemonObject element, float minScroll, float maxScroll, Palette palette)
        {
            element.transform.position = m_elementStartPosition + Vector3.right * m_positionStep * m_elementCount;

            m_movableElements[m_elementCount] = element.gameObject;
            m_minScroll[m_elementCount] = minScroll;
            m_maxScroll[m_elementCount] = maxScroll;
            m_palette[m_elementCount] = palette;

            TextMesh element_title = Instantiate(Resources.Load("simple3DTextFancyFont", typeof(TextMesh))) as TextMesh;
            element_title.transform.Reset();
            element_title.transform.position = m_titlePosition;
            element_title.transform.localScale = Vector3.one * 0.1f;
            element_title.text = title;
            element_title.anchor = TextAnchor.UpperLeft;

            element_title.fontSize = 60;

            // Titles start fully transparent in the palette's special color; the queued fade takes
            // alpha to 1 over 0.2 s while the title moves between 0.2 above m_titlePosition and
            // m_titlePosition.
            element_title.color = new Color(m_palette[m_elementCount].special.r, m_palette[m_elementCount].special.g, m_palette[m_elementCount].special.b, 0);

            m_show.Add(new PositionInterpolation(element_title.transform, m_titlePosition + Vector3.up * 0.2f, m_titlePosition, 0.2f, Ease.OutQuad));
            m_show.Add(new TextMeshColorAlphaInterpolation(element_title, 1, 0.2f, Ease.OutQuad));

            m_titlePosition += m_titlePositionStep;
            ++m_elementCount;
        }

        /// <summary>
        /// Merges into the shared totals now, but the chart refresh waits for an Update in which
        /// m_show is no longer active.
        /// </summary>
        public void AddStatsSession(StatsData sessionData)
        {
            m_dataAccum.Merge(sessionData);
            m_updateThisFrame = true;
        }

        private void UpdateStats()
        {
            m_generalCharts.UpdateValues(m_dataAccum);
            m_versusCharts.UpdateValues(m_dataAccum.versusStats.modesStats);
        }



        private StatsData GenerateFakeStats()
        {
            StatsData fakeStats = new StatsData();
            int max = 8;
            for (int i = 0; i < max; ++i)
            {
                fakeStats.modesStats[i].numGamesStarted = Random.Range(0, 0);
                fakeStats.modesStats[i].numGamesFinished = Random.Range(1, 10);
                fakeStats.modesStats[i].numRestarts = Random.Range(1f, (float)fakeStats.modesStats[i].numGamesStarted);
                fakeStats.modesStats[i].numAborts = Random.Range(1f, (float)fakeStats.modesStats[i].numGamesStarted);
                fakeStats.modesStats[i].totalTimePlayed = Random.Range(10f, 500f);

                fakeStats.modesStats[i].matchAverageTime= Random.Range(1f, 2.0f);
                fakeStats.modesStats[i].abortAverageTime= Random.Range(0.1f, 50.2f);
                fakeStats.modesStats[i].restartAverageTime= Random.Range(0.1f, 50.2f);
                fakeStats.modesStats[i].restartMinTime = Random.Range(0.1f, 10.2f);
                fakeStats.modesStats[i].restartMaxTime = Random.Range(20f, 50.2f);
            }
            return fakeStats;
        }

        private void Update()
        {
            if(m_updateThisFrame && !m_show.isActive)
            {
                UpdateStats();
                m_updateThisFrame = false;
            }

            // TOUCH

            bool doubleClick = false;
            Vector3 dragVector = Vector3.zero;
            Vector3 frameDragVector = Vector3.zero;
            float touchElapsedTime = 0;


            // Inputs
            if (Input.GetMouseButtonDown(0))
            {
                touchId++;
                touchStartPos = Input.mousePosition;
                dirMask = Vector3.zero;

                if (Time.realtimeSinceStartup - doubleStartTime <= doubleClickWindow)
                {
                    doubleClick = true;
                    // Moving the start time back to 0.3 s makes the next press look long after it,
                    // so a third quick click begins a new pair instead of another double click.
                    doubleStartTime = doubleClickWindow+0.1f;
                }
                else
                {
                    doubleStartTime = Time.realtimeSinceStartup;
                }
            }
            if (Input.GetMouseButton(0))
            {
                touchElapsedTime = Time.realtimeSinceStartup - doubleStartTime;
                dragVector = Input.mousePosition - touchStartPos;   // Drag since touch start, in pixels
                frameDragVector = Input.mousePosition - lastFrameMousePos;  // Drag since last frame, in pixels

                lastFrameMousePos = Input.mousePosition;

                Vector3 dragVectorNorm = dragVector.normalized;
                // Pixels over dpi give inches, and over 0.03937 give millimetres, e.g. 100 px at
                // 160 dpi is 0.625 in, about 15.9 mm.
                float dragVectorMagnitude = dragVector.magnitude / Screen.dpi / 0.03937f;

                if (dirMask.sqrMagnitude == 0 && dragVectorMagnitude > 0.8f)
                {
                    if (Mathf.Abs(Vector3.Dot(dragVectorNorm, Vector3.right)) > 0.5f)
                    {
                        dirMask = Vector3.right;
                    }
                    else
                    {
                        dirMask = Vector3.up;
                    }
                }
                else
                {
                    dragVectorNorm = dirMask;
                }
            }

            Transform myElement = m_movableElements[m_currentIndex].transform;

            // Constants
            float scrollStep = 0.03f;
            float scrollDamp = 0.85f;

            if (!zoomed)
            {
                if (dragVector.y != 0 && dirMask.x == 0)
                {
                    // Skipped once the drag is locked horizontal; e.g. a 20 px frame drag adds 20
                    // times 0.03 times 0.3 = 0.18 units of velocity.
                    m_elementsVelocity += frameDragVector * scrollStep * 0.3f;
                }

                if (frameDragVector.sqrMagnitude < 0.01f && lemon.Touch.stopedTime > 0.1f)
                {
                    m_elementsVelocity = Vector3.zero;
                }

                if (Input.GetKey(KeyCode.UpArrow))
                {
                    m_elementsVelocity += Vector3.down * scrollStep;
                }
                if (Input.GetKey(KeyCode.DownArrow))
                {
                    m_elementsVelocity += Vector3.up * scrollStep;
                }

                m_elementsVelocity = new Vector3(0, m_elementsVelocity.y, 0);
            }
            else
            {

                // While zoomed the camera pans opposite to the touch drag, scaled by 0.009,
                // instead of the panel scrolling.
                CameraManager.Get().SetCameraPosition(Camera.main.transform.position - lemon.Touch.frameDragVector * 0.009f);
            }

            myElement.position += m_elementsVelocity;
            // Damping by 0.85 per frame leaves about 20% of the velocity after 10 frames.
            m_elementsVelocity *= scrollDamp;

            // Check limits
            if (myElement.position.y < m_minScroll[m_currentIndex])
            {
                myElement.position = new Vector3(myElement.position.x, m_minScroll[m_currentIndex], myElement.position.z);
            }
            if (myElement.position.y > m_maxScroll[m_currentIndex])
            {
                myElement.position = new Vector3(myElement.position.x, m_maxScroll[m_currentIndex], myElement.position.z);
            }




            // A swipe needs a clamped drag beyond 6 cm, less than 0.5 s since the press, a press
            // not already used and no zoom; below -6 on x moves one panel right, above 6 one panel
            // left.
            if (Input.GetKeyDown(KeyCode.RightArrow) || (lemon.Touch.clampedDragInCM.x < -6 && touchElapsedTime < 0.5f && touchId != movedTouchId && !zoomed))
            {
                SwapStats(Horizontal.Right);
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) || (lemon.Touch.clampedDragInCM.x > 6 && touchElapsedTime < 0.5f && touchId != movedTouchId && !zoomed))
            {
                SwapStats(Horizontal.Left);
            }

            if (doubleClick)
            {
                ResolveZoom();
            }
        }

        private void SwapStats(Horizontal side)
        {
            movedTouchId = touchId;

            float duration = 0.4f;
            float elementPositionStep = 15;

            if (side == Horizontal.Left)
            {
                --m_currentIndex;
            }
            else if (side == Horizontal.Right)
            {
                ++m_currentIndex;
            }

            m_currentIndex = (int)Mathf.Clamp(m_currentIndex, 0, m_elementCount - 1);

            // Change camera to NExt
            Vector3 cameraPos = Camera.main.transform.position;
            // Camera x goes to 15 times the clamped slot, e.g. slot 2 gives 30, keeping y and z.
            cameraPos = new Vector3(elementPositionStep * m_currentIndex, cameraPos.y, cameraPos.z);

            m_cameraMoveAction = new CameraPositionInterpolation(cameraPos, duration, Ease.OutCirc);


            // Change Background
            Material backgroundMaterial = GetBackground().GetComponent<Renderer>().material;
            ColorMaterialInterpolation exampleBackground = new ColorMaterialInterpolation(backgroundMaterial, m_palette[m_currentIndex].background, duration, Ease.OutQuad);
            // Fades from the background's current color, so a swap during a running fade does not
            // jump.
            exampleBackground.useCurrentValueAsStart = true;
            exampleBackground.Execute();


            

            m_cameraMoveAction.Execute();
        }

        private void ResolveZoom()
        {

            if (m_cameraMoveAction != null && m_cameraMoveAction.isActive)  return;


            float duration = 0.2f;
            Vector3 cameraPos = Camera.main.transform.position;
            if (zoomed)
            {
                // Unzooming returns to the current panel's x with y 0 and backs z out by zoomVal,
                // dropping any pan made while zoomed.
                cameraPos = new Vector3(m_positionStep * m_currentIndex, 0, cameraPos.z - zoomVal);
            }
            else
            {
                cameraPos = cameraPos + Vector3.forward * zoomVal;
            }
            zoomed = !zoomed;

            m_cameraZoomAction = new CameraPositionInterpolation(cameraPos, duration, Ease.OutCirc);

            m_cameraZoomAction.Execute();
        }

        /// <summary>
        /// Found by name on every call; Start and SwapStats rely on an active object named
        /// Background.
        /// </summary>
        private GameObject GetBackground()
        {
            return GameObject.Find("Background");
        }
    }
}
