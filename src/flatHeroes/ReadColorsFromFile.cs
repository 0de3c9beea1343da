/*
 * Builds a palette from an image. Start loads the image named after m_paletteName from the working
 * directory and creates eight colored bars. Pressing X groups the pixels into color clusters
 * within a tolerance, sorts them by area and paints the eight largest onto the bars. Shift+C
 * copies C# code declaring a Palette with those colors to the clipboard, and Space toggles a
 * slider for the tolerance. X must come before Shift+C, because GenerateCode reads the
 * m_mainColors entries that RecheckColors fills.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
public class ReadColorsFromFile : MonoBehaviour {

	/// <summary>
	/// Used only to reach the clipboard: its text is set, selected and copied.
	/// </summary>
	TextEditor m_textEditor;
	
	public Quadrilateral[]  coloredElements;
    Texture2D  m_texture;
    ColorArea[] m_mainColors;
    bool m_showingOptions;
    
    string m_paletteName = "Vellerix";
    /// <summary>
    /// Upper bound on the squared RGB distance for a pixel to join a cluster; 0.1 allows a distance
    /// below about 0.316.
    /// </summary>
    float m_tolerance = 0.1f;
    
    /// <summary>
    /// One cluster: its running mean color and its pixel count.
    /// </summary>
    class ColorArea
    {
        public Color color;
        public float area;
        
        public ColorArea(Color color, float area)
        {
            this.color = color;
            this.area = area;
        }
    }
    
	void Start ()
	{
		m_textEditor = new TextEditor();
		m_texture = LoadImage(m_paletteName + ".png");
		
        m_mainColors = new ColorArea[8];
		coloredElements = new Quadrilateral[8];
		
		for (int i = 0; i < coloredElements.Length; i++) 
		{
			// The bars stack along y at x = -1, one unit apart.
			Vector3 position = new Vector3(-1f, i, 0);
			coloredElements[i] = Quadrilateral.GenerateGameObject();
			coloredElements[i].transform.position = position;
			coloredElements[i].name = "colorBar"+i;
		}
    }    
	
	void Update () {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            m_showingOptions = !m_showingOptions;
        }

		if(Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.C))
		{
            // Entries 0 to 3 become the player colors, then 4 background, 5 special, 6 attack and
            // 7 enemy, so the largest cluster becomes the first player color.
            m_textEditor.text = GenerateCode();
	        m_textEditor.SelectAll();
            m_textEditor.Copy();
		}

        if (Input.GetKeyDown(KeyCode.X))
        {
            RecheckColors();
        }
    }

    void OnGUI()
    {
        if (m_showingOptions)
        {
            m_tolerance = GUILayout.VerticalSlider(m_tolerance, 0, 1);    
        }
    }

    string GenerateCode()
    {
        string stringToEdit = string.Empty;

        stringToEdit += "Palette " + m_paletteName + " = new Palette (\""+ m_paletteName+"\");\n";
        stringToEdit += m_paletteName + ".players[0] = new Color(" + m_mainColors[0].color.r + "f, " + m_mainColors[0].color.g + "f,  " + m_mainColors[0].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".players[1] = new Color(" + m_mainColors[1].color.r + "f, " + m_mainColors[1].color.g + "f,  " + m_mainColors[1].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".players[2] = new Color(" + m_mainColors[2].color.r + "f, " + m_mainColors[2].color.g + "f,  " + m_mainColors[2].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".players[3] = new Color(" + m_mainColors[3].color.r + "f, " + m_mainColors[3].color.g + "f,  " + m_mainColors[3].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".background = new Color(" + m_mainColors[4].color.r + "f, " + m_mainColors[4].color.g + "f,  " + m_mainColors[4].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".special = new Color(" + m_mainColors[5].color.r + "f, " + m_mainColors[5].color.g + "f,  " + m_mainColors[5].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".attack = new Color(" + m_mainColors[6].color.r + "f, " + m_mainColors[6].color.g + "f,  " + m_mainColors[6].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += m_paletteName + ".enemy = new Color(" + m_mainColors[7].color.r + "f, " + m_mainColors[7].color.g + "f,  " + m_mainColors[7].color.b + "f, 1.0f) * lightCorrection;\n";
        stringToEdit += "AddPalette(" + m_paletteName + ");";

        return stringToEdit;
    }
    
    void RecheckColors()
    {
        // m_texture is the palette's picture read at Start; with no picture there it is null.
        List<ColorArea> result = ReadColors(m_texture, m_tolerance);
        // Sorts largest area first, using CompareColorAreas.
        result.Sort(CompareColorAreas);
        
        for(int i=0; i<m_mainColors.Length; i++)
        {
            if(i < result.Count)
            {
                m_mainColors[i] = result[i];
            }
            else
            {
                // When there are fewer than eight clusters, the remaining slots become magenta
                // with area 0.
                m_mainColors[i] = new ColorArea(Color.magenta,0);
            }
        }
        
        for(int i=0; i<coloredElements.Length; i++)
        {
            coloredElements[i].GetComponent<Renderer>().material.color = m_mainColors[i].color;
        }
        
    }

    Texture2D LoadImage(string filePath)
    {
        if (File.Exists(filePath))
        {
            Texture2D texture = new Texture2D(2, 2);
            // LoadImage replaces the texture's 2x2 size with the image's own dimensions.
            texture.LoadImage(File.ReadAllBytes(filePath));
            return texture;
        }

        return null;
    }

    List<ColorArea> ReadColors(Texture2D texture, float tolerance)
    {
        List<ColorArea> colorAreas = new List<ColorArea>();
        
        for (int i = 0; i < texture.height; i++)
        {
            for (int j = 0; j < texture.width; j++)
            {
                int index = -1;
                
                Color c = texture.GetPixel(j, i);
                // With tolerance 0 no matching is tried, so each pixel becomes its own cluster.
                if (tolerance > 0)
                {
                    // First fit: a pixel joins the first cluster within tolerance, not the nearest
                    // one.
                    for(int k=0; k<colorAreas.Count; k++)
                    {
                        ColorArea colorArea = colorAreas[k];
                        float dif = Mathf.Pow (colorArea.color.r - c.r, 2) + Mathf.Pow (colorArea.color.g - c.g, 2) + Mathf.Pow (colorArea.color.b - c.b, 2);
                        if (dif < tolerance)
                        {
                            colorArea.area = colorArea.area+1;
                            // Lerping by 1/area keeps a running mean: the second pixel moves the
                            // color halfway toward it, the third a third of the way.
                            colorArea.color = Color.Lerp(colorArea.color, c, 1f/colorArea.area);
                            index = k;
                            break;
                        }
                    }
                }
                
                if(index == -1)
                {
                    colorAreas.Add (new ColorArea(c,1));
                }
            }
        }
    
            return colorAreas;
        }

    int CompareColorAreas(ColorArea a, ColorArea b)
    {
        // The reversed sign sorts larger areas first.
        if (a.area < b.area)
        {
            return 1;
        }
        else if (a.area > b.area)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }
}
}
