/*
 * Drives two palette loader shapes parented to the main camera, one at each screen edge, that
 * react to the palette-change buttons. Holding the left button shrinks the inner corner radius of
 * the right loader toward a goal, and holding the right button does the same for the left loader.
 * When a radius reaches the goal, the previous or next palette change is requested. After that
 * change, or in Direct mode, single presses request changes at once while both loaders grow back
 * and hide. One shared instance comes from Create and Get, and Reset must run to set colors and
 * mode before Update is called each frame.
 */
using UnityEngine;
using System;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class ChangePaletteHelper
	{
		/// <summary>
		/// Set only by Create; Get returns null until Create has run.
		/// </summary>
		static ChangePaletteHelper ms_instance = null;
		
		public enum Mode
		{
			Direct,
			Loader
		}
		public Mode mode;
		
		
		/// <summary>
		/// Seconds each button has been held. Release decays them instead of zeroing them, so a
		/// quick re-press resumes partway.
		/// </summary>
		float nextPalleteTimePressed;
		float previousPalleteTimePressed;
		public float timeGoal = 0.6f;
		
		QuadCircledContour m_roundedQuadRight;
		Shape m_changePaletteLoaderRight;
		
		QuadCircledContour m_roundedQuadLeft;
		Shape m_changePaletteLoaderLeft;
		/// <summary>
		/// A radius interpolated between default (far off-screen round) and goal. Reaching the goal
		/// is what triggers a change.
		/// </summary>
		float defaultLoaderRadius;
		float goalLoaderRadius;
		
		/// <summary>
		/// Reset copies it from mode, and a completed hold also sets it. It then stays true until
		/// the next Reset, so a single hold switches the helper into tap mode.
		/// </summary>
		bool allowInmediateChange;
		ActionParallelList m_hideLoaders;
		public ChangePaletteHelper()
		{
			m_roundedQuadRight = new QuadCircledContour();
			m_roundedQuadRight.sideRadius = 0f;
			m_roundedQuadRight.width = (0f);
			m_roundedQuadRight.numSegmentsPerSide = 32;
			m_changePaletteLoaderRight = Shape.GenerateGameObject();
			m_changePaletteLoaderRight.name = ("right palette loaded");
			m_changePaletteLoaderRight.SetOutContour(m_roundedQuadRight);
			m_changePaletteLoaderRight.gameObject.SetActive(false);
			
			m_roundedQuadLeft = new QuadCircledContour();
			m_roundedQuadLeft.sideRadius = 0f;
			m_roundedQuadLeft.width = (0f);
			m_roundedQuadLeft.numSegmentsPerSide = 32;
			m_changePaletteLoaderLeft = Shape.GenerateGameObject();
			m_changePaletteLoaderLeft.name = ("left palette loaded");
			m_changePaletteLoaderLeft.SetOutContour(m_roundedQuadLeft);
			m_changePaletteLoaderLeft.gameObject.SetActive(false);
			
			Camera cam = Camera.main;
			float z = (4f);
			m_changePaletteLoaderRight.transform.SetParentAndReset(cam.transform);
			m_changePaletteLoaderLeft.transform.SetParentAndReset(cam.transform);
			float height = cam.GetAreaSizeWRONG(z).y;
			m_roundedQuadRight.height = height;
			m_roundedQuadLeft.height = height;
			// Example: a visible height of 10 gives a default radius of 500 and a goal of 20.
			defaultLoaderRadius = m_roundedQuadRight.height * 50;
			goalLoaderRadius = m_roundedQuadRight.height * 2;
			m_roundedQuadRight.leftSideRadius = defaultLoaderRadius;
			m_roundedQuadLeft.rightSideRadius = defaultLoaderRadius;
			
			// The right loader sits at the right screen edge at mid-height, at world depth z. The
			// left one mirrors it across world x = 0.
			Vector3 pos = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight * 0.5f, z - cam.transform.position.z)); 
			m_changePaletteLoaderRight.transform.position = (pos);
			m_changePaletteLoaderLeft.transform.position = (new Vector3(-pos.x, pos.y, pos.z));
			
			var m_changePaletteLoaderRightHideAction = new ActionList();
			m_changePaletteLoaderRightHideAction.Add(new QuadCircledContour.SideRadiusInterpolation(m_roundedQuadRight, QuadCircledContour.Side.Down, 0f, 0.2f, Ease.OutQuad));
			m_changePaletteLoaderRightHideAction.Add(new ActivateGameObject(m_changePaletteLoaderRight.gameObject, false));
			
			var m_changePaletteLoaderLeftHideAction = new ActionList();
			m_changePaletteLoaderLeftHideAction.Add(new QuadCircledContour.SideRadiusInterpolation(m_roundedQuadLeft, QuadCircledContour.Side.Down, 0f, 0.2f, Ease.OutQuad));
			m_changePaletteLoaderLeftHideAction.Add(new ActivateGameObject(m_changePaletteLoaderLeft.gameObject, false));
			
			// Each side shrinks its Down radius to 0 over 0.2 s and is then deactivated. Both
			// sides run side by side in one parallel action.
			m_hideLoaders = new ActionParallelList();
			m_hideLoaders.Add(m_changePaletteLoaderRightHideAction);
			m_hideLoaders.Add(m_changePaletteLoaderLeftHideAction);
		}
		
		public static void Create()
		{
			// Repeated calls keep the first instance.
			if (ms_instance == null)
			{
				ms_instance = new ChangePaletteHelper();
			}
		}
		
		public static ChangePaletteHelper Get()
		{
			return ms_instance;
		}
		
		public void Reset()
		{
			allowInmediateChange = mode == Mode.Direct;
			
			// The left loader grows while the next-palette button is held, so it shows the next
			// palette's background. The right loader shows the previous one's.
			m_changePaletteLoaderLeft.color = (StyleManager.Get().GetNextAvailablePalette().background);
			m_changePaletteLoaderRight.color = (StyleManager.Get().GetPreviousAvailablePalette().background);
			
			m_roundedQuadRight.leftSideRadius = defaultLoaderRadius;
			m_roundedQuadLeft.rightSideRadius = defaultLoaderRadius;
			
			nextPalleteTimePressed = 0.0f;
			previousPalleteTimePressed = 0.0f;
		}
		
		public void Update()
		{
			ChangeColorPaletteAction colorAction = ChangeColorPaletteAction.Get();
			
			// The SurvivalDemo distribution always takes the tap branch below.
			if (allowInmediateChange == false && Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
			{
				float prevScale = m_roundedQuadRight.leftSideRadius;
				if (MenuInput.GetButton("ChangePaletteLeft") != -1)
				{
					previousPalleteTimePressed += (Time.deltaTime);
					if (!m_changePaletteLoaderRight.gameObject.activeSelf)
					{
						m_changePaletteLoaderRight.gameObject.SetActive(true);
					}
				}
				else
				{
					// On release the hold time is scaled down each frame. At 60 fps the factor is
					// 0.9.
					previousPalleteTimePressed *= Mathf.Pow(0.9f, 60f * Time.deltaTime);
				}
			
				// Mathf.Lerp clamps its factor to 0..1, so once the eased ratio reaches 1 the
				// radius equals goalLoaderRadius and the check below fires.
				float palleteChangeLoadPercent = Easings.OutCubic(previousPalleteTimePressed/timeGoal);
				m_roundedQuadRight.leftSideRadius = Mathf.Lerp(defaultLoaderRadius, goalLoaderRadius, palleteChangeLoadPercent);
				
				// A decayed hold below 1 ms hides the loader again.
				if (previousPalleteTimePressed < 0.001f)
				{
					m_changePaletteLoaderRight.gameObject.SetActive(false);
				}
				
				// Setting allowInmediateChange routes later frames to the grow-back branch, so one
				// hold requests only one change. In Coop mode the chosen palette is also recorded
				// on the menu action.
				if (m_roundedQuadRight.leftSideRadius <= goalLoaderRadius)
				{	
					allowInmediateChange = true;
					if(Game.Get().GetMode() == Game.Mode.Coop)
					{
						GameMenu.GetMenuAction().lastSelectedPalette = StyleManager.Get().GetPreviousAvailablePalette();
						GameMenu.GetMenuAction().changedPaletteInWavesWorld = true;
					}
					colorAction.AddChangeRequestPrevious();
					GameStats.OnHitPaletteChange(Horizontal.Right);
				}
				
				float nextScale = m_roundedQuadLeft.rightSideRadius;
				if (MenuInput.GetButton("ChangePaletteRight") != -1)
				{
					nextPalleteTimePressed += (Time.deltaTime);
					if (!m_changePaletteLoaderLeft.gameObject.activeSelf)
					{
						m_changePaletteLoaderLeft.gameObject.SetActive(true);
					}
				}
				else
				{
					nextPalleteTimePressed *= Mathf.Pow(0.9f, 60f * Time.deltaTime);
				}
				
				float palleteChangeLoadPercentNext = Easings.OutCubic(nextPalleteTimePressed/timeGoal);
				m_roundedQuadLeft.rightSideRadius = Mathf.Lerp(defaultLoaderRadius, goalLoaderRadius, palleteChangeLoadPercentNext);
				
				if (nextPalleteTimePressed < 0.001f)
				{
					m_changePaletteLoaderLeft.gameObject.SetActive(false);
				}
				
				if (m_roundedQuadLeft.rightSideRadius <= goalLoaderRadius)
				{	
					allowInmediateChange = true;
					if(Game.Get().GetMode() == Game.Mode.Coop)
					{
						GameMenu.GetMenuAction().lastSelectedPalette = StyleManager.Get().GetNextAvailablePalette();
						GameMenu.GetMenuAction().changedPaletteInWavesWorld = true;
					}
					colorAction.AddChangeRequestNext();
					GameStats.OnHitPaletteChange(Horizontal.Left);
				}
			}
			else
			{
				// After a change, or in Direct mode, the loaders grow back. The radius is scaled
				// by a per-frame factor (1.4 at 60 fps) and capped at the default, and each loader is
				// hidden once its radius equals the default exactly.
				float prevScale = m_roundedQuadRight.leftSideRadius;
				// Example at 60 fps: from a goal of 20, nine frames reach about 414 and the tenth
				// exceeds 500. It is then capped at the default and the loader is hidden.
				prevScale *= Mathf.Pow(1.4f, 60f * Time.deltaTime);
				m_roundedQuadRight.leftSideRadius = Mathf.Min(prevScale, defaultLoaderRadius);
				if (m_roundedQuadRight.leftSideRadius == defaultLoaderRadius)
				{
					m_changePaletteLoaderRight.gameObject.SetActive(false);
				}
				
				float nextScale = m_roundedQuadLeft.rightSideRadius;
				nextScale *= Mathf.Pow(1.4f, 60f * Time.deltaTime);
				m_roundedQuadLeft.rightSideRadius = Mathf.Min(nextScale, defaultLoaderRadius);
				if (m_roundedQuadLeft.rightSideRadius == defaultLoaderRadius)
				{
					m_changePaletteLoaderLeft.gameObject.SetActive(false);
				}
				
				
				// Presses are ignored while a color change is still active. If both buttons go
				// down in the same frame, only the next-palette request is made.
				if (MenuInput.GetButtonDown("ChangePaletteRight") != -1 && !colorAction.IsActive())
				{
					if(Game.Get().GetMode() == Game.Mode.Coop)
					{
						GameMenu.GetMenuAction().lastSelectedPalette = StyleManager.Get().GetNextAvailablePalette();
						GameMenu.GetMenuAction().changedPaletteInWavesWorld = true;
					}
					colorAction.AddChangeRequestNext();
					GameStats.OnHitPaletteChange(Horizontal.Right);
				}
				else if (MenuInput.GetButtonDown("ChangePaletteLeft") != -1 && !colorAction.IsActive())
				{
					if(Game.Get().GetMode() == Game.Mode.Coop)
					{
						GameMenu.GetMenuAction().lastSelectedPalette = StyleManager.Get().GetPreviousAvailablePalette();
						GameMenu.GetMenuAction().changedPaletteInWavesWorld = true;
					}
					colorAction.AddChangeRequestPrevious();
					GameStats.OnHitPaletteChange(Horizontal.Left);
				}
			}
		}

		/// <summary>
		/// Returns the same action object built in the constructor on every call.
		/// </summary>
		public lemon.Action GetHideLoadersAction()
		{
			return m_hideLoaders;
		}
	}
}
