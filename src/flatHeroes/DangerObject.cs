/*
 * Makes an object lethal to players while it is active, and builds once the actions that switch it
 * on and off. Init creates an activate list and a deactivate list, and each runs three things in
 * parallel: the state change, a 0.2 s color fade (to the attack color or to black) and whatever
 * extra animation a subclass returns from its hook. While the object is active, a player in
 * contact dies unless its shield is up, in which case the shield takes damage instead. Init must
 * run before the actions are fetched or the state is toggled.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class DangerObject : MonoBehaviour 
	{
		public bool m_active = false;		
		LemonObject m_lemonObject;

		//Activate
		ActionParallelList m_activateAction;
		LemonObject.ColorObjectInterpolation m_activateAnimation;
		
		//Deactivate
		ActionParallelList m_deactivateAction;
		LemonObject.ColorObjectInterpolation m_deactivateAnimation;

		int m_colorIndex;

		/// <summary>
		/// Both Generate hooks are called from here, so a subclass that calls this last must first
		/// create anything those hooks use.
		/// </summary>
		public virtual void Init(int colorIndex)
		{
			m_colorIndex = colorIndex;
			m_lemonObject = this.GetComponent<LemonObject>();
			//Activate
			m_activateAnimation = new LemonObject.ColorObjectInterpolation (m_lemonObject, StyleManager.Get().GetAttackColor(), 0.2f,Ease.OutSin);	
			m_activateAction = new ActionParallelList ();
			m_activateAction.Add(new DelegateAction(Activate));
			m_activateAction.Add(m_activateAnimation);
			
			m_activateAction.Add(GenerateExtraActivateAnimation());
			
			//Deactivate
			m_deactivateAnimation = new LemonObject.ColorObjectInterpolation (m_lemonObject, Color.black, 0.2f,Ease.OutSin);	
			m_deactivateAction = new ActionParallelList ();
			m_deactivateAction.Add(new DelegateAction(Deactivate));
			m_deactivateAction.Add(m_deactivateAnimation);
			
			
			m_deactivateAction.Add(GenerateExtraDeactivateAnimation());
		}
		
		protected virtual Action GenerateExtraActivateAnimation()
		{
			return Action.dummy;
		}
		
		protected virtual Action GenerateExtraDeactivateAnimation()
		{
			return Action.dummy;
		}
		
		void OnCollisionStay(Collision col)
		{
			if (!m_active) return;
			
			// This check runs on every physics step during contact, so no kill happens once the
			// game mode has ended.
			if (col.collider.CompareTag(PlayerStats.playerTag) && !GameMode.current.ended)
			{
				PlayerStats player = col.collider.GetComponent<PlayerStats>();
				
				if (!player.c_shield.IsActive())
				{
					SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.DangerWallKill);
					player.c_dieAndRespawn.Die(player, PlayerStats.KillCause.DangerPlatform);
					OnPlayerKilled(player);
				}
				else
				{
					player.c_shield.TakeDamage(this);
				}
			}
		}
		
		protected virtual void OnPlayerKilled(PlayerStats player)
		{}
			
			
		public Action GetActivateAction()
		{
			return m_activateAction;
		}
		
		public Action GetDeactivateAction()
		{
			return m_deactivateAction;
		}
		
		public void Activate()
		{
			Activate(true);
		}
		
		public void Deactivate()
		{
			Activate(false);
		}
		
		public void Activate(bool on)
		{
			// Setting the current state again returns early and leaves the deactivate animation
			// untouched.
			if (m_active == on) return;
			
			m_active = on;
			m_deactivateAnimation.Set(m_lemonObject.color);
		}
		
		public virtual void OnPaletteChange()
		{
			m_activateAnimation.Set(StyleManager.Get().GetSideColor(m_colorIndex));
			m_activateAnimation.Set(StyleManager.Get().GetAttackColor());
		}
	}
}
