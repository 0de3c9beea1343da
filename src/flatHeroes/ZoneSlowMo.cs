/*
 * A zone that slows game time while players stand in it. While Active, the target time scale is 1
 * minus 0.5 per occupant, clamped to 0.2..1. Time.timeScale is eased toward that target by
 * unscaled delta times adapatationFactor.
 */
using UnityEngine;
using lemon;

namespace flatHeroes 
{
 public class ZoneSlowMo : Zone 
 {
	public float adapatationFactor = 8;
	
	private float m_cameraPos = float.NaN;
	
	public static new ZoneSlowMo GenerateGameObject()
	{
		GameObject go = new GameObject();
		
		GameObject.Destroy(go.GetComponent<Collider>());
		ZoneSlowMo zone = go.AddComponent<ZoneSlowMo>();
		
		zone.Init();
		return zone;
	}
	protected override void Update()
	{
		base.Update();
		if(state == State.Active)
		{
			int numPlayersInArea = GetNumPlayersInArea();
			// One occupant gives 0.5. Two or more clamp to 0.2.
			float slowMoFactor = 1-numPlayersInArea*0.5f;
			slowMoFactor = Mathf.Clamp(slowMoFactor, 0.2f, 1f	);
			
			Time.timeScale = Mathf.Lerp(Time.timeScale, slowMoFactor, Time.unscaledDeltaTime*adapatationFactor);
		}
		else
		{
			m_cameraPos = float.NaN;
		}
	}
 }}
