// Stand-in for Unity's art assets (Texture, Texture2D, Sprite, Material, MaterialPropertyBlock, Shader, Font): plain holders of what is set; a blank one stands for missing art.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13, ETC_RGB4 = 34 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 100;
        public virtual int height { get; set; } = 100;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }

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

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture { get; set; }
        public Texture2D associatedAlphaSplitTexture { get; set; }
        public Rect rect { get; set; }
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
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Material : Object
    {
        // Replaced, not changed, on each Set, so a copy made by Instantiate keeps its own values.
        Dictionary<string, object> properties = new Dictionary<string, object>();

        internal Material() { shader = new Shader { name = "" }; }
        public Material(Shader shader) { this.shader = shader ?? new Shader { name = "" }; }
        public Material(Material source)
        {
            shader = source.shader;
            properties = new Dictionary<string, object>(source.properties);
            name = source.name;
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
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

        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetInt(string name, int value) { Set(name, value); }
        public int GetInt(string name) { return Get(name, 0); }
        public void SetFloat(string name, float value) { Set(name, value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetColor(string name, Color value) { Set(name, value); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetVector(string name, Vector4 value) { Set(name, value); }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();

        public void Clear() { properties.Clear(); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { object v; return properties.TryGetValue(name, out v) ? v as Texture : null; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public Vector4 GetVector(string name) { object v; return properties.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetColor(string name, Color value) { properties[name] = value; }
    }
}
