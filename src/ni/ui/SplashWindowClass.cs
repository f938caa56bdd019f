/*
 * Builds a splash window that shows a PNG loaded from disk, scaled to cover the screen area. The
 * static build method creates the object and runs its creation hook. showSplash adds a
 * SpriteRenderer, tries to load the named image from the Common resources folder and turns it into
 * a centered sprite. resizeSprite then scales that sprite again whenever the screen size changes.
 */
using System.IO;
using UnityEngine;
using Animation2;
using Events;
using ni.events;
using ni.camera;

namespace ni.ui
{
    public abstract class SplashWindowClass : SplashWindow
    {
        /// <summary>
        /// Creation is split into allocation and construct, so onObjectCreated runs on the new
        /// object before it is returned.
        /// </summary>
        public static SplashWindow build()
        {
            var ret = startObjectCreation<SplashWindow>();
            construct(ret);
            return ret;
        }

        public static void construct(SplashWindow baseObject)
        {
            baseObject.onObjectCreated();
        }
    } 

    public class SplashWindow : UIWindowBaseObject
    {
        private SpriteRenderer mySpriteRenderer;

        public void showSplash(string splashName)
        {
            // Each call adds a SpriteRenderer and keeps the latest one; resizeSprite works on that
            // renderer.
            mySpriteRenderer = addComponent<SpriteRenderer>();
            try
            {
                string filePath = "Assets/Resources/Common/" + splashName + ".png";
                if (File.Exists(filePath))
                {
                    var fileData = File.ReadAllBytes(filePath);
                    // The 128 by 128 size is only a placeholder; LoadImage resizes the texture to
                    // the decoded image.
                    var tex = new Texture2D(128, 128, TextureFormat.ARGB32, false);
                    tex.LoadImage(fileData);
                    tex.name = PathUtils.GetFileNameWithoutExtension(filePath);
                    // The pivot at (0.5, 0.5) centers the sprite on the window's origin.
                    var newSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    tex = null;
                    mySpriteRenderer.sprite = newSprite;
                }
            }
            catch
            {
            }
            // Runs even when no file was loaded; resizeSprite then skips a sprite that is
            // null.
            resizeSprite();
        }

        protected override void onChangeScreenSize(SerializerEventOne evt)
        {
            resizeSprite();
        }

        private void resizeSprite()
        {
            if (mySpriteRenderer.sprite == null)
            {
                return;
            }
            Vector3 spriteSize = mySpriteRenderer.sprite.bounds.size;

            // Uses the per-axis ratio of the screen extent (twice the max X and Y from
            // CameraUtils) to the sprite size.
            float resizeX = 2 * CameraUtils.getMaxX21x9() / spriteSize.x;
            float resizeY = 2 * CameraUtils.getMaxY() / spriteSize.y;

            // Taking the larger ratio makes the sprite cover both axes and overflow one. Example:
            // a sprite 10 by 5 with extents 40 and 10 gives ratios 4 and 2, so the scale is 4.
            float resize = Mathf.Max(resizeX, resizeY);
            
            transform.localScale = new Vector3(resize, resize, 1);
            // Recentered at z -1 each time it is scaled.
            transform.localPosition = new Vector3(0, 0, -1);
        }
    }
}
