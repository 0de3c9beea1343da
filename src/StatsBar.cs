/*
 * Draws one vertical bar made of stacked Quadrilateral sections under a child bar object, with a
 * total label beneath it. Init builds the sections at unit height, collapses the bar to zero
 * height and queues grow, shrink and fade actions; the heigth and width properties then set the
 * target scale, applied at once or animated depending on whether the bar has been shown.
 * UpdateValues redistributes the sections without touching the bar's scale.
 */
using UnityEngine;
using lemon;

public class StatsBar :LemonObject
{
    /// <summary>
    /// Child that carries the sections; its scale, not the StatsBar's, is what the height and width
    /// setters change.
    /// </summary>
    GameObject m_bar;
    Quadrilateral[] m_quadrillaterals;
    TextMesh m_valueText;
    float[] varValues;

    int m_numSections;

    ScaleYInterpolation m_scaleUp;
    ScaleYInterpolation m_scaleDown;
    ScaleYInterpolation m_resize;
    ScaleXInterpolation m_resizeWidth;

    /// <summary>
    /// The getter reads the StatsBar's own scale, while the setter acts on m_bar through
    /// OnHeightChange.
    /// </summary>
    public float heigth
    {
        get { return transform.localScale.y; }
        set
        {
            OnHeightChange(value);
        }
    }
    public float width
    {
        get { return transform.localScale.x; }
        set
        {
            OnWidthChange(value);
        }
    }

	public StatsBar()
	{
		
	}

    public static StatsBar GenerateGameObject()
    {
        GameObject go = new GameObject();
        StatsBar statsBar = go.AddComponent<StatsBar>();

        return statsBar;
    }

    public void Init(float value, Color color, Color textColor)
    {
        float[] values = new float[] { value };
        Color[] colors = new Color[] { color };

        Init(values, colors, textColor);
    }
    public void Init(float[] values, Color[] colors, Color textColor)
    {
        name = "stats bar";
        m_bar = new GameObject();
        m_bar.name = "bar";
        m_bar.transform.Reset();
        m_bar.transform.parent = transform;

        // A mismatch is only logged; sections are counted from values, so colors needs at least
        // that many entries.
        if (values.Length != colors.Length)
        {
            Debug.LogError("Error values and colors arrays has different lenght");
        }
        m_numSections = values.Length;

        float totalValue = 0;
        for (int i = 0; i < m_numSections; ++i)
        {
            totalValue += values[i];
        }


        m_valueText = Instantiate(Resources.Load("simple3DTextFancyFont", typeof(TextMesh))) as TextMesh;
        m_valueText.name = "value text";
        // width here reads this object's own x scale, 1 on a fresh object, so the label starts 0.1
        // units down.
        m_valueText.transform.position = Vector3.down * width * 0.1f;
        m_valueText.transform.localScale = Vector3.one * 0.05f;
        m_valueText.transform.parent = transform;
        m_valueText.fontSize = 32;
        m_valueText.text = totalValue.ToString("0.##");
        m_valueText.color = new Color(textColor.r, textColor.g, textColor.b, 0.0f);

        m_quadrillaterals = new Quadrilateral[m_numSections];
        // Sections
        float accumalationHeight = 0;              
        // Sections stack from y = 0 in a unit-tall bar: values {1, 3} give heights 0.25 and 0.75
        // centred at 0.125 and 0.625. A zero total gives every section zero height.
        for (int i = 0; i < m_numSections; ++i)
        {
            float sectionHeight = 0;
            if (totalValue != 0)
            {
                sectionHeight = values[i] / totalValue;
            }



            Quadrilateral quadrilateral = Quadrilateral.GenerateGameObject();
            quadrilateral.name = "segment " + i;
            quadrilateral.vertices = new Vector3[] {        new Vector3(-0.5f,  sectionHeight * 0.5f, 0.0f),   
                                                            new Vector3(-0.5f, -sectionHeight * 0.5f, 0.0f),         
                                                            new Vector3( 0.5f,  sectionHeight * 0.5f, 0.0f), 
                                                            new Vector3( 0.5f, -sectionHeight * 0.5f, 0.0f) };
                                                            
            quadrilateral.SetColor(colors[i]);
            quadrilateral.transform.Reset();
            quadrilateral.transform.localPosition = new Vector3(0.0f, accumalationHeight +sectionHeight * 0.5f);
            quadrilateral.transform.parent = m_bar.transform;

            accumalationHeight += sectionHeight;

            m_quadrillaterals[i] = quadrilateral;
        }


        // The bar starts collapsed; a y scale of 0 is how OnHeightChange and OnWidthChange tell it
        // has not been shown yet.
        m_bar.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        float finalHeigth = 1.0f;
        float speed = 0.2f;
        m_scaleUp = new ScaleYInterpolation(m_bar.transform, finalHeigth, speed, Ease.OutCubic);
        m_scaleUp.useCurrentValueAsStart = true;
        m_scaleDown = new ScaleYInterpolation(m_bar.transform, 0.0f, speed, Ease.OutCubic);
        m_scaleDown.useCurrentValueAsStart = true;

        m_show.Add(m_scaleUp);
        m_show.Add(new TextMeshColorAlphaInterpolation(m_valueText,1.0f, speed, Ease.OutCubic));

        m_hide.Add(m_scaleDown);
        m_hide.Add(new TextMeshColorAlphaInterpolation(m_valueText, 0.0f, speed, Ease.OutCubic));

        m_resize = new ScaleYInterpolation(m_bar.transform, finalHeigth, speed, Ease.OutCubic);
        m_resize.useCurrentValueAsStart = true;

        m_resizeWidth =new ScaleXInterpolation(m_bar.transform, finalHeigth, speed, Ease.OutCubic);
        m_resizeWidth.useCurrentValueAsStart = true;
    }


