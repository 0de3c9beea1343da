/*
 * Represents one presentation slide that advances through two separate step tracks, one for the
 * slide and one for the demo. Each track pairs a forward list with an undo list kept at matching
 * indices. NextStep runs the forward action at the current index of the active track and advances
 * it. PreviousStep steps back by one and runs the undo stored there. Init must run before any step
 * is added, because it creates the lists and the content node that new text is parented under.
 * OnAdded links the presentation and reapplies the title layout.
 */
using lemon;
using lemon.graphic;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ease = lemon.Ease;

namespace lemon.slide
{
	public class Slide : LemonObject
	{
		public enum ContentType
		{
			Slide,
			Demo
		}

		List<Action> m_slideSteps;
		List<Action> m_slideUnsteps;

		List<Action> m_demoSteps;
		List<Action> m_demoUnsteps;

		/// <summary>
		/// The two indices are independent, so switching content type keeps each track's progress.
		/// </summary>
		int currentStepIndexSlide = 0;
		int currentStepIndexDemo = 0;
		public bool customFormat = false;

		public TextObject title;
		public Transform contentNode;
		public Color defaultTextColor = Color.black;
		public GameObject m_movieBackgroundQuad = null;

		public Presentation presentation { get; protected set; }
		public ContentType contentType { get; private set; }

		public virtual void Init()
		{
			contentType = ContentType.Slide;

			currentStepIndexSlide = 0;
			currentStepIndexDemo = 0;

			m_slideSteps = new List<Action>();
			m_slideUnsteps = new List<Action>();

			m_demoSteps = new List<Action>();
			m_demoUnsteps = new List<Action>();

			contentNode = new GameObject("content").transform;
			contentNode.SetParentAndReset(transform);
			// The content node sits 0.5 forward of the slide's origin, and all generated text and
			// lists hang under it.
			contentNode.transform.localPosition = Vector3.forward*0.5f;
		}

		public TextObject CreateText(string name, FontType font)
		{
			return CreateText(name, name, font);
		}

		public TextObject CreateText(string name, string key, FontType font)
		{
			TextObject text = TextObject.GenerateObject(font);
			text.name = name;
			text.text = name;
			text.textMesh.fontSize = 100;
			text.textMesh.alignment = TextAlignment.Center;
			text.textMesh.anchor = TextAnchor.MiddleCenter;
			text.SetOpaqueColor(defaultTextColor);
			text.transform.parent = contentNode;
			// A font size of 100 combined with a 0.02 scale keeps glyphs sharp at a small world
			// size.
			text.transform.localScale = Vector3.one*0.02f;
			text.transform.localPosition = Vector3.zero;
			text.transform.localRotation = Quaternion.identity;
			text.GenerateFadeMovementShow2(0.2f, 0.2f, Ease.InQuad, Ease.InQuad,
				Vector3.down*0.08f);

			return text;
		}

		public void OnAdded(Presentation presentation)
		{
			this.presentation = presentation;
			Format();
		}

		public TextObject CreateTitle(string tittleText)
		{
			// A second call only logs an error. A new title is still created and replaces the
			// reference.
			if(title != null)
			{
				Debug.LogError("Tittle already created");
			}

			if(presentation != null)
				title = CreateText(tittleText, presentation.titleFont);
			else
				title = CreateText(tittleText, FontType.OpenSansRegular);

			// The title is shown immediately rather than as a step, then gets the presentation
			// layout if one is already linked.
			title.ShowInmediate().Execute();
			FormatTitle();

			return title;
		}

		public TextList CreateTextList(string titleText)
		{
			TextList textList = TextList.GenerateObject(titleText, 1.0f);
			textList.transform.SetParentAndReset(contentNode);

			return textList;
		}

