// Stand-in for Unity's art assets (Texture, Texture2D, Sprite, Material, MaterialPropertyBlock, Shader, Font): plain holders of what is set; a blank one stands for missing art.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { ARGB4444 = 2, RGBA32 = 4, ARGB32 = 5, RGBA4444 = 13 }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 100;
        public virtual int height { get; set; } = 100;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public TextureFormat format { get; set; } = TextureFormat.RGBA32;
    }

    public class Sprite : Object
    {
        // A blank sprite: a 100x100 texture shown at 100 pixels per unit.
        public Sprite()
        {
            texture = new Texture2D(100, 100);
            rect = new Rect(0f, 0f, 100f, 100f);
        }

        public Texture2D texture { get; set; }
        public Texture2D associatedAlphaSplitTexture { get; set; }
        public Rect rect { get; set; }
        /// <summary>
        /// Always the same as rect, even when packed is set; in Unity it is the sprite's area on
        /// its texture, which can differ for a packed sprite.
        /// </summary>
        public Rect textureRect { get { return rect; } }
        public bool packed { get; set; }
        // In pixels from the rect's lower left corner.
        public Vector2 pivot { get; set; } = new Vector2(50f, 50f);
        public float pixelsPerUnit { get; set; } = 100f;
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the name asked for; Unity returns null for a name
        /// that no shader has.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Font : Object
    {
        public Font() { }
    }

    public class Material : Object
    {
        // Replaced, not changed, on each Set, so a copy made by Instantiate keeps its own values.
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader ?? new Shader { name = "" }; }

        public Shader shader { get; set; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        void Set(string name, object value)
        {
            var copy = new Dictionary<string, object>(properties);
            copy[name] = value;
            properties = copy;
        }
        T Get<T>(string name, T fallback)
        {
            object v;
            return properties.TryGetValue(name, out v) && v is T ? (T)v : fallback;
        }

        public void SetTexture(string name, Texture value) { Set(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetInt(string name, int value) { Set(name, value); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();

        public void Clear() { properties.Clear(); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { object v; return properties.TryGetValue(name, out v) ? v as Texture : null; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
    }
}
