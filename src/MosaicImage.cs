/*
 * Lays out a rows × columns grid of five enemy-style shapes, each tinted with one of the first
 * four player palette colours, optionally with a crossed pair of thin bars beneath it. Shapes and
 * colours are drawn from two bags that are reshuffled when emptied, so consecutive placements
 * never repeat a shape and, for distinct palette colours, never repeat a colour. Every renderer
 * created is switched to the transparent diffuse shader and stored in m_renderers. Update walks
 * that list to apply alpha or colour overrides whenever those values change.
 */
using UnityEngine;
using flatHeroes;
using lemon.flat;
using System.Collections.Generic;

public class MosaicImage : MonoBehaviour {

    public GameObject[] prefabsList;

	public float spaceBetweenElements = 0.4f;

	public float spaceBetweenRows = 0.4f;

	public int rows = 15;

	public int columns = 25;

	public bool bones = true;

	/// <summary>
	/// Offset from each cell's centre at which both bars are placed.
	/// </summary>
	public Vector3 boneOffset = Vector3.down * 0.2f;

    /// <summary>
    /// Applied to every stored renderer when it differs from m_previusColorAlpha; both start at 1,
    /// so nothing runs until it changes.
    /// </summary>
    public float colorAlpha = 1.0f;
    float m_previusColorAlpha = 1.0f;

    /// <summary>
    /// When changed from its last applied value, this colour replaces every renderer's colour,
    /// discarding the per-cell tints. White matches the initial previous value, so the default does
    /// nothing.
    /// </summary>
    public Color colorOverride = Color.white;
    Color m_previusColor = Color.white;

    /// <summary>
    /// Bag of shape indices 0-4 passed to GenerateObject, refilled by reshuffling once
    /// objectCounter reaches its count.
    /// </summary>
    List<int> m_objectsToShow;

    /// <summary>
    /// Bag of the first four player palette colours, consumed through colorCounter in the same way
    /// as the shape bag.
    /// </summary>
    List<Color> m_objectsColors;

    /// <summary>
    /// Every renderer made by Start and GenerateObject: one per shape, plus two more per cell when
    /// bones is on.
    /// </summary>
    List<Renderer> m_renderers;

