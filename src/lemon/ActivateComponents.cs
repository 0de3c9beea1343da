/*
 * Groups renderer, rigidbody and collider switches for one object into a parallel list.
 */
using UnityEngine;

namespace lemon
{
	public class ActivateComponents : ActionParallelList {

		/// <summary>
		/// elements is a bit mask: 1 renderer, 2 rigidbody, 4 collider. Example: 5 adds the
		/// renderer and collider actions; the default 7 adds all three.
		/// </summary>
		public ActivateComponents ( GameObject gameObject, bool active, int elements = 7,  bool affectChildren = false )
		{
			if ((elements & (1)) != 0)
				Add ( new ActivateRenderer (gameObject, active, affectChildren ) );

			if ((elements & (2)) != 0)
				Add ( new ActivateRigidbody (gameObject, active, affectChildren ) );

			if ((elements & (4)) != 0)
				Add ( new ActivateCollider (gameObject, active, affectChildren ) );
		}

	}

}
