// Stand-in for Unity's UnityEngine.Texture2D (Unity can't be had here): an image of a size whose
// pixels are kept in memory once set; a pixel never set is blank. Nothing is drawn.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        /// <summary>What Unity fills a new texture with: light grey, partly opaque.</summary>
        private static readonly Color ourBlank = new Color(205f / 255f, 205f / 255f, 205f / 255f, 205f / 255f);

        private static Texture2D ourWhiteTexture;

        /// <summary>Unity's shared 4x4 texture of white pixels.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (ourWhiteTexture == null)
                {
                    ourWhiteTexture = new Texture2D(4, 4);
                    for (int y = 0; y < 4; y++) for (int x = 0; x < 4; x++) ourWhiteTexture.SetPixel(x, y, Color.white);
                }
                return ourWhiteTexture;
            }
        }

        // Row by row from the bottom left, as Unity orders them; null while every pixel is blank.
        private Color[] myPixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Makes the texture that size, every pixel blank.</summary>
        internal void reinitialize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            myPixels = null;
        }

        private Color[] pixels()
        {
            if (myPixels == null)
            {
                myPixels = new Color[width * height];
                for (int i = 0; i < myPixels.Length; i++) myPixels[i] = ourBlank;
            }
            return myPixels;
        }

        /// <summary>Coordinates outside the texture wrap around (Unity's default wrap mode, Repeat).</summary>
        public Color GetPixel(int x, int y)
        {
            if (myPixels == null) return ourBlank;
            return myPixels[wrap(y, height) * width + wrap(x, width)];
        }

        private static int wrap(int value, int size)
        {
            int result = value % size;
            return result < 0 ? result + size : result;
        }

        /// <summary>Coordinates outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels()[y * width + x] = color;
        }

        /// <summary>Every pixel, row by row from the bottom left.</summary>
        public Color[] GetPixels()
        {
            return (Color[]) pixels().Clone();
        }

        /// <summary>Fills the block of blockWidth by blockHeight at (x, y) from colors, row by row.</summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int row = 0; row < blockHeight; row++)
            {
                for (int column = 0; column < blockWidth; column++)
                {
                    SetPixel(x + column, y + row, colors[row * blockWidth + column]);
                }
            }
        }

        /// <summary>Sends the pixels to the graphics card in Unity; nothing to do here.</summary>
        public void Apply()
        {
        }

        /// <summary>Reads from the screen (RenderTexture.active) in Unity; nothing is rendered here, so the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Makes this texture an atlas of the given ones: they are laid out in rows, left to right in
        /// their order, a row no wider than maximumAtlasSize, padding pixels apart, and copied in.
        /// Returns where each one went, in fractions of the atlas (0..1). Unlike Unity, an atlas
        /// that would be taller than maximumAtlasSize is not scaled down.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            int[] xs = new int[textures.Length];
            int[] ys = new int[textures.Length];
            int x = 0, y = 0, rowHeight = 0, atlasWidth = 1, atlasHeight = 1;
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D texture = textures[i];
                if (x > 0 && x + texture.width > maximumAtlasSize)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                xs[i] = x;
                ys[i] = y;
                x += texture.width + padding;
                rowHeight = Math.Max(rowHeight, texture.height);
                atlasWidth = Math.Max(atlasWidth, xs[i] + texture.width);
                atlasHeight = Math.Max(atlasHeight, y + texture.height);
            }
            reinitialize(atlasWidth, atlasHeight);
            Rect[] rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D texture = textures[i];
                SetPixels(xs[i], ys[i], texture.width, texture.height, texture.GetPixels());
                rects[i] = new Rect((float) xs[i] / atlasWidth, (float) ys[i] / atlasHeight, (float) texture.width / atlasWidth, (float) texture.height / atlasHeight);
            }
            return rects;
        }
    }
}
