using UnityEngine;

namespace lemon
{
    /// <summary>
    /// One-shot action that sets the end of a position interpolation to where a transform is when
    /// it runs, plus offset; useLocal reads the local position instead of the world one.
    /// </summary>
    public class SetEndPositionFromTransform : SetActionPropety
    {
        public Transform source;
        public bool useLocal = true;
        public Vector3 offset;

        public SetEndPositionFromTransform(Interpolation<Vector3> interpolation, Transform source) : base(interpolation)
        {
            this.source = source;
        }

        protected override ActionStatus Step()
        {
            Vector3 position = useLocal ? source.localPosition : source.position;
            ((Interpolation<Vector3>)m_action).end = position + offset;
            return ActionStatus.Stopped;
        }
    }
}
