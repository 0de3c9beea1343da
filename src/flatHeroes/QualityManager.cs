/*
 * Adjusts quality settings after measuring the frame rate over a tracked span. StartTracking
 * clears the counters, Update adds frame time while tracking and not paused, and EndTracking calls
 * EvaluateChanges. EvaluateChanges turns the average into frames per second and, by band,
 * lengthens or shortens the physics step. It can also step the full-screen resolution down or up
 * among modes of the same aspect ratio, and halve or double antialiasing within its limits.
 */
using UnityEngine;
using lemon.flat;
using lemon.tutorial;

namespace flatHeroes
{
    public class QualityManager : MonoBehaviour
    {
        private float m_accumTime;
        private int m_totaFrames;
        
        /// <summary>
        /// Bounds for Time.fixedDeltaTime: from 0.002 to 0.020 s.
        /// </summary>
        public float maxFixedDeltaTime = 0.020f;
        public float minFixedDeltaTime = 0.002f;
        private bool m_tracking = false;
        
        private static QualityManager ms_instance = null;
        
        private Resolution m_initialResolution;
        /// <summary>
        /// Net resolution steps taken from the start, limited below by -2; with the up limit at its
        /// default of 0, stepping up only returns toward the starting resolution.
        /// </summary>
        private int m_resolutionOffset;
        private int m_resolutionOffsetLimitUp;
        private int m_resolutionOffsetLimitDown = -2;
        
        private int m_initialAntialisingSampling;
        /// <summary>
        /// Antialiasing samples are kept within 4 to 16.
        /// </summary>
        private int m_minAntialiasingSampling = 4;
        private int m_maxAntialiasingSampling = 16;

        // Use this for initialization
        void Awake()
        {
            ms_instance = this;
        }
        
        void Start()
        {
            m_initialResolution = Screen.currentResolution;
            m_resolutionOffset = 0;
            
            m_initialAntialisingSampling = QualitySettings.antiAliasing;
        }
        
        static public QualityManager Get() { return ms_instance; }
        
        
        public void StartTracking()
        {
            m_tracking = true;
            m_accumTime = 0;
            m_totaFrames = 0;
            Debug.Log("--- Start Tracking ---");
        }
        
        public void EndTracking()
        {
            m_tracking = false;
            EvaluateChanges();
        }




        public void EvaluateChanges()
        {
            
            // The mean frame time is inverted to frames per second; for example, 2 s over 90
            // frames is 45 fps.
            float avgFrames = 1/(m_accumTime/m_totaFrames);
            Debug.Log("Average frames "+avgFrames);
            
            float targetTime = Time.fixedDeltaTime;
            bool fullScreen = Screen.fullScreen;
            int antialiasing = QualitySettings.antiAliasing;
            
            // Below 40 fps, the step grows by 0.005 s, full screen drops one resolution step if
            // above the limit, and antialiasing is halved but not below 4, so 8 becomes 4.
            if(avgFrames < 40)
            {
                targetTime = targetTime + 0.005f;
                Debug.Log("No no hemos visto en una peor "+targetTime+" - "+Mathf.Clamp (targetTime, minFixedDeltaTime, maxFixedDeltaTime));
                if(fullScreen && m_resolutionOffset > m_resolutionOffsetLimitDown)
                {
                    Resolution nextRes = GetNextDownResolution();
                    Screen.SetResolution(nextRes.width, nextRes.height, true);
                    m_resolutionOffset--;
                    Debug.Log("QM: Resolution = "+nextRes);
                }
                antialiasing = Mathf.Clamp(antialiasing/2, m_minAntialiasingSampling, m_maxAntialiasingSampling);
            }
            else if(avgFrames < 50)
            {
                // From 40 to under 50 fps, the step grows by 0.002 s and antialiasing is capped at
                // 8.
                targetTime = targetTime + 0.002f;
                antialiasing = Mathf.Min(antialiasing, 8);
                Debug.Log("Esto te lo apanyo yo "+targetTime);
            }
            else if(avgFrames < 55)
            {
                // From 50 to under 55 fps, the step grows by 0.001 s with the same cap of 8.
                targetTime = targetTime + 0.001f;
                Debug.Log("Casi da el pego "+targetTime);
                antialiasing = Mathf.Min(antialiasing, 8);
            }
            else if(avgFrames >= 58)
            {
                // At 58 fps or more, the step shrinks by 0.001 s; in full screen it also moves one
                // resolution step up if allowed and doubles antialiasing up to 16. From 55 to
                // under 58 fps, nothing changes before the clamps.
                targetTime = targetTime - 0.001f;
                Debug.Log("Como un pepino "+targetTime);
                
                if(fullScreen)
                {
                    if(m_resolutionOffset < m_resolutionOffsetLimitUp)
                    {
                        Resolution nextRes = GetNextUpResolution();
                        Screen.SetResolution(nextRes.width, nextRes.height, true);
                        m_resolutionOffset++;
                    }
                    
                    antialiasing = Mathf.Clamp(antialiasing*2, m_minAntialiasingSampling, m_maxAntialiasingSampling);
                }
            }
           
            // For example, 0.020 + 0.005 = 0.025 clamps back to 0.020.
            targetTime = Mathf.Clamp (targetTime, minFixedDeltaTime, maxFixedDeltaTime);
            Time.fixedDeltaTime = targetTime;
            
            // Clamped again so that the bands that leave antialiasing alone still end within 4 to
            // 16; a starting 0 or 2 becomes 4.
            antialiasing = Mathf.Clamp(antialiasing, m_minAntialiasingSampling, m_maxAntialiasingSampling);
            QualitySettings.antiAliasing = antialiasing;
            Debug.Log ("QM: Anitaliasing = "+antialiasing);
        }
        
