/*
 * Runs a full-screen loading transition that animates in, loads a scene asynchronously, can load a
 * tutorial scene additively, and then animates out. LoadLevel or AttachToExistingAsyncLoad sets
 * the target and activates the object. OnEnable then starts AnimateScreen, which either calls Load
 * or waits on an operation that was handed in. Update watches the operation that Load started and
 * starts AnimateOut. The async, DontLoad and LevelToLoad fields are shared by these paths, and the
 * enclosing canvas is kept across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using System;

public class Loading : MonoBehaviour 
{
    /// <summary>
    /// When false, the instance is not registered in Singleton, and AnimateOut destroys it and its
    /// canvas after one transition.
    /// </summary>
    public bool useSingleton = true;

    public static Loading Singleton;
    public string LevelToLoad = "MainInGame";
    public Text LoadingText;
    public RectTransform CenterDisc;
    public RectTransform MainScreen;
    public Canvas MainCanvas;
    public CanvasGroup Group;
    /// <summary>
    /// Set by AttachToExistingAsyncLoad and cleared at the end of AnimateScreen's wait branch.
    /// While it is true, Update does not react to async.
    /// </summary>
    public bool DontLoad = false;
    public string PreviousLevel;

    public AudioClip LoadingScreenSound;

    /// <summary>
    /// Reference resolution of the canvas. MainScreen's height moves between size.y*2 and size.y;
    /// for a 1920x1080 reference it runs from 2160 down to 1080.
    /// </summary>
    private Vector2 size;

    private AsyncOperation async = null;
    /// <summary>
    /// When true, AnimateScreen skips the LoadTweener scene, the stencil cleanup and the asset
    /// unload, and goes straight to Load.
    /// </summary>
    private bool stealthload;

    /// <summary>
    /// AnimateScreen's wait branch polls this each frame until it turns false. If it was set when
    /// the screen opened, the object is deactivated at the end without AnimateOut.
    /// </summary>
    public bool waitForWebView = false;

    void Awake()
    {
        if(useSingleton)
        {
            if (Singleton == null)
            {
                Singleton = this;
            }
 
            // A second instance destroys its transform's parent, so the duplicate loading canvas
            // is removed.
            if (Singleton != this)
            {
                Destroy(this.gameObject.transform.parent.gameObject);
            }
        }

        // Keeping the canvas across scene loads lets the coroutines and Update keep running after
        // the old scene is gone.
        DontDestroyOnLoad(this.gameObject.GetComponentInParent<Canvas>().gameObject);

        size = MainCanvas.GetComponent<CanvasScaler>().referenceResolution;
        // Starts hidden; later activation fires OnEnable, which starts the animation.
        this.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Re-reads the size in case Awake did not set it.
        if (size == Vector2.zero)
        {
            size = MainCanvas.GetComponent<CanvasScaler>().referenceResolution;
        }
        this.GetComponentInChildren<LabelTranslator>().Start();
        // AnimateScreen reads DontLoad, LevelToLoad and stealthload only after its first yields,
        // so values set just after SetActive(true), as stealthload is in LoadLevel, are still
        // seen.
        StartCoroutine("AnimateScreen");
    }

    public void LoadLevel(string LevelName, bool stealthReload = false)
    {
        // PreviousLevel stores the previous target name, which need not be the scene currently
        // shown.
        PreviousLevel = LevelToLoad;
        LevelToLoad = LevelName;
        this.gameObject.SetActive(true);
        stealthload = stealthReload;

        // Chapter indices 0 to 2 choose a stealth track; any other index leaves the music
        // unchanged.
        if (LevelToLoad == "MainInGame")
        {
            AudioControl.Singleton.NewMission = true;
            switch (ObjectiveController.Singleton.ChapterIndex)
            {
                case 0:
                    AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_SCHOOL, 0.5f, -1f);
                    break;
                case 1:
                    AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_FACTORY, 0.5f, -1f);
                    break;
                case 2:
                    AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_CHANAX, 0.5f, -1f);
                    break;
            }
        }
    }

    /// <summary>
    /// Covers a load started elsewhere. LevelToLoad becomes null and AnimateScreen takes the
    /// DontLoad branch, which waits for the load and animates out; Update leaves it alone.
    /// </summary>
    public void AttachToExistingAsyncLoad(string LevelName, AsyncOperation asyncLoad)
    {
        DontLoad = true;
        PreviousLevel = LevelToLoad;
        LevelToLoad = null;
        async = asyncLoad;
        this.gameObject.SetActive(true);
        stealthload = false;
    }

    /// <summary>
    /// Uses reflection to read GAFStencilMaskManager's private static stencilMasks dictionary. It
    /// clears each inner dictionary, then the outer one, then forces a garbage collection.
    /// </summary>
    public static void RemoveGAFStencilMaskReferences()
    {
        var stencilMasksProperty = typeof(GAFInternal.Objects.GAFStencilMaskManager).GetProperty("stencilMasks", BindingFlags.NonPublic | BindingFlags.Static);
        var stencilMasksGetter = stencilMasksProperty.GetGetMethod(true);
        var stencilMasksObject = (System.Collections.IDictionary)stencilMasksGetter.Invoke(null, null);
        if (stencilMasksObject != null) 
        {
            foreach (System.Collections.IDictionary objectReferences in stencilMasksObject.Values)
                if (objectReferences != null) objectReferences.Clear();
            stencilMasksObject.Clear();
        }

        System.GC.Collect();
    }

    IEnumerator AnimateScreen()
    {
        // Captured at the start because waitForWebView is expected to turn false during the wait,
        // and the ending choice depends on its value when the screen opened.
        bool wasFromWebView = waitForWebView;

        AudioControl.Singleton.PlayOneShot(LoadingScreenSound, 1f);
        Group.blocksRaycasts = true;

        // Over 0.5 s the screen shrinks from twice the reference height to the reference height.
        // Over the next 0.5 s the disc grows to 513 and turns one full 360-degree spin.
        MainScreen.sizeDelta = new Vector2(1, size.y*2);
        CenterDisc.sizeDelta = new Vector2(0, 0);

        MainScreen.DOSizeDelta(new Vector2(1, size.y), 0.5f);
        yield return new WaitForSeconds(0.5f);

        CenterDisc.DOSizeDelta(new Vector2(513, 513), 0.5f);
        CenterDisc.DORotate(new Vector3(0, 0, 360), 0.5f, RotateMode.LocalAxisAdd);
        yield return new WaitForSeconds(0.5f);

        // Zeroes the rotation after the additive spin.
        CenterDisc.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

        PlayerPrefs.Save();

        if (!DontLoad)
        {
            // Compares the target with the current scene, ignoring case and culture.
            bool sameLevel = string.Equals(LevelToLoad, Application.loadedLevelName, System.StringComparison.InvariantCultureIgnoreCase);
            // For a different scene, the LoadTweener scene is loaded first. The two end-of-frame
            // waits let the switch happen before stencil references are cleared.
            if (!stealthload && !sameLevel)
            {
                Application.LoadLevel("LoadTweener");
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                RemoveGAFStencilMaskReferences();
            }

            if (!stealthload)
            {
                Resources.UnloadUnusedAssets();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }

            // Only starts the operation; Update sees it finish and starts AnimateOut.
            Load();
        }
        else
        {
            if (async != null)
            {
                // Lets an operation that was held back complete its scene activation.
                async.allowSceneActivation = true;
            }
            
            if (!waitForWebView)
            {
                // Without a web view wait, the screen holds for a fixed 0.4 s.
                yield return new WaitForSeconds(0.4f);
            }

            while (waitForWebView)
            {
                yield return null;
            }

            // Skipped when no operation was attached.
            while (async != null && !async.isDone)
            {
                yield return null;
            }

            async = null;

            if (wasFromWebView)
            {
                gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine("AnimateOut");
            }

            DontLoad = false;
        }
    }

    IEnumerator AnimateOut()
    {
        yield return new WaitForSeconds(0.5f);

        CenterDisc.DOSizeDelta(new Vector2(0, 0), 0.5f);
        CenterDisc.DORotate(new Vector3(0, 0, 360), 0.5f, RotateMode.LocalAxisAdd);
        yield return new WaitForSeconds(0.5f);

        MainScreen.DOSizeDelta(new Vector2(1, size.y*2), 0.5f);
        // Input passes through again as soon as the screen begins to grow away.
        Group.blocksRaycasts = false;

        yield return new WaitForSeconds(0.5f);
        this.gameObject.SetActive(false);

        if(!useSingleton)
        {
            Destroy(this.gameObject);
            Destroy(this.gameObject.GetComponentInParent<Canvas>().gameObject);
        }
    }

    void Update()
    {
        // async is cleared at once, so this runs once per load that Load started. For MainInGame,
        // any unseen tutorial (flag 0) that matches the gadget or a boss objective loads
        // additively, and AnimateOut waits for it.
        if (!DontLoad && async != null && async.isDone)
        {
            async = null;

            if (LevelToLoad == "MainInGame")
            {
                if (PlayerPrefs.GetInt("InGameTut", 0) == 0 ||
                    (PlayerPrefs.GetInt("PowerBeltTut", 0) == 0 && ObjectiveController.Singleton.GadgetIndex == 1) ||
                    (PlayerPrefs.GetInt("TechWatchTut", 0) == 0 && ObjectiveController.Singleton.GadgetIndex == 2) ||
                    (PlayerPrefs.GetInt("BossBoostTut", 0) == 0 && ObjectiveController.Singleton.CurrentObjective is BossObjective))
                {
                    tutAsync = Application.LoadLevelAdditiveAsync("InGameTutorial");
                }
            }
            // When no tutorial is loading, AnimateOut starts at once. Otherwise the check below
            // starts it once tutAsync is done.
            if (tutAsync == null)
                StartCoroutine("AnimateOut");
        }
        if (tutAsync != null && tutAsync.isDone)
        {
            tutAsync = null;
            StartCoroutine("AnimateOut");
        }
    }

    AsyncOperation tutAsync;
    
    /// <summary>
    /// Uses the target name as it stands; this is the operation Update polls.
    /// </summary>
    void Load()
    {
        async = Application.LoadLevelAsync(LevelToLoad);
    }
}
