using UnityEngine;

//-- This is the parent class for the different manners of work in Unity
//-- Basically the image is an array of textures which could be used as an animation or 
//not depending on the fps value. In this way (if fps > 0) we have to switch the texture depending 
//on how much time has passed
public class ImageObjectBase : lemon.LemonObject
{
  protected Texture2D[] m_images = new Texture2D[1];


  /// <summary>
  /// Setting a single image replaces any animation array with a one-slot array.
  /// </summary>
  public Texture2D image
  {
    get{ return m_images[0]; }
    set{ 
      if( m_images == null || m_images.Length != 1 ) 
        m_images = new Texture2D[1]; 

      m_images[0] = value;
      OnImageSet();
    }
  }

  public Texture2D[] imageCollection
  {
    get{ return m_images; }
    set{ 
      // Arrays assigned here are kept by reference, not copied.
      m_images = value; 
      OnImageSet();
    }
  }

  //-- In case of an animation, fps is the number of images per second
  public float fps = 0f;

  //-- Just an alpha value for the image
  public float alpha
  {
    // Only alpha changes; the current RGB is kept.
    set{  color = new Color(color.r, color.g, color.b, value); }
  }

  /// <summary>
  /// Sets white last so the image starts drawn with its own texture colours.
  /// </summary>
  protected virtual void Init()
  {
    GenerateFadeMovementShow(0.2f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.down * 0.08f);  
    SetColor(Color.white);

  }

  protected virtual void OnImageSet()
  {}
}
