/*
 * Abstract base for a popup that slides into view in front of the main camera, with a tinted
 * background quad and a title. Init builds the objects and then chains the animations into action
 * lists. messageIn slides and grows the background, then shows the title. The hide sequence runs
 * the content exit (messageOut) and then the reverse of messageIn. The show sequence runs the
 * whole cycle and ends by hiding itself. Subclasses add their own parts to messageIn and
 * messageOut after base Init returns, and plug their body in through SetActionMessage. OnActive
 * recolours everything from the current palette.
 */
using UnityEngine;
using lemon;

namespace flatHeroes {
	public abstract class PopUpMessage : LemonObject {

		/// <summary>
		/// Depth of the popup in the main camera's local space, used for both the hidden and the
		/// on-screen position.
		/// </summary>
		public float planeZpos = 1.3F;
		/// <summary>
		/// Width-to-height ratio of the background. Init divides messageWidth by it, so 1.59 /
		/// 4.96875 gives a height of 0.32. It is read only in Init and SetDefaultBackgroundSize, so
		/// set it before Init runs.
		/// </summary>
		public float sizeRatio = 4.96875F;

		public float messageWidth = 1.59F; // the width of the popUp in game units
		public float messageInTime = 0.7F;

		/// <summary>
		/// Lerp factor from the palette's special colour toward its background colour, used in
		/// OnActive. At 0.98 the stripe is 98% background and 2% special.
		/// </summary>
		public float stripeColorPercentage = 0.98F;



		private Vector3 m_hidePosition;

		public TextObject title { get; private set; }

		protected GameObject m_backgroundPlane;

		protected ActionParallelList messageIn;
		protected ActionParallelList messageOut;
		protected ActionList showInternal;

		private WrapAction m_messageAction;
		private ScaleInterpolation m_scaleBackgroundIn;
		private ScaleInterpolation m_scaleBackgroundOut;
		private PositionInterpolation m_moveBackgroundIn;
		private PositionInterpolation m_moveBackgroundOut;

		public virtual void Init () {
			// The hidden start point is 0.54 units below the camera centre, at planeZpos.
			// messageIn slides from here to (0, 0, planeZpos).
			m_hidePosition = new Vector3 (0,-0.54F, planeZpos);

			this.transform.parent = Camera.main.transform;
			this.transform.transform.localPosition = m_hidePosition;

			float height = messageWidth / sizeRatio;
			m_backgroundPlane = GameObject.CreatePrimitive (PrimitiveType.Quad);

			m_backgroundPlane.name = "unlock item message";
			m_backgroundPlane.GetComponent<Renderer> ().material.shader = ShaderUtils.transparentDiffuse;
			m_backgroundPlane.transform.parent = this.transform;
			m_backgroundPlane.transform.localPosition = Vector3.zero;
			m_backgroundPlane.transform.localScale = new Vector3 (messageWidth, height, 1);
			m_backgroundPlane.SetActive (false);
			m_backgroundPlane.GetComponent<Renderer> ().sortingOrder = 3;


			title = TextObject.GenerateObject (FontType.CorbertRegular);
			title.name = "title";
			title.SetOpaqueColor (StyleManager.currentPalette.special);
			title.textMesh.text = string.Empty;
			title.textMesh.anchor = TextAnchor.MiddleCenter;
			title.transform.localScale = Vector3.one * 0.006F;
			title.transform.parent = this.transform;
			title.transform.localPosition = new Vector3 (-0.4582F, 0.0825F, -0.01F);

			// The title is built hidden and inactive. messageIn activates and shows it only after
			// messageInTime, once the background has finished sliding and growing.
			title.GenerateFadeMovementShow (0.2F, 0.2F, Ease.InQuad, Ease.InQuad,Vector3.down * 0.02F, Vector3.down * 0.02F);
			title.gameObject.SetActive (false);
			title.GetComponent<Renderer> ().sortingOrder = 4;



			m_moveBackgroundIn = new PositionInterpolation (this.transform, m_hidePosition, new Vector3 (0, 0, planeZpos), messageInTime, Ease.OutCubic);
			m_moveBackgroundIn.useLocalValues = true;
			// While sliding in, the background grows from zero height to full height; the width
			// stays fixed.
			m_scaleBackgroundIn = new ScaleInterpolation (m_backgroundPlane.transform, new Vector3 (messageWidth, 0, 1), new Vector3 (messageWidth, height, 1), messageInTime, Ease.OutQuad);




			messageIn = new ActionParallelList ();
			messageIn.Add(m_moveBackgroundIn);
			messageIn.Add(m_scaleBackgroundIn);
			messageIn.Add (new DelayedAction (new ActivateAndShowAction (title), messageInTime));

			m_messageAction = new WrapAction ();

			messageOut = new ActionParallelList ();
			messageOut.Add (new HideAndDeactivateAction(title));
			// The background exit is the inverse of messageIn. Get(2) and Get(1) must land on the
			// move and scale interpolations in that inverse list, because 'as' yields null on a
			// type mismatch. Reordering the Adds to messageIn therefore changes what these lookups
			// return, and the Set methods below rely on them.
			ActionParallelList backgroundOut = messageIn.GenerateInverse () as ActionParallelList;
			m_moveBackgroundOut = backgroundOut.Get (2) as PositionInterpolation;
			m_scaleBackgroundOut = backgroundOut.Get (1) as ScaleInterpolation;

			// Hiding runs the content exit first and the background exit after it.
			ActionList hideInternal = new ActionList ();
			hideInternal.Add (messageOut);
			hideInternal.Add (backgroundOut);

			m_hide.Add (hideInternal);

			// Showing is a full cycle: activate the quad, animate in, run the subclass's message
			// action, then Hide(), then deactivate the quad. The popup therefore closes itself
			// once the message action ends.
			showInternal = new ActionList ();
			showInternal.Add (new ActivateGameObject (m_backgroundPlane.gameObject, true));
			showInternal.Add (messageIn);
			showInternal.Add (m_messageAction);
			showInternal.Add (Hide ());
			showInternal.Add (new ActivateGameObject (m_backgroundPlane.gameObject, false));

			m_show.Add (showInternal);
		}

