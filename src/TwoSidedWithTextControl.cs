/*
 * Adds a text face to the two-sided flip: face A is a TextMesh and face B is a plain quad. Setup
 * adds a text-color action to the inherited rotate-and-color list, so a flip can tint the text as
 * well as the renderers. Each frame, Update hides the text while it faces away and turns it right
 * side up. The Show and Hide methods choose whether to flip based on the face flag and on whether
 * the last rotation has finished.
 */
using UnityEngine;
using lemon;

public class TwoSidedWithTextControl : TwoSidedMeshControl
{
    private TextMesh m_textMesh;
    private TextMeshSetColor m_textMeshSetColorAcion;
    private Renderer m_textRenderer;

    /// <summary>
    /// Face A is the text object and face B the quad. InternalAwake is called by hand because Awake
    /// already ran inside AddComponent, while renderA was null.
    /// </summary>
    public static TwoSidedWithTextControl GenerateObject(FontType font)
    {
        var gameObj = new GameObject("TwoSidedWithTextControl");

        var textObj = TextObject.GenerateObject(font);
        textObj.textMesh.anchor = TextAnchor.MiddleCenter;
        textObj.textMesh.fontSize = 50;
        textObj.transform.parent = gameObj.transform;
        textObj.transform.ResetLocal();
        // Shrinks the size-50 text to a tenth so it fits on the unit quad, then turns it to face
        // away from the quad.
        textObj.transform.localScale = Vector3.one * 0.1f;
        textObj.transform.Rotate(Vector3.down * 180f);

        var returnFace = GameObject.CreatePrimitive(PrimitiveType.Quad);
        returnFace.transform.parent = gameObj.transform;
        returnFace.transform.ResetLocal();

        var result = gameObj.AddComponent<TwoSidedWithTextControl>();
        result.renderA = textObj.GetComponent<Renderer>();
        result.renderB = returnFace.GetComponent<Renderer>();
        result.InternalAwake();

        return result;
    }

    protected override void InternalAwake()
    {
        m_textMesh = renderA.GetComponent(typeof(TextMesh)) as TextMesh;
        m_textMeshSetColorAcion = new TextMeshSetColor(m_textMesh, Color.black);
        // Joins the inherited rotate-and-color list, so rotating to a color also animates the text
        // color.
        m_rotateAndColorAction.Add(m_textMeshSetColorAcion);

        m_textRenderer = m_textMesh.GetComponent<Renderer>();
        // The text starts hidden; Update shows it once it faces forward.
        m_textRenderer.enabled = false;
    }

    public void SetText(string text)
    {
        this.name = text + " (TwoSidedWithTextControl)";
        m_textMesh.name = text + " (textObject)";
        m_textMesh.text = text;
        // Hides the quad face, leaving only the text visible.
        renderB.enabled = false;
    }

    void Update()
    {
        // Disable text if on back side
        bool showText = m_textMesh.transform.forward.z > 0;

        if (showText != m_textRenderer.enabled)
            m_textRenderer.enabled = showText;

        // Fix upside down
        if (m_textMesh.transform.up.y < 0)
        {
            m_textMesh.transform.Rotate(0,0,180f);
        }
    }

    public TextMesh GetTextMesh()
    {
        return m_textMesh;
    }

    public void SetTextColor(Color color)
    {
        m_textMesh.color = color;
    }

    override public void SetFrontColor(Color color)
    {
        // With face A in front, the front renderer's material is tinted; otherwise the text mesh
        // color is set.
        if (m_activeFaceA)
        {
            var front = GetFrontRenderer();
            front.material.color = color;
        }
        else
        {
            m_textMesh.color = color;
        }
    }

    override public void SetRearColor(Color color)
    {
        var rear = GetRearRenderer();

        // With face B in front, the rear is renderA and the generic color action is aimed at it;
        // otherwise the text color action receives the color. Either way the rear renderer is
        // enabled.
        if (!m_activeFaceA)
        {
            m_setColorAcion.Set(rear, color);
        }
        else
        {
            m_textMeshSetColorAcion.Set(color);
        }

        m_activateRender.Set(rear, true);
    }

    override public void SetRearTransparent()
    {
        var rear = GetRearRenderer();
        var rearTransparentColor = new Color(rear.material.color.r, rear.material.color.g, rear.material.color.b, 0);

        // The alpha-0 color goes to the same target as in SetRearColor, and the rear renderer is
        // set to be disabled.
        if (!m_activeFaceA)
        {
            m_setColorAcion.Set(rear, rearTransparentColor);
        }
        else
        {
            m_textMeshSetColorAcion.Set(rearTransparentColor);
        }
        
        m_activateRender.Set(rear, false);
    }

    public Action RotateToShowText(RotateDirection rotateDirection)
    {
        // Once the last rotation has finished, it flips only if face A is front. While a rotation
        // is still running, it forces the flag to A, so Rotate flips it to B and aims at axis*180.
        // Otherwise it returns Action.dummy.
        if (m_lastRotationFinished)
        {
            if (m_activeFaceA)
                return Rotate(rotateDirection);
        }
        else
        {
            m_activeFaceA = true;
            return Rotate(rotateDirection);
        }

        return Action.dummy;   
    }

    public Action RotateToHideText(RotateDirection rotateDirection)
    {
        // Mirror of RotateToShowText. After a finished rotation it flips only from face B. While a
        // rotation is running, it forces the flag to B, so Rotate flips it to A and aims at
        // axis*360.
        if (m_lastRotationFinished)
        {
            if (!m_activeFaceA)
                return Rotate(rotateDirection);
        }
        else
        {
            m_activeFaceA = false;
            return Rotate(rotateDirection);
        }

        return Action.dummy;   
    }

    /// <summary>
    /// Decides and executes the show rotation when it steps, using the face state at that moment
    /// rather than at construction.
    /// </summary>
    public class ExecuteRotateToShowText : Action
    {
        private TwoSidedWithTextControl m_target;
        private RotateDirection m_rotateDirection;

        public ExecuteRotateToShowText(TwoSidedWithTextControl target, RotateDirection rotateDirection)
        {
            m_target = target;
            m_rotateDirection = rotateDirection;
        }

        protected override ActionStatus Step()
        {
            m_target.RotateToShowText(m_rotateDirection).Execute();
            return base.Step();
        }
    }

    public class ExecuteRotateToHideText : Action
    {
        private TwoSidedWithTextControl m_target;
        private RotateDirection m_rotateDirection;

        public ExecuteRotateToHideText(TwoSidedWithTextControl target, RotateDirection rotateDirection)
        {
            m_target = target;
            m_rotateDirection = rotateDirection;
        }

        protected override ActionStatus Step()
        {
            m_target.RotateToHideText(m_rotateDirection).Execute();
            return base.Step();
        }
    }
}
