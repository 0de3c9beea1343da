using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.graphic;
using Rewired;

namespace lemon.slide {
	/// <summary>
	/// Presentation base class.
	/// </summary>
	public abstract class Presentation : LemonObject {

		/// <summary>
		/// This is the transformation mode for slide.
		/// </summary>
		public enum SlideTransitionModes {
			MoveLeft,
			MoveUp
		}
		
		public Transform slidesParent;

		//the title font to use and color
		public FontType titleFont = FontType.OpenSansLight;
		/// <summary>
		/// Title layout defaults are local to the presentation camera; the size scale is applied to
		/// a font size of 100.
		/// </summary>
		public Vector3 titlePosition = Vector3.up * 0.947f;
		public float titleSizeScale = 0.02f; //in simulated units
		public int titleFontSize = 100; //tmp size
		public TextAnchor titleAnchor = TextAnchor.MiddleCenter; 
		public TextAlignment tittleAligment = TextAlignment.Center; 
		public Color titleColor = Color.black;

		public bool startSlides = true;

		//list of slides elements
		private List<Slide> m_slides = new List<Slide>();
		protected Slide m_currentSlide;
		/// <summary>
		/// -1 means no slide has been shown yet. UpdatePresentation sets it to 0 once startup is
		/// over.
		/// </summary>
		private int m_currentSlideIndex = -1;

		//animation movement to hide slide
		private PositionInterpolationRelative m_hideAction;
		//animation movement to unhide slide
		private PositionInterpolationRelative m_unhideAction;
		/// <summary>
		/// True while the slides are moved down out of view to show a live demo.
		/// </summary>
		protected bool m_hided {get; private set;}

		public Camera presentationCamera;

		/// <summary>
		/// This distance also sets the presentation camera's far clip plane.
		/// </summary>
		private float m_bakgroundDistance = 20;

		//the camera to serve as a rendering source
		private Camera m_bakgroundCamera;
		//a quad to display the camera
		private CameraOutputFrame m_backgroundCameraFrame;

		private SlideTransitionModes m_transitionMode;
		private SlideTransitionAction m_nextSlideTransition;
		private SlideTransitionAction m_previousTransition;

		/// <summary>
		/// Gets the toggle mode action.
		/// </summary>
		/// <value>The toggle mode action.</value>
		public Action toggleModeAction {get; private set;}

		/// <summary>
		/// Sets the background camera to use as a background on the presentation.
		/// </summary>
		/// <value>Sets the background camera to use.</value>
		public Camera bakgroundCamera{ get { return m_bakgroundCamera; } 
			set { SetBackgroundCamera(value); } }

		/// <summary>
		/// Gets or sets the bakground distance, and updates the background camary position.
		/// </summary>
		/// <value>The bakground distance.</value>
		public float bakgroundDistance{ get { return m_bakgroundDistance; } 
			set { SetBackgroundDistance(value); } }

		/// <summary>
		/// Gets the RenderTexture of the backgournd camera, 
		/// use it to display in 3ed users and broadcasting configurations.
		/// </summary>
		/// <value>The game render texture.</value>
		public RenderTexture gameRenderTexture {get { return m_backgroundCameraFrame.renderTexture; }}

		/// <summary>
		/// Gets or sets the transition mode for slides.
		/// </summary>
		/// <value>The transition mode.</value>
		public SlideTransitionModes transitionMode { get { return m_transitionMode; } 
			set { SetTransitionMode(value); } }
		
		private void Start() {
			Init();
		}
		
		/// <summary>
		/// Init this instance.
		/// Create a new Camera.
		/// </summary>
		public virtual void Init() {
			// Slides start visible. The camera and the slide parent must exist before the hide
			// actions that move the parent are built.
			m_hided = false;

			//generate a new camera
			GameObject newGameObject = new GameObject("presentation camera");
			presentationCamera = newGameObject.AddComponent<Camera>();
			presentationCamera.depth = 0;
			presentationCamera.renderingPath = RenderingPath.Forward;
			presentationCamera.backgroundColor = Color.gray;
			presentationCamera.clearFlags = CameraClearFlags.SolidColor;

			//all slides must be parent to slidesParent
			slidesParent = new GameObject("Slides Parent").transform;
			// Slides follow the presentation camera and sit 2 units in front of it.
			slidesParent.parent = presentationCamera.transform;
			slidesParent.ResetLocal();
			slidesParent.transform.localPosition = Vector3.forward * 2;

			//create animation for showing and hidding slides
			float verticalHideDistance = 6;
			// Hide and unhide move the same 6 units in opposite directions, so one toggle and then
			// another return the slides to their start.
			m_hideAction = new PositionInterpolationRelative(slidesParent, Vector3.down * verticalHideDistance, 0.4f, Ease.OutQuad);
			m_unhideAction = new PositionInterpolationRelative(slidesParent, Vector3.up * verticalHideDistance, 0.4f, Ease.OutQuad);
			// Builds the transition actions for the current mode, which defaults to MoveLeft, so
			// NextSlide has actions to use.
			SetTransitionMode(m_transitionMode);
			toggleModeAction = new DelegateAction(TogglePresentation);
		}
		
