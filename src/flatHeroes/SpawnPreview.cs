/*
 * Shows a translucent rounded-square marker where a player will respawn. Init builds the shape and
 * fills the inherited show, hide and instant-hide lists. FindSpawnPosition picks a level position
 * from controller input and places the marker there. spawnPosition holds NaN whenever no position
 * is chosen. Nested parallel lists run these steps for every player or every active player.
 */
using System.Collections.Generic;
using UnityEngine;

using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class SpawnPreview : LemonObject
	{
		private PlayerStats m_owner;
		private Shape shape;
		public QuadRoundedCornersContour quadrilateral;
		private int numPositionForces;
		
		public float scale = 1f;
	
		public Vector3 spawnPosition { get; private set; }
		
		public void Init (PlayerStats player)
		{
			m_owner = player;

			SetInvalidPos();
			
			quadrilateral = new QuadRoundedCornersContour();
			quadrilateral.width = 1f;
			quadrilateral.height = 1f;
			// Copies the first player's corner radius, so PlayerManager must already hold players
			// when Init runs.
			quadrilateral.cornerRadius = PlayerManager.main.allPlayers [0].c_twoSidedMeshControl.roundedQuadrilateralContourA.cornerTopLeftRadius;
			quadrilateral.numSegmentsPerCorner = 12;
			
			shape = Shape.GenerateGameObject(); 
			shape.SetOutContour(quadrilateral);
			
			shape.transform.Reset();
			shape.gameObject.SetActive(false);
			shape.GetComponent<Renderer>().material.shader = Shader.Find("Transparent/Diffuse");

			m_show.Add(new ActivateGameObject(shape.gameObject, true));
			// Grows from near-zero to defaultScale * scale over 0.3 s.
			m_show.Add(new ScaleInterpolation(shape.transform, 0.00001f, PlayerStats.defaultScale * scale, 0.3f, Ease.InOutBackSuperLight));     

			ScaleInterpolation hideScale = new ScaleInterpolation(shape.transform, 0.00001f, 0.2f, Ease.OutQuad);
			hideScale.useCurrentValueAsStart = true;
			ActionList hide = new ActionList();
			hide.Add(hideScale);
			hide.Add(new ActivateGameObject(shape.gameObject, false));
			m_hide.Add(hide);
			m_hideInmediate.Add(new ActivateGameObject(shape.gameObject, false));
			m_hideInmediate.Add(new SetScaleAction(shape.transform, 0.00001f));
		}
		
		public void FindSpawnPosition ()
		{
			Vector3 input = Vector3.zero;
			// AI-controlled players pass zero input.
			if(m_owner.c_playerController.type != MenuInput.ControllerType.AIBrain)
			{
				input = new Vector3(m_owner.c_playerController.GetHorizontalInput(), m_owner.c_playerController.GetVerticalInput());
			}
			spawnPosition = Game.Get().GetScenarioArea().c_scenarioPlatforms.GetPositionInLevel(0.4f, input);
			// The marker is placed before the trailer offset below, so that offset changes only
			// the returned spawnPosition.
			shape.transform.localPosition = spawnPosition;
			shape.transform.parent = Game.Get().GetScenarioArea().transform;
			// The counter rises on every call, so only the first two calls get the 0.248 raise.
			if (TestSettings.Get().trailerStageHowTo && numPositionForces < 2) {
				spawnPosition += Vector3.up * 0.248f;
			}
			numPositionForces ++;
		}
		
		public void ForceSpawnPosition (Vector3 position)
		{
			spawnPosition = position;
		}
		
		public override void OnDeactive()
		{
			SetInvalidPos();
		}
		
		public void SetInvalidPos()
		{
			// NaN marks "no position"; any comparison with NaN is false, so callers must test with
			// float.IsNaN.
			spawnPosition = new Vector3(float.NaN, float.NaN, float.NaN);
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			shape.color = color;
		}

		public class PreviewActivePlayersSpawnPos : ActionParallelList
		{
			public float timeStep = 0.05f;
			public float colorAlpha = 0.4f;

			public PreviewActivePlayersSpawnPos()
			{}
			
			/// <summary>
			/// Rebuilt on each start from the current active players. Each preview gets alpha 0.4,
			/// finds its position at once, and shows after i * 0.05 s; the third player (i = 2)
			/// shows at 0.1 s.
			/// </summary>
			protected override void OnStart()
			{
				Clear();

				List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
				for (int i = 0; i < activePlayers.Count; i++)
				{
					activePlayers [i].c_spawnPreview.color = activePlayers [i].GetColor().CopyWithAlpha(colorAlpha);
					Add(new DelegateAction(activePlayers[i].c_spawnPreview.FindSpawnPosition));
					AddWithDelay(activePlayers[i].c_spawnPreview.Show(), i * timeStep);
				}

				base.OnStart();
			}
		}
		
		public class HideInmediatePreviewPlayersSpawnPos : ActionParallelList
		{
			/// <summary>
			/// The list is fixed when constructed, so players must exist first.
			/// </summary>
			public HideInmediatePreviewPlayersSpawnPos ()
			{
				PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
				for (int i = 0; i < allPlayers.Length; i++)
				{
					Add(allPlayers[i].c_spawnPreview.HideInmediate());
				}
			}
		}

		public class HideInmediatePreviewPlayersSpawnPos2 : ActionParallelList
		{
			public HideInmediatePreviewPlayersSpawnPos2 ()
			{
				PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
				for (int i = 0; i < allPlayers.Length; i++)
				{
					Action hideInmediatePlayerSpawnPos = allPlayers[i].c_spawnPreview.HideInmediate();

					// The same hide action is wrapped twice; the condition runs it after 0.382 s
					// normally, or after 0.77 s while the player is reconstructing.
					Action delayedNormalSpawnPos = new DelayedAction(hideInmediatePlayerSpawnPos, 0.382f);
					Action delayedDieSpawnPos = new DelayedAction(hideInmediatePlayerSpawnPos, 0.382f + 0.388f);

					Add(new DieAndRespawn.IsReconstructingConditionalAction(allPlayers[i].c_dieAndRespawn, delayedDieSpawnPos, delayedNormalSpawnPos));
				}
			}
		}
		
		public class HidePreviewPlayersSpawnPos : ActionParallelList
		{
			public HidePreviewPlayersSpawnPos ()
			{
				PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
				for (int i = 0; i < allPlayers.Length; i++)
				{
					Add(allPlayers[i].c_spawnPreview.Hide());
				}
			}
		}
	}
}
