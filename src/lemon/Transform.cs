/*
 * Defines actions that animate or set properties of Unity objects: transform scale, rotation and
 * position, light color and intensity, shader globals, material texture scale and offset,
 * rigidbody state, and audio source and filter settings. The interpolation classes derive from
 * typed base interpolations and override Step to call the base Step and then write the resulting
 * val onto their target, so the target follows the eased value on every tick. OnStart usually
 * re-reads the target's current value into m_start when useCurrentValueAsStart is set, and
 * OnFinish writes a final value so the target lands on its end state. GenerateInverse builds a new
 * action that runs from m_end back to m_start with the opposite ease and the same duration, and
 * copies shared settings through CopyAttributes. The one-shot actions return ActionStatus.Stopped
 * from their first Step, while SoundStopAction and AttractToPosition keep returning Started until
 * their condition is met.
 */
using UnityEngine;
using System;

namespace lemon
{
    /// <summary>
    /// Scale interpolation action
    /// </summary>
    [Serializable]
    public class ScaleInterpolation : Vector3Interpolation
    {
        /// <summary>
        /// The target of the interpolation
        /// </summary>
        public Transform target;
        /// <summary>
        /// When true, OnStart replaces m_start with the target's localScale at the moment the
        /// action starts instead of the value sampled at construction; none of this class's
        /// constructors set it, so it stays false unless assigned.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleInterpolation(Transform target, float end, float time, Ease style) : base(target.localScale, Vector3.one * end, time, style)
        {
            // The start is the target's localScale sampled now and the end is a uniform scale,
            // e.g. end 2 gives (2,2,2); target must be non-null because its localScale is read in
            // the base call.
            this.target = target;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='start'>
        /// Starting scale.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleInterpolation(Transform target, float start, float end, float time, Ease style) : base(Vector3.one * start, Vector3.one * end, time, style)
        {
            // Both endpoints are uniform, e.g. start 0.5 and end 1 scale from (0.5,0.5,0.5) to
            // (1,1,1); target is not read here, only stored.
            this.target = target;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleInterpolation(Transform target, Vector3 end, float time, Ease style) : base(target.localScale, end, time, style)
        {
            // The start is the localScale sampled at construction and stays that way unless
            // useCurrentValueAsStart re-samples it in OnStart.
            this.target = target;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='start'>
        /// Starting scale.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleInterpolation(Transform target, Vector3 start, Vector3 end, float time, Ease style) : base(start, end, time, style)
        {
            // Both endpoints are explicit, and the transform is not touched until Step or OnFinish
            // writes val.
            this.target = target;
        }

        /// <summary>
        /// Reuses this instance for a new target; the start is the new target's localScale at call
        /// time, so target must be non-null before base.Set runs.
        /// </summary>
        public void Set(Transform target, Vector3 end, float time, Ease style)
        {
            this.target = target;
            base.Set(target.localScale, end, time, style);
        }

        /// <summary>
        /// Only the start value is refreshed here; the transform is not written, so the scale
        /// changes only when Step writes val.
        /// </summary>
        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                m_start = target.localScale;
            }
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            // Runs after base.OnFinish, so the value the base leaves in val at finish is the one
            // the transform keeps.
            target.localScale = val;
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Writes the whole interpolated Vector3 to localScale on every tick; the status from
            // the base is returned unchanged so the caller still sees when the interpolation ends.
            target.localScale = val;
            return status;
        }

        public override Action GenerateInverse()
        {
            // The inverse uses the opposite ease so that playing it after this action mirrors the
            // curve rather than repeating it.
            Ease ease = Easings.GetOpposite(m_ease);

            // Swaps the endpoints and reuses GetTime(), so the inverse lasts as long as this
            // action and goes from m_end back to m_start.
            ScaleInterpolation action = new ScaleInterpolation(target, m_end, m_start, GetTime(), ease);
            // Carried over so that, when set, the inverse also starts from wherever the scale is
            // when it begins rather than from m_end.
            action.useCurrentValueAsStart = useCurrentValueAsStart;
            action.CopyAttributes(this);

            return action;
        }
    }

    /// <summary>
    /// Scale interpolation action
    /// </summary>
    [Serializable]
    public class ScaleXInterpolation : FloatInterpolation
    {
        /// <summary>
        /// Only the x component of this transform's localScale is driven; y and z are read back and
        /// kept on every write.
        /// </summary>
        private Transform m_target;

        /// <summary>
        /// Set to true by the end-only constructor and to false by the start/end constructor.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleXInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleXInterpolation(Transform target, float end, float time, Ease style) : base(target.localScale.x, end, time, style)
        {
            // The x scale sampled here is the start, and the flag below makes OnStart re-read it,
            // so changes to x between construction and start are picked up.
            m_target = target;
            useCurrentValueAsStart = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleXInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='start'>
        /// Starting scale.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleXInterpolation(Transform target, float start, float end, float time, Ease style) : base(start, end, time, style)
        {
            m_target = target;
            // With an explicit start the flag is cleared, so OnStart snaps x to the given start
            // instead of reading it.
            useCurrentValueAsStart = false;
        }

        /// <summary>
        /// Replaces the target and forwards end, time and style to the Set overload that takes no
        /// target.
        /// </summary>
        public void Set(Transform target, float end, float time, Ease style) {
            m_target = target;
            Set(end, time, style);
        }

        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // Only the x component is read when the start is taken from the current scale.
                m_start = m_target.localScale.x;
            }
            
            // Unlike ScaleInterpolation, OnStart writes the start at once; localScale returns a
            // copy, so a new Vector3 is built with the current y and z.
            m_target.localScale = new Vector3( m_start, m_target.localScale.y, m_target.localScale.z );
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            // Writes m_end rather than val, so x lands exactly on the end value; e.g. end 3 with
            // scale (1,2,2) leaves (3,2,2).
            m_target.localScale = new Vector3( m_end, m_target.localScale.y, m_target.localScale.z );
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Rebuilds the vector each tick with the current y and z, so other code may change
            // those axes while x is animated.
            m_target.localScale = new Vector3( val, m_target.localScale.y, m_target.localScale.z );
            return status;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);