		/// <summary>
		/// Add the specified slide to this presentation enabled,
		/// If the presentation is running.
		/// </summary>
		/// <param name="slide">Slide Instance.</param>
		public int Add(Slide slide){
			// Returns the slide's index. The slide is parked at world x = 100, out of view, until
			// a transition or the first show moves it.
			m_slides.Add(slide);
			slide.transform.parent = slidesParent;
			slide.transform.ResetLocal();
			slide.transform.position = Vector3.right * 100;
			slide.OnAdded(this);
			return m_slides.Count - 1;
		}

		/// <summary>
		/// The first call creates the frame at the camera's pixel size. Later calls reuse the frame
		/// and detach the previous camera from its texture.
		/// </summary>
		protected void SetBackgroundCamera(Camera camera) {
			//create camera frame
			if(m_backgroundCameraFrame == null) {
				m_backgroundCameraFrame = CameraOutputFrame.GenerateGameObject(camera, camera.pixelWidth, camera.pixelHeight);
				m_backgroundCameraFrame.name = "camera background frame";
			} else {
				if(m_bakgroundCamera != null) 
					m_bakgroundCamera.targetTexture = null;
				
				m_backgroundCameraFrame.SetCamera(camera);
			}
			

			m_bakgroundCamera = camera;
			UpdateBackground();
		}

		protected void SetBackgroundDistance(float distance) {
			m_bakgroundDistance = distance;
			// The far plane sits 0.1 beyond the background quad so the quad itself is never
			// clipped.
			presentationCamera.farClipPlane = m_bakgroundDistance + 0.1f;
			UpdateBackground();
		}

		/// <summary>
		/// Updates the background.
		/// </summary>
		public void UpdateBackground() {
			// Does nothing until a background camera has been set.
			if(m_bakgroundCamera != null) {

				m_backgroundCameraFrame.transform.parent = presentationCamera.transform;
				m_backgroundCameraFrame.transform.ResetLocal();
				//set position behind slides
				m_backgroundCameraFrame.transform.localPosition = Vector3.forward * m_bakgroundDistance;

				//scale to fit slides size
				if(presentationCamera.orthographic) {
					// In orthographic mode the visible height is 2 * orthographicSize. In
					// perspective mode it is the visible height at the background distance, so the
					// frame fills the view.
					m_backgroundCameraFrame.transform.localScale = Vector3.one * presentationCamera.orthographicSize * 2f;
				} else {
					m_backgroundCameraFrame.transform.localScale = Vector3.one * CameraUtils.GetAreaSize2(presentationCamera, m_bakgroundDistance).y;
				}
			}
		}

		/// <summary>
		/// Sets the transition mode.
		/// </summary>
		/// <param name="transitionMode">Transition mode.</param>
		private void SetTransitionMode(SlideTransitionModes transitionMode) {
			m_transitionMode = transitionMode;
			// MoveLeft slides 10 units sideways with default timing. MoveUp slides 4.4 units
			// vertically over 0.8 s with OutCubic easing.
			switch(m_transitionMode) {
				case SlideTransitionModes.MoveLeft:
					//next slide transition
					SlideTransitionMoveAction nextM = new SlideTransitionMoveAction();
					nextM.SetDistance(Vector3.left * 10);
					m_nextSlideTransition = nextM;

					//previus slide transition
					SlideTransitionMoveAction prevM = new SlideTransitionMoveAction();
					prevM.SetDistance(Vector3.right * 10);
					m_previousTransition = prevM;

					break;
				case SlideTransitionModes.MoveUp:
					//next slide transition
					SlideTransitionMoveAction nextM2 = new SlideTransitionMoveAction();
					nextM2.SetDistance(Vector3.up * 4.4f);
					nextM2.time = 0.8f;
					nextM2.ease = Ease.OutCubic;
					m_nextSlideTransition = nextM2;

					//previus slide transition
					SlideTransitionMoveAction prevM2 = new SlideTransitionMoveAction();
					prevM2.SetDistance(Vector3.down * 4.4f);
					prevM2.time = 0.8f;
					prevM2.ease = Ease.OutCubic;
					m_previousTransition = prevM2;

					break;
			}
		}

		protected virtual void OnSlidesHide() {

		}

		protected virtual void OnSlidesUnhide() {
			
		}

		/// <summary>
		/// Update the presentation by handling joystick input.
		/// </summary>
		protected void UpdatePresentation() {
			// With no slides there is nothing to show or step.
			if(m_slides.Count == 0)
				return;
			
			if(m_currentSlideIndex == -1) {
				// The first slide waits until 3 seconds after startup. Until then no input is
				// handled.
				if(Time.realtimeSinceStartup < 3) {
					return;
				}

				if(startSlides) {
					OnSlidesUnhide();
				} else {
					OnSlidesHide();
				}

				m_currentSlideIndex = 0;
				m_slides[0].transform.localPosition = Vector3.zero;

				m_slides[0].gameObject.SetActive(true);

				// Only the first slide gets an explicit Show; later slides are brought in by the
				// transition actions.
				m_slides[0].Show().Execute();
			}

			m_currentSlide = m_slides[m_currentSlideIndex];
			
			// All controller input is read from Rewired player 0.
			Player rewiredPLayer = ReInput.players.GetPlayer(0);

			bool nextItemPressed = Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0);
			bool previusItemPressed = Input.GetKeyDown(KeyCode.Backspace) || Input.GetMouseButtonDown(1);
			
