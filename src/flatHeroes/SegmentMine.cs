/*
 * A pooled line-shaped mine made of a thin quad between two end circles, with a box collider
 * spanning the line; a player entering that trigger sets it off. DoUpdate moves from Init to Idle,
 * then in Triggered waits for the collapse animation, with the ends sliding to the centre as the
 * line shrinks, before calling TriggerExplosion. That hides the ends and grows an explosion circle
 * whose sphere collider, carrying KillPlayerOnTrigger, kills players and enemies while the damage
 * window runs. A single m_actionAnimation list is cleared and reused for each phase, and Die is
 * empty, so attacks don't destroy it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	public class SegmentMine : Enemy 
	{
		public Material enemyMaterial, lineMaterial;

		public BoxCollider c_boxCollider;

		/// <summary>
		/// Timings in seconds: reaction delay 0.03, collapse 0.15, wait 0.05 before the blast, ring
		/// growth 0.3, damage window 0.25.
		/// </summary>
		private float m_mineInitRadius = 0.15f;
		private float m_width = 2;
		private float m_lineThickness = 0.05f;
		private float m_reactionTime = 0.03f;
		private float m_triggerTime = 0.15f;
		private float m_explosionSize = 0.8f;
		private float m_explosionWaitTime = 0.05f;
		private float m_explosionTime = 0.3f;
		private float m_damageTime = 0.25f;

		private lemon.Quadrilateral m_quadrilateral;
		private lemon.Circle[] m_sideMines;
		private lemon.Circle m_explosionCircle;
		private SphereCollider m_explosionCollider;
		
		private eState m_state;
		private lemon.ActionList m_actionAnimation = new lemon.ActionList();
		private lemon.Action m_damageWindow;

		private enum eState{Init, Idle, Triggered, Exploding}

		public override void Init()
		{
			//// QUAD
			m_quadrilateral = lemon.Quadrilateral.GenerateGameObject();
			m_quadrilateral.transform.parent = transform;
			m_quadrilateral.SetShapeRhomboid( m_lineThickness, m_width, 0 );
			m_quadrilateral.Init();
			m_quadrilateral.GetComponent<Renderer>().material = lineMaterial;

			//// CIRCLES
			lemon.Circle circlePrefab = Resources.Load("circle", typeof(lemon.Circle)) as lemon.Circle;
			// Two end caps, one for each end of the line.
			m_sideMines = new lemon.Circle[2];
			for (int idx = 0; idx < m_sideMines.Length; idx++) 
			{
				m_sideMines[idx] = Instantiate(circlePrefab);
				m_sideMines[idx].transform.parent = transform;
				m_sideMines[idx].inRadius = 0;
				m_sideMines[idx].outRadius = m_mineInitRadius;
				m_sideMines[idx].space = Mathf.PI;
				m_sideMines[idx].THISISFUCKINGJOSE2 = true;
				m_sideMines[idx].Init();
				m_sideMines[idx].GetComponent<Renderer>().material = enemyMaterial;
			}
			
			m_explosionCircle = Instantiate(circlePrefab);
			m_explosionCircle.transform.parent = transform;
			m_explosionCircle.numSegments = 64;
			m_explosionCircle.inRadius = 0;
			m_explosionCircle.outRadius = m_explosionSize;
			m_explosionCircle.space = 0;
			m_explosionCircle.THISISFUCKINGJOSE2 = true;
			m_explosionCircle.Init();

			//// COLLIDER
			m_explosionCollider = m_explosionCircle.gameObject.AddComponent<SphereCollider>();
			m_explosionCollider.isTrigger = true;
			KillPlayerOnTrigger killPlayer = m_explosionCollider.gameObject.AddComponent<KillPlayerOnTrigger>();
			killPlayer.killEnemiesToo = true;

			// Built once and re-run with each explosion.
			m_damageWindow = new lemon.WaitAction(m_damageTime);

			base.Init();
		}
		
		public override void Reset()
		{
			m_actionAnimation.Stop();
			m_state = eState.Init;

			// Box collider matches the line, 2 by 0.05.
			c_boxCollider.size = new Vector3(m_width, m_lineThickness, 0);
			if (m_quadrilateral != null)
			{
				m_quadrilateral.transform.localPosition = Vector3.zero;
				m_quadrilateral.transform.localRotation = Quaternion.identity;
				m_quadrilateral.transform.localScale = Vector3.one;
			}
			if (m_sideMines != null)
			{
				int[] sign = { -1, 1 };
				for (int idx = 0; idx < m_sideMines.Length; idx++) 
				{
					// Ends sit at x of plus or minus 1, each turned outward, and get their
					// renderers back after an explosion hid them.
					m_sideMines[idx].transform.localPosition = Vector3.right * sign[idx] * m_width * 0.5f;
					m_sideMines[idx].transform.localRotation = Quaternion.LookRotation(Vector3.forward, -Vector3.up * sign[idx]);
					m_sideMines[idx].Init();
					m_sideMines[idx].GetComponent<Renderer>().enabled = true;
				}
			}
			if (m_explosionCircle != null)
			{
				m_explosionCircle.transform.localPosition = Vector3.zero;
				// Explosion ring and collider stay off until TriggerExplosion.
				m_explosionCircle.outRadius = 0;
				m_explosionCollider.enabled = false;
			}
			color = StyleManager.currentPalette.enemy;
		}

		override protected lemon.Action GetAppearSoundAction()
		{
			return lemon.Action.dummy;
		}

		public void DoUpdate()
		{
			BasicUpdate();

			if (m_hideAction.IsActive())
			{
				return;
			}
			switch (m_state) 
			{
				case eState.Init:
				{
					// Init lasts a single update before the mine arms.
					m_state = eState.Idle;
				} break;

				case eState.Idle:
				{
					
				} break;

				case eState.Triggered:
				{
					if (!m_actionAnimation.IsActive())
					{
						TriggerExplosion();
					}
				} break;
				
				case eState.Exploding:
				{
					if(m_damageWindow.isActive)
					{
						// While the window runs, the kill radius follows 95 percent of the ring;
						// afterwards it is zero, so the fading ring no longer kills.
						m_explosionCollider.radius = m_explosionCircle.outRadius*0.95f;
					}
					else
					{
						m_explosionCollider.radius = 0;
					}
					if (!m_actionAnimation.IsActive())
					{
						base.Die(null, -1, Enemy.DieCause.Unknown);
						Remove();
					}
				} break;
			}
		}

		void OnTriggerEnter(Collider collider)
		{
			// Only an idle mine reacts, so later overlaps don't restart the sequence.
			if (m_state == eState.Idle)
			{
				if (collider.CompareTag(PlayerStats.playerTag))
				{
					m_state = eState.Triggered;

					lemon.Ease ease = lemon.Ease.InQuintic;
					lemon.ActionParallelList paralle = new lemon.ActionParallelList();

					paralle.Add(new lemon.ScaleInterpolation(m_quadrilateral.transform, new Vector3(0.01f, m_lineThickness, 1), m_triggerTime, ease));
					for (int idx = 0; idx < m_sideMines.Length; idx++) 
					{
						lemon.PositionInterpolation pos = new lemon.PositionInterpolation(m_sideMines[idx].transform, Vector3.zero, m_triggerTime, ease);
						pos.useCurrentValueAsStart = true;
						pos.useLocalValues = true;
						paralle.Add(pos);
					}
					m_actionAnimation.Stop();
					m_actionAnimation.Clear();
					// Waits 0.03 s, then collapses the line and slides both ends to the centre
					// over 0.15 s.
					m_actionAnimation.Add(new lemon.WaitAction(m_reactionTime));
					m_actionAnimation.Add(paralle);
					m_actionAnimation.Execute();
				}
			}
		}

		void TriggerExplosion()
		{
			m_state = eState.Exploding;
			for (int idx = 0; idx < m_sideMines.Length; idx++) 
			{
				m_sideMines[idx].GetComponent<Renderer>().enabled = false;
			}

			// The ring starts at the end-cap radius 0.15 and grows to 0.8 over 0.3 s.
			m_explosionCircle.outRadius = m_mineInitRadius;
			m_explosionCollider.enabled = true;
			m_explosionCollider.radius = 0;

			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			lemon.ActionParallelList paralle = new lemon.ActionParallelList();
//												startInRadius,  startOutRadius, endInRadius, endOutRadius, expandTime, totalTime, startTime
			paralle.Add(m_damageWindow);
			paralle.Add(m_explosionCircle.Expand(0, m_mineInitRadius, m_explosionSize, m_explosionSize, m_explosionTime, 1.5f, 0.15f, lemon.Ease.Explosion) );
			// After 0.05 s the damage window and ring growth start together.
			m_actionAnimation.Add(new lemon.WaitAction(m_explosionWaitTime));
			m_actionAnimation.Add(paralle);
			m_actionAnimation.Execute();
		}

		/// <summary>
		/// Empty, so attacks leave the mine in place.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause) 
		{
		}

		public override void SetColor (Color color)
		{
			base.SetColor (color);
			if (m_quadrilateral != null)
			{
				// The line is drawn at 0.2 alpha; null checks cover calls made before Init.
				Color color2 = new Color( color.r , color.g , color.b ,0.2f);
				m_quadrilateral.color = color2;
			}
			if (m_sideMines != null)
			{
				for (int idx = 0; idx < m_sideMines.Length; idx++) 
				{
					m_sideMines[idx].GetComponent<Renderer>().material.color = color;
				}
			}
			if(m_explosionCircle != null)
			{
				m_explosionCircle.color = color;
			}
		}

		public override void Remove ()
		{
			// Returns the instance to the pool; unlike SeekingMine there is no state guard here.
			base.Remove ();
			InstancePoolManager<SegmentMine>.Get().AddInstanceToPool(this);
		}
	}
}