    #region Set Value methods
    private void OnWidthChange(float newWidth)
    {
        // Zero width is raised to 0.01. Before the bar is shown the x scale is set at once;
        // afterwards it is animated through m_resizeWidth.
        if (newWidth == 0)
        {
            newWidth = 0.01f;
        }

        if (m_bar.transform.localScale.y == 0)
        {
            m_bar.transform.localScale = new Vector3(newWidth, m_bar.transform.localScale.y, m_bar.transform.localScale.z);
        }
        else
        {
            m_resizeWidth.end = newWidth;
            m_resizeWidth.ExecuteMolon();
        }
    }
    private void OnHeightChange(float newHeight)
    {
        // Zero height is raised to 0.01.
        if (newHeight == 0)
        {
            newHeight = 0.01f;
        }

        // Both targets are updated so the next Show grows to the new height. If the bar is already
        // visible, the running show is stopped and, unless a hide is in progress, the resize
        // animates to the new height instead.
        m_scaleUp.end = newHeight;
        m_resize.end = newHeight;
        if (m_bar.transform.localScale.y != 0)
        {
            m_show.Stop();
            if (!m_hide.IsActive())
            {
                m_resize.ExecuteMolon();
            }
        }
    }
    #endregion


    public void UpdateValues(float value)
    {
        float[] values = new float[] { value };
        UpdateValues(values);
    }

    /// <summary>
    /// Moves the sections to their new shares. values must have at least as many entries as the bar
    /// has sections. The label shows the new total.
    /// </summary>
    public void UpdateValues(float[] values)
    {
        // Only the first m_numSections entries are summed and used; extra entries are ignored.
        float totalValue = 0;
        for (int i = 0; i < m_numSections; ++i)
        {
            totalValue += values[i];
        }
        m_valueText.text = totalValue.ToString("0.##");
        float accumalationHeight = 0;       
        // With a zero total the sections keep their previous shape and position while the label
        // shows 0.
        if (totalValue != 0)
        {
            for (int i = 0; i < m_numSections; ++i)
            {
                float sectionHeight = values[i] / totalValue;

                Quadrilateral quadrilateral = m_quadrillaterals[i];
                quadrilateral.vertices = new Vector3[] {    new Vector3(-0.5f,  sectionHeight * 0.5f, 0.0f),
                                                            new Vector3(-0.5f, -sectionHeight * 0.5f, 0.0f),
                                                            new Vector3( 0.5f,  sectionHeight * 0.5f, 0.0f),
                                                            new Vector3( 0.5f, -sectionHeight * 0.5f, 0.0f) };
                quadrilateral.transform.localPosition = new Vector3(0.0f, accumalationHeight + sectionHeight * 0.5f);

                accumalationHeight += sectionHeight;
            }
        }
    }

    /// <summary>
    /// Only the first section is recoloured, so the other sections of a stacked bar keep their
    /// colours.
    /// </summary>
    public override void SetColor(Color color)
    {
        base.SetColor(color);
        m_quadrillaterals[0].SetColor(color);
    }



}
