/*
 * Animates a pair of back-to-back renderers that flip to show one face or the other. It tracks
 * which face is in front and builds reusable actions in Awake: one rotation interpolation, one
 * color setter and one renderer toggle, grouped into parallel lists. Each Rotate call flips the
 * front-face flag first and then aims the interpolation at 360 or 180 degrees about the chosen
 * axis. The SetRear methods only configure the shared color and toggle actions for the face about
 * to turn forward. The returned list applies them alongside the rotation when it runs.
 */
using UnityEngine;
using lemon;

public class TwoSidedMeshControl : MonoBehaviour 
{
    /// <summary>
    /// Count is not a direction. Rotate(time, style) draws an int below it, so one of the four
    /// directions is picked at random.
    /// </summary>
    public enum RotateDirection
    {
        HorizontalUp,
        HorizontalDown,
        VerticalRight,
        VerticalLeft,

        Count
    }

    public Renderer renderA;
    public Renderer renderB;
    public float rotationTime = 0.6f;
    public Ease rotationStyle = Ease.OutQuad;

    /// <summary>
    /// True means renderA is the front face; each Rotate inverts it before the animation starts.
    /// </summary>
    protected bool m_activeFaceA;
    /// <summary>
    /// Cleared by Rotate and SwapActiveFace, and set again by the interpolation's OnFinish or by
    /// SetFinished.
    /// </summary>
    protected bool m_lastRotationFinished;
    protected TwoSidedMeshRotationInterpolation m_rotationInterpolation;
    protected SetColor m_setColorAcion;
    protected ActivateRenderer m_activateRender;
    protected ActionParallelList m_rotateAndColorAction;
    protected ActionParallelList m_rotateAndTransparent;

    public static TwoSidedMeshControl GenerateGameObject()
    {
        var gameObj = new GameObject("TwoSidedMeshControl");

        var faceA = GameObject.CreatePrimitive(PrimitiveType.Quad);
        var faceB = GameObject.CreatePrimitive(PrimitiveType.Quad);

        // The quads keep only their renderers, so the faces don't collide with other objects.
        Destroy(faceA.GetComponent<Collider>());
        Destroy(faceB.GetComponent<Collider>());

        faceA.transform.parent = gameObj.transform;
        // Turns face B to look the opposite way before parenting, so the two quads sit back to
        // back at the same spot.
        faceB.transform.Rotate(new Vector3(0, -180, -180));
        faceB.transform.parent = gameObj.transform;

        // AddComponent runs Awake at once while renderA is still null, so InternalAwake is skipped
        // here. The renderers are assigned afterwards.
        var result = gameObj.AddComponent<TwoSidedMeshControl>();
        result.renderA = faceA.GetComponent<Renderer>();
        result.renderB = faceB.GetComponent<Renderer>();

        return result;
    }

    public static TwoSidedMeshControl GenerateGameObject(Renderer sideA, Renderer sideB)
    {
        var gameObj = new GameObject();

        sideA.transform.parent = gameObj.transform;
        // Zeroes the local transform so both given renderers sit at the new parent's origin before
        // B is turned around.
        sideA.transform.ResetLocal();
        sideB.transform.parent = gameObj.transform;
        sideB.transform.ResetLocal();
        sideB.transform.Rotate(new Vector3(0, -180, -180));

        var result = gameObj.AddComponent<TwoSidedMeshControl>();
        result.renderA = sideA;
        result.renderB = sideB;

        return result;
    }

    public void Awake()
    {
        // Stops actions left from an earlier Awake call before they are replaced.
        if (m_rotationInterpolation != null)
            m_rotationInterpolation.Stop();

        m_setColorAcion = new SetColor(renderA, Color.black);
        // The end value and zero time are overwritten by Rotate before each use. Starting from the
        // current local rotation lets each flip continue from where the last one ended.
        m_rotationInterpolation = new TwoSidedMeshRotationInterpolation(this, Vector3.one, 0, Ease.Linear);
        m_rotationInterpolation.useCurrentValueAsStart = true;
        m_rotationInterpolation.isLocal = true;
        m_activateRender = new ActivateRenderer(renderA, true);

        if (m_rotateAndColorAction != null)
            m_rotateAndColorAction.Stop();

        m_rotateAndColorAction = new ActionParallelList();
        // Both lists share the same renderer toggle and rotation interpolation instances, so
        // configuring one configures both.
        m_rotateAndColorAction.Add(m_activateRender);
        m_rotateAndColorAction.Add(m_setColorAcion);
        m_rotateAndColorAction.Add(m_rotationInterpolation);

        if (m_rotateAndTransparent != null)
            m_rotateAndTransparent.Stop();

        m_rotateAndTransparent = new ActionParallelList();
        m_rotateAndTransparent.Add(m_activateRender);
        m_rotateAndTransparent.Add(m_rotationInterpolation);

        // The control starts with face A in front and no rotation pending.
        m_activeFaceA = true;
        m_lastRotationFinished = true;

        // Subclasses set up their extras here only once renderA exists.
        if (renderA != null)
        {
            InternalAwake();
        }
    }

