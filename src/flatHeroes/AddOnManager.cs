/*
 * Keeps a single list of add-on icons that are shown as a downward column at the lower-right
 * corner of the scenario area, and exposes showing, hiding, instant disappearing and clearing as
 * reusable Action objects. Init must run before any other call, since it creates the parent
 * object, the VisualList over the same m_icons list, the show and hide wrappers and one modifier
 * icon for each ModifierType value 0 to 7. Add parents new icons inactive under iconsParent, and
 * the show action later places, scales and animates them. The showingIcons flag, reached through
 * the singleton, stops the show animation from replaying and the hide animation from running when
 * nothing is visible.
 */
using lemon;
using lemon.flat;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
	public class AddOnManager : MonoBehaviour
	{
		/// <summary>
		/// The VisualList is built over this same list object, so Add, Remove and Clear change what
		/// it animates.
		/// </summary>
		public List<AddOnIcon> m_icons;
		public GameObject iconsParent;
		public VisualList<AddOnIcon> m_visualList;

		private AddOnManagerShow	m_show;
		private AddOnManagerHide	m_hide;
		private Action				m_disappear;
		private Action				m_clearAction;
		private bool				showingIcons = false;
		/// <summary>
		/// Indexed by (int)ModifierType; Init fills eight entries, each disabled until Active is
		/// called for it.
		/// </summary>
		private AddOnIconModifier[]	m_modifierIcons;

		private static AddOnManager	ms_instance;

		public int numAddOns { get { return m_icons.Count; } }
		public static AddOnManager Get() { return ms_instance; }

		void Awake()
		{
			// Only the first instance to wake becomes the singleton; later instances leave it
			// unchanged.
			if( ms_instance == null )
			{
				ms_instance = this;
			}
		}

		public void Init()
		{
			iconsParent = new GameObject("addon icons parent");
			iconsParent.transform.parent = Game.Get().GetScenarioArea().transform;
			m_icons		= new List<AddOnIcon>();
			m_visualList = new VisualList<AddOnIcon>(m_icons);
			m_visualList.timeBetweenHideAnimations = 0.05f;
			m_show = new AddOnManagerShow(m_visualList, iconsParent.transform);
			m_hide = new AddOnManagerHide(m_visualList);

			m_disappear		= new DelegateAction( this.Dissapear );
			m_clearAction	= new DelegateAction( this.Clear );

			int modifiersCount = 8;

			m_modifierIcons = new AddOnIconModifier[modifiersCount];
			for( int i = 0; i < modifiersCount; i++ )
			{
				m_modifierIcons[i] = AddOnIconModifier.GenerateObject((ModifierType)i);
				m_modifierIcons[i].enabled = false;
			}
		}

		public AddOnIcon GetAddOn( int i )
		{
			return m_icons[i];
		}

		public void Active(ModifierType modifier )
		{
			m_modifierIcons[(int)modifier].enabled = true;
			Add(m_modifierIcons[(int)modifier]);
		}

		public void Add( AddOnIcon addOnIcon )
		{
			// Adding an icon that is already in the list does nothing, so calling Active twice for
			// one modifier keeps a single entry.
			if(m_icons.IndexOf(addOnIcon) != -1 )
				return;

			m_icons.Add(addOnIcon);
			addOnIcon.SetColor(StyleManager.Get().GetSpecialColor());
			m_visualList.UpdateActions();
			addOnIcon.transform.parent = iconsParent.transform;
			// Icons stay hidden until the show action animates them in.
			addOnIcon.gameObject.SetActive(false);
		}

		public void Remove( AddOnIcon addOnIcon )
		{
			m_icons.Remove(addOnIcon);
			addOnIcon.transform.parent = null;
		}

		public void Clear()
		{
			for( int i = 0, count = 8; i < count; i++ )
			{
				m_modifierIcons[i].Deactivate();
				m_modifierIcons[i].enabled = false;
			}

			m_icons.Clear();
		}

		/// <summary>
		/// Hides every icon at once with no animation and clears showingIcons, so the next show
		/// action plays the full show animation again.
		/// </summary>
		public void Dissapear()
		{
			for( int i = 0; i < m_icons.Count; i++ )
				m_icons[i].gameObject.SetActive(false);
			showingIcons = false;
		}

		public Action Show()
		{
			return m_show;
		}
		public Action Hide()
		{
			return m_hide;
		}
		public Action DissapearAction()
		{
			return m_disappear;
		}
		public Action ClearAction()
		{
			return m_clearAction;
		}

		public void OnPaletteChange()
		{
			Color specialColor = StyleManager.Get().GetSpecialColor();
			for( int i = 0, count = m_icons.Count; i < count; i++ )
			{
				m_icons[i].color = specialColor;
			}
		}

		/// <summary>
		/// With a scenario width of 10, the border is 0.1 and the icon size 0.6, so the column
		/// starts 0.4 plus the wall thickness right of the lower-right corner, 0.3 below it and 0.1
		/// along negative z.
		/// </summary>
		public static Vector3 GetScenarioLocalPos()
		{
			ScenarioArea area		= Game.Get().GetScenarioArea();
			float		iconBorder	= area.GetWidth() * 0.01f;
			float		iconSize	= area.GetWidth() * 0.06f;
			return	area.GetCornerPos(Vertical.Down,Horizontal.Right) + new Vector3(iconSize * 0.5f + iconBorder + area.wallThickness, -iconSize * 0.5f, 0) - Vector3.forward * 0.1f;
		}


		private class AddOnManagerShow : WrapAction
		{
			VisualList<AddOnIcon>	m_visualList;
			Transform				m_addOnsParent;

			public AddOnManagerShow( VisualList<AddOnIcon> visualList, Transform addOnsParent )
			{
				m_visualList		= visualList;
				m_addOnsParent		= addOnsParent;
				m_visualList.listDirection = Vector3.down;
			}


			protected override void OnStart ()
			{
				ScenarioArea area		= Game.Get().GetScenarioArea();
				float		iconBorder	= area.GetWidth() * 0.01f;
				float		iconSize	= area.GetWidth() * 0.06f;
				m_visualList.startPosition = AddOnManager.GetScenarioLocalPos();

				m_addOnsParent.transform.position = m_visualList.startPosition;
				m_addOnsParent.transform.rotation = Quaternion.identity;
				for( int i = 0, count = m_visualList.Count; i < count; i++ )
				{
					m_visualList.Get(i).transform.localScale = Vector3.one * iconSize;
					m_visualList.Get(i).transform.rotation = Quaternion.identity;
				}

				// Spacing is one icon plus one border, which gives 0.7 for a width of 10.
				m_visualList.spaceBetweenObjects = iconSize + iconBorder;
				m_visualList.UpdateActions();
				// If the icons are already showing, a dummy action is wrapped instead, so the show
				// animation does not replay.
				if(!AddOnManager.Get().showingIcons)
					SetAction(m_visualList.Show());
				else SetAction(Action.dummy);
				AddOnManager.Get().showingIcons = true;
				if(!TestSettings.Get().logoOnKill)
					base.OnStart ();
			}
		}

		private class AddOnManagerHide : WrapAction
		{
			VisualList<AddOnIcon> m_visualList;

			public AddOnManagerHide( VisualList<AddOnIcon> visualList )
			{
				m_visualList = visualList;
			}

			protected override void OnStart ()
			{
				// Hiding only animates while icons are showing; otherwise a dummy action runs.
				if(AddOnManager.Get().showingIcons)
					SetAction(m_visualList.Hide());
				else SetAction(Action.dummy);
				AddOnManager.Get().showingIcons = false;
				base.OnStart ();
			}
		}
	}

}