        /// <summary>
        /// Scans all modes for one at least 700 pixels high, with the same aspect ratio and a
        /// smaller width, keeping the last match in list order; returns the current resolution when
        /// none matches.
        /// </summary>
        public Resolution GetNextDownResolution()
        {
            Resolution currentRes = Screen.currentResolution;
            Resolution nextRes = new Resolution();
            
            nextRes.width = 0;
            nextRes.height = 0;
            
            float aspectRatio = ((float)currentRes.width)/currentRes.height;
            
            for(int i=0; i<Screen.resolutions.Length; i++)
            {
                Resolution resolution = Screen.resolutions[i];
                float resAR = ((float)resolution.width)/resolution.height;
                // Mathf.Approximately compares aspect ratios within a small tolerance, so
                // 1920x1080 and 1280x720 count as equal.
                if(resolution.height >= 700 && Mathf.Approximately(resAR, aspectRatio) && nextRes.width < currentRes.width && resolution.width < currentRes.width)
                {
                    nextRes = resolution;
               }
            }
            
            if(nextRes.width == 0)
                return currentRes;
            
            return nextRes;
        }
        
        public Resolution GetNextUpResolution()
        {
            Resolution currentRes = Screen.currentResolution;
            Resolution upRes = new Resolution();
            
            // The bound starts at ten times the current size so any wider mode beats it; each
            // match narrows it, which leaves the smallest wider mode with the same aspect ratio.
            upRes.width = currentRes.width*10;
            upRes.height = currentRes.height*10;
            
            bool changed = false;
            
            float aspectRatio = ((float)currentRes.width)/currentRes.height;
            
            for(int i=0; i<Screen.resolutions.Length; i++)
            {
                float resAR = ((float)Screen.resolutions[i].width)/Screen.resolutions[i].height;
                if(Mathf.Approximately(resAR, aspectRatio) && Screen.resolutions[i].width > currentRes.width && Screen.resolutions[i].width < upRes.width)
                {
                    upRes = Screen.resolutions[i];
                    changed = true;
                }
            }
            
            if(changed)
                return upRes;
            
            return currentRes;
        }


        // Update is called once per frame
        void Update()
        {
            // Paused frames are skipped so they don't lower the average.
            if(m_tracking && !PauseManager.Get().isPaused)
            {
                m_totaFrames++;
                m_accumTime += Time.deltaTime;
            }
        }
    }
}