		/// <summary>
		/// Fills the WrapAction already placed inside showInternal. It depends on m_messageAction,
		/// which Init creates, so call it after Init.
		/// </summary>
		protected void SetActionMessage(Action messageAction) {
			m_messageAction.SetAction (messageAction);
		}

		/// <summary>
		/// Keeps the entry and exit mirrored: the exit scale runs from sizeTo back to sizeFrom.
		/// </summary>
		protected void SetBackgroundSize(Vector3 sizeFrom, Vector3 sizeTo) {
			m_scaleBackgroundIn.start = sizeFrom;
			m_scaleBackgroundOut.end = sizeFrom;

			m_scaleBackgroundIn.end = sizeTo;
			m_scaleBackgroundOut.start = sizeTo;
		}

		protected void SetDefaultBackgroundSize() {
			float height = messageWidth / sizeRatio;
			SetBackgroundSize (new Vector3 (messageWidth, 0, 1), new Vector3 (messageWidth, height, 1));
		}


		/// <summary>
		/// inPos is where the entry move starts and the exit move ends; outPos is the on-screen
		/// resting point.
		/// </summary>
		protected void SetMoveInOutPositions (Vector3 inPos, Vector3 outPos) {
			m_moveBackgroundIn.start = inPos;
			m_moveBackgroundOut.end = inPos;

			m_moveBackgroundIn.end = outPos;
			m_moveBackgroundOut.start =outPos;
		}

		protected void SetDefaultMoveInOutPositions() {
			SetMoveInOutPositions (m_hidePosition, new Vector3(0,0,planeZpos));
		}


		/// <summary>
		/// Runs on each activation, so a palette change between shows is picked up by the title and
		/// the background tint.
		/// </summary>
		public override void OnActive () {
			title.color = StyleManager.currentPalette.special;
			Color color = Color.Lerp (StyleManager.currentPalette.special, StyleManager.currentPalette.background, stripeColorPercentage);
			m_backgroundPlane.GetComponent<Renderer> ().material.color = color;
		}

	}
}
