/*
 * Draws one pie slice as a Circle whose filled arc covers the segment's share of the total, with a
 * label outside the slice's middle. Init computes the share, builds the label and circle, and
 * queues fill and fade actions into the inherited show and hide lists; the owning chart then sets
 * offset, which rotates the circle and moves the label to match. UpdateValue later changes the
 * share and label text in place.
 */
using UnityEngine;
using lemon;

public class PieSegment : LemonObject 
{
    Quadrilateral[] m_quadrillaterals;
    TextMesh m_valueText;
    float m_value;
    float m_percentage;
    float m_totalValue;

    ValueFormat.Mode m_valueFormat;

    Circle.FillCircleAction m_growSegment;
    Circle.FillCircleAction m_reduceSegmet;

    ScaleInterpolation m_resize;
    ScaleInterpolation m_resizeWidth;
    Circle m_circle;

    /// <summary>
    /// Fraction of a full turn at which the slice starts; set by the owning chart.
    /// </summary>
    float m_offset = 0;
    public float val
    {
        get { return m_value; }
        set
        {
            OnValueChange(value);
        }
    }
    public float totalValue
    {
        get { return m_totalValue; }
        set
        {
            OnTotalChange(value);
        }
    }

    public float offset
    {
        get { return m_offset; }
        set
        {
            OnOffsetChange(value);
        }
    }

	public PieSegment()
	{
	}

    public static PieSegment GenerateGameObject()
    {
        GameObject go = new GameObject();
        PieSegment pieSegment = go.AddComponent<PieSegment>();

        return pieSegment;
    }


    public void Init(string segmentName, float value, float totalValue, Color segmentColor, Color textColor, ValueFormat.Mode format)
    {
        name = segmentName;

        m_value = value;
        m_totalValue = totalValue;
        m_valueFormat = format;

        // The share stays 0 when the total is zero or negative; for value 1 of total 4 it is 0.25.
        m_percentage = 0.0f;
        if (m_totalValue > 0)
        {
            m_percentage = m_value / m_totalValue;
        }



        m_valueText = Instantiate(Resources.Load("simple3DTextFancyFont", typeof(TextMesh))) as TextMesh;
        m_valueText.name = "value text";
        m_valueText.transform.position = Vector3.down * 0.1f;
        m_valueText.transform.localScale = Vector3.one * 0.05f;
        m_valueText.transform.parent = transform;
        m_valueText.fontSize = 32;
        m_valueText.text = segmentName + " " + ValueFormat.Format(m_valueFormat, value);
        // The percentage shows up to two decimals, so a share of 0.25 renders as (25%).
        m_valueText.text += " (" + ( 100.0f * m_percentage).ToString("0.##") + "%)";
        m_valueText.color = new Color(textColor.r, textColor.g, textColor.b, 0.0f);



        Circle go = Resources.Load("circle", typeof(Circle)) as Circle; ;
        m_circle = GameObject.Instantiate(go);
        m_circle.name = "segment";
        m_circle.transform.Reset();
        m_circle.transform.localScale = Vector3.one;
        m_circle.transform.parent = transform;
        m_circle.space = -2 * Mathf.PI;
        m_circle.outRadius = 1.0f;
        m_circle.numSegments = 64;
        m_circle.color = segmentColor;
        m_circle.THISISFUCKINGJOSE2 = true;
        m_circle.Init();
        float finalHeigth = 1.0f;
        float speed = 0.2f;
        ScaleInterpolation scaleUp = new ScaleInterpolation(m_circle.transform, finalHeigth, speed, Ease.OutCubic);
        scaleUp.useCurrentValueAsStart = true;

        // The grow action animates space from -2π to -2π(1 - share), e.g. -1.5π for a share of
        // 0.25; UpdateValue sets the same formula directly.
        m_growSegment = new Circle.FillCircleAction(m_circle, speed, -2 * Mathf.PI, -2 * Mathf.PI * (1.0f - m_percentage));
        m_growSegment.useCurrentValueAsStart = true;

        ScaleInterpolation scaleDown = new ScaleInterpolation(m_circle.transform, 0.0f, speed, Ease.OutCubic);
        scaleDown.useCurrentValueAsStart = true;
        m_reduceSegmet = new Circle.FillCircleAction(m_circle, speed, 0, -2 * Mathf.PI * (1.0f - m_percentage));
        m_reduceSegmet.useCurrentValueAsStart = true;


        m_show.Add(m_growSegment);
        m_show.Add(new TextMeshColorAlphaInterpolation(m_valueText,1.0f, speed, Ease.OutCubic));

        m_hide.Add(scaleDown);
        m_show.Add(m_reduceSegmet);
        m_hide.Add(new TextMeshColorAlphaInterpolation(m_valueText, 0.0f, speed, Ease.OutCubic));
        m_resize = new ScaleInterpolation(m_circle.transform, finalHeigth, speed, Ease.OutCubic);
        m_resize.useCurrentValueAsStart = true;

        m_resizeWidth = new ScaleInterpolation(m_circle.transform, finalHeigth, speed, Ease.OutCubic);
        m_resizeWidth.useCurrentValueAsStart = true;
					
	}

    public override Action Show()
    {
        return m_show;
    }

    public override Action Hide()
    {
        return m_hide;
    }

    /// <summary>
    /// Does nothing when value and total are both unchanged. Otherwise it recomputes the share and
    /// label and sets the arc at once, without animation; rotation is left to the caller setting
    /// offset afterwards.
    /// </summary>
    public void UpdateValue(float value, float totalValue)
    {
        if (totalValue != m_totalValue || value != m_value)
        {
            m_totalValue = totalValue;
            m_value = value;
            m_percentage = 0;
            if (m_totalValue > 0)
            {
                m_percentage = m_value / m_totalValue;
            }

            m_valueText.text = name + " " + ValueFormat.Format(m_valueFormat, m_value);
            m_valueText.text += " (" + (100.0f * m_percentage).ToString("0.##") + "%)";

            m_circle.space = -2.0f * Mathf.PI * (1.0f - m_percentage);
        }

    }
    #region Set Value methods
    private void OnValueChange(float newHeight)
    {
    }

    private void OnTotalChange(float newHeight)
    {
    }
    #endregion
    /// <summary>
    /// Rotates the circle by 360° × offset about the z axis and places the label 1.2 units from the
    /// centre at the slice's mid-angle, measured from +y with x = sin and y = cos. For offset 0 and
    /// share 0.5 the angle is π/2, giving (1.2, 0); sine is positive, so the label is anchored
    /// lower-left and extends to the right.
    /// </summary>
    private void OnOffsetChange(float newOffset)
    {
        m_offset = newOffset;
        m_circle.transform.localRotation = Quaternion.Euler(Vector3.back * 360.0f * m_offset);


        float angle = m_offset + m_percentage * 0.5f;
        float realAngle = 2.0f * Mathf.PI * angle;
        m_valueText.transform.localPosition = new Vector3(Mathf.Sin(realAngle), Mathf.Cos(realAngle), 0) * 1.2f;

        if (Mathf.Sin(realAngle) > 0)
        {
            m_valueText.anchor = TextAnchor.LowerLeft;
        }
        else
        {
            m_valueText.anchor = TextAnchor.LowerRight;
        }
    }

    /// <summary>
    /// Recolours the circle as well as whatever the base class colours.
    /// </summary>
    public override void SetColor(Color color)
    {
        base.SetColor(color);
        m_circle.SetColor(color);
    }

}
