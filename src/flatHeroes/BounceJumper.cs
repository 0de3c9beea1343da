/*
 * Runs a round enemy that is not removed by player attacks. When struck, it pushes the attacking
 * player away, resets their attack and plays a pulse. Init builds the main circle, a see-through
 * pulse circle and the pulse sequence. Reset restores the shape, the scale and the hidden pulse,
 * and SetColor tints both circles.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;
using Rewired;

namespace flatHeroes
{
	public class BounceJumper : Enemy
	{
		public Circle c_circle;

		SphereCollider c_sphereCollider;

		Circle m_pulseCircle;

		float jumpForce = 80;
		ActionParallelList m_appearAnimation = new ActionParallelList();
		ActionParallelList m_pulseAction;

		/// <summary>
		/// Uniform scale of the whole enemy, and the resting scale the beats return to.
		/// </summary>
		float m_defaultScale = 0.3f;

		public override void Init ()
		{
			m_defaultColor = DefaultColor.Special;

			c_circle.numSegments = 32;
			c_circle.inRadius = 0;
			c_circle.outRadius = 1;
			c_circle.space = 0;
			c_circle.Init();

			m_pulseCircle = Circle.GenerateGameObject ();
			m_pulseCircle.transform.SetParentAndReset (transform);
			m_pulseCircle.GetComponent<Renderer> ().material.shader = ShaderUtils.transparentDiffuse;
			m_pulseCircle.space = 0;
			m_pulseCircle.numSegments = c_circle.numSegments;
			m_pulseCircle.Init ();

			// The pulse circle grows over pulseLength, 1.5 s, then shrinks away from 0.9 s
			// (pulseLength * 0.6) in 0.2 s. The main circle beats at 0.2 s (up 20% and back over
			// 0.3 s) and at 1.005 s (down 10% and back over 0.14 s).
			float timeUp = 0.4f;
			float pulseLength = 1.5f;
			ActionList firstBeat = new ActionList ();
			firstBeat.Add (new ScaleInterpolation (
				c_circle.transform,
				Vector3.one * m_defaultScale,
				Vector3.one * m_defaultScale * 1.2f,
				0.1f,
				Ease.OutQuad
			));
			firstBeat.Add(new ScaleInterpolation (
				c_circle.transform,
				Vector3.one * m_defaultScale * 1.2f,
				Vector3.one * m_defaultScale,
				0.2f,
				Ease.InSin	
			));
			ActionList secondBeat = new ActionList ();
			secondBeat.Add (new ScaleInterpolation (
				c_circle.transform,
				Vector3.one * m_defaultScale,
				Vector3.one * m_defaultScale * 0.9f,
				0.08f,
				Ease.OutQuad
			));
			secondBeat.Add(new ScaleInterpolation (
				c_circle.transform,
				Vector3.one * m_defaultScale * 0.9f,
				Vector3.one * m_defaultScale,
				0.06f,
				Ease.InSin	
			));

			m_pulseAction = new ActionParallelList ();
			m_pulseAction.Add (new SetScaleAction (m_pulseCircle.transform, Vector3.one));
			m_pulseAction.Add(m_pulseCircle.Expand (
				0,
				0,
				timeUp,
				timeUp * 1.1f,
				pulseLength,
				1.3f,
				0.3f,
				Ease.OutSin,
				Ease.OutQuartic
			));
			m_pulseAction.AddWithDelay (new ScaleInterpolation (
				m_pulseCircle.transform,
				Vector3.one,
				Vector3.one * 0.001f,
				0.2f,
				Ease.InQuad
			), pulseLength * 0.6f);
			m_pulseAction.AddWithDelay (firstBeat, 0.2f);
			m_pulseAction.AddWithDelay (secondBeat, pulseLength * 0.67f);

			base.Init ();
		}

		public override void Reset ()
		{
			c_circle.inRadius = 0;
			c_circle.outRadius = 1;
			c_circle.space = 0;
			c_circle.Init ();
			transform.localScale = Vector3.one * m_defaultScale;

			c_sphereCollider = GetComponent<SphereCollider> ();
			// The null check covers a Reset that runs before Init has made the pulse circle. Zero
			// radii hide it until the next pulse.
			if(m_pulseCircle != null)
			{
				m_pulseAction.Stop ();
				m_pulseCircle.GetComponent<Renderer> ().enabled = true;
				m_pulseCircle.inRadius = 0;
				m_pulseCircle.outRadius = 0;
			}
			color = StyleManager.currentPalette.special;
		}

		protected override Action GetAppearSoundAction ()
		{
			return Action.dummy;
		}
		
		public void DoUpdate()
		{
			BasicUpdate ();

			if(m_hideAction.IsActive())
				return;
		}

		/// <summary>
		/// Only a player attack with a known player reacts, and the enemy stays in play. The push
		/// point is the midpoint of player and enemy, moved 0.5 along -transform.up. For example, a
		/// player at (0,2) and the enemy at (0,0) with up along y give (0,0.5).
		/// </summary>
		public override void Die (PlayerStats player, int attackID, Enemy.DieCause dieCause)
		{
			if(player != null && dieCause == Enemy.DieCause.PlayerAttack)
			{
				Vector3 playerCenter = Vector3.Lerp (player.transform.position, transform.position, 0.5f);
				playerCenter -= transform.up * 0.5f;
				player.c_attackCircle.Repel (playerCenter, 1);
				player.c_attackCircle.ResetAttack ();
				m_pulseAction.ExecuteMolon ();
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor (color);
			c_circle.color = color;
			if(m_pulseCircle != null)
			{
				// The pulse circle keeps the colour but at alpha 0.2.
				m_pulseCircle.color = new Color (color.r, color.g, color.b, 0.2f);
			}
		}
		
		public override void Remove()
		{
			base.Remove ();
			InstancePoolManager<BounceJumper>.Get().AddInstanceToPool(this);
		}
	}
}
