/*
 * Positions and fires a pooled burst of 100 particles facing a surface normal, then returns itself
 * to the AttackRepelParticles pool. Awake builds that delayed return once, and each Setup call
 * places, emits and restarts it, 1.3 times the system's duration later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using lemon;
using flatHeroes;

namespace flatHeroes
{
	[RequireComponent(typeof(ParticleSystem))]
	public class AttackRepelParticles : LemonObject 
	{
		#region public properties
		public ParticleSystem attackRepelParticles = null;

		#endregion

		private lemon.Action m_removeAfterDelayAction;

		protected override void Awake()
		{
			base.Awake ();
			m_removeAfterDelayAction = new DelayedAction (new AddInstanceToPoolAction<AttackRepelParticles>(InstancePoolManager<AttackRepelParticles>.Get(),this),attackRepelParticles.main.duration*1.3f);
		}

		public override void SetColor (Color color)
		{
			// Alpha is forced to 1 so the particles stay opaque, while the base class still
			// receives the caller's original alpha.
			Color particlesColor = new Color (color.r,color.g,color.b,1f);
			attackRepelParticles.startColor = particlesColor;
			base.SetColor (color);
		}

		public void Setup(Vector3 origin, Vector3 normal)
		{
			transform.position = origin;
			transform.rotation = Quaternion.LookRotation (normal);
			attackRepelParticles.Emit (100);
			m_removeAfterDelayAction.Execute ();
		}
	}
}
