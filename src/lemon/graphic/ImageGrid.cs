/*
 * Lays out TextureFrames left to right in rows under this object and queues their staggered
 * fade-in shows and their hides. The path-based Init generates one frame per file and passes the
 * frames to the frame-based Init, which does all placement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace lemon.graphic
{
  public class ImageGrid : LemonObject
  {
    List<TextureFrame> m_imageFrames;

    public float widthLimit = 0f;//in world coordinates, 0 means no limit
    public float heightLimit = 0f;
    public float spaceBetweenImages = 0.06f;

    public float showDelayFactor = 0.1f;

    public enum Anchor
    {
      UpperCenter
    }

    public static ImageGrid GenerateGameObject()
    {
      var go = new GameObject();
      var grid = go.AddComponent<ImageGrid>();
      return grid;
    }

    public void Init( List<string> textureFilePaths )
    {
      List<TextureFrame> imageFrames = new List<TextureFrame>(textureFilePaths.Count);
      for( int i = 0; i < textureFilePaths.Count; i++ )
      {
        TextureFrame textFrame = TextureFrame.GenerateGameObject(textureFilePaths[i]);
        imageFrames.Add(textFrame);
      }

      Init(imageFrames);
    }

    public void Init( List<TextureFrame> imageFrames )
    {
      name = "image grid";
      m_imageFrames = imageFrames;

      // Rows are spaced 1 plus spacing apart, so frames are laid out as one unit tall and
      // aspectRatio wide.
      Vector3 currentAccumPosition = new Vector3(0f, -0.5f, 0f);
      float currentAccumDelay = 0;
      for( int i = 0; i < imageFrames.Count; i++ )
      {
        TextureFrame textFrame = m_imageFrames[i];

        textFrame.transform.SetParentAndReset(transform);
        // Centres each frame half its aspect ratio past the running x: aspect 1.5 puts it at 0.75,
        // and the next frame starts at 1.56 with the default spacing.
        textFrame.transform.localPosition = currentAccumPosition + Vector3.right * (textFrame.aspectRatio * 0.5f);
        currentAccumPosition += new Vector3(textFrame.aspectRatio + spaceBetweenImages, 0f);

        // The check runs after placing, so the frame that crosses widthLimit stays in its row and
        // the next one starts a new row at x 0, 1 plus spacing lower.
        if( widthLimit > 0f && currentAccumPosition.x >= widthLimit )
        {
          currentAccumPosition = new Vector3(0f,
            currentAccumPosition.y - 1f - spaceBetweenImages, 0f);
        }

        textFrame.GenerateFadeMovementShow3(0.4f, 0.4f, lemon.Ease.OutQuad, lemon.Ease.OutQuad, Vector3.up * 0.1f);
        // Starting fully transparent keeps each frame invisible until its show runs.
        textFrame.color = new Color(1f, 1f, 1f, 0f);
        m_show.AddWithDelay(textFrame.Show(), currentAccumDelay);
        m_hide.Add(textFrame.Hide());
        // Each frame's show starts spaceBetweenImages seconds after the previous one.
        currentAccumDelay += spaceBetweenImages;
      }
    }

    public override void SetColor( Color color )
    {
      base.SetColor(color);

      Debug.LogWarning("color change has no effect in this object (" + this.GetType() + ")" );
    }
  }
}