            // Swaps the endpoints with the opposite ease and the same duration; this constructor
            // clears useCurrentValueAsStart, so the next line restores it from this action.
            ScaleXInterpolation action = new ScaleXInterpolation(m_target, m_end, m_start, GetTime(), ease);
            action.useCurrentValueAsStart = useCurrentValueAsStart;
            action.CopyAttributes(this);

            return action;
        }
    }

    /// <summary>
    /// Scale interpolation action
    /// </summary>
    [Serializable]
    public class ScaleYInterpolation : FloatInterpolation
    {
        /// <summary>
        /// Only the y component of this transform's localScale is driven; x and z are preserved on
        /// every write.
        /// </summary>
        private Transform m_target;

        /// <summary>
        /// Set to true by the end-only constructor and to false by the start/end constructor.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleYInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleYInterpolation(Transform target, float end, float time, Ease style) : base(target.localScale.y, end, time, style)
        {
            // Samples y as the start and sets the flag so OnStart reads y again when the action
            // begins.
            m_target = target;
            useCurrentValueAsStart = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.ScaleYInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the transform.
        /// </param>
        /// <param name='start'>
        /// Starting scale.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public ScaleYInterpolation(Transform target, float start, float end, float time, Ease style) : base(start, end, time, style)
        {
            m_target = target;
            // An explicit start clears the flag, so OnStart snaps y to that start.
            useCurrentValueAsStart = false;
        }

        /// <summary>
        /// Replaces the target and forwards end, time and style to the Set overload that takes no
        /// target.
        /// </summary>
        public void Set(Transform target, float end, float time, Ease style) {
            m_target = target;
            Set(end, time, style);
        }

        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                m_start = m_target.localScale.y;
            }
            
            // Writes the start immediately, keeping the current x and z; e.g. scale (2,5,2) with
            // m_start 1 becomes (2,1,2).
            m_target.localScale = new Vector3( m_target.localScale.x, m_start, m_target.localScale.z );
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            // Lands y exactly on m_end instead of on the last val.
            m_target.localScale = new Vector3( m_target.localScale.x, m_end, m_target.localScale.z );
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Only y changes per tick; x and z are read back from the transform.
            m_target.localScale = new Vector3( m_target.localScale.x, val, m_target.localScale.z );
            return status;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);

            // Reversed endpoints with the opposite ease; the flag is copied afterwards because
            // this constructor clears it.
            ScaleYInterpolation action = new ScaleYInterpolation(m_target, m_end, m_start, GetTime(), ease);
            action.useCurrentValueAsStart = useCurrentValueAsStart;
            action.CopyAttributes(this);

            return action;
        }
    }

    /// <summary>
    /// Rotation interpolation action
    /// </summary>

    [Serializable]
    public class RotationInterpolationEuler : Vector3Interpolation
    {
        /// <summary>
        /// Transform whose rotation is driven through Euler angles in degrees.
        /// </summary>
        private Transform m_target;
        /// <summary>
        /// Defaults to false and no constructor sets it; when true, OnStart reads the start from
        /// the transform instead of snapping the transform to m_start.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Chooses whether OnStart and OnFinish use localRotation (true) or world rotation (false).
        /// </summary>
        public bool isLocal = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.RotationInterpolationEuler"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the rotation.
        /// </param>
        /// <param name='end'>
        /// Ending rotation.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public RotationInterpolationEuler(Transform target, Vector3 end, float time, Ease style) : base(target.rotation.eulerAngles, end, time, style)
        {
            // The start is the world rotation's Euler angles sampled now, in degrees.
            m_target = target;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.RotationInterpolationEuler"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the rotation.
        /// </param>
        /// <param name='start'>
        /// Starting rotation.
        /// </param>
        /// /// <param name='end'>
        /// Ending rotation.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public RotationInterpolationEuler(Transform target, Vector3 start, Vector3 end, float time, Ease style) : base(start, end, time, style)
        {
            m_target = target;
        }

        /// <summary>
        /// Replaces the target and restarts from its current world Euler angles; target must be
        /// non-null.
        /// </summary>
        public void Set(Transform target, Vector3 end, float time, Ease style)
        {
            m_target = target;
            base.Set(target.rotation.eulerAngles, end, time, style);
        }

        protected override void OnStart() {
            // Either the start follows the transform, or the transform is snapped to m_start so
            // the first Step begins from a known orientation.
            if (useCurrentValueAsStart) {
                if(isLocal) {
                    m_start = m_target.localRotation.eulerAngles;
                } else {
                    m_start = m_target.rotation.eulerAngles;
                }
            } else {
                if(isLocal) {
                    // Quaternion.Euler converts the stored degree angles back into a rotation
                    // before assigning it.
                    m_target.localRotation = Quaternion.Euler(m_start);
                } else {
                    m_target.rotation = Quaternion.Euler(m_start);
                };
            }
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            if( isLocal ) {
                // Assigns the exact end orientation so the result does not depend on the
                // incremental steps taken.
                m_target.localRotation = Quaternion.Euler(m_end);
            } else {
                m_target.rotation = Quaternion.Euler(m_end);
            }
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // The difference between the interpolated Euler angles and the current local Euler
            // angles is the rotation still needed this tick; e.g. val (0,45,0) and current
            // (0,30,0) gives (0,15,0).
            Vector3 eulerVector = val - m_target.localRotation.eulerAngles;
            // Transform.Rotate with only a Vector3 rotates in the transform's own space, so the
            // change is applied on top of the current orientation.
            m_target.Rotate(eulerVector);
            return status;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);
            
            // Reversed endpoints with the opposite ease and the same duration.
            RotationInterpolationEuler action = new RotationInterpolationEuler(m_target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);
            // isLocal is copied explicitly after CopyAttributes.
            action.isLocal = this.isLocal;
            
            return action;
        }
    }

    /// <summary>
    /// Rotation interpolation action
    /// </summary>
    
    [Serializable]
    public class RotationInterpolation : QuaternionInterpolation
    {
        /// <summary>
        /// Protected so subclasses such as RotationInterpolationHingeVector can read the target
        /// when computing their own start and end.
        /// </summary>
        protected Transform m_target;
        /// <summary>
        /// Defaults to false; when true, OnStart captures the transform's rotation as the start,
        /// otherwise it snaps the transform to m_start.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Selects localRotation (true) or world rotation (false) for reading and writing in
        /// OnStart, Step and OnFinish.
        /// </summary>
        public bool isLocal = true;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.RotationInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the rotation.
        /// </param>
        /// <param name='end'>
        /// Ending rotation.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public RotationInterpolation( Transform target, Vector3 end, float time, Ease style ) : base( target.localRotation, Quaternion.Euler(end), time, style )
        {
            // The start is the target's localRotation sampled now; the end is given as Euler
            // degrees and converted once here.
            m_target = target;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.RotationInterpolation"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the rotation.
        /// </param>
        /// <param name='start'>
        /// Starting rotation.
        /// </param>
        /// /// <param name='end'>
        /// Ending rotation.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public RotationInterpolation(Transform target, Vector3 start, Vector3 end, float time, Ease style) : base( Quaternion.Euler(start), Quaternion.Euler(end), time, style )
        {
            // Both endpoints are Euler degrees converted to quaternions, so the interpolation runs
            // between rotations rather than between angle triples.
            m_target = target;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.RotationInterpolation"/> class.
        /// It traslates the target to the starting rotation along the interpolation.
        /// </summary>
        /// <param name='target'>
        /// Target of the rotation.
        /// </param>
        /// <param name='start'>
        /// Starting rotation.
        /// </param>
        /// /// <param name='end'>
        /// Ending rotation.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        public RotationInterpolation( Transform target, Quaternion start, Quaternion end, float time, Ease style ) : base( start, end, time, style )
        {
            // Both endpoints are already quaternions and are passed through unchanged.
            m_target = target;
        }

        public RotationInterpolation( Transform target, Quaternion end, float time, Ease style ) : base( target.localRotation, end, time, style )
        {
            // The start is the target's current localRotation; only the end is given.
            m_target = target;
        }

        public void Set( Transform target, Vector3 end, float time, Ease style )
        {
            if( target == null ) {
                // Debug.Break pauses the editor when no target is given; it does not return, so
                // the next lines still run.
                Debug.Break();
            }
            m_target = target;
            // The start is the new target's localRotation at call time and the end is converted
            // from Euler degrees.
            base.Set( target.localRotation, Quaternion.Euler(end), time, style );
        }

        public void Set( Vector3 end, float time, Ease style )
        {
            if( m_target == null ) {
                Debug.Break();
            }
            // Keeps the current target and restarts from its present localRotation.
            base.Set( m_target.localRotation, Quaternion.Euler(end), time, style );
        }

        public void Set( Vector3 start, Vector3 end, float time, Ease style )
        {
            // Leaves the target unchanged and sets both endpoints from Euler degrees.
            base.Set( Quaternion.Euler(start), Quaternion.Euler(end), time, style );
        }

        protected override void OnStart() {
            // Either adopt the transform's current rotation as the start, or force the transform
            // to m_start before the first Step.
            if (useCurrentValueAsStart) {
                if( isLocal ) {
                    m_start = m_target.localRotation;
                } else {
                    m_start = m_target.rotation;
                }
            } else {
                if( isLocal ) {
                    m_target.localRotation = m_start;
                } else {
                    m_target.rotation = m_start;
                }
            }
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            if( isLocal ) {
                // Writes val after base.OnFinish, in the space chosen by isLocal.
                m_target.localRotation = val;
            } else {
                m_target.rotation = val;
            }
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();

            if( isLocal ) {
                // The interpolated quaternion is assigned directly each tick, so any other
                // rotation applied to the target in between is overwritten.
                m_target.localRotation = val;
            } else {
                m_target.rotation = val;
            }
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);
            
            // Uses the quaternion constructor with swapped endpoints, so no Euler conversion
            // happens when inverting.
            RotationInterpolation action = new RotationInterpolation(m_target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);
            // isLocal is copied after CopyAttributes.
            action.isLocal = this.isLocal;
            
            return action;
        }
    }

    /// <summary>
    /// Turns the target to face forwardsVector with its up vector mirrored by rotationDirection,
    /// computing both endpoints in world space when the action starts.
    /// </summary>
    public class RotationInterpolationHingeVector : RotationInterpolation
    {
        /// <summary>
        /// Plane normal used to mirror the up vector and to choose which side the start facing is
        /// nudged toward.
        /// </summary>
        private Vector3 m_rotationDirection;
        
        /// <summary>
        /// End facing direction in world space; the constructor sets it to the opposite of the
        /// target's forward at that time, and it can be reassigned before the action starts.
        /// </summary>
        public Vector3 forwardsVector;
        /// <summary>
        /// The identity end passed to the base is never used as such, because OnStart replaces both
        /// m_start and m_end.
        /// </summary>
        public RotationInterpolationHingeVector( Transform target, Vector3 rotationDirection, float time, Ease style ) : base( target, Quaternion.identity, time, style )
        {
            // World space is required because OnStart builds both endpoints with world-space
            // LookRotation.
            isLocal = false;
            m_target = target;
            forwardsVector = -m_target.forward;
            m_rotationDirection = rotationDirection;
        }

        protected override void OnStart() {
            // The positive dot product with world forward decides which sign of rotationDirection
            // the start is nudged toward.
            if (Vector3.Dot(m_target.forward, Vector3.forward ) > 0 ) {
                // Lerp with 0.001 moves the current forward a tiny step toward -rotationDirection,
                // so the start differs slightly from the exact current facing while the up vector
                // is kept.
                m_start = Quaternion.LookRotation( Vector3.Lerp( m_target.forward, -m_rotationDirection, 0.001f), m_target.up );
            } else { //dirty, dirty trick to suport rotating in both directions.
                // The opposite case nudges toward +rotationDirection instead, so the turn can go
                // either way depending on where the target faces.
                m_start = Quaternion.LookRotation( Vector3.Lerp( m_target.forward, m_rotationDirection, 0.001f), m_target.up );
            }

            // Vector3.Reflect mirrors up across the plane whose normal is rotationDirection; e.g.
            // up (0,1,0) with rotationDirection (0,1,0) gives (0,-1,0).
            Vector3 up = Vector3.Reflect( m_target.up, m_rotationDirection);
            // The end faces forwardsVector with the mirrored up vector.
            m_end = Quaternion.LookRotation( forwardsVector, up );
        }
    }

    /// <summary>
    /// Moves like PositionInterpolation but also adds the drift the Rigidbody's velocity would have
    /// caused, weighted by an ease of the remaining time.
    /// </summary>
    [Serializable]
    public class PositionInterpolationInnertia : PositionInterpolation
    {
        /// <summary>
        /// Running sum of velocity times delta time since the action started.
        /// </summary>
        private Vector3 m_offset;
        /// <summary>
        /// Rigidbody found on the target in Set; Step reads its velocity every tick.
        /// </summary>
        private Rigidbody m_rigidBody;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.PositionInterpolationInnertia"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the position.
        /// </param>
        /// <param name='start'>
        /// Starting position.
        /// </param>
        /// <param name='end'>
        /// Ending position.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public PositionInterpolationInnertia(Transform target, Vector3 start, Vector3 end, float time, Ease style) : base(target, start, end, time, style)
        {
            // Fetches the Rigidbody for target through the overridden Set.
            Set(target);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.PositionInterpolationInnertia"/> class.
        /// It uses the current start position of the transform as starting point.
        /// </summary>
        /// <param name='target'>
        /// Target of the position.
        /// </param>
        /// <param name='end'>
        /// Ending position.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public PositionInterpolationInnertia(Transform target, Vector3 end, float time, Ease style) : base(target, end, time, style)
        {
            // Fetches the Rigidbody for target through the overridden Set.
            Set(target);
        }

        public override void Set( Transform target )
        {
            // GetComponent finds the Rigidbody on the same GameObject; the target needs one for
            // Step to read velocity.
            m_rigidBody = target.GetComponent<Rigidbody>();
            base.Set (target);
        }

        protected override void OnStart() {
            // Clears the drift so a restarted action does not reuse motion from a previous run.
            m_offset = Vector3.zero;
            base.OnStart();
        }
        
        protected override ActionStatus Step() {
            // Accumulates drift; e.g. velocity (0,-2,0) over a 0.1 second tick adds (0,-0.2,0).
            m_offset += m_rigidBody.velocity * m_deltaTime;

            // GetActiveTime() scaled by m_inverseTime; one minus this value is what gets eased
            // below.
            float componentTime = GetActiveTime() * m_inverseTime;
            // The ease is evaluated at 1 - componentTime; e.g. componentTime 0.25 evaluates it at
            // 0.75.
            float offsetFactor = Easings.InterpolateEase( m_ease, 1.0f - componentTime );
            
            // The base step runs after the factor is computed, and the position written below
            // replaces whatever the base leaves.
            ActionStatus sts = base.Step();
            if( useLocalValues ) {
                // The final position is the interpolated value plus the scaled drift.
                target.localPosition = val + m_offset*offsetFactor;
            } else {
                target.position = val + m_offset*offsetFactor;
            }

            return sts;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);
            
            // Reversed endpoints with the opposite ease and the same duration; this constructor
            // gets the Rigidbody again.
            PositionInterpolationInnertia action = new PositionInterpolationInnertia(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);

            // useLocalValues is copied explicitly after CopyAttributes.
            action.useLocalValues = this.useLocalValues;

            return action;
        }
    }

    /// <summary>
    /// Color interpolation.
    /// </summary>
    public class LightColorInterpolation : ColorInterpolation 
    {
        /// <summary>
        /// Light whose color is driven.
        /// </summary>
        private Light target;
        /// <summary>
        /// Set only by the end-only constructor; when true, OnStart takes the light's color at that
        /// moment as the start.
        /// </summary>
        public bool useCurrentValueAsStart;

        public LightColorInterpolation(Light target, Color end, float time, Ease style) : base(target.color, end, time, style) 
        {
            // The color sampled in the base call is replaced in OnStart because the flag is set
            // here.
            useCurrentValueAsStart = true;
            this.target = target;
        }

        public LightColorInterpolation(Light target, Color start, Color end, float time, Ease style) : base(start, end, time, style) 
        {
            this.target = target;
        }

        /// <summary>
        /// base.OnStart runs before the start is replaced here, unlike the intensity and audio
        /// classes, which capture first.
        /// </summary>
        protected override void OnStart() {
            base.OnStart();
            if (useCurrentValueAsStart) {
                m_start = target.color;
            }
        }
        
        protected override void OnFinish() {
            base.OnFinish();
            // Writes val once more after the base finishes so the light keeps the final
            // interpolated color.
            target.color = val;
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Pushes the interpolated color to the light each tick.
            target.color = val;
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite( m_ease );

            // Uses the end-only constructor with m_start as the end, so the inverse begins from
            // the light's color when it starts and returns to this action's start color.
            Action action = new LightColorInterpolation(target, m_start, GetTime(), ease);
            action.CopyAttributes(this);

            return action;
        }
    }

    /// <summary>
    /// One-shot action that sets a light's intensity and finishes on its first Step.
    /// </summary>
    public class SetLightIntensityAction : Action 
    {
        public Light target;
        public float intensity;

        public SetLightIntensityAction(Light target, float intensity)
        {
            this.target = target;
            this.intensity = intensity;
        }

        protected override ActionStatus Step()
        {
            target.intensity = intensity;
            // Stopped on the first call, so this action lasts a single tick.
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// Light intensity interpolation.
    /// </summary>
    public class LightIntensityInterpolation : FloatInterpolation
    {
        public Light target;

        public bool useCurrentValueAsStart;

        /// <summary>
        /// The 0 start is replaced in OnStart by the light's intensity because
        /// useCurrentValueAsStart is set here.
        /// </summary>
        public LightIntensityInterpolation(Light target, float end, float time, Ease style) : base(0f, end, time, style) 
        {
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        public LightIntensityInterpolation(Light target, float start, float end, float time, Ease style) : base(start, end, time, style) 
        {
            // Explicit start; OnStart leaves m_start alone.
            useCurrentValueAsStart = false;
            this.target = target;
        }

        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // Captured before base.OnStart so the base sees the refreshed start.
                m_start = target.intensity;
            }
            base.OnStart();
        }
        
        protected override void OnFinish() {
            base.OnFinish();

            // Writes the end value so the light lands exactly on it.
            target.intensity = end;
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Copies the interpolated intensity to the light each tick.
            target.intensity = val;
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite( m_ease );

            // Uses the start/end constructor, so the inverse has fixed endpoints swapped from this
            // action's.
            Action action = new LightIntensityInterpolation(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);
            return action;
        }
    }

    /// <summary>
    /// One-shot action that recomputes a mesh's bounding volume from its vertices.
    /// </summary>
    public class RecalculateMeshBoundsAction : Action 
    {
        public Mesh target;

        public RecalculateMeshBoundsAction( Mesh target )
        {
            this.target = target;
        }

        protected override ActionStatus Step()
        {
            // Mesh.RecalculateBounds runs once and the action stops on this tick.
            target.RecalculateBounds();
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// Interpolates a global shader float identified by an integer property ID, such as one
    /// returned by Shader.PropertyToID.
    /// </summary>
    public class ShaderGlobalFloatInterpolation : FloatInterpolation 
    {
        public int propertyId;
        
        public ShaderGlobalFloatInterpolation(int propertyId, float start, float end, float time, Ease style) : base(start, end, time, style) 
        {
            this.propertyId = propertyId;
        }

        protected override void OnFinish() {
            base.OnFinish();
            // Sets the exact end value so every shader reading the global sees the final value.
            Shader.SetGlobalFloat( propertyId, end);
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Updates the global each tick, which affects all materials that read this property.
            Shader.SetGlobalFloat( propertyId, val );
            return status;
        }
    }
    
    /// <summary>
    /// Interpolates a global shader color identified by an integer property ID.
    /// </summary>
    public class ShaderGlobalColorInterpolation : ColorInterpolation 
    {
        public int propertyId;
        
        public ShaderGlobalColorInterpolation(int propertyId, Color start, Color end, float time, Ease style) : base(start, end, time, style) 
        {
            this.propertyId = propertyId;
        }
        
        protected override void OnFinish() {
            base.OnFinish();
            // Sets the exact end color on finish.
            Shader.SetGlobalColor( propertyId, end );
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Updates the global color each tick.
            Shader.SetGlobalColor( propertyId, val);
            return status;
        }
    }

    /// <summary>
    /// Texture scale interpolation action.
    /// </summary>
    public class InterpolateMaterialTextureScale : Vector2Interpolation
    {
        /// <summary>
        /// Interpolation target.
        /// </summary>
        public Material target;
        /// <summary>
        /// Set only by the end-only constructor; when true, OnStart reads mainTextureScale as the
        /// start.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.InterpolateMaterialTextureScale"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target material in which the interpolation takes place.
        /// </param>
        /// <param name='start'>
        /// Starting scale.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public InterpolateMaterialTextureScale(Material target, Vector2 start, Vector2 end, float time, Ease style) : base(start, end, time, style)
        {
            // Explicit start and end; the material is not touched until Step.
            this.target = target;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.InterpolateMaterialTextureScale"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target material in which the interpolation takes place.
        /// </param>
        /// <param name='end'>
        /// Ending scale.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public InterpolateMaterialTextureScale(Material target, Vector3 end, float time, Ease style) : base(Vector2.zero, end, time, style)
        {
            // The end parameter is a Vector3 and is converted to Vector2 for the base, dropping z;
            // the zero start is replaced in OnStart.
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // mainTextureScale is the tiling of the material's main texture.
                m_start = target.mainTextureScale;
            }
        }
        
        protected override void OnFinish()
        {
            base.OnFinish();
            // Writes val after base.OnFinish so the material keeps the final interpolated tiling.
            target.mainTextureScale = val;
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Updates the main texture tiling each tick.
            target.mainTextureScale = val;
            return status;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);

            // Reversed endpoints with the opposite ease; this constructor leaves
            // useCurrentValueAsStart false, so the inverse starts from m_end.
            InterpolateMaterialTextureScale action = new InterpolateMaterialTextureScale(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);

            return action;
        }
    }
    
    /// <summary>
    /// Texture offset interpolation action.
    /// </summary>
    public class InterpolateMaterialTextureOffset : Vector2Interpolation
    {
        /// <summary>
        /// Interpolation target.
        /// </summary>
        public Material target;
        /// <summary>
        /// Set only by the end-only constructor; when true, OnStart reads mainTextureOffset as the
        /// start.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.InterpolateMaterialTextureOffset"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target material in which the interpolation takes place.
        /// </param>
        /// <param name='start'>
        /// Starting position.
        /// </param>
        /// <param name='end'>
        /// Ending position.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public InterpolateMaterialTextureOffset(Material target, Vector2 start, Vector2 end, float time, Ease style) : base(start, end, time, style)
        {
            // Explicit start and end offsets.
            this.target = target;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.InterpolateMaterialTextureOffset"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target material in which the interpolation takes place.
        /// </param>
        /// <param name='end'>
        /// Ending position.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public InterpolateMaterialTextureOffset(Material target, Vector3 end, float time, Ease style) : base(Vector2.zero, end, time, style)
        {
            // The Vector3 end is converted to Vector2 for the base, dropping z; the zero start is
            // replaced in OnStart.
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // Reads the material's current main texture offset as the start.
                m_start = target.mainTextureOffset;
            }
        }
        
        protected override void OnFinish()
        {
            base.OnFinish();
            // Keeps the final interpolated offset after the base finishes.
            target.mainTextureOffset = val;
        }

        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Updates the main texture offset each tick, e.g. to scroll a texture.
            target.mainTextureOffset = val;
            return status;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);

            // Reversed endpoints with the opposite ease, with fixed start and end.
            InterpolateMaterialTextureOffset action = new InterpolateMaterialTextureOffset(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);

            return action;
        }
    }

    /// <summary>
    /// One-shot action that switches a Rigidbody between kinematic and physics-driven.
    /// </summary>
    public class SetKinematicAction : Action
    {
        public Rigidbody target;
        public bool kinematic;

        public SetKinematicAction(Rigidbody target, bool kinematic)
        {
            this.target = target;
            this.kinematic = kinematic;
        }

        protected override ActionStatus Step() {
            // Applied once, then the action stops.
            target.isKinematic = kinematic;
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// One-shot action that sets a Rigidbody's velocity.
    /// </summary>
    public class AddVelocityAction : Action 
    {
        public Rigidbody target;
        public Vector3 velocity;
        
        
        public AddVelocityAction(Rigidbody target, Vector3 velocity) 
        {
            this.target = target;
            this.velocity = velocity;
        }
        
        protected override ActionStatus Step() 
        {
            // The velocity is assigned outright, so any existing velocity is replaced rather than
            // summed.
            target.velocity = velocity;
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// Sound play action.
    /// </summary>
    public class SoundPlayAction : Action
    {
        
        /// <summary>
        /// The target sound source.
        /// </summary>
        public AudioSource source;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.SoundPlayAction"/> class.
        /// </summary>
        /// <param name='source'>
        /// Source of the audio.
        /// </param>
        public SoundPlayAction(AudioSource source) 
        {
            // Only stores the source; nothing plays until Step runs.
            this.source = source;
        }
        
        protected override ActionStatus Step()
        {
            // Starts playback once and finishes on the same tick.
            source.Play();
            return ActionStatus.Stopped;
        }
    }
    
    /// <summary>
    /// Waits until its accumulated time reaches endTime, then stops the audio source.
    /// </summary>
    public class SoundStopAction : Action
    {
        
        public AudioSource source;
        /// <summary>
        /// Time threshold compared with m_acccumTime.
        /// </summary>
        public float endTime;
        
        public SoundStopAction(AudioSource source, float endTime) 
        {
            this.source = source;
            this.endTime = endTime;
        }
        
        protected override ActionStatus Step() 
        {
            // Keeps returning Started until the accumulated time reaches endTime; e.g. endTime 2
            // stops on the first Step at or after 2, and endTime 0 stops on the first Step.
            if (m_acccumTime >= endTime) {
                source.Stop();
                return ActionStatus.Stopped;
            }
            else {
                return ActionStatus.Started;
            }
        }
    }
    
    /// <summary>
    /// One-shot action that mutes or unmutes an audio source.
    /// </summary>
    public class SoundMuteAction : Action
    {
        
        public AudioSource source;
        public bool mute;
        
        public SoundMuteAction(AudioSource source, bool mute) 
        {
            this.source = source;
            this.mute = mute;
        }
        
        protected override ActionStatus Step() 
        {
            // Applied once, then the action stops.
            source.mute = mute;
            return ActionStatus.Stopped;
        }
    }
    
    /// <summary>
    /// Interpolates an AudioSource's volume, skipping the writes when the source is null.
    /// </summary>
    public class VolumeInterpolation : FloatInterpolation
    {
        public AudioSource target;
        
        public bool useCurrentValueAsStart;
        
        /// <summary>
        /// The 0 start is replaced in OnStart by the source's volume when a source is present.
        /// </summary>
        public VolumeInterpolation(AudioSource target, float end, float time, Ease style) : base(0f, end, time, style) 
        {
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        public VolumeInterpolation(AudioSource target, float start, float end, float time, Ease style) : base(start, end, time, style) 
        {
            // Explicit start; OnStart keeps it.
            useCurrentValueAsStart = false;
            this.target = target;
        }
        
        protected override void OnStart() {
            // The null check lets the action run without a source; in that case the start stays as
            // constructed.
            if (target != null && useCurrentValueAsStart) {
                m_start = target.volume;
            }
            // The start is captured before base.OnStart so the base sees the refreshed value.
            base.OnStart();
        }
        
        protected override void OnFinish() {
            base.OnFinish();
            
            if (target != null) {
                // Lands on the end volume only when a source is present.
                target.volume = end;
            }
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            if (target != null) {
                // Volume is written each tick only when a source exists, but the status is
                // returned either way so timing is unaffected.
                target.volume = val;
            }
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite( m_ease );
            
            // Fixed, swapped endpoints with the opposite ease.
            Action action = new VolumeInterpolation(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);

            return action;
        }
    }
    
    /// <summary>
    /// Interpolates the distortionLevel of an AudioDistortionFilter.
    /// </summary>
    public class AudioDistorsionLevelInterpolation : FloatInterpolation
    {
        public AudioDistortionFilter target;
        
        public bool useCurrentValueAsStart;
        
        /// <summary>
        /// The 0 start is replaced in OnStart by the filter's distortion level.
        /// </summary>
        public AudioDistorsionLevelInterpolation(AudioDistortionFilter target, float end, float time, Ease style) : base(0f, end, time, style) 
        {
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        public AudioDistorsionLevelInterpolation(AudioDistortionFilter target, float start, float end, float time, Ease style) : base(start, end, time, style) 
        {
            useCurrentValueAsStart = false;
            this.target = target;
        }
        
        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // Reads the current distortion level before base.OnStart runs.
                m_start = target.distortionLevel;
            }
            base.OnStart();
        }
        
        protected override void OnFinish() {
            base.OnFinish();
            
            // Lands on the end level.
            target.distortionLevel = end;
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Writes the interpolated distortion level each tick.
            target.distortionLevel = val;
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite( m_ease );
            
            // Fixed, swapped endpoints with the opposite ease.
            Action action = new AudioDistorsionLevelInterpolation(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);

            return action;
        }
    }

    /// <summary>
    /// One-shot action that enables or disables the distortion filter component.
    /// </summary>
    public class ActivateAudioDistorsionAction : Action
    {
        public AudioDistortionFilter target;
        public bool activate;
        
        public ActivateAudioDistorsionAction(AudioDistortionFilter target, bool activate ) {
            this.target = target;
            this.activate = activate;
        }
        
        protected override ActionStatus Step() {
            // Toggling the component's enabled flag switches the filter on or off, then the action
            // stops.
            target.enabled = activate;
            return ActionStatus.Stopped;
        }
    }
    
    /// <summary>
    /// Interpolates the cutoff frequency of an AudioLowPassFilter.
    /// </summary>
    public class AudioLowPassFilterCutOffInterpolation : FloatInterpolation
    {
        public AudioLowPassFilter target;
        
        public bool useCurrentValueAsStart;
        
        /// <summary>
        /// The 0 start is replaced in OnStart by the filter's current cutoff.
        /// </summary>
        public AudioLowPassFilterCutOffInterpolation(AudioLowPassFilter target, float end, float time, Ease style) : base(0f, end, time, style) 
        {
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        public AudioLowPassFilterCutOffInterpolation(AudioLowPassFilter target, float start, float end, float time, Ease style) : base(start, end, time, style) 
        {
            useCurrentValueAsStart = false;
            this.target = target;
        }
        
        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // Reads the current cutoff before base.OnStart runs.
                m_start = target.cutoffFrequency;
            }
            base.OnStart();
        }
        
        protected override void OnFinish() {
            base.OnFinish();
            
            // Lands on the end cutoff.
            target.cutoffFrequency = end;
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Writes the interpolated cutoff each tick.
            target.cutoffFrequency = val;
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite( m_ease );
            
            // Fixed, swapped endpoints with the opposite ease.
            Action action = new AudioLowPassFilterCutOffInterpolation(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);
            
            return action;
        }
    }
    
    /// <summary>
    /// One-shot action that enables or disables the low-pass filter component.
    /// </summary>
    public class ActivateLowPassFilterAction : Action
    {
        public AudioLowPassFilter target;
        public bool activate;
        
        public ActivateLowPassFilterAction(AudioLowPassFilter target, bool activate ) {
            this.target = target;
            this.activate = activate;
        }
        
        protected override ActionStatus Step() {
            // Switches the filter on or off, then the action stops.
            target.enabled = activate;
            return ActionStatus.Stopped;
        }
    }
    
    
    
    /// <summary>
    /// Interpolates the cutoff frequency of an AudioHighPassFilter.
    /// </summary>
    public class AudioHighPassFilterCutOffInterpolation : FloatInterpolation
    {
        public AudioHighPassFilter target;
        
        public bool useCurrentValueAsStart;
        
        /// <summary>
        /// The 0 start is replaced in OnStart by the filter's current cutoff.
        /// </summary>
        public AudioHighPassFilterCutOffInterpolation(AudioHighPassFilter target, float end, float time, Ease style) : base(0f, end, time, style) 
        {
            useCurrentValueAsStart = true;
            this.target = target;
        }
        
        public AudioHighPassFilterCutOffInterpolation(AudioHighPassFilter target, float start, float end, float time, Ease style) : base(start, end, time, style) 
        {
            useCurrentValueAsStart = false;
            this.target = target;
        }
        
        protected override void OnStart() {
            if (useCurrentValueAsStart) {
                // Reads the current cutoff before base.OnStart runs.
                m_start = target.cutoffFrequency;
            }
            base.OnStart();
        }
        
        protected override void OnFinish() {
            base.OnFinish();
            
            // Lands on the end cutoff.
            target.cutoffFrequency = end;
        }
        
        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            // Writes the interpolated cutoff each tick.
            target.cutoffFrequency = val;
            return status;
        }
        
        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite( m_ease );

            // Fixed, swapped endpoints with the opposite ease.
            Action action = new AudioHighPassFilterCutOffInterpolation(target, m_end, m_start, GetTime(), ease);
            action.CopyAttributes(this);
            
            return action;
        }
    }
    
    /// <summary>
    /// One-shot action that enables or disables the high-pass filter component.
    /// </summary>
    public class ActivateHighPassFilterAction : Action
    {
        public AudioHighPassFilter target;
        public bool activate;

        public ActivateHighPassFilterAction(AudioHighPassFilter target, bool activate ) {
            this.target = target;
            this.activate = activate;
        }
        
        protected override ActionStatus Step() {
            // Switches the filter on or off, then the action stops.
            target.enabled = activate;
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// Relative position interpolation action.
    /// </summary>
    [Serializable]
    public class PositionInterpolationRelative : Vector3Interpolation
    {
        /// <summary>
        /// Interpolation target.
        /// </summary>
        public Transform target;
        
        /// <summary>
        /// Chooses localPosition (true) or world position (false) as the value that is offset.
        /// </summary>
        public bool useLocalValues;
        /// <summary>
        /// When true, each offset is passed through InverseTransformDirection before it is applied.
        /// </summary>
        public bool useLocalizedAxis;
        
        /// <summary>
        /// The offset applied so far; each Step removes it and adds the new val, so the target's
        /// net displacement equals val while other movement is kept.
        /// </summary>
        private Vector3 m_accumulated;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="lemon.PositionInterpolationRelative"/> class.
        /// </summary>
        /// <param name='target'>
        /// Target of the position.
        /// </param>
        /// <param name='end'>
        /// Ending position.
        /// </param>
        /// <param name='time'>
        /// Interpolation time.
        /// </param>
        /// <param name='style'>
        /// Easing type.
        /// </param>
        public PositionInterpolationRelative(Transform target, Vector3 end, float time, Ease style) : base(Vector3.zero, end, time, style)
        {
            // The interpolation runs from zero to end, so val is a displacement rather than a
            // position.
            useLocalValues = true;
            useLocalizedAxis = false;

            this.target = target;
        }
        
        protected override void OnStart() {
            // Resets the applied offset so the action starts from no displacement.
            m_accumulated = Vector3.zero;
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            
            // Final adjustment: removes what has already been applied and adds the last val, so
            // the total displacement equals val when the action finishes.
            Vector3 added = m_accumulated;
            Vector3 newAdd = val;
            
            if( useLocalizedAxis ) {
                // InverseTransformDirection expresses the world-space vector in the target's local
                // axes, so the offset follows the target's orientation.
                added 		= target.InverseTransformDirection( added );
                newAdd 		= target.InverseTransformDirection( newAdd );
            }
            
            if (useLocalValues) {
                // Subtracting then adding keeps any movement made by others between ticks.
                target.localPosition -= added;
                target.localPosition += newAdd;
            }
            else {
                target.position -= added;
                target.position += newAdd;
            }
        }


        protected override ActionStatus Step() {
            ActionStatus status = base.Step();
            
            // Previous offset; it is subtracted before the new one is added.
            Vector3 added = m_accumulated;
            Vector3 newVal = val;
            
            if( useLocalizedAxis ) {
                added 		= target.InverseTransformDirection( added );
                newVal 		= target.InverseTransformDirection( newVal );
            }

            // Example with end (0,4,0): when val goes from (0,1,0) to (0,3,0), this subtracts
            // (0,1,0) and adds (0,3,0), a net move of (0,2,0).
            if (useLocalValues) {
                target.localPosition -= added;
                target.localPosition += newVal;
            }
            else {
                target.position -= added;
                target.position += newVal;
            }
            
            // Records the new offset for the next Step to remove.
            m_accumulated = val;
            
            return status;
        }

        public override Action GenerateInverse()
        {
            Ease ease = Easings.GetOpposite(m_ease);
            
            // The inverse moves by -m_end from zero, undoing the full displacement with the
            // opposite ease.
            PositionInterpolationRelative action = new PositionInterpolationRelative(target, -m_end, GetTime(), ease);
            action.CopyAttributes(this);
            action.useLocalValues = this.useLocalValues;

            return action;
        }
    }

    /// <summary>
    /// Pulls a Rigidbody toward a point by damping its off-axis velocity and adding speed toward
    /// the point each tick, and stops on overshoot, arrival or timeout.
    /// </summary>
    [Serializable]
    public class AttractToPosition : Action
    {
        public Transform target;
        public bool useLocalValues;
        private Vector3 m_start;
        private Vector3 m_end;
        /// <summary>
        /// Velocity gained toward the point per second; each Step adds strenght times m_deltaTime
        /// along the direction.
        /// </summary>
        public float strenght; //in units/sec
        /// <summary>
        /// Direction toward the point on the previous tick; a later direction pointing the other
        /// way means the target has passed the point.
        /// </summary>
        private Vector3 m_lastImpulseDir;
        /// <summary>
        /// Lower limit on the fraction of velocity kept each Step.
        /// </summary>
        public float minDrag = 0;

        /// <summary>
        /// Squared stopping distance, so 0.0001 stops within 0.01 units of the point.
        /// </summary>
        public float squaredMagnetDistance = 0.0001f;
        /// <summary>
        /// Upper limit on accumTime, after which the action stops even if it has not arrived.
        /// </summary>
        public float maxTime = 2f;

        public AttractToPosition( Transform target, Vector3 end, float strenght  )
        {
            // Only warns when strenght is not positive; construction continues.
            DebugTools.AssertWarning( strenght > 0, "strenght should be major than 0.0f" );

            this.target = target;
            m_end = end;
            this.strenght = strenght;
            useLocalValues = true;
        }

        /// <summary>
        /// Lets callers move the destination; OnStart and Step read it.
        /// </summary>
        public Vector3 end
        {
            get 	{ return m_end; }
            set 	{ m_end = value; }
        }
       
        /// <summary>
        /// Sets the first reference direction so the overshoot test on the first Step has something
        /// to compare against.
        /// </summary>
        protected override void OnStart() {
            Vector3 pos;
            if (useLocalValues) {
                pos = target.localPosition;
            }
            else {
                pos = target.position;
            }

            // Direction from the current position to the point, in the space chosen by
            // useLocalValues.
            Vector3 dir = (m_end - pos);
           
            m_lastImpulseDir = dir.normalized;
        }
        
        protected override void OnFinish()
        {
            base.OnFinish();
            
            if (useLocalValues) {
                target.localPosition = m_end;
            }
            else {
                target.position = m_end;
            }
        }

        protected override ActionStatus Step() {

            Vector3 pos;
            if (useLocalValues) {
                pos = target.transform.localPosition;
            }
            else {
                pos = target.transform.position;
            }

            // Normalized direction; at the exact point it is zero, the dot test is 0, and the
            // distance test below ends the action.
            Vector3 dir = (m_end - pos).normalized;

            // Stops on a direction reversal (overshoot), on arrival within the magnet distance, or
            // on timeout, and zeroes the velocity so the body does not drift past.
            if( Vector3.Dot( dir, m_lastImpulseDir ) < 0 ||
                (pos - m_end).sqrMagnitude < squaredMagnetDistance ||
                accumTime > maxTime
            ) {
                //for some reason it has overshoted or it did converge, stop it
                target.GetComponent<Rigidbody>().velocity = Vector3.zero;
                return ActionStatus.Stopped;
            }

            // The share of the current velocity that points at the target: straight at it keeps
            // all of it, perpendicular or away keeps none, e.g. 60 degrees off gives 0.5.
            float drag = Mathf.Clamp01(Vector3.Dot( target.GetComponent<Rigidbody>().velocity.normalized, dir) );
            // minDrag sets a floor so some velocity is always kept when it is positive.
            drag = Mathf.Max( minDrag, drag );
            // Clamps again because minDrag itself may lie outside 0..1.
            drag = Mathf.Clamp01( drag );

            // Scales the velocity by the kept fraction, removing motion that does not head toward
            // the point.
            target.GetComponent<Rigidbody>().velocity *= drag;
            // Adds speed toward the point; e.g. strenght 10 and a 0.02 second tick add 0.2 units
            // per second along dir.
            target.GetComponent<Rigidbody>().velocity += dir * m_deltaTime  * strenght;
            
            // Stored for the overshoot test on the next Step.
            m_lastImpulseDir = dir;

            return ActionStatus.Started;
        }

        public override Action GenerateInverse()
        {
            // Builds an action with the same target, end point and strength, with shared
            // attributes and useLocalValues copied over.
            AttractToPosition action = new AttractToPosition( target, m_end, strenght );
            action.CopyAttributes(this);
            action.useLocalValues = this.useLocalValues;

            return action;
        }
    }
}
