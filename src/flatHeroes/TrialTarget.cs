/*
 * A target enemy drawn as three concentric circles cloned from the "circle" resource. In the Init
 * state, DoUpdate starts an expand-in animation and moves to Idle. Die plays an outward explosion
 * and sets Exploding; when a player made the kill, that player's dash and attack are also reset.
 * Once the dying animation ends, DoUpdate removes the target and returns it to its pool. While the
 * hide action is active, both DoUpdate's state machine and Die do nothing.
 */
using UnityEngine;
using lemon;
using lemon.GameState;

namespace flatHeroes{
	public class TrialTarget : Enemy{
		
		private int m_numCircles = 3;
		private Circle[] m_circles;
		
		public Material circleMaterial;
		
		private float m_maxRadius = 0.3f;
		private float m_circleThickness = 0.05f;
		
		private enum eState{
			Init,
			Idle,
			Exploding
		}
		
		private eState m_state;
		private ActionParallelList m_appearAnimation = new ActionParallelList();
		private ActionParallelList m_dyingAnimation = new ActionParallelList();
		
		public override void Init(){
			m_circles = new Circle[m_numCircles];
			
			Circle m_circlePrefab = Resources.Load("circle", typeof(Circle)) as Circle;
			
			for(int i = 0;i < m_numCircles;++i){
				m_circles[i] = Object.Instantiate(m_circlePrefab, transform.position, Quaternion.identity);
				m_circles[i].transform.parent = transform;
				m_circles[i].GetComponent<Renderer>().material = circleMaterial;
				// Larger rings get more segments: 24, 48 and 72.
				m_circles[i].numSegments = 24 * (i+1);
				m_circles[i].Init();
			}
			
			base.Init();
		}
		
		public override void Reset(){
			m_state = eState.Init;
			
			if(m_circles != null){
				for(int i = 0;i < m_numCircles;++i){
					m_circles[i].inRadius = 0;
					m_circles[i].outRadius = 0;
					m_circles[i].space = 0;
					m_circles[i].Init();
					
					m_circles[i].GetComponent<Renderer>().enabled = true;
				}
			}
			
			color = StyleManager.currentPalette.enemy;
		}
		
		protected override Action GetAppearSoundAction(){
			return Action.dummy;
		}
		
		public void DoUpdate(){
			BasicUpdate();
			
			if(m_hideAction.IsActive ()){
				return;
			}
			
			switch(m_state){
				case eState.Init:
				m_appearAnimation.Clear();
				for(int i = 0;i < m_numCircles;++i){
					// Rings spread out evenly with a fixed thickness. Ring 0 goes from 0 to 0.05
					// over about 0.23 s, ring 1 from 0.1 to 0.15 over about 0.47 s, and ring 2
					// from 0.2 to 0.25 over 0.7 s.
					float inRadius = m_maxRadius * (i / (float)m_numCircles);
					float outRadius = inRadius + m_circleThickness;
					
					m_appearAnimation.Add(m_circles[i].Expand(0, 0, inRadius, outRadius, 
						0.7f * ((i+1)/(float)m_numCircles), 1.2f, 0.05f, Ease.OutBack));
				}
				
				m_appearAnimation.Execute();
				
				m_state = eState.Idle;
				break;
				case eState.Idle:
				break;
				case eState.Exploding:
				if(!m_dyingAnimation.IsActive()){
					Remove();
				}
				break;
			}
		}
		
		private void TriggerExplosion(PlayerStats player){
			m_state = eState.Exploding;
			
			// The player who hit the target gets their dash and attack back.
			player.c_playerMovement.ResetDash();
			player.c_attackCircle.ResetAttack();
			
			m_dyingAnimation.Clear();
			for(int i = 0;i < m_numCircles;++i){
				// Every ring grows from its current radii to 0.39 (1.3 × 0.3).
				m_dyingAnimation.Add(m_circles[i].Expand(m_circles[i].inRadius, m_circles[i].outRadius, 
					m_maxRadius * 1.3f, m_maxRadius * 1.3f, 0.4f, 1.2f, 0.1f, Ease.Explosion));
			}
			m_dyingAnimation.Execute();
		}
		
		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause){
			if(m_hideAction.IsActive ()){
				return;
			}
			
			// Calls that arrive during the explosion are ignored, so base.Die runs only once per
			// explosion.
			if(m_state == eState.Exploding){
				return;
			}
			
			base.Die(player, -1, Enemy.DieCause.Unknown);
			if(player != null){
				TriggerExplosion(player);
			}else{
				m_state = eState.Exploding;
			
				m_dyingAnimation.Clear();
				for(int i = 0;i < m_numCircles;++i){
					m_dyingAnimation.Add(m_circles[i].Expand(0, 0.5f, 
						2.5f, 2.5f, 0.7f, 0.5f, 0.2f, Ease.InSin));
				}
				m_dyingAnimation.Execute();
			}
		}
		
		public override void SetColor(Color color){
			base.SetColor(color);
			if(m_circles != null){
				for(int i = 0;i < m_numCircles;++i){
					m_circles[i].color = color;
				}
			}
		}
		
		public override void Remove(){
			base.Remove();
			
			InstancePoolManager<TrialTarget>.Get().AddInstanceToPool(this);
		}
	}
}
