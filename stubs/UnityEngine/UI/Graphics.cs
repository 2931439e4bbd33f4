// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text): they hold what the game sets; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        static Material defaultMaterial;

        Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        // Unity returns the default UI material when none is set.
        public virtual Material material
        {
            get
            {
                if (m_Material != null) return m_Material;
                if (defaultMaterial == null) defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
                return defaultMaterial;
            }
            set { m_Material = value; }
        }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        /// <summary>
        /// Null here when nothing is set; Unity's Graphic, and its Image and RawImage when they
        /// have no sprite or texture, give a white texture instead.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }

        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        Sprite m_OverrideSprite;
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

        public override void SetNativeSize()
        {
            if (overrideSprite != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(overrideSprite.rect.width, overrideSprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture { get { return texture; } }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMaxSize { get; set; } = 40;
    }
}
