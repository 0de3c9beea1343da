/*
 * Draws a background shape around the scenario area: an outer quadrilateral contour with an inner
 * one cut out, the inner sized to the scenario's width. Awake registers the instance that Get
 * returns, and Start builds the shape, parents it to the scenario area and registers it for
 * palette changes. LateUpdate rebuilds the geometry only when the chosen width changes. Setting
 * outOfScreen forces a fixed inner size and stops LateUpdate until it is cleared.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class BackgroundFill : LemonObject
	{
		public enum Mode
		{
			Innactive,
			FitSceneario
		}

		public Mode mode = Mode.FitSceneario;

		private static BackgroundFill ms_instance;

		private Shape m_scenarioBackgroundShape;
		private QuadrilateralContour m_scenarioOut;
		private QuadrilateralContour m_scenarioIn;
		private bool m_outOfScreen;

		/// <summary>
		/// Starts at -1 so the first LateUpdate sees a change and builds the shape.
		/// </summary>
		private float m_lastWidth = -1;

		public bool outOfScreen { get { return m_outOfScreen; } set { SetOutOfScreen(value); } }

		protected override void Awake ()
		{
			base.Awake ();

			ms_instance = this;
		}

		public static BackgroundFill Get()
		{
			return ms_instance;
		}

		void Start()
		{
			transform.localScale = new Vector3(110.0f, 80.0f, 1.0f);

			m_scenarioOut = new QuadrilateralContour();
			m_scenarioIn = new QuadrilateralContour();

			m_scenarioBackgroundShape = Shape.GenerateGameObject();
			m_scenarioBackgroundShape.name = "BackgroundFill";
			m_scenarioBackgroundShape.SetOutContour(m_scenarioOut);
			m_scenarioBackgroundShape.SetInContour(m_scenarioIn);
			m_scenarioBackgroundShape.transform.parent = ScenarioArea.main.transform;

			ChangeColorPaletteAction.Get().AddBackgroundObject(m_scenarioBackgroundShape.gameObject);
		}

		void LateUpdate()
		{
			if (m_outOfScreen)
				return;

			ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
			if (scenarioArea == null)
				return;

			//Figure out width
			float width = 50f;
			// Outside FitSceneario mode, in the menu, or with the OnSuperBombExplodes logo mode,
			// the inner contour keeps the fixed width of 50.
			if (mode == Mode.FitSceneario && Game.Get().GetState() != Game.State.Menu && TestSettings.Get().logoMode != TestSettings.LogoMode.OnSuperBombExplodes)
				width = scenarioArea.GetWidth();

			// Only calculate a new design of the background if something has changed
			if (width != m_lastWidth)
			{
				m_scenarioBackgroundShape.GetComponent<Renderer>().material.color = StyleManager.Get().GetBackgroundColour();

				m_scenarioIn.size = width;
				m_scenarioOut.size = 100.0f;
				m_scenarioIn.SetNeedToUpdate (true);
				m_scenarioOut.SetNeedToUpdate (true);

				m_scenarioBackgroundShape.UpdateVertices ();

				// Placed 0.005 units along world forward from the scenario area so the two do not
				// sit at the same depth.
				m_scenarioBackgroundShape.transform.position = scenarioArea.transform.position + Vector3.forward*0.005f;
				m_scenarioBackgroundShape.transform.rotation = scenarioArea.transform.rotation;

				m_lastWidth = width;
			}
		}

		/// <summary>
		/// Needs Start to have run, because it uses the contours and shape built there; clearing
		/// the flag only lets LateUpdate resume.
		/// </summary>
		private void SetOutOfScreen(bool value)
		{
			m_outOfScreen = value;
			if (m_outOfScreen)
			{
				m_scenarioIn.size = 90.0f;
				m_scenarioOut.size = 100.0f;
				m_scenarioIn.SetNeedToUpdate (true);
				m_scenarioOut.SetNeedToUpdate (true);
				
				m_scenarioBackgroundShape.UpdateVertices ();
				
				ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
				m_scenarioBackgroundShape.transform.position = scenarioArea.transform.position + Vector3.forward*0.005f;
				m_scenarioBackgroundShape.transform.rotation = scenarioArea.transform.rotation;
				
				// Recording 90 means that once outOfScreen is cleared, LateUpdate rebuilds only if
				// its width differs from 90, e.g. 50 while in the menu.
				m_lastWidth = 90.0f;
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);

			GetComponent<Renderer>().material.color = color;
		}
	}
}