			//allow double player to interact
			if(!m_hided) {
				nextItemPressed = nextItemPressed || rewiredPLayer.GetButtonDown("NextItem");
				previusItemPressed = previusItemPressed || rewiredPLayer.GetButtonDown("PreviousItem");
				
				//check if change slide
				if(NextSlideInput(rewiredPLayer)){
					NextSlide();
				} else if(PreviousSlideInput(rewiredPLayer)){
					PreviousSlide();
				}
			} else {
				nextItemPressed = nextItemPressed || rewiredPLayer.GetButtonDown("NextItemDemo");
				previusItemPressed = previusItemPressed || rewiredPLayer.GetButtonDown("PreviousItemDemo");
			}

			//show or hide presentation
			if(Input.GetKeyDown(KeyCode.Escape) || rewiredPLayer.GetButtonDown("TogglePresention")) {
				TogglePresentation();
			}

			//check item changes
			if(nextItemPressed){
				m_currentSlide.NextStep();
			} else if(previusItemPressed){
				m_currentSlide.PreviousStep();
			}
		}

		private bool NextSlideInput(Player rewiredPlayer) {
			// Holding NextItem for 0.6 s also counts as next slide, so one button both steps items
			// and changes slides.
			bool timedInterval = rewiredPlayer.GetButtonTimedPressDown("NextItem", 0.6f);
			
			return Input.GetKeyDown(KeyCode.RightArrow) || rewiredPlayer.GetButtonDown("NextSlide") || timedInterval;
		}

		private bool PreviousSlideInput(Player rewiredPlayer) {
			bool timedInterval = rewiredPlayer.GetButtonTimedPressDown("PreviousItem", 0.6f);

			return Input.GetKeyDown(KeyCode.LeftArrow) || rewiredPlayer.GetButtonDown("PreviousSlide") || timedInterval;
		}
		
		/// <summary>
		/// Toggles the presentation between visible or hide.
		/// </summary>
		public void TogglePresentation(){
			// A toggle is ignored while the opposite animation is still running, so m_hided always
			// matches the last animation started.
			if(!m_hided && !m_unhideAction.isActive){
				//go next demo content, demo state
				m_currentSlide.SetContentType(Slide.ContentType.Demo);
				//hide presentation
				m_hideAction.ExecuteNow();
				m_hided = true;
				OnSlidesHide();
			} else if(m_hided && !m_hideAction.isActive){
				//go next slide content
				m_currentSlide.SetContentType(Slide.ContentType.Slide);
				//unhide presentation
				m_unhideAction.ExecuteNow();
				m_hided = false;
				OnSlidesUnhide();
			}
		}

		/// <summary>
		/// Hide the current slide showing the next one.
		/// </summary>
		public void NextSlide(){
			// Ignored on the last slide or during any transition, so the index moves by exactly
			// one per finished transition.
			if(m_currentSlideIndex + 1 >= m_slides.Count || m_nextSlideTransition.isActive || m_previousTransition.isActive) {
				return;
			}

			Slide originSlide = m_slides[m_currentSlideIndex];
			// The pre-increment advances the index before the destination slide is read.
			Slide endSlide = m_slides[++m_currentSlideIndex];
			m_nextSlideTransition.SetSlides(originSlide, endSlide);
			m_nextSlideTransition.ExecuteNow();
			OnNextSlide(originSlide, endSlide);
		}
		
		/// <summary>
		/// Show the previus slide and hides the current one.
		/// </summary>
		public void PreviousSlide(){
			if(m_currentSlideIndex - 1 < 0 || m_previousTransition.isActive || m_nextSlideTransition.isActive) {
				return;
			}

			Slide originSlide = m_slides[m_currentSlideIndex];
			// The pre-decrement moves the index back before the destination slide is read.
			Slide endSlide = m_slides[--m_currentSlideIndex];
			m_previousTransition.SetSlides(originSlide, endSlide);
			m_previousTransition.ExecuteNow();
			OnPreviousSlide(originSlide, endSlide);
		}

		/// <summary>
		/// This method is called every time NextSlide change the slide.
		/// </summary>
		/// <param name="currentSlide">Current slide that is hiding.</param>
		/// <param name="nextSlide">Next slide to show.</param>
		protected virtual void OnNextSlide(Slide currentSlide, Slide nextSlide) {

		}

		/// <summary>
		/// This method is called every time PreviousSlide change the slide.
		/// </summary>
		/// <param name="currentSlide">Current slide that is hiding.</param>
		/// <param name="previusSlide">Previous slide to show.</param>
		protected virtual void OnPreviousSlide(Slide currentSlide, Slide previusSlide) {

		}
	}
}
