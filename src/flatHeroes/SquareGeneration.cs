/*
 * Plays a reconstruction effect for a GameObject as a parallel list of interpolations. On start,
 * if the pieces are hidden and reconstruction isn't forced, it only moves the object from its last
 * death position into place. Otherwise it flies a (numSlides+1) by (numSlides+1) grid of plane
 * pieces into the object's outline, with random per-piece durations, an optional Z arc and a
 * half-turn yaw. On finish it re-enables the object's child renderers, except registered ones, and
 * hides every piece. Pieces come from the "simplePlane" resource or from a supplied array, which
 * lets instances share them.
 */
using UnityEngine;

namespace flatHeroes
{
	public class SquareGeneration : lemon.ActionParallelList
	{
		public bool avoidZarc = false;
		public bool forceReconstruction = false;

		private GameObject m_planePrefab = null;
		private GameObject m_gameObject = null;
		private int m_numSlides = 0;
		private GameObject[] m_pieces = null;
		private int m_numPieces = 0;
		private float m_animationTime = 0.0f;
		private float m_randomFactor = 0.0f;
		private Color m_color;
		private System.Collections.Generic.List<Renderer> m_avoidToActivate;

		public bool goToGameObjectPosition = true;
		public bool swapCorners = false;

		public SquareGeneration(GameObject gameObject, Color color, int numSlides, float time, float randomFactor)
		{
			m_planePrefab = Resources.Load("simplePlane", typeof(GameObject)) as GameObject;
			m_gameObject = gameObject;
			// Example: numSlides 3 gives a 4 by 4 grid of 16 pieces. A supplied pieces array must
			// hold at least that many.
			m_numPieces = (numSlides + 1) * (numSlides + 1);
			m_numSlides = numSlides;
			m_avoidToActivate = new System.Collections.Generic.List<Renderer>();
			Set(gameObject.transform.localScale, color, gameObject.transform.position, time, randomFactor);
		}

		public SquareGeneration(GameObject gameObject, GameObject[] pieces, Color color, int numSlides, float time, float randomFactor)
		{
			m_planePrefab = Resources.Load("simplePlane", typeof(GameObject)) as GameObject;
			m_gameObject = gameObject;
			m_pieces = pieces;
			m_numPieces = (numSlides + 1) * (numSlides + 1);
			m_numSlides = numSlides;
			m_avoidToActivate = new System.Collections.Generic.List<Renderer>();
			Set(gameObject.transform.localScale, color, gameObject.transform.position, time, randomFactor);
		}

		public void Set(Vector3 size, Color color, Vector3 position, float time, float randomFactor)
		{
			m_animationTime = time;
			m_randomFactor = randomFactor;
			m_color = color;

			// Pieces are created only when none were supplied, and they start hidden so the first
			// OnStart takes the move-only branch.
			if (m_pieces == null)
			{
				m_pieces = new GameObject[m_numPieces];
				for (int i = 0; i < m_numPieces; i++)
				{
					m_pieces[i] = Object.Instantiate(m_planePrefab);
					m_pieces[i].gameObject.SetActive(false);
				}
			}
		}

