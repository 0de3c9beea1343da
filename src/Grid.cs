/*
 * Lays out LemonObjects as children in a grid of columns and rows and gathers their show actions
 * into one staggered show. Init must run before SetObject to allocate the column arrays; SetObject
 * then stores, parents and places each object, and queues its Show with a delay that grows with
 * the object's world distance from showCenterPoint.
 */
using UnityEngine;

public class Grid : lemon.LemonObject
{
  lemon.LemonObject[][] m_quadrillaterals;

  public Anchor anchor;

  /// <summary>
  /// The setter only stores the value; objects already placed keep their positions, so set cell
  /// sizes before calling SetObject.
  /// </summary>
  public float cellHeigth { get{ return m_cellHeight; } set { OnCellHeightChange(value); } }
  float m_cellHeight = 1f;

  public float cellWidth { get{ return m_cellWidth; } set { OnCellWidthChange(value); } }
  float m_cellWidth = 1f;

  public Vector3 showCenterPoint = Vector3.zero;
  public float showDelayFactor = 0.1f;

  public enum Anchor
  {
    UpperCenter
  }

  public static Grid GenerateGameObject()
  {
    var go = new GameObject();
    Grid grid = go.AddComponent<Grid>();
    return grid;
  }

  public void Init( int numColums, int numRows)
  {
    name = "grid";
    m_quadrillaterals = new lemon.LemonObject[numColums][]; 
    for( int i = 0; i < numColums; i++ )
    {
      m_quadrillaterals[i] = new lemon.LemonObject[numRows];
    }
  }

  public void SetObject( int collum, int row, lemon.LemonObject lemonObject )
  {
    m_quadrillaterals[collum][row] = lemonObject;
    lemonObject.transform.parent = transform;

    float initialX = 0f;
    float initialY = 0f;

    switch( anchor )
    {
      case Anchor.UpperCenter:
        // Centres the columns on the origin: with 4 columns of width 1, initialX is -2, so column
        // 0 sits at x -1.5 and column 3 at 1.5.
        initialX = -m_cellWidth * m_quadrillaterals.Length * 0.5f;
        initialY = 0f;
        break;
    }

    lemonObject.transform.localPosition = new Vector3(initialX + collum * m_cellWidth + m_cellWidth * 0.5f, 
      initialY + row * - m_cellHeight - m_cellHeight * 0.5f, 0f);

    // Uses the world position, so the delay depends on where the grid already sits when SetObject
    // is called.
    var magnitud =(lemonObject.transform.position - showCenterPoint).magnitude;
    var delay =  magnitud * showDelayFactor;
    var show = new lemon.DelayedAction(lemonObject.Show(), delay);

    m_show.Add(show);
  }

  public override lemon.Action Show()
  {
    return m_show;
  }

  public override lemon.Action Hide()
  {
    return m_hide;
  }

  void OnCellWidthChange( float newWidth )
  {
    m_cellWidth = newWidth;
  }

  void OnCellHeightChange( float newHeight )
  {
    m_cellHeight = newHeight;
  }

  public override void SetColor( Color color )
  {
    base.SetColor(color);

    Debug.LogWarning("color change has no effect in this object (" + this.GetType() + ")" );
  }

}