    public void ResetTransform()
    {
        renderA.transform.ResetLocal();
        renderB.transform.ResetLocal();
        // Points face B backwards, the opposite way to face A.
        renderB.transform.localRotation = Quaternion.LookRotation(Vector3.back);
    }

    virtual protected void InternalAwake() {}
        
    /// <summary>
    /// Swaps which face counts as front without any animation, and marks a rotation as pending.
    /// </summary>
    public void SwapActiveFace()
    {
        m_activeFaceA = !m_activeFaceA;
        m_lastRotationFinished = false;
    }

    public void SetFinished()
    {
        m_lastRotationFinished = true;
    }

    public Action RotateToColor(Color color, float time, Ease style)
    {
        // Must run before Rotate: the rear is looked up while the flag still names the current
        // front, so the face about to come forward is the one colored.
        SetRearColor(color);
        Rotate(time, style);
        return m_rotateAndColorAction;
    }

    public RotateToColorTwoSidedAction RotateToColorAction(Color color, float time, Ease style, RotateDirection rotateDirection)
    {
        var action = new RotateToColorTwoSidedAction(this, color, time, style, rotateDirection);
        return action;
    }

    public RotateToColorTwoSidedAction RotateToColorAction(Color color)
    {
        var action = new RotateToColorTwoSidedAction(this, color);
        return action;
    }

    public Action RotateToTransparentActio()
    {
        var action = new RotateToTransparentAction(this);
        return action;
    }

    public Action RotateToColor(Color color)
    {
        SetRearColor(color);
        Rotate(rotationTime, rotationStyle);
        return m_rotateAndColorAction;
    }

    public Action RotateToColor(Color color, RotateDirection rotateDirection)
    {
        SetRearColor(color);
        Rotate(rotationTime, rotationStyle, rotateDirection);
        return m_rotateAndColorAction;
    }

    public Action RotateToColor(Color color, float time, Ease style, RotateDirection rotateDirection)
    {
        SetRearColor(color);
        Rotate(time, style, rotateDirection);
        return m_rotateAndColorAction;
    }

    /// <summary>
    /// The color parameter is not read; only the time and style are used.
    /// </summary>
    public Action RotateToTransparent(Color color, float time, Ease style)
    {
        SetRearTransparent();
        Rotate(time, style);
        return m_rotateAndTransparent;
    }

    public Action RotateToTransparent()
    {
        SetRearTransparent();
        Rotate(rotationTime, rotationStyle);
        return m_rotateAndColorAction;
    }

    public Action Rotate(RotateDirection rotateDirection)
    {
        return Rotate(rotationTime, rotationStyle, rotateDirection);
    }

    public Action Rotate(float time, Ease style)
    {
        // Random.Range with int bounds excludes the upper bound, so values are 0 to 3.
        int randomDir = UnityEngine.Random.Range(0, (int)RotateDirection.Count);
        return Rotate(time, style, (RotateDirection)randomDir);
    }

    public Action Rotate(float time, Ease style, RotateDirection rotateDirection)
    {
        m_activeFaceA = !m_activeFaceA;
        m_lastRotationFinished = false;

        Vector3 axis;

        // Vertical directions spin about the up axis and horizontal ones about the right axis.
        if (rotateDirection == RotateDirection.VerticalRight || rotateDirection == RotateDirection.VerticalLeft)
            axis = Vector3.up;
        else
            axis = Vector3.right;

        // Down and Left reverse the axis. For example, VerticalLeft gives (0,-1,0).
        if (rotateDirection == RotateDirection.HorizontalDown || rotateDirection == RotateDirection.VerticalLeft)
            axis = -axis;

        // After the flip, a front face A targets axis*360 and a front face B targets axis*180. For
        // example, HorizontalUp from the initial state flips to B and aims at (180,0,0); the next
        // call flips to A and aims at (360,0,0).
        if (m_activeFaceA)
            m_rotationInterpolation.Set(axis * 360f, time, style);
        else
            m_rotationInterpolation.Set(axis * 180f, time, style);

        return m_rotationInterpolation;
    }

