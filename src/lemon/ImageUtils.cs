/*
 * Draws a texture with immediate-mode GUI. The image is centred on a point given as fractions of
 * the screen size, is scaled to a fraction of the screen width, and is tinted by an alpha or by a
 * whole colour.
 */
using UnityEngine;

namespace lemon
{
    public class ImageUtils
    {
        //alpha: 0 to 1
        public static void GUIDrawImage(Texture2D image, Vector2 position, float size, float alpha)
        {
            // An alpha of 0 or less skips drawing entirely.
            if (image != null && alpha > 0)
            {
                float imageAspect = image.width / (float)image.height;
                Vector2 pivotPosition = new Vector2(position.x * Screen.width, position.y * Screen.height);
                float sizeRelativeToScreen = size * Screen.width;

                // Width is that fraction of the screen width, and height keeps the image's aspect:
                // size 0.1 on a 1000-pixel-wide screen gives 100 pixels, so a 200x100 image gets
                // 50 pixels of height.
                Vector2 finalSize = new Vector2(sizeRelativeToScreen, sizeRelativeToScreen / imageAspect);

                // Subtracting half the size centres the box: position (0.5, 0.5) on a 1000x800
                // screen puts the centre at (500, 400) and that 100x50 box's corner at (450, 375).
                Rect box = new Rect(pivotPosition.x - finalSize.x * 0.5f, pivotPosition.y - finalSize.y * 0.5f, finalSize.x, finalSize.y);


                // GUI.color tints every later GUI draw, so the previous colour is put back right
                // after drawing.
                var startColor = GUI.color;
                GUI.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
                GUI.DrawTexture(box, image);
                GUI.color = startColor;
            }
        }

        public static void GUIDrawImage(Texture2D image, Vector2 position, float size, Color color)
        {
            if (image != null)
            {
                float imageAspect = image.width / (float)image.height;
                Vector2 pivotPosition = new Vector2(position.x * Screen.width, position.y * Screen.height);
                float sizeRelativeToScreen = size * Screen.width;

                Vector2 finalSize = new Vector2(sizeRelativeToScreen, sizeRelativeToScreen / imageAspect);

                Rect box = new Rect(pivotPosition.x - finalSize.x * 0.5f, pivotPosition.y - finalSize.y * 0.5f, finalSize.x, finalSize.y);


                var startColor = GUI.color;
                GUI.color = color;
                GUI.DrawTexture(box, image);
                GUI.color = startColor;
            }
        }
    }
}