		protected virtual void FormatTitle()
		{
			if(title == null)
			{
				return;
			}

			// The colour is applied even without a presentation. Position, size and alignment wait
			// until OnAdded calls Format.
			title.SetOpaqueColor(defaultTextColor);

			if(presentation == null)
			{
				return;
			}

			title.transform.localPosition = presentation.titlePosition;
			title.transform.localScale = Vector3.one*presentation.titleSizeScale;
			title.textMesh.fontSize = presentation.titleFontSize;
			title.textMesh.alignment = presentation.tittleAligment;
			title.textMesh.anchor = presentation.titleAnchor;
		}

		void Format()
		{
			FormatTitle();
		}

		//obsolete method (you can keep using it, but is better just use
		//the method with Action, Action signature
		protected void AddStepSlide(Action stepAction)
		{
			AddStepSlide(stepAction, Action.dummy);
		}

		protected void AddStepSlide(Action stepAction, Action unstep)
		{
			// Steps and unsteps are always added together, so index i in one list is undone by
			// index i in the other.
			m_slideSteps.Add(stepAction);
			m_slideUnsteps.Add(unstep);
		}

		protected void AddStepDemo(Action stepAction)
		{
			AddStepDemo(stepAction, Action.dummy);
		}

		protected void AddStepDemo(Action stepAction, Action unstep)
		{
			m_demoSteps.Add(stepAction);
			m_demoUnsteps.Add(unstep);
		}

		public void AddStepsSlide(TextList textList)
		{
			// A title step is added only when the list has title text. Each element then gets its
			// own show/hide step in order.
			if(textList.title.text != String.Empty)
			{
				//never call the method below with a code defined inside, it will lad to
				//errors
				AddStepSlide( textList.Show(), textList.Hide());
			}

			for(int i = 0; i < textList.elements.Count; i++)
			{
				AddStepSlide( textList.elements[i].Show(), textList.elements[i].Hide());
			}
		}

		public void AddSteps(MovieTextureFrame movieTextureFrame)
		{
			AddSteps(movieTextureFrame, Action.dummy, Action.dummy);
		}

