/*
 * Builds a pie from one PieSegment per value, each rotated to start where the previous one ended,
 * under a lowered and scaled stats area. Init creates the title and segments and queues their show
 * and hide actions with a stagger; UpdateValues then reuses the same segments for a new set of
 * values of equal length.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

public class PieChart :Chart
{
    private List<PieSegment> m_segments;
    public float width = 2.0f;
    public float height = 2.0f;

    GameObject m_statsArea;
    TextMesh m_title;
    public PieChart()
    {
    }

    public static PieChart GenerateGameObject()
    {
        GameObject go = new GameObject();
        PieChart pieChart = go.AddComponent<PieChart>();

        return pieChart;
    }


    public void Init(string title, float[] values, string[] segmentNames, Color[] segmentsColors, Color textColor, ValueFormat.Mode formatMode)
    {
        name = "BarChart: " + title;
        // All three arrays must have the same length; a mismatch is only logged, and the loops
        // below index all of them up to values.Length.
        if (values.Length != segmentsColors.Length || segmentNames.Length != segmentsColors.Length)
        {
            Debug.LogError("Error values, colors or segment names arrays has different lenght");
        }

        m_title = Instantiate(Resources.Load("simple3DTextFancyFont", typeof(TextMesh)),
                                                 new Vector3(-width * 0.5f, height * 0.5f),
                                                 Quaternion.identity) as TextMesh;
        m_title.name = "title";
        m_title.transform.parent = transform;
        m_title.text = title;
        m_title.anchor = TextAnchor.UpperLeft;
        m_title.fontSize = 28;
        m_title.color = new Color(textColor.r, textColor.g, textColor.b, 0.0f);

        m_statsArea = new GameObject();
        m_statsArea.transform.Reset();
        m_statsArea.transform.parent = transform;
        // The stats area sits 1.5 units below the chart and is shrunk to 80% at the end of Init.
        m_statsArea.transform.position = Vector3.down * 1.5f;
        m_statsArea.name = "stats area";

        m_segments = new List<PieSegment>(values.Length);

        float totalValue = 0;
        for (int i = 0; i < values.Length; ++i)
        {
            totalValue += values[i];
        }

        // offset is the running fraction of a full turn at which each segment starts: values {1,
        // 1, 2} give offsets 0, 0.25 and 0.5. With a zero total each segment gets an equal 1 /
        // values.Length share instead.
        float offset = 0.0f;
        for (int i = 0; i < values.Length; ++i)
        {
            PieSegment segment = PieSegment.GenerateGameObject();
            segment.Init(segmentNames[i], values[i], totalValue, segmentsColors[i], textColor, formatMode);
            m_segments.Add(segment);
            
            segment.offset = offset;
            segment.transform.parent = m_statsArea.transform;

            if (totalValue != 0)
            {
                offset += values[i] / totalValue;
            }
            else 
            {
                offset += 1.0f / values.Length;
            }
        }
        m_statsArea.transform.localScale = Vector3.one * 0.8f;

        m_show.Add(new TextMeshColorAlphaInterpolation(m_title, 1.0f, 0.1f, Ease.OutCubic));
        m_hide.Add(new TextMeshColorAlphaInterpolation(m_title, 0.0f, 0.1f, Ease.OutCubic));

        // Segments appear one after another, each delayed 0.12 seconds more than the previous, so
        // the fourth starts at 0.36.
        float delay = 0.0f;
        for (int i = 0; i < values.Length; ++i)
        {

            m_show.Add(new DelayedAction(m_segments[i].Show(), delay));
            m_hide.Add(new DelayedAction(m_segments[i].Hide(), delay));

            delay += 0.12f;
        }

    }

    public override void UpdateValues(float[][] values)
    {
        Debug.LogError("This method is not valid for this kind of chart");
    }

    public override void UpdateValues(float[] values)
    {
        // The segment count is fixed by Init; an array of another length is logged and nothing
        // changes.
        if (values.Length != m_segments.Count)
        {
            Debug.LogError("mismathc on values size");
            return;
        }
        float totalValue = 0;
        for (int i = 0; i < values.Length; ++i)
        {
            totalValue += values[i];
        }

        // Same offset rule as Init, so each segment is re-rotated to follow the new shares.
        float offset = 0.0f;
        for (int i = 0; i < values.Length; ++i)
        {
            PieSegment segment = m_segments[i];
            segment.UpdateValue(values[i], totalValue);

            segment.offset = offset;
            segment.transform.parent = m_statsArea.transform;

            if (totalValue != 0)
            {
                offset += values[i] / totalValue;
            }
            else
            {
                offset += 1.0f / values.Length;
            }
        }
    }

    public override void SetColor(Color color)
    {
        base.SetColor(color);
    }
}
