/*
 * Runs a boss that fires bars across the arena. DoUpdate drives a state machine: a one-second
 * lead-in, then a loop that spawns a bar whenever the wait in m_actionAnimation has finished. Each
 * bar targets a player and snaps to a grid slot that no other live bar of the same orientation
 * holds. Hits lower the hit points, which shrinks the centre circle, shortens the waits between
 * bursts and changes the bar pattern. Bars report back through BarFinished so their slots can be
 * reused.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes
{
    public class BarsBoss : EnemyBoss
    {
        public static Event onBeaten = new Event();

        private enum State
        {
            Appearing,
            Attacking,
            ReceivingDamage,
            Dying
        }

        private int m_maxHitPoints = 3;
        private int m_currentHitPoints;

        private ActionList m_actionAnimation = new ActionList();
        
        private Circle c_circle; //the circle in the middle

        private float m_defaultRadius = 0.8f;
        /// <summary>
        /// The radius falls by 0.2 per lost hit point: 0.8, 0.6, 0.4.
        /// </summary>
        private float m_radiusPerHitPoint = -0.2f;

        private float m_waitTimeBetweenSpawns = 0.2f;
        private float m_waitTimeBetweenSpawnsMultiplier = 1f;

        private int m_consecutiveBursts = 1;
        private int m_consecutiveBurstsPerLevel;

        private float m_waitTimeBetweenBursts = 1f;
        private float m_waitTimeBetweenBurstsMultiplier = 0.8f;

        /// <summary>
        /// Flips sign after every spawn, so consecutive horizontal bars enter from alternate sides.
        /// Reset restarts it at -1.
        /// </summary>
        private float m_lastDirection;
        /// <summary>
        /// Counts bars since the last damage phase. It drives burst grouping and the 1-hit-point
        /// pattern, and is zeroed when ReceivingDamage ends.
        /// </summary>
        private int m_numSpawnedBars;

        private State m_state;

        public override void Init()
        {
            base.Init();

            c_circle = Circle.GenerateGameObject();
            c_circle.name = "BarsBoss";
            c_circle.numSegments = 5;
            c_circle.inRadius = 0f;
            c_circle.outRadius = m_defaultRadius;
            c_circle.space = 0f;
            c_circle.Init();
            c_circle.transform.SetParentAndReset( transform );

            m_state = State.Appearing;

            color = StyleManager.currentPalette.attack;
        }

        public override void Reset()
        {
            base.Reset();

            m_lastDirection = -1f;
            m_numSpawnedBars = 0;
            // The slot maps are cleared so a pooled boss starts with every grid slot free.
            m_verticalBars.Clear();
            m_horizontalBars.Clear();

            // c_circle is null until Init has created it.
            if ( c_circle != null )
            {
                c_circle.outRadius = m_defaultRadius;
                c_circle.Init();
            }

            m_currentHitPoints = m_maxHitPoints;

            m_state = State.Appearing;

            color = StyleManager.currentPalette.attack;
        }

        public void DoUpdate()
        {
            if ( !initialized )
                return;

            BasicUpdate();

            switch ( m_state )
            {
                case State.Appearing:

                    // Appearing lasts a single update: it resumes the music and switches to
                    // Attacking behind a one-second wait before the first bar.
                    new MusicManager.ResumeMusicAction().Execute();

                    m_state = State.Attacking;

                    m_actionAnimation.Clear();
                    m_actionAnimation.Add( new WaitAction( 1f ) );
                    m_actionAnimation.Execute();

                    break;

                case State.Attacking:
                    // No bars are spawned while enemies are hiding. The pending wait is left as it
                    // is.
                    if ( EnemyManager.HideAllAction.s_areEnemiesHiding )
                        return;

                    if ( !m_actionAnimation.isActive )
                    {
                        SpawnBar();

                        m_actionAnimation.Stop();
                        m_actionAnimation.Clear();

                        // After every GetNumConsectutiveBars() bars the longer burst wait is used;
                        // otherwise the short per-bar wait is used. The wait is scheduled even
                        // when SpawnBar found no target and returned early.
                        if ( m_numSpawnedBars % GetNumConsectutiveBars() == 0 )
                        {
                            m_actionAnimation.Add( new WaitAction( GetWaitTimeBetweenBursts() ) );
                        }
                        else
                        {
                            m_actionAnimation.Add( new WaitAction( GetWaitTimeBetweenBars() ) );
                        }

                        m_actionAnimation.Execute();
                    }

                    break;

                case State.ReceivingDamage:
                    if ( !m_actionAnimation.isActive )
                    {
                        // Once the 5-second damage wait ends, the counter restarts so bursts and
                        // the bar pattern begin fresh.
                        m_numSpawnedBars = 0;
                        m_state = State.Attacking;
                    }
                    break;

                case State.Dying:
                    if ( !m_actionAnimation.isActive )
                    {
                        Remove();
                    }
                    break;
            }
        }

        #region spawn

        /// <summary>
        /// Bars are snapped to multiples of 0.25 world units along the axis they cross.
        /// </summary>
        private float m_gridSize = 0.25f;

        /// <summary>
        /// Map from slot index to the live bar occupying it, kept separately for each orientation.
        /// </summary>
        private Dictionary<int, BarsBossBar> m_horizontalBars = new Dictionary<int, BarsBossBar>();
        private Dictionary<int, BarsBossBar> m_verticalBars = new Dictionary<int, BarsBossBar>();

        private float GetWaitTimeBetweenBars()
        {
            int diff = m_maxHitPoints - m_currentHitPoints;
            // Each wait is scaled by its multiplier raised to the number of lost hit points.
            // Bursts wait 1 × 0.8^diff: 1 s, 0.8 s and 0.64 s at 3, 2 and 1 hit points. Bars wait
            // 0.2 × 1^diff, which stays 0.2 s.
            return m_waitTimeBetweenSpawns * Mathf.Pow( m_waitTimeBetweenSpawnsMultiplier, diff );
        }

        private float GetWaitTimeBetweenBursts()
        {
            int diff = m_maxHitPoints - m_currentHitPoints;
            return m_waitTimeBetweenBursts * Mathf.Pow( m_waitTimeBetweenBurstsMultiplier, diff );
        }

        private int GetNumConsectutiveBars()
        {
            int diff = m_maxHitPoints - m_currentHitPoints;
            return m_consecutiveBursts + m_consecutiveBurstsPerLevel * diff;
        }

        private float GetRadius()
        {
            int diff = m_maxHitPoints - m_currentHitPoints;
            return m_defaultRadius + m_radiusPerHitPoint * diff;
        }

        private void SpawnBar()
        {
            Vector3 direction = Vector3.zero;
            Vector3 position = Vector3.zero;
            PlayerStats target = null;
            float barWidth = ScenarioArea.main.GetWidth();

            // At full health every bar is horizontal. At 2 of 3 hit points every bar is vertical.
            // At 1 hit point the pattern repeats as two horizontal bars and then one vertical.
            bool horizontal = m_currentHitPoints == m_maxHitPoints;

            if ( m_currentHitPoints == 1 )
            {
                int n = m_numSpawnedBars % 3;
                if ( n < 2 )
                    horizontal = true;
            }

            if ( horizontal )
            {
                target = FindHighestPlayer();

                if ( target == null )
                    return;

                float y = target.transform.position.y;

                // A player rising faster than 1 unit/s is aimed half a unit higher.
                if ( target.GetComponent<Rigidbody>().velocity.y > 1f )
                    y += 0.5f;

                direction = Vector3.right * m_lastDirection;
                // The horizontal bar's origin sits on the left or right edge (±half the arena
                // width) at the target's height. The small z offset is applied here.
                position = direction * barWidth * 0.5f + new Vector3( 0f, y, 0.001f );
            }
            else
            {
                target = FindPlayerMostCenteredOnX();

                if ( target == null )
                    return;

                // The aim leads the target's x by 0.3 s of its velocity and is then pulled 15%
                // toward the centre. For example, x = 2 with no velocity gives 1.7.
                float x = target.transform.position.x + target.GetComponent<Rigidbody>().velocity.x * 0.3f;
                x -= x * 0.15f;

                direction = Vector3.up;
                // Vertical bars start at y = half the arena width, measured with the same width
                // value.
                position = direction * barWidth * 0.5f + new Vector3( x, 0f, 0.001f );
            }

            BarsBossBar newBar = InstancePoolManager<BarsBossBar>.Get().GetInstance();

            int slotIndex = GetSlotIndex( position, horizontal );
            if ( horizontal )
            {
                // The slot is moved to the nearest free one and the bar is snapped to that slot's
                // coordinate, so no two live bars of one orientation share a slot.
                slotIndex = FindFreeSlotIndexNear( slotIndex, m_horizontalBars );
                position = new Vector3( position.x, GetSlotCoordinate( slotIndex ), position.z );
                m_horizontalBars.Add( slotIndex, newBar );
            }
            else
            {
                slotIndex = FindFreeSlotIndexNear( slotIndex, m_verticalBars );
                position = new Vector3( GetSlotCoordinate( slotIndex ), position.y, position.z );
                m_verticalBars.Add( slotIndex, newBar );
            }

            newBar.HasSpawnedForEnemyManager( m_gameManagersSet );

            newBar.transform.position = position;
            // The bar's local up axis points along its travel direction. BarFinished relies on
            // this to tell the orientation back.
            newBar.transform.rotation = Quaternion.LookRotation( Vector3.forward, direction );
            newBar.SetOwner( this );

            // The sign flips after vertical bars too, so which side the next horizontal bar uses
            // depends on every earlier spawn.
            m_lastDirection = -m_lastDirection;
            ++m_numSpawnedBars;
        }

        private int FindFreeSlotIndexNear( int slotIndex, Dictionary<int, BarsBossBar> dictionary )
        {
            if ( !dictionary.ContainsKey( slotIndex ) )
            {
                return slotIndex;
            }

            // The search alternates up and down: +1, -1, +2, -2 and so on, up to ±49. For example,
            // if slot 4 and slot 5 are taken, it returns 3. If every slot in that range is taken,
            // the original index comes back.
            for ( int i = 1; i < 50; ++i )
            {
                int index = slotIndex + i;
                if ( !dictionary.ContainsKey( index ) )
                {
                    return index;
                }

                index = slotIndex - i;
                if ( !dictionary.ContainsKey( index ) )
                {
                    return index;
                }
            }

            return slotIndex;
        }

        private int GetSlotIndex( Vector3 position, bool horizontal )
        {
            if ( horizontal )
            {
                float rest = Mathf.Repeat( position.y, m_gridSize );
                float fvalue = position.y + rest;
                return Mathf.RoundToInt( fvalue / m_gridSize );
            }
            else
            {
                float rest = Mathf.Repeat( position.x, m_gridSize );
                float fvalue = position.x + rest;
                return Mathf.RoundToInt( fvalue / m_gridSize );
            }
        }

        private float GetSlotCoordinate( int index )
        {
            // This is the inverse of the slot lookup: index k lies at k × 0.25.
            return index * m_gridSize;
        }

        private PlayerStats FindHighestPlayer()
        {
            PlayerStats bestPlayer = null;
            float bestY = float.NegativeInfinity;

            var availablePlayers = m_gameManagersSet.playerManager.activePlayers;

            for ( int i = 0; i < availablePlayers.Count; ++i )
            {
                PlayerStats player = availablePlayers[i];

                // Dead players are skipped, and so are frozen players, unless their replayable
                // component is currently replaying. The result is null if nobody qualifies, and
                // SpawnBar then skips that spawn.
                if ( !player.IsAlive() || ( player.IsFrozen() && ( player.c_replayablePlayer == null || !player.c_replayablePlayer.IsReplaying() ) ) )
                    continue;

                float y = player.transform.position.y;

                if ( y > bestY )
                {
                    bestY = y;
                    bestPlayer = player;
                }
            }

            return bestPlayer;
        }

        private PlayerStats FindPlayerMostCenteredOnX()
        {
            PlayerStats bestPlayer = null;
            float bestX = float.PositiveInfinity;

            var availablePlayers = m_gameManagersSet.playerManager.activePlayers;

            for ( int i = 0; i < availablePlayers.Count; ++i )
            {
                PlayerStats player = availablePlayers[i];

                if ( !player.IsAlive() || ( player.IsFrozen() && ( player.c_replayablePlayer == null || !player.c_replayablePlayer.IsReplaying() ) ) )
                    continue;

                // Ranks players by distance from x = 0 and picks the nearest to the centre line.
                float x = Mathf.Abs( player.transform.position.x );

                if ( x < bestX )
                {
                    bestX = x;
                    bestPlayer = player;
                }
            }

            return bestPlayer;
        }

        public void BarFinished( BarsBossBar bar )
        {
            // A horizontal bar's up axis lies along ±x, so the dot product has magnitude near 1. A
            // vertical bar's dot product is near 0.
            bool horizontal = Mathf.Abs( Vector3.Dot( bar.transform.up, Vector2.right ) ) > 0.5f;

            // The index is recomputed from the bar's own transform, which the animations leave
            // alone because they move its child quads. This means the slot snapped at spawn is the
            // one found here.
            int index = GetSlotIndex( bar.transform.position, horizontal );

            if ( horizontal )
            {
                m_horizontalBars.Remove( index );
            }
            else
            {
                m_verticalBars.Remove( index );
            }
        }

        #endregion

        #region events

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        private void TakeHit()
        {
            // Applies a third of the total health per hit and then decrements. The shrink target
            // from GetRadius therefore already reflects the new hit-point count.
            base.Hit( 1f / m_maxHitPoints, null, DieCause.Unknown );
            --m_currentHitPoints;

            m_actionAnimation.Stop();
            m_actionAnimation.Clear();
            m_actionAnimation.Add( new Circle.ExpandCircleAction( c_circle, c_circle.inRadius, c_circle.outRadius, 0, GetRadius(), 0.3f, 1f, 0f, Ease.OutSin ) );
            // The 5-second wait keeps the boss in ReceivingDamage, where Die ignores further hits
            // and no bars spawn.
            m_actionAnimation.Add( new WaitAction( 5f ) );
            m_actionAnimation.Execute();

            m_state = State.ReceivingDamage;
        }

        public override void Die( PlayerStats player, int attackID, DieCause dieCause )
        {
            if ( EnemyManager.HideAllAction.s_areEnemiesHiding )
                return;

            // Hits count only in Attacking, so hits during the lead-in, the damage phase or while
            // dying are dropped.
            if ( m_state != State.Attacking )
                return;

            if ( m_currentHitPoints <= 1 )
            {
                base.Die( player, -1, DieCause.Unknown );
                // In Dying, DoUpdate calls Remove once whatever is left in m_actionAnimation has
                // finished.
                m_state = State.Dying;
            }
            else
                TakeHit();
        }

        public override void SetColor( Color color )
        {
            base.SetColor( color );

            // c_circle is null until Init creates it.
            if ( c_circle != null )
            {
                c_circle.color = color;
            }
        }

        #endregion

        public override void Remove()
        {
            // The animation is stopped before base.Remove and pooling so nothing keeps running on
            // a pooled instance.
            m_actionAnimation.Stop();
            base.Remove();
            InstancePoolManager<BarsBoss>.Get().AddInstanceToPool( this );
        }
    }
}
