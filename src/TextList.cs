/*
 * Builds a title and a vertical list of text lines as children, then positions them and rebuilds
 * the list's show and hide actions. Init creates the title and an empty element list and must come
 * before AddElement; added lines sit at the origin until UpdateLayout runs Format and then
 * UpdateAnims.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextList : lemon.LemonObject
{
  public Align align;
  public FontType defaultFont = FontType.CorbertRegular;
  public float height;
  public Color defaultTextColor;

  public Vector3 stepSize = Vector3.zero;
  public float titleSize = -1f;
  
  //--- Public properties
  public TextObject title {get; private set;}
  public List<TextObject> elements {get; private set;}

  public static TextList GenerateObject( string tittle, float height)
  {
    return GenerateObject(tittle, height, Color.black);
  }

  public static TextList GenerateObject( string tittle, float height, Color defaultTextColor )
  {
    TextList textList = lemon.GameObjectUtils.GenerateObjectWithComponent<TextList>();
    textList.Init(tittle, height, defaultTextColor);
    return textList;
  }

  //--- Member Functions
  public void Init( string tittle, float height, Color defaultTextColor )
  {
    name = tittle;
    this.defaultTextColor = defaultTextColor;
    this.title = CreateText(tittle);
    this.height = height;
    elements = new List<TextObject>();
  }

  public void AddElement( string text )
  {
    elements.Add(CreateText(text));
  }

  public void UpdateLayout()
  {
    Format();
    UpdateAnims();
  }

  public enum Align
  {
    Top,
    Middle,
    Bottom
  }

  void Format()
  {
    Vector3 initialPos = Vector3.zero;
    // The default step shares height among the title and every element: height 2 with 3 elements
    // gives 0.5 downward; with no elements it is the whole height.
    Vector3 minStepSingleElement = Vector3.down * height / (elements.Count+1);

    // A non-zero stepSize replaces the computed step and skips alignment, so the title stays at
    // the local origin.
    if( stepSize.sqrMagnitude != 0 )//absolute step
    {
      minStepSingleElement = stepSize;
    }
    else
    {
      switch( align )
      {
        case Align.Top:
          // With Top, height 2 and 3 elements, the title lands at y 1 and the elements at 0.5, 0
          // and -0.5.
          initialPos = Vector3.up * 0.5f * height;
          break;
        case Align.Middle:
          initialPos = Vector3.zero;
          break;
        case Align.Bottom:
          initialPos = Vector3.down * 0.5f * height;
          break;
      }
    }

    title.transform.localPosition = initialPos;

    // -1 means use the element step; any other value sets a fixed downward gap between the title
    // and the first element.
    if( titleSize == -1f )
    {
      initialPos += minStepSingleElement;
    }
    else
    {
      initialPos += Vector3.down * titleSize;
    }

    for( int i = 0; i < elements.Count; i++ )
    {
      elements[i].transform.localPosition = initialPos;
      initialPos += minStepSingleElement;
    }
  }

  void UpdateAnims()
  {
    // Clearing first stops repeated UpdateLayout calls from stacking duplicate actions.
    m_show.Clear();
    m_hide.Clear();

    title.GenerateFadeMovementShow(0.2f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.left * 0.08f, Vector3.right * 0.08f);
    m_show.Add(title.Show());
    m_hide.Add(title.Hide());

    for( int i = 0; i < elements.Count; ++i )
    {
      elements[i].GenerateFadeMovementShow(0.2f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.up * 0.08f, Vector3.down * 0.08f);
    }
  }

  public TextObject CreateText( string name )
  {
    return CreateText(name,name, defaultFont);
  }

  public TextObject CreateText( string name, FontType font )
  {
    return CreateText(name, name, font);
  }

  public TextObject CreateText( string name, string key, FontType font )
  {
    TextObject textObject = TextObject.GenerateObject(font);
    textObject.name = name;

    textObject.text = name;
    textObject.textMesh.fontSize = 32;
    textObject.textMesh.alignment = TextAlignment.Center;
    // MiddleLeft makes each localPosition the left edge of its text, so lines line up on x.
    textObject.textMesh.anchor = TextAnchor.MiddleLeft;
    textObject.SetOpaqueColor(defaultTextColor);
    // Parenting and resetting the local transform makes the positions set by Format relative to
    // the list.
    textObject.transform.parent = transform;
    textObject.transform.localScale = Vector3.one * 0.08f;
    textObject.transform.localPosition = Vector3.zero;
    textObject.transform.localRotation = Quaternion.identity;

    return textObject;
  }
}
