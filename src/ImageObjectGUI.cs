using UnityEngine;

//-- This kind of image object is selected to be drawn in OnGUI. In other words it just works with 2D.
public class ImageObjectGUI : ImageObjectBase
{
  public ImageObjectGUI()
  {}

  public static ImageObjectGUI GenerateObject()
  {
    var go = new GameObject();
    go.name = "ImageObjectGUI";

    // A new empty GameObject has no collider, so there is nothing to remove here.
    Destroy(go.GetComponent<Collider>());
    go.transform.localScale = Vector3.one * 0.02f;
    go.transform.localPosition = Vector3.zero;

    var imageObject = go.AddComponent<ImageObjectGUI>();
    imageObject.Init();

    return imageObject;
  }

  public static ImageObjectGUI GenerateObject( Texture2D image )
  {
    ImageObjectGUI imageObject = GenerateObject();
    imageObject.image = image;
    return imageObject;
  }

  void OnGUI()
  {
    if( m_images != null )
    {
      int indexImage = 0;
      int imageLength = m_images.Length;

      //-- This is just for animations
      if( imageLength > 1 && fps > 0 )
      {
        // Same frame timing as the 3D quad: imageLength - 1 intervals, looping on real time so
        // pausing the game does not stop it.
        float totalTime = (imageLength-1) / fps;
        float time = Mathf.Repeat(Time.realtimeSinceStartup, totalTime);
        float percent = time / totalTime;

        indexImage = Mathf.RoundToInt( percent * (imageLength -1) );
      }

      //-- We dont care about the Z for GUI images, so we just take the X and Y of the object position and scale
      Vector2 referenceCenter = new Vector2(
        transform.position.x + 0.5f, 
        1f-(transform.position.y + 0.5f) );

      lemon.ImageUtils.GUIDrawImage(
        m_images[indexImage], 
        referenceCenter,
        transform.localScale.x, 
        color);
    }
  }
}
