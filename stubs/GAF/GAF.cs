// Stand-in for GAF (Flash animation player for Unity): clips and assets only hold what the game sets.
using System.Collections.Generic;
using UnityEngine;

namespace GAF.Assets
{
    public class GAFAnimationAsset : UnityEngine.Object
    {
    }
}

namespace GAF.Rendering
{
    public class GAFRenderSettings
    {
        public bool hasIndividualMaterial;
        public Color animationColorMultiplier = new Color(1, 1, 1, 1);
        public Vector4 animationColorOffset;
        public int spriteLayerID;
        public int spriteLayerValue;
    }
}

namespace GAFInternal.Core
{
    public class GAFBaseClip : MonoBehaviour
    {
        public GAF.Rendering.GAFRenderSettings settings = new GAF.Rendering.GAFRenderSettings();

        public void setColorAndOffset(Color multiplier, Vector4 offset)
        {
            settings.animationColorMultiplier = multiplier;
            settings.animationColorOffset = offset;
        }
    }
}

namespace GAF.Core
{
    // The clip component put on animated objects.
    public class GAFMovieClip : GAFInternal.Core.GAFBaseClip
    {
    }
}

namespace GAFInternal.Objects
{
    public static class GAFStencilMaskManager
    {
        // Mask id -> (object -> mask data); Loading empties it through reflection.
        private static Dictionary<int, Dictionary<object, object>> m_StencilMasks = new Dictionary<int, Dictionary<object, object>>();

        private static Dictionary<int, Dictionary<object, object>> stencilMasks { get { return m_StencilMasks; } }
    }
}
