/*
 * An enemy built from a grid of child sub-squares that appears, spreads apart and then sends every
 * sub-square after a moving target point. Init builds the 4x4 grid, a scale-up appear sequence and
 * a detach animation. DoUpdate starts these from Off, switches to Chasing when they end, and in
 * Chasing steers m_targetPos toward a point that eases after the closest player, passing it to
 * each sub-square. When all sub-squares report finished, Die removes the enemy and pools it. Reset
 * returns it to Off at tiny scale, so the next DoUpdate replays the appearance.
 */
using UnityEngine;

namespace flatHeroes
{
	public class MinigunSquared : Enemy 
	{
		public MinigunSubSquare		minigunSubSquarePrefab;
		private int					m_numSquaresPerSide		= 4;
		private float				m_squareSize			= 0.1f;
		private MinigunSubSquare[]	m_squares;
		private PlayerStats			m_currentTarget			= null;
		private Vector3				m_targetPos;
		private Vector3				m_finalTargetPos;
		private float				m_timeChasing			= 0;
		private float				m_targetPosMoveSpeed	= 0;
		
		private float				m_targetPosMoveAcceleration	= 60;
		private float				m_followPlayerSpeed		= 5;
		private float				m_waitTimeBeforeMoving	= 0.2f;
		private float				m_subSquaresDelayFactor	= 0.05f;
		
		Vector3						m_targetPosOffset		= Vector3.up*0.20f;
		
		private lemon.Action		m_scaleUpAction;
		private lemon.ActionParallelList	m_appearList;
		private lemon.ActionParallelList	m_subSquaresDetach;
		
		private State				m_state;

		private lemon.ActionList	m_actionAnimation		= new lemon.ActionList();

		private enum State
		{
			Appearing,
			Chasing,
			Off
		}

		public override void Init()
		{
			transform.localScale	= Vector3.one;
			m_squares				= new MinigunSubSquare[m_numSquaresPerSide*m_numSquaresPerSide];
			for(int i = 0; i < m_numSquaresPerSide; ++i)
			{
				for(int j = 0; j < m_numSquaresPerSide; ++j)
				{
					// The index is j + i*4: i picks the x column and j the y row.
					int squareIdx					= j+i*m_numSquaresPerSide;
					// The grid is centred on the parent: with 4 per side, offsets run -1.5..1.5
					// squares, or -0.15..0.15 units.
					Vector3 pos						= new Vector3(-(m_numSquaresPerSide-1)*0.5f+i, -(m_numSquaresPerSide-1)*0.5f+j, 0.0f)*m_squareSize;
					m_squares[squareIdx]			= GameObject.Instantiate(minigunSubSquarePrefab, transform.position+pos, transform.rotation);
					m_squares[squareIdx].transform.parent	= transform;
					m_squares[squareIdx].transform.localScale	= Vector3.one*m_squareSize;
					m_squares[squareIdx].Init();
				}
			}

			// The parent shrinks only after the children are placed at full scale, so the scale-up
			// restores the intended layout.
			transform.localScale	= Vector3.one*0.01f;
			m_scaleUpAction			= new lemon.ScaleInterpolation(transform, Vector3.one*0.01f, Vector3.one, 0.5f, lemon.Ease.InOutBackLight);
			
			m_appearList			= new lemon.ActionParallelList();
			m_appearList.Add(GetAnticipationAction());
			// Scale-up starts 0.4 s into the anticipation.
			m_appearList.AddWithDelay(m_scaleUpAction, 0.4f);
			
			m_subSquaresDetach				= new lemon.ActionParallelList();
			for(int i = 0; i < m_numSquaresPerSide; ++i)
			{
				for(int j = 0; j < m_numSquaresPerSide; ++j)
				{
					int squareIdx			= j+i*m_numSquaresPerSide;
					Vector3 pos				= new Vector3(-(m_numSquaresPerSide-1)*0.5f+i, -(m_numSquaresPerSide-1)*0.5f+j, 0.0f)*m_squareSize;
					// Detached positions are 30% farther from the centre than the packed ones.
					Vector3 detachedPos		= new Vector3(-(m_numSquaresPerSide-1)*0.5f+i, -(m_numSquaresPerSide-1)*0.5f+j, 0.0f)*m_squareSize*1.3f;
					m_subSquaresDetach.Add(new lemon.PositionInterpolation(m_squares[squareIdx].transform, pos, detachedPos, 0.3f, lemon.Ease.OutQuad));
				}
			}

			base.Init();
		}
		
		public override void Reset()
		{
			base.Reset();
			
			m_actionAnimation.Stop();

			if(m_squares != null)
			{
				for(int i = 0; i < m_squares.Length; ++i)
				{
					m_squares[i].Reset();
				}
			}
			
			transform.localScale	= Vector3.one*0.01f;
			
			// Off makes the next DoUpdate restart the appear sequence.
			m_state					= State.Off;
		}
		
