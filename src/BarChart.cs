/*
 * Lays out a row of StatsBar children inside a width by height box centred on the chart's origin
 * and merges their show and hide actions into the chart's own. Each Init first calls InitGeneric,
 * which creates the title and the stats area parent; bars are then sized against the largest value
 * and parented under that area. The flat Init makes one bar per value, the jagged Init one stacked
 * bar per row sized by the row sum. UpdateValues reuses the bars made by Init and recomputes their
 * layout.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

public class BarChart : Chart
{
    private List<StatsBar> m_bars;
    /// <summary>
    /// Share of width spent on gaps between and around bars; the remaining 70% is split evenly
    /// among the bars.
    /// </summary>
    private float m_spacePercentage = 0.3f;
    /// <summary>
    /// Share of height kept free for the title, so the tallest bar reaches 60% of height.
    /// </summary>
    private float m_textPercentage = 0.4f;

    GameObject m_statsArea;
    TextMesh m_title;
    public float width = 2.0f;
    public float height = 2.0f;

    public BarChart()
    {
    }

    public static BarChart GenerateGameObject()
    {
        GameObject go = new GameObject();
        BarChart barChart = go.AddComponent<BarChart>();

        return barChart;
    }


    /// <summary>
    /// Paints every bar with one colour by expanding it into an array with one entry per value.
    /// </summary>
    public void Init(string title, float[] values, Color barsColor, Color textColor)
    {
        Color[] barsColors = new Color[values.Length];
        for (int i = 0; i < values.Length; ++i)
        {
            barsColors[i] = barsColor;
        }

        Init(title, values, barsColors, textColor);
    }

    public void Init(string title, float[] values, Color[] barsColors, Color textColor)
    {
        InitGeneric(title, textColor);

        float useableHeight = height * (1.0f - m_textPercentage);
        m_bars = new List<StatsBar>(values.Length + 2);

        // The 0.01 floor keeps the division below finite when all values are zero or negative;
        // with values {5, 10} and height 2 the bars get heights 0.6 and 1.2.
        float maxValue = 0.01f;
        for (int i = 0; i < values.Length; ++i)
        {
            maxValue = Mathf.Max(values[i], maxValue);
        }

        // Gaps use values.Length + 2 slots: one before the first bar, one between each pair and
        // two after the last. For width 2 and three values, barWidth is 1.4 / 3 ≈ 0.467 and space
        // is 0.6 / 5 = 0.12.
        float barWidth = (width*(1.0f - m_spacePercentage)) / values.Length;
        float space = (width*m_spacePercentage) / (values.Length + 2);

        // x is the first bar's centre, half a bar plus one gap in from the left edge (≈ -0.647 in
        // that example); y is the bottom edge, and each step adds space + barWidth ≈ 0.587.
        Vector3 startingPosition = new Vector3((-width + barWidth) * 0.5f + space, -height * 0.5f, 0.0f);
        for (int i = 0; i < values.Length; ++i)
        {
            StatsBar statsBar = StatsBar.GenerateGameObject();
            statsBar.Init(values[i], barsColors[i], textColor);
            m_bars.Add(statsBar);

            statsBar.heigth = (values[i] / maxValue) * useableHeight;
            statsBar.width = barWidth;
            statsBar.transform.localPosition = startingPosition;
            statsBar.transform.parent = m_statsArea.transform;

            startingPosition += Vector3.right * (space + barWidth);
        }

        for (int i = 0; i < values.Length; ++i)
        {
            m_show.Add(m_bars[i].Show());
            m_hide.Add(m_bars[i].Hide());
        }
    }

    /// <summary>
    /// Stacked variant: values[i] holds the sections of bar i, and barsColors gives one colour per
    /// section, so it needs at least as many entries as the longest row.
    /// </summary>
    public void Init(string title, float[][] values, Color[] barsColors, Color textColor)
    {
        InitGeneric(title, textColor); 
        float useableHeight = height * (1.0f - m_textPercentage);
        m_bars = new List<StatsBar>(values.Length + 2);

        // Bars are scaled against the largest row sum, so rows {1, 3} and {4} both reach the full
        // useable height.
        float maxValue = 0.01f;
        for (int i = 0; i < values.Length; ++i)
        {
            float acumValue = 0;
            for (int j = 0; j < values[i].Length; ++j)
            {
                acumValue += values[i][j];
            }
            maxValue = Mathf.Max(acumValue, maxValue);
        }

        float barWidth = (width*(1.0f - m_spacePercentage)) / values.Length;
        float space = (width*m_spacePercentage) / (values.Length + 2);

        Vector3 startingPosition = new Vector3((-width + barWidth) * 0.5f + space, -height * 0.5f, 0.0f);
        for (int i = 0; i < values.Length; ++i)
        {
            StatsBar statsBar = StatsBar.GenerateGameObject();
            statsBar.Init(values[i], barsColors, textColor);
            m_bars.Add(statsBar);

            float acumValue = 0;
            for (int j = 0; j < values[i].Length; ++j)
            {
                acumValue += values[i][j];
            }
            statsBar.heigth = (acumValue / maxValue) * useableHeight;
            statsBar.width = barWidth;
            statsBar.transform.localPosition = startingPosition;
            statsBar.transform.parent = m_statsArea.transform;


            startingPosition += Vector3.right * (space + barWidth);
        }

        for (int i = 0; i < values.Length; ++i)
        {
            m_show.Add(m_bars[i].Show());
            m_hide.Add(m_bars[i].Hide());
        }
    }

    private void InitGeneric(string title, Color textColor)
    {
        // The title is placed at the box's top-left corner, anchored there, and starts fully
        // transparent so the show action fades it in over 0.1 seconds.
        name ="BarChart: " + title;
        m_title = Instantiate(Resources.Load("simple3DTextFancyFont", typeof(TextMesh)),
                                                  new Vector3(-width * 0.5f, height * 0.5f),
                                                  Quaternion.identity) as TextMesh;
        m_title.name = "title";
        m_title.transform.parent = transform;
        m_title.text = title;
        m_title.anchor = TextAnchor.UpperLeft;
        m_title.fontSize = 28;
        m_title.color = new Color(textColor.r, textColor.g, textColor.b,0.0f);

        // Empty parent that groups all bars under the chart.
        m_statsArea = new GameObject();
        m_statsArea.transform.Reset();
        m_statsArea.transform.parent = transform;
        m_statsArea.name = "stats area";


        m_show.Add(new TextMeshColorAlphaInterpolation(m_title, 1.0f, 0.1f, Ease.OutCubic));
        m_hide.Add(new TextMeshColorAlphaInterpolation(m_title, 0.0f, 0.1f, Ease.OutCubic));

    }

    /// <summary>
    /// values must have no more entries than the bars built by Init; the bar count stays the same,
    /// and heights, widths and positions are recomputed with the same formulas as Init.
    /// </summary>
    public override void UpdateValues(float[] values)
    {
        float maxValue = 0.01f;
        for (int i = 0; i < values.Length; ++i)
        {
            maxValue = Mathf.Max(values[i], maxValue);
        }

        float useableHeight = height * (1.0f - m_textPercentage); ;
        float barWidth = (width*(1.0f - m_spacePercentage)) / values.Length;
        float space = (width*m_spacePercentage) / (values.Length + 2);

        Vector3 startingPosition = new Vector3((-width + barWidth) * 0.5f + space, -height * 0.5f, 0.0f);
        for (int i = 0; i < values.Length; ++i)
        {
            StatsBar statsBar = m_bars[i];
            m_bars[i].UpdateValues(values[i]);
          
            statsBar.heigth = (values[i] / maxValue) * useableHeight;
            statsBar.width = barWidth;
            statsBar.transform.localPosition = startingPosition;

            startingPosition += Vector3.right * (space + barWidth);
        }
    }

    public override void UpdateValues(float[][] values)
    {
        Debug.LogError("This method is not valid for this kind of chart");
    }

    public override void SetColor(Color color)
    {
        base.SetColor(color);
    }
}