    void Start()
	{
        m_objectsToShow = new List<int>();
        for (int i = 0; i < 5; i++)
        {
            m_objectsToShow.Add(i);
        } 

        m_objectsColors = new List<Color>();
        for (int i = 0; i < 4; i++)
        {
            m_objectsColors.Add(
            StyleManager.currentPalette.players[i]);
        }

        // Only an initial capacity. With the defaults, 375 cells produce 1125 renderers when bones
        // is on, and the list grows as needed.
        m_renderers = new List<Renderer>(32 * 16);

        int objectCounter = 0;
        int colorCounter = 0;

        // Overwritten before any refill compares them, since both bags start full and are used
        // unshuffled. The first five cells get shapes 0-4 in order, and the first four get colours
        // in palette order.
        int lastObjectId = -1;
        Color lastColor = Color.black;

        // Integer division: the default 15 rows give 7, so x starts at -2.8; 25 columns give 12,
        // so y starts at -4.8.
        Vector3 startPoint
            = new Vector3((rows / 2) * -spaceBetweenElements, (columns / 2) * -spaceBetweenRows, 0);

        for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
                // Bag empty: each slot is swapped with a random one. If the new first entry equals
                // the shape just placed, it is swapped with the last entry, which differs because
                // the bag holds distinct values.
                if (objectCounter >= m_objectsToShow.Count)
                {
                    for (int k = 0; k < m_objectsToShow.Count; k++)
                    {
                        int randomIndex = Random.Range(0, m_objectsToShow.Count);
                        int swap = m_objectsToShow[k];
                        m_objectsToShow[k] = m_objectsToShow[randomIndex];
                        m_objectsToShow[randomIndex] = swap;
                    }

                    if (lastObjectId == m_objectsToShow[0])
                    {
                        m_objectsToShow[0] = m_objectsToShow[m_objectsToShow.Count - 1];
                        m_objectsToShow[m_objectsToShow.Count - 1] = lastObjectId;
                    }

                    objectCounter = 0;
                }

                // Same refill for colours. The check uses Color ==, so the no-repeat rule holds
                // only while the four palette colours differ.
                if (colorCounter >= m_objectsColors.Count)
                {              
                    for (int k = 0; k < m_objectsColors.Count; k++)
                    {
                        int randomIndex = Random.Range(0, m_objectsColors.Count);                      
                        Color swap = m_objectsColors[k];
                        m_objectsColors[k] = m_objectsColors[randomIndex];
                        m_objectsColors[randomIndex] = swap;
                    }

                    if(lastColor == m_objectsColors[0])
                    {
                        m_objectsColors[0] = m_objectsColors[m_objectsColors.Count - 1];
                        m_objectsColors[m_objectsColors.Count - 1] = lastColor;
                    }

                    colorCounter = 0;
                }

                Vector3 currentPosition = 
                    new Vector3(j * spaceBetweenElements, i * spaceBetweenRows, 0) + startPoint;

                // Post-increment consumes the bag slot, and the placed values become the reference
                // for the next refill.
                lastObjectId = m_objectsToShow[objectCounter++];
                lastColor = m_objectsColors[colorCounter++];

                lemon.LemonObject item = GenerateObject(lastObjectId);

                item.transform.localPosition = currentPosition;

				item.transform.localScale = Vector3.one * 0.3f;

                // Replaces the enemy colour that GenerateObject assigned.
                item.color = lastColor;

				if (bones)
				{
					// Generate contours
					QuadRoundedCornersContour outContour 
						= new QuadRoundedCornersContour();
					outContour.cornerRadius = 0.014f;
					outContour.width = 0.34f;
					outContour.height = 0.04f;

					QuadRoundedCornersContour inContour 
						= new QuadRoundedCornersContour();
					inContour.cornerRadius = 0.014f;
					inContour.width = outContour.width;
					inContour.height = outContour.height;

					// Two identical bars, 0.34 by 0.04, rotated +28 and -28 degrees about z at the
					// same point, form a cross under the shape. Their renderers join m_renderers
					// so Update fading reaches them too.
					Shape upperBone = Shape.GenerateGameObject();
					upperBone.SetOutContour(outContour);
					upperBone.transform.Rotate(Vector3.forward * 28);
                    upperBone.transform.localPosition = 
                        currentPosition + boneOffset;
                    Renderer r = upperBone.GetComponent<Renderer>();
                    r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                    m_renderers.Add(r);
                    upperBone.color = lastColor;

					Shape lowerBone = Shape.GenerateGameObject();
					lowerBone.SetOutContour(inContour);
					lowerBone.transform.Rotate(Vector3.back * 28);
                    lowerBone.transform.localPosition = 
                        currentPosition + boneOffset;
                    r = lowerBone.GetComponent<Renderer>();
                    r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                    m_renderers.Add(r);
                    lowerBone.color = lastColor;
				}
			}
		}
	}

    /// <summary>
    /// Index 0 is a filled 32-segment circle, 1 a ring with inner radius 0.2, 2 a 6-segment circle,
    /// 3 a rounded square turned 45 degrees, and 4 a shape whose bottom corner radii equal half its
    /// 1.04 width, raised by 0.12. Each is coloured enemy and registered with the transparent
    /// shader. Any other index returns null, which Start never passes.
    /// </summary>
    lemon.LemonObject GenerateObject(int index)
    {       
        Color enemyColor = StyleManager.currentPalette.enemy;
        switch (index)
        {
            case 0:
                lemon.Circle circle = Object.Instantiate(
                GamePrefabs.Get().circlePrefab);
                circle.outRadius = 0.5f;
                circle.inRadius = 0.0f;
                circle.numSegments = 32;
                circle.Init();
                circle.color = enemyColor; 
                Renderer r = circle.GetComponent<Renderer>();
                r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                m_renderers.Add(r);
                return circle;
            case 1:              
                lemon.Circle circle1 = Object.Instantiate(
                GamePrefabs.Get().circlePrefab);
                circle1.outRadius = 0.5f;
                circle1.inRadius = 0.2f;
                circle1.numSegments = 32;
                circle1.Init();
                circle1.color = enemyColor;
                r = circle1.GetComponent<Renderer>();
                r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                m_renderers.Add(r);
                return circle1;
            case 2:
                lemon.Circle circle2 = Object.Instantiate(
                 GamePrefabs.Get().circlePrefab);
                circle2.outRadius = 0.5f;
                circle2.inRadius = 0.0f;
                circle2.numSegments = 6;
                circle2.Init();
                circle2.color = enemyColor;
                r = circle2.GetComponent<Renderer>();
                r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                m_renderers.Add(r);
                return circle2;
            case 3:
                var shapeContour = new QuadRoundedCornersContour();
                shapeContour.cornerRadius = 0.04f;
                shapeContour.width = 0.7f;
                shapeContour.height = 0.7f;
                shapeContour.transform.Rotate(Vector3.back * 45);

                Shape shape = Shape.GenerateGameObject();
                shape.SetOutContour(shapeContour);
                shape.color = enemyColor;
                r = shape.GetComponent<Renderer>();
                r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                m_renderers.Add(r);
                return shape;
            case 4:
                var shapeContour1 = new QuadRoundedCornersContour();
                shapeContour1.cornerRadius = 0.08f;
                shapeContour1.cornerDownLeftRadius = 0.52f;
                shapeContour1.cornerDownRightRadius = 0.52f;
                shapeContour1.width = 1.04f;
                shapeContour1.height = 0.6f;
                shapeContour1.transform.localPosition = Vector3.up * 0.12f;
                Shape shape1 = Shape.GenerateGameObject();
                shape1.SetOutContour(shapeContour1);
                shape1.color = enemyColor;
                r = shape1.GetComponent<Renderer>();
                r.material.shader = lemon.ShaderUtils.transparentDiffuse;
                m_renderers.Add(r);
                return shape1;                
            default:
                return null;
        }
    }

    /// <summary>
    /// Each loop runs only on a frame where its value differs from the last applied one. Reading
    /// Renderer.material gives each renderer its own material instance, so colours stay per
    /// renderer.
    /// </summary>
    void Update()
    {
        if (colorAlpha != m_previusColorAlpha)
        {
            for (int i = 0; i < m_renderers.Count; i++)
            {
                Renderer r = m_renderers[i];
                // Keeps each renderer's current rgb and replaces only alpha.
                Color c = r.material.color;
                c = new Color(c.r, c.g, c.b, colorAlpha);
                r.material.color = c;
            }

            m_previusColorAlpha = colorAlpha;
        }

        if (colorOverride != m_previusColor)
        {
            for (int i = 0; i < m_renderers.Count; i++)
            {
                Renderer r = m_renderers[i];
                Color c = colorOverride;
                // Uses the current colorAlpha rather than the override's own alpha.
                c = new Color(c.r, c.g, c.b, colorAlpha);
                r.material.color = c;
            }

            m_previusColor = colorOverride;
        }
    }
}