		protected override void OnStart()
		{
			Clear();

			Vector3 parentScale = m_gameObject.transform.localScale;
			Vector3 size = Vector3.zero;

			// size is the grid centre: the local position when goToGameObjectPosition is set,
			// otherwise the origin.
			if (goToGameObjectPosition)
			{
				size = m_gameObject.transform.localPosition;
			}

			PlayerStats playerStats = m_gameObject.GetComponent(typeof(PlayerStats)) as PlayerStats;
			if (playerStats != null)
			{
				m_color = playerStats.GetColor();
			}

			// The first piece stands for the state of all of them.
			bool isActive = m_pieces[0].gameObject.activeSelf || forceReconstruction;

			if (!isActive)
			{
				Vector3 initialPos = m_gameObject.transform.position;
				Vector3 finalPos = Vector3.zero;

				if (goToGameObjectPosition)
				{
					finalPos = m_gameObject.transform.position;
				}

				if (playerStats != null)
				{
					playerStats.c_twoSidedMeshControl.SetFrontColor(m_color);
					playerStats.SetMode(PlayerStats.Mode.Player);
					initialPos = playerStats.lastDiePosition;
					playerStats.transform.position = initialPos;
				}
				lemon.PositionInterpolation anim = new lemon.PositionInterpolation(m_gameObject.transform, initialPos, finalPos, 0.3f, lemon.Ease.InCubic);
				anim.useLocalValues = true;
				anim.useLocalValues = false;
				Add(anim);
			}
			else
			{
				SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.PlayerReconstruct, m_gameObject);
				// Example: scale (2,2,1) with numSlides 3 gives pieces of (0.5,0.5,1), and a base
				// offset of 1 - 0.25 = 0.75 from the centre, so columns sit at -0.75, -0.25, 0.25
				// and 0.75.
				Vector3 pieceSize = new Vector3(parentScale.x / (m_numSlides + 1), parentScale.y / (m_numSlides + 1), parentScale.z);
				Vector3 baseTargetPos = new Vector3(size.x - parentScale.x * 0.5f + pieceSize.x * 0.5f, size.y - parentScale.y * 0.5f + pieceSize.y * 0.5f, size.z);

				for (int i = 0; i < m_numPieces; i++)
				{
					int x = i % (m_numSlides + 1);
					int y = i / (m_numSlides + 1);
					// Swaps columns 0 and 3 in rows 0 and 3, which are the grid corners when
					// numSlides is 3.
					if (swapCorners)
					{
						if (x == 0 || x == 3)
						{
							if (y == 0 || y == 3)
							{
								if (x == 0)
								{
									x = 3;
								}
								else
								{
									x = 0;
								}
							}
						}
					}

					m_pieces[i].transform.localScale = pieceSize;
					// Example: time 1.0 and randomFactor 0.3 give a duration between 0.7 and 1.0,
					// so pieces land at staggered times.
					float targetTime = m_animationTime - Random.Range(0.0f, m_animationTime * m_randomFactor);
					Vector3 targetPos = baseTargetPos + new Vector3(x * pieceSize.x, y * pieceSize.y, 0.0f);
					lemon.PositionInterpolation a = new lemon.PositionInterpolation(m_pieces[i].transform, targetPos, targetTime, lemon.Ease.InOutQuad);
					a.useCurrentValueAsStart = true;
					Add(a);

					if (!avoidZarc)
					{
						// The first interpolation lifts Z toward 2 over the whole duration. The
						// second, delayed by half the duration, brings Z to the target Z over the
						// remaining half.
						lemon.PositionZInterpolation a1 = new lemon.PositionZInterpolation(m_pieces[i].transform, 2.0f, targetTime, lemon.Ease.InQuad);
						Add(a1);

						lemon.PositionZInterpolation a2 = new lemon.PositionZInterpolation(m_pieces[i].transform, targetPos.z, targetTime * 0.5f, lemon.Ease.OutQuad);
						a2.SetDelay(targetTime * 0.5f);
						Add(a2);
					}

					float finalValue = 0.0f;
					// Targets 180 when the current yaw is nearer 0, and 0 otherwise. For example,
					// yaw 20 gives 180 and yaw 150 gives 0.
					if(Mathf.Abs(180.0f - m_pieces[i].transform.rotation.eulerAngles.y) > Mathf.Abs(m_pieces[i].transform.rotation.eulerAngles.y))
					{
						finalValue = 180.0f;
					}

					lemon.RotationInterpolation b = new lemon.RotationInterpolation(m_pieces[i].transform, new Vector3(0.0f, finalValue,0.0f), targetTime, lemon.Ease.Linear);
					Add(b);

					m_pieces[i].GetComponent<Renderer>().material.color = m_color;
					// Pieces are made kinematic with colliders off so physics doesn't move them
					// during the animation.
					m_pieces[i].GetComponent<Rigidbody>().isKinematic = true;
					m_pieces[i].GetComponent<Collider>().enabled = false;
					m_pieces[i].gameObject.SetActive(true);
				}
			}

			base.OnStart();
		}

		public void AddRendererToAvoidActivate(Renderer renderer)
		{
			m_avoidToActivate.Add(renderer);
		}

		protected override void OnFinish()
		{
			base.OnFinish();


			//set renderer to visible
			if (m_gameObject != null)
			{
				Component[] rendererList = m_gameObject.GetComponentsInChildren(typeof(Renderer));
				foreach (Renderer auxRenderer in rendererList)
				{
					// A renderer is enabled unless it matches an entry in m_avoidToActivate.
					bool forceActive = true;
					for (int j = 0; j < m_avoidToActivate.Count; j++)
					{
						forceActive &= auxRenderer != m_avoidToActivate[j];
					}

					if (forceActive)
					{
						auxRenderer.enabled = true;
					}
				}
			}
			//set pieces to disable
			foreach (GameObject piece in m_pieces)
			{
				piece.gameObject.SetActive(false);
			}
		}
	}
}
