/*
 * Provides a single scene camera manager that separates the camera's base position from per-frame
 * effects. Other code sets the base position and adds offsets during the frame. Each LateUpdate
 * puts the camera back at the base, adds any running shake, then adds the average of that frame's
 * offsets and clears them. Init also builds a post-effect path in which the main camera can render
 * into a low-resolution texture shown on a frame in front of an orthographic camera.
 */
using UnityEngine;

using lemon.graphic;
using flatHeroes;

namespace lemon
{
    public class CameraManager : MonoBehaviour
    {
        static CameraManager ms_instance = null;

        ShakeVector3Action m_shakeAction;

        /// <summary>
        /// Set through freezeThisFrame. The next LateUpdate clears it and leaves both the camera
        /// and the pending offsets untouched, so those offsets carry into the following frame.
        /// </summary>
        public bool m_freezeThisFrame = false;

        Vector3 m_currentCamPos;

        Vector3 m_frameAccumOffset = Vector3.zero;
        int m_numFrameOffsets = 0;

        CameraOutputFrame sceneOutputFrame;

        public bool shakeEnabled = true;
        public RenderTexture sceneRenderTextureResult
        {
            get
            {
                return sceneOutputFrame.renderTexture;
            }
        }

        public static int numFrameOffsets
        {
            get { return Get().m_numFrameOffsets; }
        }

        public Camera sceneCamera
        {
            get;
            private set;
        }

        public Camera postEffectCamera
        {
            get;
            private set;
        }

        public Camera finalCamera
        {
            get;
            private set;
        }

        public static bool freezeThisFrame
        {
            get { return Get().m_freezeThisFrame; }
            set { Get().m_freezeThisFrame = value; }
        }

        public static CameraManager Get()
        {
            return ms_instance;
        }

        void   Awake()
        {
            // Only the first instance to wake registers and initialises; later instances are never
            // initialised.
            if (ms_instance == null)
            {
                ms_instance = this;
                ms_instance.Init();
            }
        }

        public void Init()
        {
            Init(Camera.main);
        }

        public void Init(Camera camera)
        {
            sceneCamera = camera;

            // Fixes the render height at 320 and scales the width to the screen's aspect:
            // 1920×1080 gives 1920 * 320 / 1080 ≈ 568.9, rounded to 569.
            int widthNativeResolution = Mathf.RoundToInt((Screen.width * 320) / (float)Screen.height);
            sceneOutputFrame = CameraOutputFrame.GenerateGameObject(Camera.main, widthNativeResolution, 320);
            // Point filtering keeps texels unblended when the low-resolution image is scaled up.
            sceneOutputFrame.renderTexture.filterMode = FilterMode.Point;

            GameObject go = new GameObject("PostEffect Camera");
            go.transform.transform.localPosition = new Vector3(-500, 0, 0);

            postEffectCamera = go.AddComponent<Camera>();
            postEffectCamera.depth = 0;
            postEffectCamera.renderingPath = RenderingPath.Forward;
            postEffectCamera.backgroundColor = Color.gray;
            postEffectCamera.clearFlags = CameraClearFlags.Depth;
            postEffectCamera.nearClipPlane = 0.1f;
            postEffectCamera.farClipPlane = 0.3f;
            postEffectCamera.orthographic = true;
            postEffectCamera.orthographicSize = 0.5f;

            sceneOutputFrame.transform.SetParentAndReset(postEffectCamera.transform);
            // The frame sits 0.2 in front of the post-effect camera, inside its 0.1 to 0.3 clip
            // range.
            sceneOutputFrame.transform.localPosition = Vector3.forward * 0.2f;

            m_currentCamPos = sceneCamera.transform.position;
            m_shakeAction = new ShakeVector3Action(0, Vector2.zero, Vector2.zero);

            // Starts with the post-effect path off, so the main camera renders straight to the
            // screen.
            UsePostProcessCamera(false);
        }

        public void UsePostProcessCamera(bool usePostprocess)
        {
            if (usePostprocess)
            {
                postEffectCamera.gameObject.SetActive(true);
                Camera.main.targetTexture = sceneOutputFrame.renderTexture;
         
            }
            else
            {
                postEffectCamera.gameObject.SetActive(false);
                Camera.main.targetTexture = null;
            }
        }

        void LateUpdate()
        {
            if(m_freezeThisFrame)
            {
                m_freezeThisFrame = false;
                return;
            }

            // Restoring the base position first stops shake and offsets from earlier frames from
            // building up.
            sceneCamera.transform.position = m_currentCamPos;

            if(shakeEnabled && m_shakeAction.IsActive())
            {
                if (TestSettings.Get().logoMode == TestSettings.LogoMode.None)
                {
                    m_shakeAction.Update();

                    sceneCamera.transform.position += m_shakeAction.GetShake();
                }
            }

            if (m_numFrameOffsets > 0)
            {
                // Offsets are averaged, not summed: (1,0,0) and (3,0,0) in one frame move the
                // camera by (2,0,0).
                Vector3 addWithFrameOffset = m_frameAccumOffset / m_numFrameOffsets;
                sceneCamera.transform.position += addWithFrameOffset;
            }

            m_frameAccumOffset = Vector3.zero;
            m_numFrameOffsets = 0;
        }

        public void ShakeCam(float duration, float speed, float range)
        {
            m_shakeAction.Set(duration, Vector2.one * speed, Vector2.one * range);
            m_shakeAction.Start();
        }

        public void ShakeCamX(float duration, float speed, float range)
        {
            ShakeCamDir(duration, speed, range, Vector2.right);
        }

        public void ShakeCamY(float duration, float speed, float range)
        {
            ShakeCamDir(duration, speed, range, Vector2.up);
        }

        public void ShakeCamDir(float duration, float speed, float range, Vector2 dir)
        {
            // Normalising the direction keeps speed and range as given along it, whereas ShakeCam
            // applies them on both axes.
            Vector2 direction = dir.normalized;
            m_shakeAction.Set(duration, direction * speed, direction * range);
            m_shakeAction.Start();
        }

        public void SetCameraPosition(Vector3 pos)
        {
            m_currentCamPos = pos;
            // Also moves the transform at once, so the camera follows before the next LateUpdate.
            sceneCamera.transform.position = m_currentCamPos;
        }

        public Vector3 GetCameraPosition()
        {
            return m_currentCamPos;
        }

        public Vector3 ScreenToWorldPoint(Vector3 screenPoint)
        {
            // Adds back the difference between the base and the actual camera position, so a point
            // picked during shake or offsets maps as if from the base position.
            Vector3 accumOffset = GetCameraPosition() - sceneCamera.transform.position;
            return sceneCamera.ScreenToWorldPoint(screenPoint) + accumOffset;
        }

        public void AddCameraOffset(Vector3 offset)
        {
            m_frameAccumOffset += offset;
            m_numFrameOffsets ++;
        }

        public void ResetCameraOffset()
        {
            m_frameAccumOffset = Vector3.zero;
            m_numFrameOffsets = 0;

            sceneCamera.transform.position = m_currentCamPos;
        }

        public Vector3 GetCameraOffset()
        {
            if (m_numFrameOffsets > 0)
            {
                return m_frameAccumOffset / m_numFrameOffsets;
            }
            else
            {
                return Vector3.zero;
            }
        }

    }
}
