/*
 * Adds a pulse of translucent strips to a danger object's activation and a burst effect when it
 * kills a player. Init first builds the hidden child quads and a pool of four circles, colors
 * them, and only then calls the base Init, which asks the hooks below for the extra activate and
 * deactivate actions that use those quads. On activation every quad but the last shoots away along
 * the local down axis with staggered delays, while the last settles close by as a thin strip.
 * Deactivation just hides the quads, and a kill borrows the first idle circle and scatters the
 * player's chunks.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes
{
	public class DangerWall : DangerObject 
	{
		List<Quadrilateral> m_quadList;
		List<Circle> m_circles;
		Vector3 m_offset;

		//config variables
		int m_numQuads = 2;
		float m_moveDistance = 5;
		float m_moveDuration = 0.9f;

		float m_maxWidth = 1f;

		float m_stayDistance = 1;
		float m_stayWidth = 0.2f;

		float m_circleRadius = 0.8f;

		public override void Init(int colorIndex)
		{
			m_offset = new Vector3(Game.Get().GetScenarioArea().wallThickness*Game.Get().GetScenarioArea().wallThickness*0.5f, 0,0.01f);

			
			m_quadList = new List<Quadrilateral>();
			for (int i=0;i<m_numQuads;++i)
			{
				Quadrilateral quad = Quadrilateral.GenerateGameObject();
				quad.name = "dangerWallPulse" + i;
				quad.transform.localScale = Vector3.one;
				quad.transform.parent = transform;
				quad.transform.localPosition = m_offset;
				quad.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
				quad.gameObject.SetActive(false);
				m_quadList.Add(quad);
			}
			
			m_circles= new List<Circle>();
			for (int i=0;i<4;i++)
			{
				Circle circle = Circle.GenerateGameObject();
				circle.numSegments = 60;
				circle.name = "dangerWall circle";
				circle.transform.ResetLocal();
				circle.transform.localPosition = Vector3.zero;
				circle.space = 0;
				circle.outRadius = 0;
				circle.inRadius = 0;
				circle.Init();
				circle.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
				circle.gameObject.SetActive(false);
				m_circles.Add(circle);
			}

			SetupColors();
			base.Init (colorIndex);
		}
		
		protected override Action GenerateExtraActivateAnimation()
		{
			ActionParallelList actionParallelList = new ActionParallelList();
			
			Vector3 up = Vector3.up;
			Vector3 side = Vector3.right;

			// Keeps y at the max width and shrinks x by the move distance over 45, so with the
			// defaults this is (0.889, 1, 1).
			Vector3 stayScale = Vector3.one+up*(-1+m_maxWidth)-side*m_moveDistance/45f;

			for (int i=0;i<m_quadList.Count-1;++i)
			{
				// With two quads only i = 0 runs: the percentage is 0.5, the target is 2.5 units
				// down, and the start delay is 0.2 × 0.5 = 0.1 s.
				float quadPercentage = (i+1)/(float)m_quadList.Count;
				Vector3 dPos = -up*m_moveDistance*quadPercentage;
				PositionInterpolation moveAnimation = new PositionInterpolation(m_quadList[i].transform,m_offset,dPos+m_offset,m_moveDuration,Ease.Explosion);

				moveAnimation.useLocalValues = true;

				ActionList scaleAnimation = new ActionList();
				// The strip grows from zero height to the stay scale in 0.2 s, then collapses its
				// height back to zero over the move duration, so it thins out as it travels.
				scaleAnimation.Add(new ScaleInterpolation(m_quadList[i].transform,Vector3.one-up,stayScale,0.2f,Ease.Explosion));
				scaleAnimation.Add(new ScaleInterpolation(m_quadList[i].transform,stayScale,stayScale-up,m_moveDuration,Ease.Explosion));

				ActionParallelList cAction = new ActionParallelList();
				cAction.Add(new ActivateGameObject(m_quadList[i].gameObject,true));
				cAction.Add(new ActivateRenderer(m_quadList[i].GetComponent<Renderer>(),true));
				cAction.Add(moveAnimation);
				cAction.Add(scaleAnimation);
				
				actionParallelList.Add(new DelayedAction(cAction,0.2f*(1-quadPercentage)));
			}
			
			int lastIndex = m_quadList.Count-1;
			Vector3 pos2 = -up*m_stayDistance;
			
			PositionInterpolation moveAnimation2 = new PositionInterpolation(m_quadList[lastIndex].transform,m_offset,pos2+m_offset,m_moveDuration,Ease.Explosion);
			moveAnimation2.useLocalValues = true;

			// With the defaults the last strip ends at scale (0.967, 0.2, 1), one unit down, and
			// starts 0.2 s in; it has no collapse step, so it stays visible until deactivation
			// hides it.
			Vector3 stayScale2 = Vector3.one+up*(-1+m_stayWidth)-side*m_moveDistance/150f;
			ActionParallelList cAction2 = new ActionParallelList();
			cAction2.Add(new ActivateGameObject(m_quadList[lastIndex].gameObject,true));
			cAction2.Add(new ActivateRenderer(m_quadList[lastIndex].GetComponent<Renderer>(),true));
			cAction2.Add(moveAnimation2);
			cAction2.Add(new ScaleInterpolation(m_quadList[lastIndex].transform,Vector3.one-up,stayScale2,0.2f,Ease.Explosion));
			
			actionParallelList.Add(new DelayedAction(cAction2,0.2f));
			
			return actionParallelList;
		}
		
		
		protected override Action GenerateExtraDeactivateAnimation()
		{
			ActionParallelList actionParallelList = new ActionParallelList();
			for (int i=0;i<m_quadList.Count;++i)
			{
				actionParallelList.Add(new ActivateGameObject(m_quadList[i].gameObject,false));
			}
			return actionParallelList;
		}

		public override void OnPaletteChange()
		{
			base.OnPaletteChange();
			SetupColors();
		}


		protected override void OnPlayerKilled(PlayerStats player) 
		{
			// Only the first inactive circle is used; when all four are still playing, neither the
			// circle nor the chunk push happens for this kill.
			for (int i=0;i<m_circles.Count;++i)
			{
				if (!m_circles[i].gameObject.activeInHierarchy)
				{
					GameObject[] chunks = player.c_dieAndRespawn.chunks;
					Vector3 chunkPos = player.transform.position+transform.up*0.2f;
					for (int c=0;c<chunks.Length;++c)
					{
						Rigidbody chunk = chunks[c].GetComponent<Rigidbody>();
						// Each chunk is pushed away from a point 0.2 above the player along the
						// wall's up, with up to 0.1 of random jitter on x and y. The push is
						// flattened to the plane and set to speed 7.
						Vector3 chunkVel = chunk.transform.position-chunkPos;
						chunkVel = new Vector3(chunkVel.x+Random.Range(-0.1f,0.1f), chunkVel.y+Random.Range(-0.1f,0.1f),0);
						chunk.velocity = chunkVel.normalized*7;
					}

					ActionList deathCircleAction = new ActionList();
					m_circles[i].gameObject.SetActive(true);
					m_circles[i].transform.position = new Vector3(player.transform.position.x, player.transform.position.y, 0.1f);
					m_circles[i].transform.position += transform.up*0.6f;
					deathCircleAction.Add(m_circles[i].Expand(0,0,m_circleRadius,m_circleRadius,0.5f,0.9f,0.1f,Ease.Explosion));
					deathCircleAction.Add(new ActivateGameObject(m_circles[i].gameObject,false));
					// The expansion and the hide run in sequence, so the circle returns to the
					// pool only when its animation ends.
					deathCircleAction.Execute();
					break;
				}
			}


			base.OnPlayerKilled(player);
		}

		void SetupColors()
		{
			Color mainColor = StyleManager.Get().GetAttackColor();
			Color colorPulse = new Color(mainColor.r, mainColor.g, mainColor.b, 0.5f);
			for (int i=0;i<m_quadList.Count;++i)
			{
				m_quadList[i].GetComponent<Renderer>().material.color = colorPulse;
			}
			for (int i=0;i<m_circles.Count;++i)
			{
				m_circles[i].GetComponent<Renderer>().material.color = colorPulse;
			}
		}
	}
}
