// Stand-in for the Unity engine: Texture, Texture2D (pixels kept in memory) and Sprite.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        private readonly Color[] pixels;
        private bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Texture2D: width and height must be positive");
            }
            this.width = width;
            this.height = height;
            // Blank (transparent black) until written.
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    white.name = "UnityWhite";
                    Color[] all = new Color[16];
                    for (int i = 0; i < all.Length; i++)
                    {
                        all[i] = Color.white;
                    }
                    white.SetPixels(all);
                    white.Apply();
                }
                return white;
            }
        }

        private void CheckReadable()
        {
            if (!readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable");
            }
        }

        // Out-of-range coordinates clamp or repeat by wrapMode, as Unity does.
        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Clamp(x, 0, width - 1);
                y = Math.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            pixels[Index(x, y)] = color;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return pixels[Index(x, y)];
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: array size must be width*height (" + pixels.Length + ")");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels32: array size must be width*height (" + pixels.Length + ")");
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = colors[i];
            }
        }

        // Uploading is a no-op here; the pixels already live in memory.
        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable)
            {
                readable = false;
            }
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        private Texture2D sourceTexture;

        public Rect rect { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot argument is ignored and the sprite keeps no pivot, while Unity's Sprite.Create
        /// stores it as the sprite's pivot relative to the rect.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            if (rect.x < 0f || rect.y < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                throw new ArgumentException("Sprite.Create: rect lies outside the texture");
            }
            Sprite s = new Sprite();
            s.sourceTexture = texture;
            s.rect = rect;
            s.pixelsPerUnit = pixelsPerUnit;
            s.name = "";
            return s;
        }
    }
}
