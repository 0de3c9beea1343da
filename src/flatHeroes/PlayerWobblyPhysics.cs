/*
 * Applies wobbly deformation to a player's two-sided mesh. The front and rear meshes get the same
 * vertices, so both stay matched. Deformation runs only in Player mode while the player is alive
 * and unfrozen.
 */
using lemon;
using UnityEngine;

namespace flatHeroes
{
	public class PlayerWobblyPhysics : WobblyPhysics 
	{
		Mesh m_meshA;
		Mesh m_meshB;

		//Needed for movement and teams
		public PlayerStats m_playerOwner;
		public TwoSidedMeshControl c_twoSidedMesh;

		protected override void Init()
		{
			wobblyFactor = 4000;

			base.Init();

			// c_twoSidedMesh must be assigned before Init runs.
			m_meshA = c_twoSidedMesh.GetFrontRenderer().GetComponent<MeshFilter>().mesh;
			m_meshB = c_twoSidedMesh.GetRearRenderer().GetComponent<MeshFilter>().mesh;
		}

		protected override bool ShouldBeActiveThisFrame()
		{
			return m_playerOwner.GetMode() == PlayerStats.Mode.Player && m_playerOwner.IsAlive() && !m_playerOwner.IsFrozen();
		}

		protected override Mesh GetMainMesh()
		{
			return m_meshA;
		}

		protected override void UpdateMesh(Vector3[] vertices)
		{
			m_meshA.vertices = vertices;
			m_meshB.vertices = vertices;
		}
	}
}
