/*
 * Shows exactly one baked GAF animation child at a time, choosing the child whose name matches the
 * clip currently playing on this object's Animator. Awake builds a name-to-object lookup, hides
 * all children, and finds the split-alpha shaders. updateToFrameAnimatorWithRefresh swaps the
 * visible child when the clip changes, setting its sorting order and speed and switching particles
 * between the old and new child. Every LateUpdate then keeps the active child's sorting order
 * matched to the object's height, pauses or resumes Animators for tutorials, and reapplies shaders
 * whenever the set of materials on the child changes.
 */
using UnityEngine;
using System.Collections.Generic;
using GAF.Assets;
using GAF.Rendering;
using GAFInternal.Core;

public class BakedAnimChooser : MonoBehaviour {

    public GAFAnimationAsset asset;
    /// <summary>
    /// These two arrays are parallel: animationNames[i] is the Animator clip name that selects
    /// animationObjects[i].
    /// </summary>
    public string[] animationNames;
    public GameObject[] animationObjects;

    [System.NonSerialized]
    public bool PauseForTutorial = false;
    public bool Character = true;
    public int pixelsPerUnit = 128;
    public int spriteLayerOrder = 2;
    public bool ChildSpritesSetOrder = false;

    /// <summary>
    /// Wrapping sum of material hash codes last seen on the active child, used to detect new
    /// materials.
    /// </summary>
    private int lastMaterialHash = 0;
    /// <summary>
    /// Playback speed of the Animator state recorded at the last switch, used to resume after a
    /// tutorial pause.
    /// </summary>
    private float animStateSpeed;
    public Texture alphaTexture;

    private Dictionary<string, GameObject> animationLookup;
    private GameObject activeAnim = null;

    private Shader splitAlphaShader;
    private Shader splitAlphaMaskShader;
    private Shader splitAlphaMaskResetShader;
    private Shader splitAlphaFilteredShader;

    private int floorLayer;
    private int particleLayer;

    void Awake()
    {
        floorLayer = SortingLayer.NameToID("Floor");
        particleLayer = SortingLayer.NameToID("ParticleLayer");
        animationLookup = new Dictionary<string, GameObject>();
        // animationObjects must have at least as many entries as animationNames. If a name is
        // repeated, its last object wins.
        for (int i = 0; i < animationNames.Length; i++)
        {
            animationLookup[animationNames[i]] = animationObjects[i];
        }

        foreach(GameObject obj in animationObjects)
        {
            if (obj)
                obj.SetActive(false);
        }

        GAFBaseClip[] anim = GetComponentsInChildren<GAFBaseClip>(true);
        // Gives each clip its own materials, so the per-material shader and stencil changes below
        // affect only this object.
        foreach (GAFBaseClip clip in anim)
            clip.settings.hasIndividualMaterial = true;

        splitAlphaShader = Shader.Find("GAF/GAFObjectsGroupSplitAlpha");
        splitAlphaMaskShader = Shader.Find("GAF/GAFMaskSplitAlpha");
        splitAlphaMaskResetShader = Shader.Find("GAF/GAFMaskResetSplitAlpha");
        splitAlphaFilteredShader = Shader.Find("GAF/GAFFilteredObjectSplitAlpha");
    }

