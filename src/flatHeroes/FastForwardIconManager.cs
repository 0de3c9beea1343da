/*
 * Lets the player speed up one target Action, plus any secondary actions tied to it, by holding
 * the Skip button, while an on-screen fast-forward icon shows the state. Each frame, Update ramps
 * a shared timeFactor within 1 to 4 and writes it onto the target and the secondaries. SetTarget
 * saves their original time factors so they can be put back when the target changes or finishes.
 * The nested action classes let action sequences set the target or branch on whether it is being
 * fast-forwarded. Init must run once before use, and Get returns the last instance that woke.
 */
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{

	public class FastForwardIconManager : MonoBehaviour
	{
		static FastForwardIconManager ms_instance = null;

		public lemon.flat.FastForwardIcon	fastForwardIcon;
		/// <summary>
		/// While set, Skip input is ignored and the factor decays as if the button were released.
		/// </summary>
		public bool							block;
		/// <summary>
		/// Tracks whether the symbol is in its activated state, so the show and hide symbol
		/// animations only start on a change.
		/// </summary>
		private bool						m_isActive = false;

		public lemon.Action	targetAction{ get; private set; }
		public float		timeFactor	{ get; private set; }

		public class SetTargetAction : lemon.Action
		{
			public lemon.Action target;

			public SetTargetAction( lemon.Action target )
			{
				this.target = target;
			}

			protected override lemon.ActionStatus Step ()
			{
				FastForwardIconManager.Get().SetTarget(target);
				return base.Step ();
			}
		}

		public class HasTargetAndActiveConditionalAction : lemon.ConditionalAction
		{
			public lemon.Action	target;
			public float		minActiveThreshold;

			public HasTargetAndActiveConditionalAction( lemon.Action actionA, lemon.Action actionB, lemon.Action target, float minActiveThreshold ) : base( actionA, actionB )
			{
				this.target = target;
				this.minActiveThreshold = minActiveThreshold;
			}

			/// <summary>
			/// True only while this action's own target is current and has been sped up to the
			/// threshold; starting from 1, a threshold of 2 needs about 35 frames of holding Skip,
			/// since 1.02 to the 35th power is about 2.
			/// </summary>
			protected override bool ConditionCheck ()
			{
				FastForwardIconManager FF = FastForwardIconManager.Get();
				return 	FF.targetAction == target &&
						FF.timeFactor >= minActiveThreshold;
			}
		}

		public class IsActiveAndFFdignConditionalAction : lemon.ConditionalAction
		{
			public float minActiveThreshold;

			public IsActiveAndFFdignConditionalAction( lemon.Action actionA, lemon.Action actionB, float minActiveThreshold ) : base( actionA, actionB )
			{
				this.minActiveThreshold = minActiveThreshold;
			}

			protected override bool ConditionCheck ()
			{
				FastForwardIconManager FF = FastForwardIconManager.Get();
				return 	FF.targetAction != null &&
						FF.timeFactor >= minActiveThreshold;
			}
		}

		private lemon.RewindAction m_rewindShow;
		private float m_intitalTimeFactor;

		/// <summary>
		/// Parallel lists: the saved factor at index i belongs to the secondary action at index i.
		/// </summary>
		private List<lemon.Action>	m_secondaryActions				= new List<lemon.Action>(8);
		private List<float>			m_initialSecondaryActionsTimefactor	= new List<float>(8);

		// Use this for initialization
		void Awake()
		{
			ms_instance = this;
		}

		public void Init()
		{
			targetAction	= null;
			timeFactor		= 1;

			fastForwardIcon.Init(lemon.flat.FastForwardIcon.AnimationType.ContinuousShape,lemon.flat.FastForwardIcon.IconVersion.v1);
			fastForwardIcon.transform.localScale = Vector3.one*0.05f;
			fastForwardIcon.transform.parent = transform;
			var renderers = fastForwardIcon.GetComponentsInChildren<Renderer>();
			for( int i = 0; i < renderers.Length; i++ )
				ChangeColorPaletteAction.Get().AddRenderer(renderers[i]);

			fastForwardIcon.SetColor(StyleManager.Get().GetSpecialColor());
		}

		public static FastForwardIconManager Get()
		{
			return ms_instance;
		}

		public void SetTarget( lemon.Action action )
		{
			SetTarget(action, true);
		}

		public void SetTarget( lemon.Action action , bool restorePreviousTimeFactor )
		{
			if( action == targetAction )
				return;
			// Restoring happens before the lists are cleared below, because the saved factors are
			// stored in them.
			if( targetAction != null && restorePreviousTimeFactor )
			{
				targetAction.timeFactor = m_intitalTimeFactor;
				for( int i = 0; i < m_secondaryActions.Count; i++ )
					m_secondaryActions[i].timeFactor = m_initialSecondaryActionsTimefactor[i];
			}

			m_secondaryActions.Clear();
			m_initialSecondaryActionsTimefactor.Clear();

			if( action == null )
			{
				fastForwardIcon.Hide().Execute();
				// A zero factor is clamped back up to 1 by the next Update.
				timeFactor = 0;
			}
			else
			{
				// The icon's show animation plays only when going from no target to one; switching
				// between targets keeps it visible.
				if( targetAction == null )
					fastForwardIcon.Show().Execute();

				m_intitalTimeFactor = action.timeFactor;
				fastForwardIcon.SetPosition2D(Camera.main.pixelWidth*0.04F,Camera.main.pixelHeight*0.05F,8);
			}

			targetAction = action;
			fastForwardIcon.SetColor(StyleManager.currentPalette.special);
		}

		public void AddSecondaryTarget( lemon.Action action )
		{
			// Secondaries are ignored when there is no target, and every target change clears
			// them.
			if( targetAction == null )
				return;

			m_secondaryActions.Add(action);
			m_initialSecondaryActionsTimefactor.Add(action.timeFactor);
		}

		public void SetNoTarget()
		{
			SetTarget(null);
		}

		void Update()
		{
			if( targetAction != null && !block && lemon.MenuInput.GetButton("Skip") != -1 )
			{
				// Rates are per frame, not per second: going from 1 to 4 takes about 70 frames
				// held, and going from 4 back to 1 takes about 34 frames released.
				timeFactor *= 1.02F;
				ShowFFSymbol();
			}
			else
			{
				timeFactor *= 0.96F;
				HideFFSymbol();
			}
			timeFactor = Mathf.Clamp(timeFactor,1,4);

			if( targetAction != null )
			{
				fastForwardIcon.SetPosition2D(Camera.main.pixelWidth*0.04F,Camera.main.pixelHeight*0.05F,8);
				targetAction.timeFactor = timeFactor;

				for( int i = 0; i < m_secondaryActions.Count; i++ )
					m_secondaryActions[i].timeFactor = timeFactor;
										
				// When the target finishes, SetNoTarget restores its saved time factor and hides
				// the icon.
				if(!targetAction.IsActive())
					SetNoTarget();
			}
		}

		public void ShowFFSymbol()
		{
			if( !m_isActive )
			{
				m_isActive = true;
				
				fastForwardIcon.SetPosition2D(Camera.main.pixelWidth*0.04F,Camera.main.pixelHeight*0.05F,8);
				// The opposite animation is stopped first so that the two do not run together.
				fastForwardIcon.DeactivateSymbol().Stop();
				fastForwardIcon.ActivateSymbol().ExecuteMolon();
			}
		}

		public void HideFFSymbol()
		{
			if( m_isActive )
			{
				m_isActive = false;
				
				fastForwardIcon.ActivateSymbol().Stop();
				fastForwardIcon.DeactivateSymbol().ExecuteMolon();
			}
		}

		public bool IsActive()
		{
			return m_isActive;
		}
	}
}
