/*
 * Wraps a request to turn a TwoSidedMeshControl to a color as an action that runs later. A
 * constructor or Set stores the target, the color and, optionally, timing. OnStart asks the
 * control for its rotation action and hands it to SetAction before the base start runs. The
 * control's face flag therefore flips when this action starts, not when it is built.
 */
using UnityEngine;
using lemon;

public class RotateToColorTwoSidedAction : WrapAction 
{
    private Color m_color;
    private TwoSidedMeshControl m_twoSided;
    private float m_time;
    private Ease m_ease;
    private TwoSidedMeshControl.RotateDirection m_rotateDirection;
    /// <summary>
    /// Records which Set overload ran. With 1, OnStart uses the control's default time, ease and a
    /// random direction. With 2, it uses the stored time, ease and direction. With 0, no branch
    /// matches and SetAction receives null.
    /// </summary>
    private int modeSet;
    
    public RotateToColorTwoSidedAction(TwoSidedMeshControl twoSided, Color color)
    {
        Set(twoSided, color);
    }

    public RotateToColorTwoSidedAction(TwoSidedMeshControl twoSided, Color color, float time, Ease style, TwoSidedMeshControl.RotateDirection rotateDirection)
    {
        Set(twoSided, color, time, style, rotateDirection);
    }

    public void Set(TwoSidedMeshControl twoSided, Color color)
    {
        modeSet = 1;
        m_color = color;
        m_twoSided = twoSided;
    }

    public void Set(TwoSidedMeshControl twoSided, Color color, float time, Ease style, TwoSidedMeshControl.RotateDirection rotateDirection)
    {
        modeSet = 2;
        m_color = color;
        m_twoSided = twoSided;
        m_time = time;
        m_ease = style;
        m_rotateDirection = rotateDirection;
    }

    /// <summary>
    /// Replaces only the color and keeps the mode chosen earlier.
    /// </summary>
    public void Set(Color color)
    {
        m_color = color;
    }

    protected override void OnStart()
    {
        Action action = null;

        if (modeSet == 1)
            action = m_twoSided.RotateToColor(m_color);
        else if (modeSet == 2)
            action = m_twoSided.RotateToColor(m_color, m_time, m_ease, m_rotateDirection);
        
        // The control hands back its shared rotate-and-color list, so two wrappers on one control
        // drive the same underlying action.
        SetAction(action); 

        base.OnStart();
    }
}