    public Color GetFrontColor()
    {
        var front = GetFrontRenderer();
        return front.material.color;
    }

    virtual public void SetFrontColor(Color color)
    {
        var front = GetFrontRenderer();
        front.enabled = true;
        front.material.color = color;
    }

    /// <summary>
    /// Changes nothing yet: it points the shared color and enable actions at the rear face, and
    /// they apply when the rotate-and-color list runs.
    /// </summary>
    virtual public void SetRearColor(Color color)
    {
        var rear = GetRearRenderer();
        m_setColorAcion.Set(rear, color);
        m_activateRender.Set(rear, true);
    }

    /// <summary>
    /// Immediate variant that enables the rear renderer and colors it without animation.
    /// </summary>
    public void SetRearColorNow(Color color)
    {
        var rear = GetRearRenderer();
        rear.enabled = true;
        rear.material.color = color;
    }

    public void SetRearTransparentNow()
    {
        var rear = GetRearRenderer();
        rear.enabled = false;
    }

    virtual public void SetRearTransparent()
    {
        var rear = GetRearRenderer();
        // Keeps the rear's RGB and sets alpha to 0. The paired toggle also disables that renderer
        // when the action runs.
        var rearTransparentColor = new Color(rear.material.color.r, rear.material.color.g, rear.material.color.b, 0);
        m_setColorAcion.Set(rear, rearTransparentColor);
        m_activateRender.Set(rear, false);
    }

    public void SetFrontTransparent()
    {
        var front = GetFrontRenderer();
        front.enabled = false;
    }

    public Action GenerateSetFrontColorAction(Color color)
    {
        var action = new SetFrontColorAction(this, color);
        return action;
    }

    /// <summary>
    /// Face B is the rear exactly while face A is front, and the reverse; this flag alone decides
    /// both lookups.
    /// </summary>
    public Renderer GetRearRenderer()
    {
        if (m_activeFaceA)
            return renderB;
        else
            return renderA;
    }

    public Renderer GetFrontRenderer()
    {
        if (m_activeFaceA)
            return renderA;
        else
            return renderB;
    }

    /// <summary>
    /// One-shot action that colors whichever face is front at the moment it steps, then reports
    /// Stopped.
    /// </summary>
    public class SetFrontColorAction : Action
    {
        public TwoSidedMeshControl target;
        public Color color;

        public SetFrontColorAction(TwoSidedMeshControl target, Color color)
        {
            this.target = target;
            this.color = color;
        }

        protected override ActionStatus Step()
        {
            target.SetFrontColor(color);
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// Defers the choice of rear face until the action starts, since RotateToTransparent reads and
    /// flips the face flag at that moment.
    /// </summary>
    private class RotateToTransparentAction : Action
    {
        private TwoSidedMeshControl m_twoSided;
        private Action m_rotateAction;

        public RotateToTransparentAction(TwoSidedMeshControl twoSided)
        {
            Set(twoSided);
        }

        public void Set(TwoSidedMeshControl twoSided)
        {
            m_twoSided = twoSided;
        }

        protected override void OnStart()
        {
            m_rotateAction = m_twoSided.RotateToTransparent();
            m_rotateAction.Start();
        }

        protected override ActionStatus Step()
        {
            // Forwards the inner action's status, so this action ends when the inner one does.
            return m_rotateAction.Update();
        }
    }

    /// <summary>
    /// Rotation interpolation on the control's own transform. On finishing, it marks the control's
    /// last rotation as done.
    /// </summary>
    protected class TwoSidedMeshRotationInterpolation : RotationInterpolation
    {
        TwoSidedMeshControl m_twoSided;

        public TwoSidedMeshRotationInterpolation(TwoSidedMeshControl target, Vector3 end, float time, Ease style) :
            base(target.transform, end, time, style)
        {
            m_twoSided = target;
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            m_twoSided.m_lastRotationFinished = true;
        }
    }
}
