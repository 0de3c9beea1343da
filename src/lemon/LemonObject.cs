/*
 * Base component for displayable objects. It keeps a colour, a renderer-active flag and a logical
 * active state, and it builds reusable show/hide action trees. The nested Action classes set or
 * interpolate the colour, alpha, renderer flag or active state, so these changes can be sequenced
 * in the action system. Awake builds four parallel lists (show, show immediate, hide, hide
 * immediate). Each one runs the shared activate or deactivate action alongside a protected list
 * that subclasses and the Generate methods fill. Show, Hide and their immediate variants return
 * these same instances on every call.
 */
using UnityEngine;

namespace lemon
{
	public abstract class LemonObject : MonoBehaviour
	{
		/// <summary>
		/// Instant action: it applies the colour in a single Step and stops.
		/// </summary>
		public class SetColorObjectAction : Action
		{
			public LemonObject tarjet;
			public Color color;

			public SetColorObjectAction(LemonObject target, Color color)
			{
				tarjet = target;
				this.color = color;
			}

			protected override ActionStatus Step()
			{
				tarjet.color = color;
				return ActionStatus.Stopped;
			}
		}

		public class SetColorAlphaObjectAction : Action
		{
			public LemonObject tarjet;
			public float alpha;

			public SetColorAlphaObjectAction(LemonObject target, float alpha)
			{
				tarjet = target;
				this.alpha = alpha;
			}