    /// <summary>
    /// For each renderer, walks its materials in order while keeping a stencil depth. Mask
    /// materials get the current depth and then increase it; mask resets get it and then decrease
    /// it; groups and filtered objects just take it. Example: group, mask, group, reset gives IDs
    /// 0, 0, 1, 1. Materials whose texture lacks an alpha channel, meaning it is not one of the
    /// four listed formats, are moved to the split-alpha shader variant and read alpha from
    /// _AlphaTex.
    /// </summary>
    private void ApplyCustomShaders(GameObject root)
    {
        var meshes = root.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes)
        {
            // The depth starts again at 0 for each renderer, so stencil IDs only nest within a
            // single mesh.
            uint stencilID = 0;
            foreach (Material mat in mesh.sharedMaterials)
            {
                if (mat != null)
                {
                    bool splitAlpha = false;
                    if (mat.mainTexture != null)
                    {
                        if (mat.mainTexture is Texture2D)
                        {
                            TextureFormat format = (mat.mainTexture as Texture2D).format;
                            if (format != TextureFormat.ARGB32 && format != TextureFormat.ARGB4444
                                && format != TextureFormat.RGBA32 && format != TextureFormat.RGBA4444)
                                splitAlpha = true;
                        }
                    }
                    if (mat.shader.name.EndsWith("GAFObjectsGroup") || mat.shader.name.EndsWith("GAFObjectsGroupSplitAlpha"))
                    {
                        if (splitAlpha)
                            mat.shader = splitAlphaShader;
                        mat.SetInt("_StencilID", (int)stencilID);
                    }
                    else if (mat.shader.name.EndsWith("GAFMask") || mat.shader.name.EndsWith("GAFMaskSplitAlpha"))
                    {
                        if (splitAlpha)
                            mat.shader = splitAlphaMaskShader;
                        mat.SetInt("_StencilID", (int)stencilID);
                        stencilID += 1;
                    }
                    else if (mat.shader.name.EndsWith("GAFMaskReset") || mat.shader.name.EndsWith("GAFMaskResetSplitAlpha"))
                    {
                        if (splitAlpha)
                            mat.shader = splitAlphaMaskResetShader;
                        mat.SetInt("_StencilID", (int)stencilID);
                        stencilID -= 1;
                    }
                    else if (mat.shader.name.EndsWith("GAFFilteredObject") || mat.shader.name.EndsWith("GAFFilteredObjectSplitAlpha"))
                    {
                        if (splitAlpha)
                            mat.shader = splitAlphaFilteredShader;
                        mat.SetInt("_StencilID", (int)stencilID);
                    }

                    // Set on every non-null material, including those whose shader is not in any
                    // of the four families.
                    mat.SetTexture("_AlphaTex", alphaTexture);
                }
            }
        }
    }

    /// <summary>
    /// Multiplies the alpha of every mapped animation, including inactive ones, so a child that
    /// becomes visible later already has the same alpha. Each non-null object must have a
    /// GAFBaseClip.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        ICollection<GameObject> anims = animationLookup.Values;
        foreach(GameObject anim in anims)
        {
            if (anim)
            {
                GAFBaseClip clip = anim.GetComponent<GAFBaseClip>();
                clip.settings.animationColorMultiplier = new Color(1, 1, 1, alpha);
                clip.setColorAndOffset(new Color(1, 1, 1, alpha), clip.settings.animationColorOffset);
            }
        }
    }

    

    void LateUpdate()
    { 
        if (activeAnim != null)
        {
            Animator animator = activeAnim.GetComponent<Animator>();
            Animator currentAnimator = GetComponent<Animator>();
            // While a tutorial pause is active, both the child and this Animator are stopped. On
            // resume, the child gets back the state speed saved at the last switch and this
            // Animator gets 1. The checks against 0 ensure that only speeds this code stopped are
            // restored.
            if (PauseForTutorial)
            {
                if (TutorialManager.Singleton.TutorialPause || (InGameTutorial.Singleton != null && InGameTutorial.Singleton.Paused))
                {
                    if (animator != null && animator.speed > 0)
                        animator.speed = 0;
                    if (currentAnimator != null && currentAnimator.speed > 0)
                        currentAnimator.speed = 0;
                }
                else
                {
                    if (animator != null && animator.speed == 0)
                        animator.speed = animStateSpeed;
                    if (currentAnimator != null && currentAnimator.speed == 0)
                        currentAnimator.speed = 1;
                }
            }
            GAFBaseClip clip = activeAnim.GetComponent<GAFBaseClip>();
            // Floor and particle layers keep their fixed order; other layers are sorted by height.
            if (clip.settings.spriteLayerID != floorLayer && clip.settings.spriteLayerID != particleLayer)
            {
                int newLayer = 0;
                // Lower objects draw in front. At y = 1.5 a character gets round(-150 + 25) =
                // -125, and a non-character gets -150. The +25 lifts characters above props at the
                // same height.
                if (Character)
                    newLayer = Mathf.RoundToInt(-transform.position.y * 100f + 25);
                else
                    newLayer = Mathf.RoundToInt(-transform.position.y * 100f);
                if (clip.settings.spriteLayerValue != newLayer)
                {
                    clip.settings.spriteLayerValue = newLayer;
                    if (activeAnim != null)
                        activeAnim.GetComponent<MeshRenderer>().sortingOrder = newLayer;

                    if (ChildSpritesSetOrder)
                    {
                        SpriteRenderer[] renderers = activeAnim.GetComponentsInChildren<SpriteRenderer>(true);
                        foreach (SpriteRenderer renderer in renderers)
                        {
                            // Child sprites go one step above the mesh so they draw on top of it.
                            renderer.sortingOrder = newLayer + 1;
                        }
                    }
                }
            }
            // Summing hash codes is a cheap way to notice when GAF replaces materials, which would
            // otherwise lose the custom shaders and stencil IDs. Addition wraps on overflow in an
            // unchecked context.
            int sum = 0;
            MeshRenderer[] meshes = activeAnim.GetComponentsInChildren<MeshRenderer>();
            foreach(MeshRenderer mesh in meshes)
            {
                foreach(Material mat in mesh.sharedMaterials)
                {
                    if (mat != null)
                    {
                        sum += mat.GetHashCode();
                    }
                }
            }
            
            if (sum != lastMaterialHash)
            {
                ApplyCustomShaders(activeAnim.gameObject);
                lastMaterialHash = sum;
            }
        }

        
    }

    public void updateToFrameAnimator(int _FrameNumber)
    {
        
    }

    /// <summary>
    /// Reads the first clip on layer 0 of this object's Animator. If that clip's name is mapped and
    /// differs from the active child, it hides the old child and shows the new one. Unmapped clip
    /// names and repeat calls for the same clip change nothing.
    /// </summary>
    public void updateToFrameAnimatorWithRefresh(int _FrameNumber)
    {
        AnimatorClipInfo[] info = GetComponent<Animator>().GetCurrentAnimatorClipInfo(0); 
        if(info.Length > 0)
        {
            AnimatorStateInfo stateInfo = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            string clipName = info[0].clip.name;
            if (animationLookup.ContainsKey(clipName))
            {
                if (activeAnim != animationLookup[clipName])
                {
                    if (activeAnim != null)
                    {
                        // The old child stays active but its Animator and renderer are disabled,
                        // and its particles are stopped, so it stops animating and drawing.
                        activeAnim.GetComponent<Animator>().enabled = false;
                        activeAnim.GetComponent<MeshRenderer>().enabled = false;

                        ParticleSystem[] particles = activeAnim.GetComponentsInChildren<ParticleSystem>();
                        foreach (ParticleSystem particle in particles)
                        {
                            particle.Stop();
                        }
                    }

                    activeAnim = animationLookup[clipName];
                    GAFBaseClip clip = activeAnim.GetComponent<GAFBaseClip>();
                    // Same height-based sorting as in LateUpdate, applied at once so the new child
                    // does not draw for a frame with a stale order.
                    if (clip.settings.spriteLayerID != floorLayer && clip.settings.spriteLayerID != particleLayer)
                    {
                        int newLayer = 0;
                        if (Character)
                            newLayer = Mathf.RoundToInt(-transform.position.y * 100f + 25);
                        else
                            newLayer = Mathf.RoundToInt(-transform.position.y * 100f);
                        clip.settings.spriteLayerValue = newLayer;
                        activeAnim.GetComponent<MeshRenderer>().sortingOrder = newLayer;

                        if (ChildSpritesSetOrder)
                        {
                            SpriteRenderer[] renderers = activeAnim.GetComponentsInChildren<SpriteRenderer>(true);
                            foreach(SpriteRenderer renderer in renderers)
                            {
                                renderer.sortingOrder = newLayer + 1;
                            }
                        }
                    }
                    // The new child plays at the speed of the state on this Animator, unless a
                    // tutorial pause holds it at 0.
                    animStateSpeed = stateInfo.speed;
                    if (PauseForTutorial)
                    {
                        if (TutorialManager.Singleton.TutorialPause || (InGameTutorial.Singleton != null && InGameTutorial.Singleton.Paused))
                            activeAnim.GetComponent<Animator>().speed = 0;
                        else
                            activeAnim.GetComponent<Animator>().speed = animStateSpeed;
                    }
                    else
                        activeAnim.GetComponent<Animator>().speed = animStateSpeed;

                    activeAnim.GetComponent<Animator>().enabled = true;
                    activeAnim.GetComponent<MeshRenderer>().enabled = true;
                    // Awake deactivated all children, so the first switch to each child also
                    // activates it.
                    if(!activeAnim.activeSelf)
                        activeAnim.SetActive(true);
                    ParticleSystem[] activeParticles = activeAnim.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in activeParticles)
                    {
                        particle.Play();
                    }
                }
            }
        }
    }
}
