/*
 * Test component that, on Start, builds a rounded-corner quadrilateral contour and a Shape
 * outlined by it under this object with a Transparent/Diffuse shader, then copies the inspector's
 * size and four corner radii onto that contour every frame.
 */
using UnityEngine;
using lemon;
using lemon.flat;

public class ShapeTest : MonoBehaviour
{
    public QuadRoundedCornersContour quadrilateral;

    public Shape shape;

    public float heigth = 1;
    public float width = 3;

    [Range(0, 1)]
    public float topLeftCorner = 0.2f;
    [Range(0, 1)]
    public float topRightCorner = 0.2f;
    [Range(0, 1)]
    public float downLeftCorner = 0.2f;
    [Range(0, 1)]
    public float downRightCorner = 0.2f;

    void Start()
    {
        quadrilateral = new QuadRoundedCornersContour();
        quadrilateral.width = 1;
        quadrilateral.height = 1;

        quadrilateral.cornerTopLeftRadius = 0.2f;
        quadrilateral.numSegmentsPerCorner = 12;

        shape = Shape.GenerateGameObject();
        shape.SetOutContour(quadrilateral);

        shape.transform.parent = transform;
        shape.transform.Reset();
        shape.GetComponent<Renderer>().material.shader = Shader.Find("Transparent/Diffuse");
    }

    void Update()
    {
        // Start's 1 by 1 size and 0.2 top-left radius last only until this first copy; with the
        // defaults the contour then becomes width 3 and heigth 1.
        quadrilateral.height = heigth;
        quadrilateral.width = width;
        quadrilateral.cornerTopLeftRadius = topLeftCorner;
        quadrilateral.cornerTopRightRadius = topRightCorner;
        quadrilateral.cornerDownLeftRadius = downLeftCorner;
        quadrilateral.cornerDownRightRadius = downRightCorner;
    }
}
