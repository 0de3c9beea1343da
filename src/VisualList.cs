using System.Collections.Generic;
using UnityEngine;

//--  Manage a list of objects implementing LemonObject, adding to a certain direction, with a space between element
public class VisualList<T>  where T : lemon.LemonObject
{
  protected List<T> m_objects;

  lemon.ActionParallelList m_show;
  lemon.ActionParallelList m_hide;

  lemon.PlaceDirectionAction<T> m_placeObjects;

  public Vector3 startPosition;
  public Vector3 listDirection;

  public float timeBetweenShowAnimations = 0.2f;
  public float timeBetweenHideAnimations = 0.1f;

  public float spaceBetweenObjects = 0.2f;


  public VisualList( List<T> objects )
  {
    this.m_objects = objects;
    m_placeObjects = new lemon.PlaceDirectionAction<T>(this.m_objects);
    m_show = new lemon.ActionParallelList();
    m_hide = new lemon.ActionParallelList();
  }

  public VisualList()
  {
    this.m_objects = new List<T>();
    m_placeObjects = new lemon.PlaceDirectionAction<T>(this.m_objects);
    m_show = new lemon.ActionParallelList();
    m_hide = new lemon.ActionParallelList();
  }

  public int Count
  {
    get{ return m_objects.Count; }
  }

  public void Add( T element )
  {
    m_objects.Add(element);
    UpdateActions();
  }

  //-- Sometimes you dont need to add at the end of list, so you can provide the particular index
  //-- Notice that this kind of insert change the actual length and generate new objects for actions (bad for GC)
  public void Add( T element, uint index )
  {
    int indexInt = (int) index;
    // An index past the end is clamped, so the element is appended instead.
    if( index >= m_objects.Count )
    {
      Debug.LogWarning("Adding an element to a list in an index major than list size");
      indexInt = m_objects.Count;
    }

    m_objects.Insert(indexInt,element);
    UpdateActions();
  }

  public void Remove( T element )
  {
    m_objects.Remove(element);
    UpdateActions();
  }

  public T Get( int index )
  {
    return m_objects[index];
  }

  public lemon.Action Show()
  {
    return m_show;
  }

  public lemon.Action Hide()
  {
    return m_hide;
  }

  /// <summary>
  /// Must be called again after changing startPosition, listDirection, spacing or timings; those
  /// fields are only copied here.
  /// </summary>
  public void UpdateActions()
  {
    m_show.Clear();
    m_hide.Clear();
    int length = m_objects.Count;

    //-- Add the vectors to a parallel simultaneous action 
    m_placeObjects.startPosition = startPosition;
    m_placeObjects.placeDirection = listDirection;
    m_placeObjects.spaceBetweenObjects = spaceBetweenObjects;
    m_show.Add(m_placeObjects);

    //-- Add incrementing delay since this actions are parallels and we want to differentiate 
    // appear of each element
    float showDelay = 0f;
    float hideDelay = 0f;
    // Show delays run from first to last element, while hide runs from last to first, so the list
    // hides in reverse of how it appeared.
    for( int i = 0; i < length; i++ )
    {
      //-- An action of "activate and show" is needed since at the begining all elements are deactivated
      // and we want to show them
      m_show.Add( new lemon.DelayedAction(new lemon.ActivateAndShowAction(m_objects[i]), showDelay) );
      showDelay += timeBetweenShowAnimations;
  
      //-- Generate actions to flip the list animation, like a "stack" behavior
      m_hide.Add(new lemon.DelayedAction(new lemon.HideAndDeactivateAction(m_objects[length - i - 1]), hideDelay));
      hideDelay += timeBetweenHideAnimations;
    }
  }
}
