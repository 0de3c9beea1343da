/*
 * Shows a gameplay modifier's own icon inside the base circle. Init maps the ModifierType to a
 * modifier instance and initialises it, then builds the circle. It parents the modifier's icon
 * node at 0.26 scale and appends the modifier's trigger and untrigger actions to the show and hide
 * lists. SetColor tints the modifier before the circle, and Deactivate untriggers the modifier.
 */
using UnityEngine;
using lemon;
using lemon.runtime;
using lemon.flat;

namespace flatHeroes{
	public class AddOnIconModifier : AddOnIcon{
		
		private Modifier m_modifier;
		
		public AddOnIconModifier(){}
		
		public static AddOnIconModifier GenerateObject(ModifierType type){
			GameObject node = new GameObject("AddOnIcon");
			AddOnIconModifier icon = node.AddComponent<AddOnIconModifier>();
			icon.Init(type);
			return icon;
		}
		
		public void Init(ModifierType type){
			switch(type){
				case ModifierType.RotateContinuous:
					m_modifier = new ModifierRotateContinuous();
				break;
				case ModifierType.IncreaseSpeed:
					m_modifier = new ModifierIncreaseSpeed();
				break;
				case ModifierType.SlowMo:
					m_modifier = new ModifierSlowMo();
				break;
				case ModifierType.SwitchGravity:
					m_modifier = new ModifierSwitchGravity();
				break;
				case ModifierType.NoGravity:
					m_modifier = new ModifierNoGravity();
				break;
				case ModifierType.ExtremeBouncing:
					m_modifier = new ModifierExtremeBouncing();
				break;
				case ModifierType.Peace:
					m_modifier = new ModifierPeace();
				break;
				case ModifierType.Freeze:
					m_modifier = new ModifierFreeze();
				break;
				// Any other type only logs an error; m_modifier is not assigned by this switch.
				default:
					Debug.LogError("Selected modifier is not supported as an AddOn");
				break;
			}
			m_modifier.Init();
			
			//-----Rendering
			base.Init();
			// SetParentAndReset places the icon node under this icon; the next line then scales it
			// to fit inside the circle.
			m_modifier.GetIconNode().transform.SetParentAndReset(transform);
			m_modifier.GetIconNode().transform.localScale = Vector3.one*0.26f;
			m_show.Add(m_modifier.GenerateTriggerAction());
			m_hide.Add(m_modifier.GenerateUnTriggerAction());
		}
		
		public override void SetColor(Color color){
			m_modifier.SetColor(color);
			base.SetColor(color);
		}
		
		public void Deactivate(){
			m_modifier.UnTrigger();
		}
	}
}