			protected override ActionStatus Step()
			{
				// The colour is read when the action runs, not when it is built, so only alpha is
				// replaced and the RGB current at that moment is kept.
				Color color = tarjet.color;

				tarjet.color = new Color(color.r,color.g,color.b,alpha);
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Writes the interpolated value to target.color on every step and again at finish. With
		/// the constructor that takes no start colour, the start is read again in OnStart, so the
		/// tween begins from whatever colour the object has at that moment.
		/// </summary>
		public class ColorObjectInterpolation : ColorInterpolation
		{
			public LemonObject target;
			public bool useCurrentValueAsStart;

			public ColorObjectInterpolation(LemonObject target, Color start, Color end, float time, Ease style) : base(start, end, time, style)
			{
				this.useCurrentValueAsStart = false;
				this.target = target;
			}

			/// <summary>
			/// The colour passed to the base here only seeds m_start; OnStart overwrites it because
			/// useCurrentValueAsStart is true.
			/// </summary>
			public ColorObjectInterpolation(LemonObject target, Color end, float time, Ease style) : base(target.color, end, time, style)
			{
				this.useCurrentValueAsStart = true;
				this.target = target;
			}
			
			public new void Set(LemonObject target, Color end, float time, Ease style)
			{
				Debug.Break();
				base.Set(target.color, end, time, style);
			}
			
			protected override void OnStart()
			{
				base.OnStart();

				if(useCurrentValueAsStart){
					m_start = target.color;
				}
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				target.color = val;
			}

			protected override ActionStatus Step()
			{
				ActionStatus state = base.Step();
				target.color = val;

				return state;
			}

			/// <summary>
			/// Swaps start and end and uses the opposite easing, so the result plays this tween
			/// backwards. m_start is whatever it holds now: with useCurrentValueAsStart, that is
			/// the colour from the last OnStart, or from construction if the tween never started.
			/// The inverse uses fixed start and end values.
			/// </summary>
			public override Action GenerateInverse()
			{
				Ease ease = Easings.GetOpposite(m_ease);
				Action action = new ColorObjectInterpolation(target, m_end, m_start, GetTime(), ease);
				action.CopyAttributes(this);
				return action;
			}
		}

		/// <summary>
		/// Tweens only alpha. It rebuilds the colour from the target's current RGB at each write,
		/// so RGB changes made meanwhile are kept.
		/// </summary>
		public class ColorAlphaObjectInterpolation : FloatInterpolation
		{
			LemonObject m_target;
			public bool useCurrentValueAsStart;

			public ColorAlphaObjectInterpolation(LemonObject target, float end, float time, Ease style) : base(target.color.a, end, time, style)
			{
				m_target = target;
				useCurrentValueAsStart = true;
			}


			public ColorAlphaObjectInterpolation(LemonObject target, float start, float end, float time, Ease style) : base(start, end, time, style)
			{
				m_target = target;
				useCurrentValueAsStart = false;
			}
			
			/// <summary>
			/// Seeds the start from the current alpha but leaves useCurrentValueAsStart as it was.
			/// </summary>
			public new void Set(LemonObject target, float end, float time, Ease style)
			{
				base.Set(target.color.a, end, time, style);
			}

			protected override void OnStart()
			{
				// The start is replaced before base.OnStart runs.
				if(useCurrentValueAsStart){
					m_start = m_target.color.a;
				}

				base.OnStart();
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				m_target.color = new Color(m_target.color.r, m_target.color.g, m_target.color.b, val);
			}

			protected override ActionStatus Step()
			{
				ActionStatus state = base.Step();
				m_target.color = new Color(m_target.color.r, m_target.color.g, m_target.color.b, val);

				return state;
			}
		}

		/// <summary>
		/// Tweens RGB only. SetOpaqueColor keeps the object's stored alpha, so the alpha of the
		/// start and end colours has no effect on the object.
		/// </summary>
		public class ColorOpaqueInterpolation : ColorInterpolation
		{
			LemonObject m_target;
			public bool useCurrentValueAsStart;

			public ColorOpaqueInterpolation(LemonObject target, Color end, float time, Ease style) : base(target.color, end, time, style)
			{
				m_target = target;
				useCurrentValueAsStart = true;
			}
			
			public ColorOpaqueInterpolation(LemonObject target, Color start, Color end, float time, Ease style) : base(start, end, time, style)
			{
				m_target = target;
				useCurrentValueAsStart = false;
			}
			
			public new void Set(LemonObject target, Color end, float time, Ease style)
			{
				base.Set(target.color, end, time, style);
			}

			protected override void OnStart()
			{
				if(useCurrentValueAsStart){
					m_start = m_target.color;
				}

				base.OnStart();
			}
			
			protected override void OnFinish()
			{
				base.OnFinish();
				m_target.SetOpaqueColor(val);
			}
			
			protected override ActionStatus Step()
			{
				ActionStatus state = base.Step();
				m_target.SetOpaqueColor(val);
				
				return state;
			}
		}

		/// <summary>
		/// Alternates between colorA and colorB along a sine wave for duration seconds. The wave's
		/// frequency moves from initFrequency to endFrequency following the eased progress, and the
		/// object ends on colorB.
		/// </summary>
		public class ColorInterpolationFlicker : Action
		{
			LemonObject m_target;

			Color m_colorA;
			Color m_colorB;

			float m_duration;

			float m_initFrequency;
			float m_endFrequency;

			Ease m_easing;
			
			public ColorInterpolationFlicker(LemonObject target, Color colorA, Color colorB, float duration, float initFrequency, float endFrequency, Ease easing)
			{
				m_target = target;
				m_colorA = colorA;
				m_colorB = colorB;
				m_duration = duration;
				m_initFrequency = initFrequency;
				m_endFrequency = endFrequency;
				m_easing = easing;
			}

			protected override ActionStatus Step()
			{
				// Normalised progress. Once it reaches 1 the action stops and OnFinish sets
				// colorB.
				float time = accumTime / m_duration;

				if(time < 1f){
					float frequency = Mathf.Lerp(m_initFrequency, m_endFrequency, Easings.InterpolateEase(m_easing, time));
					// The phase is accumTime times frequency, in radians, which maps sin into the
					// range 0..1. For example, a frequency of 2π gives one A→B→A cycle per second.
					float lerpValue = (Mathf.Sin(accumTime*frequency)+1f)*0.5f;

					Color color = Color.Lerp(m_colorA, m_colorB, lerpValue);
					m_target.SetColor(color);

					return ActionStatus.Started;
				}

				return ActionStatus.Stopped;
			}

			protected override void OnFinish()
			{
				m_target.SetColor(m_colorB);
			}
		}

		/// <summary>
		/// Instant action that calls the virtual ActivateRenderer. Its inverse applies the opposite
		/// flag.
		/// </summary>
		public class ActivateObjectRenderer : Action
		{
			LemonObject m_target;
			bool m_active;
			
			public ActivateObjectRenderer(LemonObject target, bool active)
			{
				m_target = target;
				m_active = active;
			}

			protected override ActionStatus Step()
			{
				m_target.ActivateRenderer(m_active);
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				Action action = new ActivateObjectRenderer(m_target, !m_active);
				action.CopyAttributes(this);
				return action;
			}
		}

		/// <summary>
		/// Instant action that sets lemonActive, so OnActive or OnDeactive fire only if the state
		/// actually changes. Awake creates one activate and one deactivate instance of it.
		/// </summary>
		protected class Activate : Action
		{
			LemonObject m_target;
			bool m_active;

			public Activate(LemonObject target, bool active)
			{
				m_target = target;
				m_active = active;
			}

			protected override ActionStatus Step()
			{
				m_target.lemonActive = m_active;
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				Action action = new Activate(m_target, !m_active);
				action.CopyAttributes(this);
				return action;
			}
		}

		private Color m_color;
		bool m_activateRenderers = true;
		/// <summary>
		/// The setter goes through the virtual SetColor, so subclasses that override it
		/// (PivotedObject, MeshSplitter) also update their renderers.
		/// </summary>
		public Color color{ get{return m_color;} set{SetColor(value);}}
		public bool activateRenderers{ get{return m_activateRenderers;} set{ActivateRenderer(value);}}

		/// <summary>
		/// The base versions read and write the Renderer on this GameObject, so one must be present
		/// unless a subclass overrides them.
		/// </summary>
		public Material material{get{return GetMaterial();} set{SetMaterial(value);}}

		// el lemon active
		bool m_lemonActive;

		public bool lemonActive{
			get{
				return m_lemonActive;
			}
			// The callbacks run before the field changes, so lemonActive still returns the old
			// value inside OnActive and OnDeactive. Setting the same value calls neither.
			set{
				if(value != m_lemonActive){

					if(value) OnActive();
					else OnDeactive();

				}
				
				m_lemonActive = value;
			}
		}

		/// <summary>
		/// The *Main lists are what Show, ShowInmediate, Hide and HideInmediate return. The
		/// protected lists below are placed inside them and hold the customisable part.
		/// </summary>
		ActionParallelList m_showMain;
		ActionParallelList m_showInmediateMain;

		ActionParallelList m_hideMain;
		ActionParallelList m_hideInmediateMain;

		protected ActionParallelList m_show;
		protected ActionParallelList m_showImmediate;
		protected ActionParallelList m_hide;
		protected ActionParallelList m_hideInmediate;

		Action m_lemonActivateAction;
		Action m_lemonDeactivateAction;

		public Action lemonActivateAction{get{return m_lemonActivateAction;}}
		public Action lemonDeactivateAction{get{return m_lemonDeactivateAction;}}

		protected LemonObject(){}

		/// <summary>
		/// Subclasses that override Awake must call this. Without it the lists are null, and Show,
		/// Hide and the Generate methods fail.
		/// </summary>
		protected virtual void Awake()
		{
			CreateBaseActions();
		}

		void CreateBaseActions()
		{
			m_lemonActivateAction = new Activate(this, true);
			m_lemonDeactivateAction = new Activate(this, false);

			m_show = new ActionParallelList();

			m_showMain = new ActionParallelList();
			m_showMain.name = "lemon object show main";

			// The same activate instance is added to both show main lists, and the deactivate
			// instance to both hide main lists.
			m_showMain.Add(m_lemonActivateAction);
			m_showMain.Add(m_show);

			m_showImmediate = new ActionParallelList();

			m_showInmediateMain = new ActionParallelList();
			m_showInmediateMain.name = "lemon object show inmediate main";

			m_showInmediateMain.Add(m_lemonActivateAction);
			m_showInmediateMain.Add(m_showImmediate);

			m_hide = new ActionParallelList();

			m_hideMain = new ActionParallelList();
			m_hideMain.name = "lemon object hide main";

			m_hideMain.Add(m_lemonDeactivateAction);
			m_hideMain.Add(m_hide);

			m_hideInmediate = new ActionParallelList();

			m_hideInmediateMain = new ActionParallelList();

			m_hideInmediateMain.Add(m_lemonDeactivateAction);
			m_hideInmediateMain.Add(m_hideInmediate);
		}

		#region virtual functions

		public virtual void OnActive() {}

		public virtual void OnDeactive() {}

		public virtual void SetColor(Color color)
		{
			m_color = color;
		}

		/// <summary>
		/// Keeps the stored alpha. For example, with a stored alpha of 0.3, an input of (1,0,0,1)
		/// becomes (1,0,0,0.3).
		/// </summary>
		public void SetOpaqueColor(Color color)
		{
			SetColor(new Color(color.r, color.g, color.b, m_color.a));
		}

		public void SetAlpha(float alpha)
		{
			Color color = this.color;
			this.SetColor(new Color(color.r, color.g, color.b, alpha));
		}

		/// <summary>
		/// The base version only records the flag; overrides such as MeshSplitter's also toggle a
		/// Renderer.
		/// </summary>
		public virtual void ActivateRenderer(bool active)
		{
			m_activateRenderers = active;
		}

		public virtual Material GetMaterial()
		{
			return GetComponent<Renderer>().material;
		}

		public virtual void SetMaterial(Material material)
		{
			GetComponent<Renderer>().material = material;
		}

		public virtual Action Show()
		{
			return m_showMain;
		}

		/// <summary>
		/// Each call makes a new RewindAction, but all of them wrap the same shared show list.
		/// </summary>
		public RewindAction GenerateUnshow(float rewindFactor)
		{
			return new RewindAction(Show(),rewindFactor){name="rewindShow"};
		}

		/// <summary>
		/// The override flag set below applies only to the inner list, while this method sets the
		/// time mode on both the inner and the main list.
		/// </summary>
		public void SetShowTimeMode(TimeMode timeMode)
		{
			m_show.timeMode = timeMode;
			m_showMain.timeMode = timeMode;
		}

		public void SetShowOverrideTimeMode(bool overrideTimeMode)
		{
			m_show.timeOptionsCanBeOverriden = overrideTimeMode;
		}
		
		public virtual Action ShowInmediate()
		{
			return m_showInmediateMain;
		}
		
		public virtual Action Hide()
		{
			return m_hideMain;
		}

		public Action HideInmediate()
		{
			return m_hideInmediateMain;
		}

		#endregion

		#region generateActions

		/// <summary>
		/// Replaces anything already in m_show and m_hide; the immediate lists are left alone. The
		/// alpha tweens read the current alpha when they start, so a fade continues from wherever
		/// alpha is at that moment.
		/// </summary>
		public void GenerateFadeShow(float showTime, float hideTime, Ease easeShow, Ease easeHide)
		{
			m_show.Clear();
			m_hide.Clear();

			m_show.Add(new ColorAlphaObjectInterpolation(this, 1f, showTime, easeShow));
			m_hide.Add(new ColorAlphaObjectInterpolation(this, 0f, hideTime, easeHide));
		}

		/// <summary>
		/// Leaves on the opposite side from where it entered. For example, an offset of (0,1,0)
		/// comes in from 1 unit above and leaves 1 unit below.
		/// </summary>
		public void GenerateFadeMovementShow(float showTime, float hideTime, Ease easeShow, Ease easeHide, Vector3 offset)
		{
			GenerateFadeMovementShow(showTime, hideTime, easeShow, easeHide, offset, -offset);
		}

		public void GenerateFadeMovementShow(float showTime, float hideTime, Ease easeShow, Ease easeHide, Vector3 offsetIn, Vector3 offsetOut)
		{
			GenerateFadeShow(showTime, hideTime, easeShow, easeHide);

			// The positions are taken from localPosition now, when the actions are generated. Show
			// always ends at this stored position, even if the object has moved since.
			PositionInterpolation showMovementAction = new PositionInterpolation(transform, 
				                                       	transform.localPosition + offsetIn, 
				                                       	transform.localPosition,
			                                            showTime,
			                                            easeShow);
			showMovementAction.useLocalValues = true;
			m_show.Add(showMovementAction);

			PositionInterpolation hideMovementAction = new PositionInterpolation(transform,
				                                      	transform.localPosition, 
				                                        transform.localPosition + offsetOut,
				                                        hideTime,
				                                        easeHide);
			hideMovementAction.useLocalValues = true;
			m_hide.Add(hideMovementAction);
		}

		public void GenerateFadeMovementShow2(float showTime, float hideTime, Ease easeShow, Ease easeHide, Vector3 offset)
		{
			GenerateFadeMovementShow2(showTime, hideTime, easeShow, easeHide, offset, -offset);
		}

		public void GenerateFadeMovementShow2(float showTime, float hideTime, Ease easeShow, Ease easeHide, Vector3 offsetIn, Vector3 offsetOut)
		{
			GenerateFadeShow(showTime, hideTime, easeShow, easeHide);
			
			// These relative movements are built from the offsets alone, not from a position
			// captured here.
			PositionInterpolationRelative showMovementAction = new PositionInterpolationRelative(transform, 
			                                                   	offsetIn, showTime, easeShow);
			showMovementAction.useLocalValues = true;
			m_show.Add(showMovementAction);

			PositionInterpolationRelative hideMovementAction = new PositionInterpolationRelative(transform,
			                                                   offsetOut, hideTime, easeHide);
			hideMovementAction.useLocalValues = true;
			m_hide.Add(hideMovementAction);
		}

		public void GenerateFadeMovementShow3(float showTime, float hideTime, Ease easeShow, Ease easeHide, Vector3 offset)
		{
			GenerateFadeMovementShow3(showTime, hideTime, easeShow, easeHide, offset, -offset);
		}


		public void GenerateFadeMovementShow3(float showTime, float hideTime, Ease easeShow, Ease easeHide, Vector3 offsetIn, Vector3 offsetOut)
		{
			GenerateFadeShow(showTime, hideTime, easeShow, easeHide);

			// In each sequence the offset is paired with its negation. Show applies -offsetIn and
			// then the offsetIn movement; hide applies the offsetOut movement and then -offsetOut.
			SetPositionRelativeAction setInitialPosition = new SetPositionRelativeAction(transform, -offsetIn);

			PositionInterpolationRelative showMovementAction = new PositionInterpolationRelative(transform, 
			                                                   offsetIn, showTime, easeShow);
			showMovementAction.useLocalValues = true;

			// The ActionList runs its steps in the order they were added, inside m_show and in
			// parallel with the fade.
			ActionList actionShowList = new ActionList();
			actionShowList.name = "move in sequence";
			actionShowList.Add(setInitialPosition);
			actionShowList.Add(showMovementAction);
			m_show.Add(actionShowList);


			PositionInterpolationRelative hideMovementAction = new PositionInterpolationRelative(transform,
			                                                   offsetOut, hideTime, easeHide);
			hideMovementAction.useLocalValues = true;

			SetPositionRelativeAction setFinalPosition = new SetPositionRelativeAction(transform, -offsetOut);

			ActionList actionHideList= new ActionList();
			actionHideList.name = "move out sequence";
			actionHideList.Add(hideMovementAction);
			actionHideList.Add(setFinalPosition);
			m_hide.Add(actionHideList);
		}

		#endregion

	}
}
