/*
 * Wraps a plain flip of a TwoSidedMeshControl as an action that is resolved when it starts. Set
 * stores the target and direction, and OnStart asks the control for its rotation interpolation and
 * passes it to SetAction. The flip and its face swap happen at start time, not at construction.
 */
using UnityEngine;
using lemon;

public class RotateTwoSidedAction : WrapAction 
{
    private TwoSidedMeshControl m_twoSided;
    private float m_time;
    private Ease m_ease;
    private TwoSidedMeshControl.RotateDirection m_rotateDirection;
    /// <summary>
    /// Holds 1 when only the direction was given, so Rotate falls back to the control's
    /// rotationTime and rotationStyle. Holds 2 when the stored time and ease are used as well.
    /// </summary>
    private int modeSet;

    public RotateTwoSidedAction(TwoSidedMeshControl twoSided, TwoSidedMeshControl.RotateDirection rotateDirection)
    {
        Set(twoSided, rotateDirection);
    }

    public RotateTwoSidedAction(TwoSidedMeshControl twoSided, float time, Ease style, TwoSidedMeshControl.RotateDirection rotateDirection)
    {
        Set(twoSided, time, style, rotateDirection);
    }

    public void Set(TwoSidedMeshControl twoSided, TwoSidedMeshControl.RotateDirection rotateDirection)
    {
        modeSet = 1;
        m_twoSided = twoSided;
        m_rotateDirection = rotateDirection;
    }

    public void Set(TwoSidedMeshControl twoSided, float time, Ease style, TwoSidedMeshControl.RotateDirection rotateDirection)
    {
        modeSet = 2;
        m_twoSided = twoSided;
        m_time = time;
        m_ease = style;
        m_rotateDirection = rotateDirection;
    }

    protected override void OnStart()
    {
        Action action = null;

        if (modeSet == 1)
            action = m_twoSided.Rotate(m_rotateDirection);
        else if (modeSet == 2)
            action = m_twoSided.Rotate(m_time, m_ease, m_rotateDirection);

        // The returned object is the control's single rotation interpolation, which other
        // rotations of the same control reuse.
        SetAction(action); 

        base.OnStart();
    }
}