		public void AddSteps(MovieTextureFrame movieTextureFrame, Action introduce, Action restore)
		{
			// The available area is measured 3.2 units beyond the frame's depth, and both the
			// fitted frame scale and the backdrop size come from that area.
			float depth = movieTextureFrame.transform.position.z + 3.2f;
			float duration = 0.4f;

			float contentOffsetX = 0.0f;
			// This requires presentation, and later title, to be set, meaning OnAdded and
			// CreateTitle must have run before this call.
			Vector2 size2 = CameraUtils.GetAreaSize2(presentation.presentationCamera, depth);
			// When the camera is narrower than the movie, the frame is fitted by width, otherwise
			// by height. For example, with an area of (16, 9) and a movie aspect of 2, the
			// horizontal case gives x = 16 / 2 = 8.
			bool horizontal = presentation.presentationCamera.aspect < movieTextureFrame.aspectRatio;

			// The backdrop quad is created on first use and shared by every movie added to this
			// slide. Its alpha starts at 0 so it can fade in.
			if(m_movieBackgroundQuad == null)
			{
				m_movieBackgroundQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
				m_movieBackgroundQuad.name = "Slides Movie Background";
				m_movieBackgroundQuad.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
				m_movieBackgroundQuad.GetComponent<Renderer>().material.color = new Color(0.2f, 0.2f, 0.2f, 0.0f);
				m_movieBackgroundQuad.transform.SetParentAndReset(contentNode);
			}

			PositionInterpolation moveToPlace = new PositionInterpolation(movieTextureFrame.transform, new Vector3(0.0f, 0.0f, movieTextureFrame.transform.localPosition.z), duration, Ease.OutQuad);
			moveToPlace.useCurrentValueAsStart = true;
			PositionInterpolation moveContentToPlace = new PositionInterpolation(contentNode.transform, new Vector3(-contentOffsetX, 0.0f, 0.0f), duration, Ease.OutQuad);
			moveContentToPlace.useCurrentValueAsStart = true;
			Vector3 moviePlaceScale = horizontal ?
				new Vector3(size2.x/movieTextureFrame.aspectRatio, size2.x * movieTextureFrame.inverseAspectRatio, 1.0f) :
				new Vector3(size2.y, size2.y, 1.0f);
			ScaleInterpolation scaleToPlace = new ScaleInterpolation(movieTextureFrame.transform, moviePlaceScale, 0.4f, Ease.OutQuad);
			scaleToPlace.useCurrentValueAsStart = true;
			ActionParallelList backgroundEnter = new ActionParallelList();
			backgroundEnter.Add(new ActivateGameObject(m_movieBackgroundQuad.gameObject, true));
			backgroundEnter.Add(new SetPositionAction(m_movieBackgroundQuad.transform, Vector3.forward*(movieTextureFrame.transform.localPosition.z + 0.1f), true));
			backgroundEnter.Add(new SetScaleAction(m_movieBackgroundQuad.transform, new Vector3(size2.x * 1.1f, size2.y * 1.1f, 1.0f)));
			backgroundEnter.Add(new ColorAlphaMaterialInterpolation(m_movieBackgroundQuad.GetComponent<Renderer>().material, 1.0f, duration, Ease.OutQuad));
			ActionList backgroundExit = new ActionList();
			backgroundExit.Add(new ColorAlphaMaterialInterpolation(m_movieBackgroundQuad.GetComponent<Renderer>().material, 0.0f, duration, Ease.OutQuad));
			backgroundExit.Add(new ActivateGameObject(m_movieBackgroundQuad.gameObject, false));

			// The return targets capture the frame's local position and scale at the moment of
			// this call, so the frame must already be in its resting layout.
			PositionInterpolation moveBackToPlace = new PositionInterpolation(movieTextureFrame.transform, movieTextureFrame.transform.localPosition, 0.4f, Ease.OutQuad);
			moveBackToPlace.useCurrentValueAsStart = true;
			PositionInterpolation moveBackContentToPlace = new PositionInterpolation(contentNode.transform, new Vector3(-contentOffsetX, 0.0f, 0.0f), 0.4f, Ease.OutQuad);
			moveBackContentToPlace.useCurrentValueAsStart = true;
			ScaleInterpolation scaleBackToPlace = new ScaleInterpolation(movieTextureFrame.transform, movieTextureFrame.transform.localScale, 0.4f, Ease.OutQuad);
			scaleBackToPlace.useCurrentValueAsStart = true;

			ActionParallelList playAction = new ActionParallelList();
			ActionParallelList pauseAction = new ActionParallelList();
			ActionParallelList stopAction = new ActionParallelList();
			ActionParallelList playActionCloseFromPause = new ActionParallelList();
			
			// Each of the four lists first stops the other three, so stepping quickly cancels an
			// in-flight transition instead of letting two fight over the same transforms.
			playAction.Add(new StopAction(pauseAction));
			playAction.Add(new StopAction(stopAction));
			playAction.Add(new StopAction(playActionCloseFromPause));
			playAction.Add(new ActivateGameObject(movieTextureFrame.gameObject, true));
			playAction.Add(moveToPlace);
			playAction.Add(scaleToPlace);
			playAction.Add(movieTextureFrame.Show());
			playAction.Add(movieTextureFrame.GetPlayAction());
			playAction.Add(backgroundEnter);
			playAction.Add(title.Hide());
			playAction.Add(introduce);
			
			pauseAction.Add(new StopAction(playAction));
			pauseAction.Add(new StopAction(stopAction));
			pauseAction.Add(new StopAction(playActionCloseFromPause));
			pauseAction.Add(moveBackToPlace);
			pauseAction.Add(scaleBackToPlace);
			pauseAction.Add(movieTextureFrame.Hide());
			pauseAction.Add(movieTextureFrame.GetStopAction());
			pauseAction.Add(backgroundExit);
			pauseAction.Add(title.Show());
			pauseAction.Add(restore);
			
			stopAction.Add(new StopAction(playAction));
			stopAction.Add(new StopAction(pauseAction));
			stopAction.Add(new StopAction(playActionCloseFromPause));
			stopAction.Add(moveBackToPlace);
			stopAction.Add(scaleBackToPlace);
			stopAction.Add(movieTextureFrame.GetPauseAction());
			stopAction.Add(backgroundExit);
			stopAction.Add(title.Show());
			stopAction.Add(restore);
			
			playActionCloseFromPause.Add(new StopAction(playAction));
			playActionCloseFromPause.Add(new StopAction(pauseAction));
			playActionCloseFromPause.Add(new StopAction(stopAction));
			playActionCloseFromPause.Add(moveToPlace);
			playActionCloseFromPause.Add(scaleToPlace);
			playActionCloseFromPause.Add(movieTextureFrame.GetPlayAction());
			playActionCloseFromPause.Add(backgroundEnter);
			playActionCloseFromPause.Add(title.Hide());
			playActionCloseFromPause.Add(introduce);
			
			// This adds two steps. The first brings the movie forward, fades in the backdrop,
			// hides the title and runs introduce. The second sends the frame back and runs restore
			// without hiding the frame. Each step's undo reverses it, and the second undo
			// re-enters without calling Show because the frame is still visible.
			AddStepSlide(playAction, pauseAction);
			AddStepSlide(stopAction, playActionCloseFromPause);
		}

