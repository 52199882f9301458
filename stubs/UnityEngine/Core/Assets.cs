// Stand-in for Unity's asset types: ScriptableObject, Texture/Texture2D (pixels kept in memory), Sprite,
// RenderTexture (pixels kept in memory), Material/Shader (named float properties), Graphics.ConvertTexture/Blit, Resources (a registry the
// host fills), Renderer/SkinnedMeshRenderer/ParticleSystem as plain state. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            var awake = type.GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var onEnable = type.GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (awake != null) MessageCache.Call(so, awake, null);
            if (onEnable != null) MessageCache.Call(so, onEnable, null);
            return so;
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, ETC2_RGBA8 = 47, ASTC_6x6 = 50
    }

    public class Texture : Object
    {
        internal int widthValue;
        internal int heightValue;

        public virtual int width { get { return widthValue; } set { widthValue = value; } }
        public virtual int height { get { return heightValue; } set { heightValue = value; } }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Reinitialize(width, height, textureFormat, mipChain);
        }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, format, mipmapCount > 1); }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            widthValue = Math.Max(0, width);
            heightValue = Math.Max(0, height);
            this.format = format;
            mipmapCount = hasMipMap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(widthValue, heightValue)), 2)) : 1;
            pixels = new Color32[widthValue * heightValue];
            return true;
        }

        public override int width { get { return widthValue; } set { throw new NotSupportedException("Texture2D.width can't be set; use Reinitialize."); } }
        public override int height { get { return heightValue; } set { throw new NotSupportedException("Texture2D.height can't be set; use Reinitialize."); } }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels32 called with an array of the wrong size");
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Reads the given rectangle of the active RenderTexture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            // With no active RenderTexture Unity reads the screen; this stub leaves the texture as
            // it is.
            if (rt == null || rt.pixels == null) return;
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    pixels[(destY + y) * width + destX + x] = rt.pixels[((int)source.y + y) * rt.width + (int)source.x + x];
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing.
        /// </summary>
        public void Apply() { }

        // Compression to a GPU format is a device matter; the pixels stay as they are.
        public void Compress(bool highQuality) { }
    }

    public class RenderTexture : Texture
    {
        internal Color32[] pixels;

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            widthValue = width; heightValue = height; this.depth = depth;
        }

        /// <summary>
        /// Unity reuses pooled render textures; this stub makes a new one every call.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.destroyed = true; }
    }

    public static class Graphics
    {
        // Copies (scales) the source's pixels into the destination when both keep pixels.
        public static bool ConvertTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null) return false;
            if (src is Texture2D s && dst is Texture2D d) d.SetPixels32(Scaled(s, d.width, d.height));
            return true;
        }

        // Copies (scales) the source's pixels into the render texture.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source is Texture2D s && dest != null) dest.pixels = Scaled(s, dest.width, dest.height);
        }

        static Color32[] Scaled(Texture2D s, int width, int height)
        {
            var sp = s.GetPixels32();
            var dp = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    dp[y * width + x] = s.width == 0 || s.height == 0 ? default(Color32)
                        : sp[(y * s.height / Math.Max(1, height)) * s.width + x * s.width / Math.Max(1, width)];
            return dp;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// An unknown name gives null in Unity; this stub always gives a new Shader.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            name = source.name;
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0f; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out var v) ? v : Color.white; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Unity's getter gives the renderer its own copy of the shared material; here both are
        /// one, so a change reaches every renderer sharing it.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    // Unity loads these from "Resources" folders in the build; here the host registers what a key should give.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Registers an asset under its Resources path, so that Load finds it (the host does this).
        public static void Register(string path, Object asset) { lock (assets) assets[path] = asset; }

        public static Object Load(string path)
        {
            lock (assets) return assets.TryGetValue(path, out var a) && a != null ? a : null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>
        /// Unity unloads unreferenced assets; this stub unloads nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Finished(); }
    }
}
