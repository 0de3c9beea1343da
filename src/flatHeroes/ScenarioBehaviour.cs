/*
 * Builds one chained action that turns this object's rigidbody by quarter turns about z while the
 * camera pulls back and returns, then runs a parallel group (player freeze, platform colour
 * change, player selection) and raises the static event. Init must run first: RotateLeft and
 * RotateTo only reconfigure the stored steps and hand back the same list each time.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class ScenarioBehaviour : MonoBehaviour 
	{
		public  static lemon.Event onScenarioRotated = new lemon.Event();
		
		private ActionList m_rotateAction;
		private RigidbodyRotationInterpolation m_rotate;
		private CameraOffsetInterpolation m_cameraKeepOffset;
		private ScenarioPlatforms m_scenarioPlatforms;
		private SetAwesomePlayerActionByController m_setAwesomePlayer;
		private CameraOffsetInterpolation m_zoomIn;
		private CameraOffsetInterpolation m_zoomOut;

		public void Init(ScenarioArea scenario)
		{
			m_rotateAction = new ActionList();
			ActionParallelList parallel1 = new ActionParallelList();
			var zoomOffset = Vector3.back * 5;
			m_zoomOut = new CameraOffsetInterpolation(Vector3.zero, zoomOffset, 0.26f, Ease.InSin);
			m_zoomIn = new CameraOffsetInterpolation(zoomOffset, Vector3.zero, 0.26f, Ease.InSin);
			// Zero duration here; each rotation copies its rotation time in through SetTime so the
			// camera holds its offset for the whole turn.
			m_cameraKeepOffset = new CameraOffsetInterpolation(zoomOffset, zoomOffset, 0f, Ease.Linear);
			m_rotate = new RigidbodyRotationInterpolation(GetComponent<Rigidbody>(), Vector3.zero, 0.5f, Ease.InQuad);
			
			ActionParallelList parallel2 = new ActionParallelList();
			parallel2.Add(m_rotate);
			parallel2.Add(m_cameraKeepOffset);
			
			m_rotateAction.Add(m_zoomOut);
			m_rotateAction.Add(parallel2);
			m_rotateAction.Add(m_zoomIn);
			m_rotateAction.Add(parallel1);
			m_rotateAction.Add(onScenarioRotated);
			
			m_scenarioPlatforms = GetComponent(typeof(ScenarioPlatforms)) as ScenarioPlatforms;
			
			parallel1.Add(Game.playerManager.FreezeAllPlayers(1.2f));
			parallel1.Add(m_scenarioPlatforms.ChangeColorAction());
			
			m_setAwesomePlayer = new SetAwesomePlayerActionByController(0);
			parallel1.Add(m_setAwesomePlayer);
		}
		
		private void  AdjustZoom()
		{
			// Zoom distance is 70% of the arena height, e.g. height 20 pulls the camera 14 units
			// back, replacing the initial 5.
			float height = Game.Get().GetScenarioArea().GetHeight() * 0.7f;
			m_zoomOut.Set(Vector3.zero, Vector3.back * height);
			m_zoomIn.Set(Vector3.back * height, Vector3.zero);
			m_cameraKeepOffset.Set(Vector3.back * height, Vector3.back * height);
		}
		
		public Action RotateLeft(float time, int numFaces)
		{
			Vector3 endRot = transform.localRotation.eulerAngles;
			// Each face is -90 degrees on z, so two faces from z = 0 target -180.
			endRot = new Vector3(endRot.x, endRot.y, endRot.z + (numFaces * -90));
			
			m_rotate.Set(GetComponent<Rigidbody>(), endRot, time, Ease.InQuad);
			m_cameraKeepOffset.SetTime(time);
			
			AdjustZoom();
			
			// Wraps the direction's numeric value, e.g. 3 plus one face gives 0.
			int newDirection = ((int)GetCurrentDirection() + numFaces) % 4;
			int playerIndex = PlayerManager.GetPlayerBySide(newDirection);
			
			m_scenarioPlatforms.SetNextDirection (GetPlayerDirection (playerIndex));
			
			m_setAwesomePlayer.Set(playerIndex);
			
			return m_rotateAction;
		}
		
		public Action RotateTo(float timeByFace, Direction dir)
		{
			Vector3 endRot = Vector3.forward * GetAngleByDirection(dir);
			
			// Example: target 270 with current z 0 gives 270, above 181, so 90 remains and 90 / 89
			// yields one face; a target of 180 gives 180 / 89 = two faces.
			float diff = Mathf.Abs(GetAngleByDirection(dir) - transform.localRotation.eulerAngles.z);
			if (diff > 360)
				diff -= 360;
			if (diff > 181)
				diff -= 180;
			
			// Dividing by 89 rather than 90 keeps a float angle slightly under 90 from rounding
			// down a face.
			int numFaces = (int)(diff / 89);
			if (numFaces < 0) 
				numFaces += 4;
			
			// A zero face count gives a zero-length rotation.
			float time = numFaces * timeByFace;
			
			m_rotate.Set(GetComponent<Rigidbody>(), endRot, time, Ease.InQuad);
			m_cameraKeepOffset.SetTime(time);
			
			AdjustZoom();
			
			m_scenarioPlatforms.SetNextDirection (dir);
			
			int playerIndex = Game.playerManager.GetActivePlayerByDirection (dir);
			
			m_setAwesomePlayer.Set(playerIndex);
			
			return m_rotateAction;
		}
		
		public Direction GetPlayerDirection(int playerIndex)
		{
			// Any index outside 0 to 2 maps to West.
			switch(playerIndex)
			{
			case 0:
				return Direction.North;
			case 1:
				return Direction.South;
			case 2:
				return Direction.East;
			default:
				return Direction.West;
			}
		}

		public Direction GetDirectionBySide(int side)
		{
			// Same mapping as GetPlayerDirection, applied to the player PlayerManager reports for
			// the side.
			switch(PlayerManager.GetPlayerBySide(side))
			{
			case 0:
				return Direction.North;
			case 1:
				return Direction.South;
			case 2:
				return Direction.East;
			default:
				return Direction.West;
			}
		}

		public Direction GetCurrentDirection()
		{
			// The square root of 0.5 is cos 45 degrees, so each direction covers a 90-degree
			// sector of the up vector, and boundary or leftover cases return East.
			float angle = Mathf.Sqrt(0.5f);
			if (transform.up.y > angle)
				return Direction.North;
			if (transform.up.y < -angle)
				return Direction.South;
			if (transform.up.x < -angle)
				return Direction.West;
			return Direction.East;
		}

		public float GetAngleByDirection(Direction dir)
		{
			switch(dir)
			{
			case Direction.North: return 0;
			case Direction.South: return 180;
			case Direction.East: return 270;
			default: return 90;
			}
		}

		public Action GetRotateAction()
		{
			// Null until Init runs; otherwise the same instance the rotate methods return.
			return m_rotateAction;
		}
	}
}
