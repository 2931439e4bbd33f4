// Stand-in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer, TextMesh) and sorting layers: they hold what the game sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        // Ids are handed out in the order names are first seen; "Default" is 0.
        static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (name == null) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }

        public static string IDToName(int id) { return id >= 0 && id < names.Count ? names[id] : null; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        Dictionary<string, object> block = new Dictionary<string, object>();

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        // Unity would hand out a copy for this renderer; the stand-in shares it.
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.properties = new Dictionary<string, object>(block);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties.properties);
        }
    }

    public class SpriteRenderer : Renderer
    {
        static Material defaultMaterial;

        // Starts with the default sprite material, shared by all sprite renderers, as in Unity.
        public SpriteRenderer()
        {
            if (defaultMaterial == null) defaultMaterial = new Material((Shader)null) { name = "Sprites-Default" };
            sharedMaterial = defaultMaterial;
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
    }
}
