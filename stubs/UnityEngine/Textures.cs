// Stand-in for Unity's Shader, Material, Texture, Texture2D, RenderTexture, Graphics, ImageConversion and Sprite (UnityEngine):
// values and pixels are kept (rows bottom-up, as Unity stores them); nothing is drawn.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        private static readonly string[] Lit = { "_Color", "_MainTex", "_EmissionColor", "_EmissionMap", "_Glossiness", "_Metallic", "_BumpMap", "_Cull", "_ZWrite" };
        private static readonly string[] Unlit = { "_Color", "_MainTex" };
        internal readonly HashSet<string> Properties;

        private Shader(string name, string[] properties) { this.name = name; Properties = new HashSet<string>(properties); }

        /// <summary>
        /// This always reports true, while Unity reports false for shaders the current hardware
        /// cannot run.
        /// </summary>
        public bool isSupported => true;

        // Every shader the game's assets name exists; unlit/sprite/UI shaders have only colour and main texture.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!Known.TryGetValue(name, out Shader s))
            {
                bool unlit = name.StartsWith("Unlit/", StringComparison.Ordinal) || name.StartsWith("Sprites/", StringComparison.Ordinal) || name.StartsWith("UI/", StringComparison.Ordinal);
                Known[name] = s = new Shader(name, unlit ? Unlit : Lit);
            }
            return s;
        }
    }

    public class Material : Object
    {
        private Shader _shader;
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { _shader = shader; name = ""; }
        public Material(Material source)
        {
            _shader = source._shader; name = source.name;
            _values = new Dictionary<string, object>(source._values);
            _keywords = new HashSet<string>(source._keywords);
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get { return _shader; } set { _shader = value; } }
        public bool enableInstancing { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST_scale", Vector2.one); } set { _values["_MainTex_ST_scale"] = value; } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_offset", Vector2.zero); } set { _values["_MainTex_ST_offset"] = value; } }

        private T Get<T>(string key, T fallback) => _values.TryGetValue(key, out object v) && v is T t ? t : fallback;
        public bool HasProperty(string property) => _values.ContainsKey(property) || (_shader != null && _shader.Properties.Contains(property));
        public void SetColor(string property, Color value) => _values[property] = value;
        public Color GetColor(string property) => Get(property, property == "_Color" ? Color.white : Color.black);
        public void SetFloat(string property, float value) => _values[property] = value;
        public float GetFloat(string property) => Get(property, 0f);
        public void SetInt(string property, int value) => _values[property] = (float)value;
        public void SetTexture(string property, Texture value) => _values[property] = value;
        public Texture GetTexture(string property) { Texture t = Get<Texture>(property, null); return t != null ? t : null; }
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);

        internal override Object CloneAsset() => new Material(this);
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        internal Color32[] m_pixels = new Color32[0];
        internal int m_width, m_height;
        public int width => m_width;
        public int height => m_height;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        internal void Allocate(int w, int h) { m_width = w; m_height = h; m_pixels = new Color32[w * h]; }

        // Bilinear sample at normalized (u, v), clamped to the edges; v = 0 is the bottom row.
        internal Color Sample(float u, float v)
        {
            if (m_width == 0 || m_height == 0) return new Color(0f, 0f, 0f, 0f);
            float x = Mathf.Clamp(u * m_width - 0.5f, 0f, m_width - 1), y = Mathf.Clamp(v * m_height - 0.5f, 0f, m_height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, m_width - 1), y1 = Math.Min(y0 + 1, m_height - 1);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(m_pixels[y0 * m_width + x0], m_pixels[y0 * m_width + x1], fx);
            Color b = Color.Lerp(m_pixels[y1 * m_width + x0], m_pixels[y1 * m_width + x1], fx);
            return Color.Lerp(a, b, fy);
        }

        internal override Object CloneAsset()
        {
            var t = (Texture)base.CloneAsset();
            t.m_pixels = (Color32[])m_pixels.Clone();
            return t;
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The format is only recorded: pixels are always held as Color32, so compressed
            // formats such as DXT1 accept SetPixels here, though Unity refuses pixel writes to
            // them.
            Allocate(width, height); format = textureFormat;
            isReadable = true; name = "";
        }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; }

        private void Readable()
        {
            if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }
        public Color32[] GetPixels32() { Readable(); return (Color32[])m_pixels.Clone(); }
        public void SetPixels32(Color32[] colors)
        {
            Readable();
            if (colors.Length != m_pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data available");
            Array.Copy(colors, m_pixels, colors.Length);
        }
        public void SetPixels(Color[] colors)
        {
            Readable();
            if (colors.Length != m_pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available");
            for (int i = 0; i < colors.Length; i++) m_pixels[i] = colors[i];
        }
        public void Apply() => Apply(true, false);
        /// <summary>
        /// Only makeNoLongerReadable has an effect here: no upload is done and updateMipmaps is
        /// ignored, whereas Unity sends the pixels to the GPU and rebuilds the mip levels.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            Readable();
            if (makeNoLongerReadable) isReadable = false;
        }

        // Copies a block from RenderTexture.active (the blank screen when none is active) into this texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Readable();
            RenderTexture from = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height, sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx < 0 || ty < 0 || tx >= m_width || ty >= m_height) continue;
                    Color32 c = default(Color32);
                    if (from != null && sx + x < from.m_width && sy + y < from.m_height && sx + x >= 0 && sy + y >= 0) c = from.m_pixels[(sy + y) * from.m_width + sx + x];
                    m_pixels[ty * m_width + tx] = c;
                }
            }
        }

        internal void Load(int w, int h, Color32[] pixels, bool readable) { m_width = w; m_height = h; m_pixels = pixels; isReadable = readable; }
    }

    public sealed class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();
        private static RenderTexture _active;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Allocate(width, height); this.format = format; name = ""; }

        public RenderTextureFormat format { get; private set; }
        public static RenderTexture active { get { return _active != null ? _active : null; } set { _active = value; } }

        /// <summary>
        /// A reused pooled texture is cleared to zero here and depthBuffer is ignored on reuse,
        /// whereas Unity leaves the contents of a temporary texture undefined.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            foreach (RenderTexture rt in Pool)
            {
                if (rt != null && rt.m_width == width && rt.m_height == height && rt.format == format) { Pool.Remove(rt); Array.Clear(rt.m_pixels, 0, rt.m_pixels.Length); return rt; }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }
        /// <summary>
        /// Released textures stay in the pool for good here, while Unity frees temporaries that go
        /// unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && !Pool.Contains(temp)) Pool.Add(temp); }
    }

    public static class Graphics
    {
        // Copies (and bilinearly rescales) the source pixels into the destination render texture.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null destination makes this return without doing anything, whereas Unity blits to
            // the screen in that case.
            if (dest == null || source == null) return;
            for (int y = 0; y < dest.m_height; y++)
            {
                for (int x = 0; x < dest.m_width; x++)
                {
                    dest.m_pixels[y * dest.m_width + x] = source.Sample((x + 0.5f) / dest.m_width, (y + 0.5f) / dest.m_height);
                }
            }
        }
    }

    public static class ImageConversion
    {
        // Decodes PNG/JPG bytes into the texture, replacing its size and pixels.
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length == 0) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null || image.Data == null) return false;
            int w = image.Width, h = image.Height;
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, src += 4) pixels[y * w + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            // The texture's format property is left unchanged here, whereas Unity sets it from the
            // decoded image.
            tex.Load(w, h, pixels, !markNonReadable);
            return true;
        }
        public static bool LoadImage(Texture2D tex, byte[] data) => LoadImage(tex, data, false);
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // Pivot in pixels, as Unity reports it.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}