		protected override lemon.Action GetAppearSoundAction()
		{
			return new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.MinigunAppear, gameObject);
		}
		
		public void DoUpdate()
		{
			if(!initialized)
				return;

			BasicUpdate();

			bool isReplaying	= replayableEnemy != null && replayableEnemy.IsReplaying();

			// Sub-squares are updated every frame, even while the parent is hidden or frozen.
			for(int i = 0; i < m_squares.Length; ++i)
			{
				m_squares[i].DoUpdate(isReplaying);
			}

			
			if(m_hideAction.IsActive() || m_fronzen)
				return;

			switch(m_state)
			{
			case State.Off:
				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				// The appear sequence runs first, then the detach animation.
				m_actionAnimation.Add(m_appearList);
				m_actionAnimation.Add(m_subSquaresDetach);
				m_actionAnimation.Execute();
				
				m_state	= State.Appearing;
				m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.MinigunAppear, gameObject);
				break;
			case State.Appearing:
				if(!m_actionAnimation.isActive)
				{
					StartChasing();
				}
				break;
			case State.Chasing:
				ProcessChasing();
				break;
			}
		}

		private void StartChasing()
		{
			m_state					= State.Chasing;
			m_targetPosMoveSpeed	= 0;
			m_timeChasing			= 0;
			m_currentTarget			= FindClosestPlayer();
			m_targetPos				= transform.position;
			m_finalTargetPos		= transform.position;
			if(m_currentTarget != null)
			{
				for(int i = 0; i < m_squares.Length; ++i)
				{
					// The delay factor is dot+1, from 0 to 2. A square on the side facing the
					// target waits 2*2*0.05 = 0.2 s; one on the far side waits 0 and leaves first.
					float mult	= Vector3.Dot(m_squares[i].transform.localPosition.normalized, (m_currentTarget.transform.position - transform.position).normalized) + 1;
					m_squares[i].StartChasing(m_currentTarget.transform.position, mult*mult*m_subSquaresDelayFactor);
				}
				m_finalTargetPos	= m_currentTarget.transform.position;
			}
			// The aim point is raised 0.2 units above the target.
			m_finalTargetPos			+= m_targetPosOffset;
			
			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.MinigunLaunch, gameObject);
		}
		
		private void ProcessChasing()
		{
			if(replayableEnemy != null && replayableEnemy.IsReplaying())
				return;

			m_timeChasing	+= Time.deltaTime;
			if(m_timeChasing > m_waitTimeBeforeMoving)
			{
				if(m_currentTarget != null)
				{
					// The final point closes 5*dt of its gap to the player each frame, so it lags
					// behind a moving player.
					m_finalTargetPos	+= (m_currentTarget.transform.position - m_finalTargetPos)*m_followPlayerSpeed*Time.deltaTime;
				}
				
				// The approach speed grows by 60 units/s every second of chasing, with no cap.
				m_targetPosMoveSpeed			+= m_targetPosMoveAcceleration*Time.deltaTime;
				m_targetPos						+= (m_finalTargetPos-m_targetPos).normalized*m_targetPosMoveSpeed*Time.deltaTime;
			}
			for(int i = 0; i < m_squares.Length; ++i)
			{
				m_squares[i].SetTargetPos(m_targetPos);
			}
			// The enemy dies only once every sub-square has finished.
			bool killed	= true;
			for(int i = 0; i < m_squares.Length; ++i)
			{
				if(!m_squares[i].HasFinished())
				{
					killed				= false;
					break;
				}
			}
			if(killed)
				Die(null, -1, DieCause.Unknown);
		}
		
		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			if(m_hideAction.IsActive())
				return;

			// Off blocks a second Die, so base.Die and Remove run once per life.
			if(m_state == State.Off)
				return;
			
			base.Die(player, -1, DieCause.Unknown);
			
			m_state	= State.Off;
			
			Remove();
		}
		
		public override void SetColor(Color color)
		{
			// Before Init there are no sub-squares, so colouring is skipped, including the base
			// colour.
			if(m_squares == null)
				return;
			base.SetColor(color);
			
			if(m_squares != null)
			{
				for(int i = 0; i < m_squares.Length; ++i)
				{
					m_squares[i].SetColor(color);
				}
			}
		}

		public MinigunSubSquare[] GetSubSquares()
		{
			return m_squares;
		}
		
		public override void Remove()
		{
			base.Remove();

			InstancePoolManager<MinigunSquared>.Get().AddInstanceToPool(this);
		}
		
		private void OnDrawGizmos()
		{
			// Draws the shared target point while chasing.
			if(m_state == State.Chasing)
			{
				Gizmos.color	= Color.red;
				Gizmos.DrawWireSphere(m_targetPos, 0.3f);
			}
		}
	}
}
