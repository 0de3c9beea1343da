using UnityEngine;

//-- This is a quad 3d object to load images in a 3D world.
public class ImageObject3DQuad : ImageObjectBase
{
  Renderer m_myRenderer;
  int m_lastSetImage = -1;

  public static ImageObject3DQuad GenerateObject( bool hasAlpha )
  {
    var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
    go.name = "ImageObject3DQuad";

    //-- Quad object is generate with collider, so we have to remove it
    Destroy(go.GetComponent<Collider>());
    go.transform.localScale = Vector3.one * 0.02f;
    go.transform.localPosition = Vector3.zero;

    var imageObject = go.AddComponent<ImageObject3DQuad>();
    imageObject.m_myRenderer = go.GetComponent<MeshRenderer>();

    //-- If the image has alpha assign a shader which masks the transparent colors
    if( hasAlpha )
    {
      // Accessing material creates a per-renderer instance, so the shader and colour changes here
      // do not affect other quads.
      imageObject.m_myRenderer.material.shader = lemon.ShaderUtils.transparentDiffuse;
    }
    
    imageObject.Init();

    return imageObject;
  }

  //-- Static overload for direct image generation
  public static ImageObject3DQuad GenerateObject( Texture2D image, bool hasAlpha )
  {
    ImageObject3DQuad imageObject = GenerateObject(hasAlpha);
    imageObject.image = image;
    return imageObject;
  }


  //-- This function is executed always an image is set (in the beginning, or when the images change)
  // In this class we want to load the first image
  protected override void OnImageSet()
  {
    base.OnImageSet();
    // Shows the first frame immediately; Update takes over only when there are several images and
    // fps > 0.
    m_myRenderer.material.mainTexture = m_images[0];
  }

  public override void SetColor( Color color )
  {
    base.SetColor(color);
    m_myRenderer.material.color = color;
  }

  void Update()
  {
    int imageLength = m_images.Length;

    //-- There is more than one image, and a particular fps is specified, hence we have to change
    // images in order to create an animation
    if( imageLength > 1 && fps > 0 )
    {
      // Frames are spaced over imageLength - 1 intervals: 5 images at 10 fps loop every 0.4 s.
      // Rounding gives the first and last frames half an interval each, so the wrap shows them
      // back to back.
      float totalTime = (imageLength-1) / fps;
      float time = Mathf.Repeat(Time.realtimeSinceStartup, totalTime);
      float percent = time / totalTime;

      int indexImage = Mathf.RoundToInt( percent * (imageLength -1) );
      // Only touches the material when the frame index actually changes.
      if( m_lastSetImage != indexImage )
      {
        m_myRenderer.material.mainTexture = m_images[indexImage];
        m_lastSetImage = indexImage;
      }
    }
  }
}
