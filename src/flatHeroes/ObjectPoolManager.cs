/*
 * Keeps one pool manager per pooled object type, each built on InstancePoolManager and changed
 * only through two hooks and, for most, a per-frame loop. On deactivation each calls the base
 * hook, then parks the instance at (1000, 1000, 0); some also hand it back under the pool's own
 * transform. On activation each override calls the instance's Reset. Pools with an Update first
 * flush pending removals with RemoveInstancesToRemove, then call DoUpdate on the instances in
 * m_instancesActive, so those instances advance only when their pool calls them. The MiniArrow,
 * PiercingArrows and SeekingMine pools spread that work over several frames, and four pools have
 * no Update at all.
 */
using System;

using UnityEngine;
using System.Linq;

namespace flatHeroes
{
    /// <summary>
    /// Pool for BarsBoss instances; a released boss is moved but keeps whatever parent it had,
    /// since transform.parent is never touched here.
    /// </summary>
    public class BarsBossPoolManager : InstancePoolManager<BarsBoss>
    {
        protected override void BeforeDeactivate(BarsBoss obj)
        {
            base.BeforeDeactivate(obj);
            // Runs after base.BeforeDeactivate, so the base step sees the instance where it was
            // released; afterwards every inactive BarsBoss sits at this one shared point.
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        /// <summary>
        /// Per-frame driver: pending removals are flushed first, so the loop walks only instances
        /// still in the active list, and Count is reread on every pass of the loop.
        /// </summary>
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        /// <summary>
        /// Does not call base.BeforeActivate, so Reset is the whole activation step for this type,
        /// as in every BeforeActivate override here.
        /// </summary>
        protected override void BeforeActivate(BarsBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Pool for Beamer instances; unlike BarsBoss they are also returned to the pool's own
    /// transform on release.
    /// </summary>
    public class BeamerPoolManager : InstancePoolManager<Beamer>
    {
        protected override void BeforeDeactivate(Beamer obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            // Unity's parent setter keeps world position by default, so the parked point set on
            // the line above still holds after the reparent.
            obj.transform.parent = transform;
        }
        public void Update()
        {
            // Same order as the other full-update pools: flush pending removals, then give every
            // remaining active Beamer a plain DoUpdate.
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Beamer obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Pool for BomberBossBomb; there is no reparent, so a released bomb stays under its current
    /// parent at the parked point.
    /// </summary>
    public class BomberBossBombPoolManager : InstancePoolManager<BomberBossBomb>
    {
        protected override void BeforeDeactivate(BomberBossBomb obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BomberBossBomb obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Same shape as the BomberBossBomb pool: base hook, park, no reparent, and a DoUpdate for
    /// every active bullet each frame.
    /// </summary>
    public class BomberBossBulletPoolManager : InstancePoolManager<BomberBossBullet>
    {
        protected override void BeforeDeactivate(BomberBossBullet obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BomberBossBullet obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// One of the boss pools that only parks on release; the transform hierarchy is left as it was.
    /// </summary>
    public class BomberBossPoolManager : InstancePoolManager<BomberBoss>
    {
        protected override void BeforeDeactivate(BomberBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BomberBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Wave pulses are parked but not reparented, and every active pulse receives DoUpdate in each
    /// Update.
    /// </summary>
    public class BomberBossWavePulsePoolManager : InstancePoolManager<BomberBossWavePulse>
    {
        protected override void BeforeDeactivate(BomberBossWavePulse obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BomberBossWavePulse obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Pool for BombermanBossBettle with the plain pattern: park on release, Reset on activation,
    /// one full DoUpdate pass per frame.
    /// </summary>
    public class BombermanBossBettlePoolManager : InstancePoolManager<BombermanBossBettle>
    {
        protected override void BeforeDeactivate(BombermanBossBettle obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BombermanBossBettle obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Only the position changes on release here; the bomb's parent is kept.
    /// </summary>
    public class BombermanBossBombPoolManager : InstancePoolManager<BombermanBossBomb>
    {
        protected override void BeforeDeactivate(BombermanBossBomb obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BombermanBossBomb obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Boss pool without reparenting; apart from the type it matches the BombermanBossBomb pool.
    /// </summary>
    public class BombermanBossPoolManager : InstancePoolManager<BombermanBoss>
    {
        protected override void BeforeDeactivate(BombermanBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BombermanBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Pool for BounceJumper; released instances are parked and then placed under this pool's
    /// transform.
    /// </summary>
    public class BounceJumperPoolManager : InstancePoolManager<BounceJumper>
    {
        protected override void BeforeDeactivate(BounceJumper obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            // The reparent follows the position write, and since world position is kept, the
            // jumper ends under this pool at (1000, 1000, 0).
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BounceJumper obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// BubbleCell pool that both parks and reparents on release, and updates every active cell each
    /// frame.
    /// </summary>
    public class BubbleCellPoolManager : InstancePoolManager<BubbleCell>
    {
        protected override void BeforeDeactivate(BubbleCell obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(BubbleCell obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// CeilingBall pool with the same release steps as BubbleCell: base hook, park, then reparent
    /// under this pool.
    /// </summary>
    public class CeilingBallPoolManager : InstancePoolManager<CeilingBall>
    {
        protected override void BeforeDeactivate(CeilingBall obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(CeilingBall obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Boss pool that parks without reparenting; each active instance gets exactly one DoUpdate per
    /// Update.
    /// </summary>
    public class DashKnotBossPoolManager : InstancePoolManager<DashKnotBoss>
    {
        protected override void BeforeDeactivate(DashKnotBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(DashKnotBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// DasherBoss pool with the park-only release and a full per-frame update.
    /// </summary>
    public class DasherBossPoolManager : InstancePoolManager<DasherBoss>
    {
        protected override void BeforeDeactivate(DasherBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(DasherBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Flocker instances are called one after another in list order each frame, with no frame
    /// skipping, unlike MiniArrow.
    /// </summary>
    public class FlockerPoolManager : InstancePoolManager<Flocker>
    {
        protected override void BeforeDeactivate(Flocker obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Flocker obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Park-only boss pool; a released FollowerTrailBoss keeps its parent.
    /// </summary>
    public class FollowerTrailBossPoolManager : InstancePoolManager<FollowerTrailBoss>
    {
        protected override void BeforeDeactivate(FollowerTrailBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(FollowerTrailBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Weak points are parked without reparenting and updated on every frame the pool's Update
    /// runs.
    /// </summary>
    public class FollowerTrailWeakPointPoolManager : InstancePoolManager<FollowerTrailWeakPoint>
    {
        protected override void BeforeDeactivate(FollowerTrailWeakPoint obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(FollowerTrailWeakPoint obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Ghost pool; on release the instance is reparented first and positioned second.
    /// </summary>
    public class GhostPoolManager : InstancePoolManager<Ghost>
    {
        protected override void BeforeDeactivate(Ghost obj)
        {
            base.BeforeDeactivate(obj);
            // Reparenting before the position write gives the same final world position as the
            // reverse order used by most pools, because the parent setter keeps world position and
            // the position setter writes world space.
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Ghost obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Gridder pool that parks and then reparents, with a full DoUpdate pass each frame.
    /// </summary>
    public class GridderPoolManager : InstancePoolManager<Gridder>
    {
        protected override void BeforeDeactivate(Gridder obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Gridder obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// HangingBossBall instances are reparented under this pool on release, while the
    /// HangingBossBomb and HangingBoss pools below leave the parent unchanged.
    /// </summary>
    public class HangingBossBallPoolManager : InstancePoolManager<HangingBossBall>
    {
        protected override void BeforeDeactivate(HangingBossBall obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(HangingBossBall obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// HangingBossBomb pool: park only, Reset on activation, full update.
    /// </summary>
    public class HangingBossBombPoolManager : InstancePoolManager<HangingBossBomb>
    {
        protected override void BeforeDeactivate(HangingBossBomb obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(HangingBossBomb obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// HangingBoss pool with the park-only release; its per-frame loop matches BarsBoss.
    /// </summary>
    public class HangingBossPoolManager : InstancePoolManager<HangingBoss>
    {
        protected override void BeforeDeactivate(HangingBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(HangingBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// HookingClaw pool; released claws are parked and moved under this pool's transform.
    /// </summary>
    public class HookingClawPoolManager : InstancePoolManager<HookingClaw>
    {
        protected override void BeforeDeactivate(HookingClaw obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(HookingClaw obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Jail pool with park-then-reparent release and a DoUpdate for each active instance per frame.
    /// </summary>
    public class JailPoolManager : InstancePoolManager<Jail>
    {
        protected override void BeforeDeactivate(Jail obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Jail obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Javelin pool; same release steps as Jail, with a per-frame update over the whole active
    /// list.
    /// </summary>
    public class JavelinPoolManager : InstancePoolManager<Javelin>
    {
        protected override void BeforeDeactivate(Javelin obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Javelin obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Has neither an Update nor a BeforeActivate override, so this pool never calls DoUpdate, and
    /// activation runs only the inherited hook, with no Reset call from here.
    /// </summary>
    public class KillPlayerCapsuleTriggerPoolManager : InstancePoolManager<KillPlayerCapsuleTrigger>
    {
        protected override void BeforeDeactivate(KillPlayerCapsuleTrigger obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
    }
    /// <summary>
    /// MiniArrow pool; its Update calls every active arrow each frame but marks most calls as
    /// skipped.
    /// </summary>
    public class MiniArrowPoolManager : InstancePoolManager<MiniArrow>
    {
        protected override void BeforeDeactivate(MiniArrow obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        /// <summary>
        /// Removals are still flushed before the loop, so the index pattern below applies to the
        /// list as it stands after the flush.
        /// </summary>
        public void Update()
        {
            RemoveInstancesToRemove();
            // Each arrow gets one call with skip false every skipTimes frames; the other three
            // frames call it with skip true.
            int skipTimes = 4;
            // Rotates which indices run with skip false: frameCount 10 gives offset 2, so indices
            // 2, 6 and 10 run unskipped; at frame 11 the offset is 3, so indices 1, 5 and 9 run
            // unskipped.
            int skipOffset = Time.frameCount % skipTimes;
            // Only an initial value; the loop overwrites it for every index before use.
            bool skip = true;
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                // Index 2 at offset 2 gives (2 + 2) % 4 = 0, so skip is false; index 3 gives 5 % 4
                // = 1, so skip is true.
                skip = (i + skipOffset) % skipTimes != 0;
                // The delta is the current frame's deltaTime times four, not the sum of the four
                // frames actually passed; with deltaTime 0.016 it is 0.064. Skipped calls receive
                // the same value, and how skip is honoured is decided inside MiniArrow.
                m_instancesActive[i].DoUpdate(skip, Time.deltaTime * skipTimes);
            }
        }
        protected override void BeforeActivate(MiniArrow obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// MinigunSquared pool with the park-then-reparent release and an unskipped per-frame update.
    /// </summary>
    public class MinigunSquaredPoolManager : InstancePoolManager<MinigunSquared>
    {
        protected override void BeforeDeactivate(MinigunSquared obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(MinigunSquared obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Missile pool: released missiles return under this pool at the parked point, and every active
    /// missile is updated each frame.
    /// </summary>
    public class MissilePoolManager : InstancePoolManager<Missile>
    {
        protected override void BeforeDeactivate(Missile obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Missile obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Ninja pool with the same release and update pattern as Missile.
    /// </summary>
    public class NinjaPoolManager : InstancePoolManager<Ninja>
    {
        protected override void BeforeDeactivate(Ninja obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Ninja obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// PiercingArrows pool; unlike MiniArrow, its Update calls only a quarter of the active
    /// instances on each frame.
    /// </summary>
    public class PiercingArrowsPoolManager : InstancePoolManager<PiercingArrows>
    {
        protected override void BeforeDeactivate(PiercingArrows obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        /// <summary>
        /// Flushes removals first, then strides through the active list instead of visiting every
        /// index.
        /// </summary>
        public void Update()
        {
            RemoveInstancesToRemove();
            // A stride of four means each instance is called on one frame in four, provided its
            // index stays the same.
            int skipTimes = 4;
            int skipOffset = Time.frameCount % skipTimes;
            // Starting index is the frame's offset: at frameCount 7 the offset is 3, so indices 3,
            // 7 and 11 are called and every other index is left untouched this frame.
            int i = skipOffset;
            // When the list is shorter than offset + 1, nothing is called that frame; with two
            // arrows and offset 3 the loop body never runs.
            while (i < m_instancesActive.Count)
            {
                // Passes four times this frame's deltaTime so one call stands in for the four
                // frames between an instance's turns.
                m_instancesActive[i].DoUpdate(Time.deltaTime * skipTimes);
                i += skipTimes;
            }
        }
        protected override void BeforeActivate(PiercingArrows obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// PlatformTrap pool with no Update, so active traps are never given DoUpdate by this pool.
    /// </summary>
    public class PlatformTrapPoolManager : InstancePoolManager<PlatformTrap>
    {
        protected override void BeforeDeactivate(PlatformTrap obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        /// <summary>
        /// Only the activation and release hooks are customised; the reparent comes before the park
        /// in BeforeDeactivate.
        /// </summary>
        protected override void BeforeActivate(PlatformTrap obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Pulguer pool, like PlatformTrap: reparent then park on release, Reset on activation, no
    /// per-frame loop.
    /// </summary>
    public class PulguerPoolManager : InstancePoolManager<Pulguer>
    {
        protected override void BeforeDeactivate(Pulguer obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        protected override void BeforeActivate(Pulguer obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Rotor pool; release reparents before parking, and every active rotor gets a full DoUpdate
    /// each frame.
    /// </summary>
    public class RotorPoolManager : InstancePoolManager<Rotor>
    {
        protected override void BeforeDeactivate(Rotor obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Rotor obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// SeekingMine pool that halves the per-frame work by updating alternate indices.
    /// </summary>
    public class SeekingMinePoolManager : InstancePoolManager<SeekingMine>
    {
        protected override void BeforeDeactivate(SeekingMine obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            // Stride of two: each mine is called every other frame while its index stays fixed.
            int skipTimes = 2;
            // Even frames start at index 0 (0, 2, 4...), odd frames at index 1 (1, 3, 5...); with
            // a single mine, it is called only on even frames.
            int skipOffset = Time.frameCount % skipTimes;
            int i = skipOffset;
            while (i < m_instancesActive.Count)
            {
                // Doubles deltaTime so one call covers two frames; with deltaTime 0.02 the mine
                // receives 0.04.
                m_instancesActive[i].DoUpdate(Time.deltaTime * skipTimes);
                i += skipTimes;
            }
        }
        protected override void BeforeActivate(SeekingMine obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// SegmentMine pool, unlike SeekingMine, updates every active mine on every frame.
    /// </summary>
    public class SegmentMinePoolManager : InstancePoolManager<SegmentMine>
    {
        protected override void BeforeDeactivate(SegmentMine obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(SegmentMine obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Shooter pool; release reparents first and parks second, with a full per-frame update.
    /// </summary>
    public class ShooterPoolManager : InstancePoolManager<Shooter>
    {
        protected override void BeforeDeactivate(Shooter obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Shooter obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// ShotgunMine pool without reparenting; the mine keeps its parent when parked.
    /// </summary>
    public class ShotgunMinePoolManager : InstancePoolManager<ShotgunMine>
    {
        protected override void BeforeDeactivate(ShotgunMine obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(ShotgunMine obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Snake pool without an Update, so snakes are not advanced by this pool; release reparents,
    /// then parks.
    /// </summary>
    public class SnakePoolManager : InstancePoolManager<Snake>
    {
        protected override void BeforeDeactivate(Snake obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        protected override void BeforeActivate(Snake obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// StandStillTarget pool: park-only release and a full DoUpdate pass each frame.
    /// </summary>
    public class StandStillTargetPoolManager : InstancePoolManager<StandStillTarget>
    {
        protected override void BeforeDeactivate(StandStillTarget obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(StandStillTarget obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Stomper pool with the same park-only release as StandStillTarget.
    /// </summary>
    public class StomperPoolManager : InstancePoolManager<Stomper>
    {
        protected override void BeforeDeactivate(Stomper obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Stomper obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Stretcher pool that parks and then reparents under this pool's transform.
    /// </summary>
    public class StretcherPoolManager : InstancePoolManager<Stretcher>
    {
        protected override void BeforeDeactivate(Stretcher obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Stretcher obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// SuddenBombBoss pool; unlike most boss pools here, it also reparents released instances.
    /// </summary>
    public class SuddenBombBossPoolManager : InstancePoolManager<SuddenBombBoss>
    {
        protected override void BeforeDeactivate(SuddenBombBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(SuddenBombBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// SuddenBomb pool with park-then-reparent release and an unskipped update loop.
    /// </summary>
    public class SuddenBombPoolManager : InstancePoolManager<SuddenBomb>
    {
        protected override void BeforeDeactivate(SuddenBomb obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(SuddenBomb obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// SuperBomb pool, matching SuddenBomb in both hooks and the Update loop.
    /// </summary>
    public class SuperBombPoolManager : InstancePoolManager<SuperBomb>
    {
        protected override void BeforeDeactivate(SuperBomb obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(SuperBomb obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// SwapperBoss pool parks before reparenting, while the Swapper pool below does the reverse;
    /// both end at the same world point under this pool.
    /// </summary>
    public class SwapperBossPoolManager : InstancePoolManager<SwapperBoss>
    {
        protected override void BeforeDeactivate(SwapperBoss obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(SwapperBoss obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// Swapper pool: reparent, then park, then a DoUpdate for each active instance per frame.
    /// </summary>
    public class SwapperPoolManager : InstancePoolManager<Swapper>
    {
        protected override void BeforeDeactivate(Swapper obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.parent = transform;
            obj.transform.position = new Vector3(1000, 1000, 0);
        }
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(Swapper obj)
        {
            obj.Reset();
        }
    }
    /// <summary>
    /// TargetSurround pool with the park-then-reparent release.
    /// </summary>
    public class TargetSurroundPoolManager : InstancePoolManager<TargetSurround>
    {
        protected override void BeforeDeactivate(TargetSurround obj)
        {
            base.BeforeDeactivate(obj);
            obj.transform.position = new Vector3(1000, 1000, 0);
            obj.transform.parent = transform;
        }
        /// <summary>
        /// Full update: every instance still active after the flush receives one DoUpdate call, in
        /// list order.
        /// </summary>
        public void Update()
        {
            RemoveInstancesToRemove();
            for (int i = 0; i < m_instancesActive.Count; ++i)
            {
                m_instancesActive[i].DoUpdate();
            }
        }
        protected override void BeforeActivate(TargetSurround obj)
        {
            // Reset is the only activation work; the inherited BeforeActivate is not called.
            obj.Reset();
        }
    }
}
