// Stand-in for Unity's rendering state (nothing is drawn): Renderer, SpriteRenderer, Sprite, Texture2D, Material,
// Shader, TextMesh, ParticleSystem and the immediate-mode GUI types.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds { get; private set; }

        // pivot in parts of the rect (0.5, 0.5 is the centre), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
            var center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0);
            return new Sprite { texture = texture, rect = rect, bounds = new Bounds(center, size) };
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
    }

    // A real pixel buffer, bottom row first as in Unity.
    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        /// <summary>
        /// The format and mipmap arguments are ignored: every texture keeps full Color values,
        /// while an Alpha8 texture in Unity stores only alpha.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Out-of-range writes are dropped silently, as in Unity, but a read outside the texture is
        /// clamped to the edge whatever wrapMode says, where Unity repeats it under Repeat.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>
        /// Both Apply overloads do nothing, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        /// <summary>
        /// This stub gives a new Shader for any name, never null, whereas Unity returns null when
        /// no shader by that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalTexture(string propertyName, Texture tex) { globals[propertyName] = tex; }
        public static void SetGlobalFloat(string propertyName, float value) { globals[propertyName] = value; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1;
        public int fontSize;
    }

    public class ParticleSystem : Component
    {
        public float emissionRate = 10;
        public int maxParticles = 1000;
        public Color startColor = Color.white;
    }

    public class GUILayer : Behaviour { }
    public class GUIContent { public static readonly GUIContent none = new GUIContent(); }
    public class GUIStyleState { public Texture2D background; }
    public class GUIStyle { public GUIStyleState normal = new GUIStyleState(); }
    public static class GUI { public static void Box(Rect position, GUIContent content, GUIStyle style) { } }
}