		public void AddSteps(LemonObject lemonObject)
		{
			AddStepSlide(lemonObject.Show(), lemonObject.Hide());
		}

		public void SetContentType(ContentType contentType)
		{         
			// The hooks fire only on an actual change. The type is assigned afterwards, so the
			// hooks still see the old value.
			if (this.contentType != contentType)
			{
				switch (contentType)
				{
				case ContentType.Demo:
					OnShowDemo ();
					break;
				case ContentType.Slide:
					OnShowSlide ();
					break;
				default:
					Debug.LogError ("Unrecogniced content type");
					break;
				}
			}
			this.contentType = contentType;
		}

		public bool NextStep()
		{
			List<Action> m_steps = null;
			int stepIndex = 0;

			switch (contentType) 
			{
			case ContentType.Slide:
				m_steps = m_slideSteps;
				stepIndex = currentStepIndexSlide;
				break;
			case ContentType.Demo:
				m_steps = m_demoSteps;
				stepIndex = currentStepIndexDemo;
				break;
			}

			// With three steps, index 3 returns false and nothing runs.
			if (stepIndex < m_steps.Count)
			{
				m_steps [stepIndex].Execute ();

				switch (contentType) 
				{
				case ContentType.Slide:
					currentStepIndexSlide++;
					break;
				case ContentType.Demo:
					currentStepIndexDemo++;
					break;
				}

				return true;
			}

			return false;
		}

		public bool PreviousStep()
		{
			List<Action> m_steps = null;
			int stepIndex = 0;

			switch (contentType) 
			{
			case ContentType.Slide:
				m_steps = m_slideUnsteps;
				stepIndex = currentStepIndexSlide;
				break;
			case ContentType.Demo:
				m_steps = m_demoUnsteps;
				stepIndex = currentStepIndexDemo;
				break;
			}
			
			if (stepIndex > 0)
			{
				// After two NextStep calls the index is 2, so this runs unsteps[1], the undo of
				// steps[1], and leaves the index at 1.
				stepIndex--;
				m_steps [stepIndex].Execute ();

				switch (contentType) 
				{
				case ContentType.Slide:
					currentStepIndexSlide--;
					break;
				case ContentType.Demo:
					currentStepIndexDemo--;
					break;
				}

				return true;
			}
			
			return false;
		}

		protected virtual void OnShowDemo()
		{
		}

		protected virtual void OnShowSlide()
		{
		}
	}
}
