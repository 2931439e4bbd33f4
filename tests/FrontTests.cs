/*
 * Drives the front-end scenes frame by frame with Engine.Step. Each scene's objects are built
 * inactive, their fields are wired, and then they are switched on, so Awake and Start run with
 * everything in place. Each test begins with Engine.Reset and sets PlayerPrefs, Application fields
 * or Input keys first, then checks saved preferences, active objects and the loaded level.
 * StartManagers is the shared base of translation, tutorial, audio and the Loading overlay, and
 * StartMenu, StartComic and StartLanguageScene build on it. Loading transitions are waited out
 * with StepUntil, which fails the test if its condition still does not hold after the frame
 * budget.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The front end: the main menu and the Loading overlay, the settings (volumes, language), comics,
// web pages and promotions, each built as its scene would hold it.
public class FrontTests
{
    // ---- the main menu ----

    [Fact]
    public void NewPlayerAcceptsTheTermsAndPlayTakesThemToTheIntroComic()
    {
        Engine.Reset();
        // No TermsAccepted key is saved yet, so the menu opens on the terms page with the main
        // menu hidden.
        var menu = StartMenu(out Button accept, out Button play);
        Assert.True(menu.termsOfUse.activeInHierarchy);
        Assert.False(menu.mainMenu.activeInHierarchy);

        // Accept runs its three listeners in the order StartMenu added them: save the key, hide
        // the terms, show the menu. The test also expects one gold briefcase to be saved once the
        // terms are accepted.
        accept.onClick.Invoke();
        Assert.Equal(1, PlayerPrefs.GetInt("TermsAccepted"));
        Assert.True(menu.mainMenu.activeInHierarchy);
        Assert.Equal(1, PlayerPrefs.GetInt("GoldBriefcases"));

        // With no TutorialProgress saved, Play must route to the intro comic. The overlay turns on
        // at once, and StepUntil waits up to 300 frames for it to clear.
        play.onClick.Invoke();
        Assert.True(Loading.Singleton.gameObject.activeSelf);
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);

        Assert.Equal("ComicBook", Application.loadedLevelName);
        // Once the overlay is hidden it must also stop catching raycasts, or the comic's buttons
        // beneath it would receive no clicks.
        Assert.False(Loading.Singleton.Group.blocksRaycasts);
    }

    [Fact]
    public void ReturningPlayerSeesTheMenuAndPlayGoesToTheHqOnceTheTutorialIsDone()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("TermsAccepted", 1);
        // Both tutorial flags must be true for Play to go to GumballHQ instead of the comic. The
        // JSON keys are the names the tutorial progress is saved under.
        PlayerPrefs.SetString("TutorialProgress", "{\"InGameCompleted\":true,\"HqComplete\":true}");
        var menu = StartMenu(out _, out Button play);

        // A saved TermsAccepted skips the terms page entirely and shows the main menu from the
        // start.
        Assert.False(menu.termsOfUse.activeSelf);
        Assert.True(menu.mainMenu.activeSelf);

        play.onClick.Invoke();
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);
        Assert.Equal("GumballHQ", Application.loadedLevelName);
    }

    [Fact]
    public void EscapeClosesCreditsAndSettingsThenTheConnectionErrorAndOnlyThenQuits()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("TermsAccepted", 1);
        var menu = StartMenu(out _, out _);
        // Builds the deepest state Escape can unwind: settings and credits open over a hidden
        // button row, and a connection error panel open as well.
        menu.ButtonsPanel.SetActive(false);
        menu.SettingsPanel.SetActive(true);
        menu.CreditsPanel.SetActive(true);
        menu.CreditsButton.SetActive(false);
        menu.ConnectionErrorPanel.SetActive(true);

        // The first press closes settings and credits together, restores the credits button and
        // the button row, and leaves the error panel for the next press.
        Escape();
        Assert.False(menu.SettingsPanel.activeSelf);
        Assert.False(menu.CreditsPanel.activeSelf);
        Assert.True(menu.CreditsButton.activeSelf);
        Assert.True(menu.ButtonsPanel.activeSelf);
        Assert.True(menu.ConnectionErrorPanel.activeSelf);
        Assert.False(Application.quitRequested);

        // The second press only dismisses the error panel; quitting still has not been requested.
        Escape();
        Assert.False(menu.ConnectionErrorPanel.activeSelf);
        Assert.False(Application.quitRequested);

        // Only with nothing left open does Escape request a quit.
        Escape();
        Assert.True(Application.quitRequested);
    }

    // ---- the settings ----

    [Fact]
    public void VolumesSetInTheSettingsSurviveARestartOfAudioControl()
    {
        Engine.Reset();
        // PlayerPrefs are empty after the reset, so both sliders are expected to start at full
        // volume.
        var audio = StartManagers();
        var settings = StartSettings();
        Assert.Equal(1f, settings.SFXSlider.value);
        Assert.Equal(1f, settings.MusicSlider.value);
        settings.FinishSFXDrag(); // filling the slider in Start counts as a change
        // Clears the sound that first drag produced, so the check below counts only the drags that
        // follow.
        audio.OneShotAudioSource.oneShots.Clear();

        settings.SFXSlider.value = 0.3f;
        // The first finish after a value change plays the Arrow sound. The second follows no
        // change, and the single expected Arrow shows that no sound plays then.
        settings.FinishSFXDrag();
        settings.FinishSFXDrag();
        // Music has no drag hook. Setting the value fires the slider's listener, which applies 0.6
        // to the music source without any sound.
        settings.MusicSlider.value = 0.6f;
        Assert.Equal(new[] { "Arrow" }, audio.OneShotAudioSource.oneShots.Select(c => c.name));
        Assert.Equal(0.3f, audio.OneShotAudioSource.volume);
        Assert.Equal(0.6f, audio.AudioSourceOBJ.volume);

        // Destroying both objects and stepping one frame lets the destroys take effect before new
        // copies start. The volumes can then only come back through what was saved.
        UnityEngine.Object.Destroy(audio.gameObject);
        UnityEngine.Object.Destroy(settings.gameObject);
        Engine.Step();
        var restarted = NewAudio();
        restarted.gameObject.SetActive(true);
        settings = StartSettings();

        Assert.Equal(0.3f, settings.SFXSlider.value);
        Assert.Equal(0.6f, settings.MusicSlider.value);
        Assert.Equal(0.3f, restarted.OneShotAudioSource.volume);
        Assert.Equal(0.6f, restarted.AudioSourceOBJ.volume);
    }

    [Fact]
    public void ATrackAskedForDuringACrossFadeIsTheOneLeftPlaying()
    {
        Engine.Reset();
        var audio = StartManagers();
        // Starts the stealth track and lets one second pass so its fade settles before the second
        // switch.
        audio.SwitchMusicTrack(AudioControl.MusicType.STEALTH_SCHOOL);
        Engine.Step(1f);
        // Asks for combat with a 0.5 argument while playback is running, then steps 90 frames. The
        // combat clip must end on the secondary source at full volume, with the primary source
        // silent.
        audio.SwitchMusicTrack(AudioControl.MusicType.COMBAT_SCHOOL, 0.5f);
        for (int i = 0; i < 90; i++)
            Engine.Step();
        Assert.Equal("Music/Combat", audio.SecondarySource.clip.name);
        Assert.Equal(1f, audio.SecondarySource.volume);
        Assert.Equal(0f, audio.AudioSourceOBJ.volume);
    }

    [Fact]
    public void ChosenLanguageIsSavedAndShownByLabelsObjectivesAndImages()
    {
        Engine.Reset();
        // The table registered by StartLanguageScene has French only for READY. The label
        // therefore starts in English, and the briefing image starts on the en texture.
        var selector = StartLanguageScene(out Text label, out Objective objective, out LoadLanguageImage image);
        var apply = selector.ApplyButton.GetComponent<Button>();
        Assert.Equal("English", selector.LanguageText.text);
        // Apply stays disabled while the language shown is the one already in use.
        Assert.False(apply.interactable);
        Assert.Equal("Ready", label.text);
        Assert.Equal("en", image.targetImage.texture.name);

        // Moving off the current language enables Apply and swaps its sprite to GreenButton.
        selector.NextLanguage();
        Assert.Equal("Français", selector.LanguageText.text);
        Assert.True(apply.interactable);
        Assert.Same(selector.GreenButton, selector.ApplyButton.sprite);
        apply.onClick.Invoke();

        // Apply saves the SystemLanguage as an int. It relabels the label and the objective, and
        // sets the header font from the LanguageFonts entry for French.
        Assert.Equal((int)SystemLanguage.French, PlayerPrefs.GetInt("PlayerLanguage"));
        Assert.Equal("Prêt", label.text);
        Assert.Equal("Prêt", objective.ObjectiveText);
        Assert.Same(french, label.font);
        // A copy made after the change, and started one frame later, behaves like the next scene's
        // image. It must read the saved language and show the fr texture.
        var nextScenesImage = UnityEngine.Object.Instantiate(image.gameObject).GetComponent<LoadLanguageImage>();
        Engine.Step();
        Assert.Equal("fr", nextScenesImage.targetImage.texture.name);
    }

    [Fact]
    public void NextAndPreviousWrapAroundTheNineLanguages()
    {
        Engine.Reset();
        // Nine languages, English at index 0 and Korean at index 8. One Next from Korean wraps to
        // English, and one Previous comes back.
        PlayerPrefs.SetInt("PlayerLanguage", (int)SystemLanguage.Korean);
        var selector = StartLanguageScene(out _, out _, out _);
        Assert.Equal("한국어", selector.LanguageText.text);
        Assert.False(selector.ApplyButton.GetComponent<Button>().interactable);

        selector.NextLanguage();
        Assert.Equal("English", selector.LanguageText.text);
        Assert.True(selector.ApplyButton.GetComponent<Button>().interactable);
        selector.PreviousLanguage();
        Assert.Equal("한국어", selector.LanguageText.text);
        // Back on the saved language, Apply returns to the grey sprite as well as being disabled.
        Assert.Same(selector.GreyButton, selector.ApplyButton.sprite);
    }

    [Theory]
    [InlineData(SystemLanguage.German, "English")]
    [InlineData(SystemLanguage.Italian, "Italiano")]
    public void ALanguageNotOfferedOrNotTranslatedShowsTheEnglishText(SystemLanguage system, string shown)
    {
        Engine.Reset();
        // Sets only the device language, with nothing saved, so the selector's starting choice
        // comes from it.
        Application.systemLanguage = system;
        var selector = StartLanguageScene(out Text label, out _, out LoadLanguageImage image);

        // German is not offered, so the selector shows English. Italian is offered and is shown
        // under its own name.
        Assert.Equal(shown, selector.LanguageText.text);
        Assert.False(selector.ApplyButton.GetComponent<Button>().interactable);
        // The label falls back to English for both, because the Italian cell for READY is empty in
        // the registered table.
        Assert.Equal("Ready", label.text);
        // Only the image differs: an Italian texture is registered, so Italian gets "it" and
        // German gets "en".
        Assert.Equal(system == SystemLanguage.Italian ? "it" : "en", image.targetImage.texture.name);
    }

    [Fact]
    public void ApplyInTheMainMenuRelabelsTheButtonsHiddenBehindTheSettings()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("TermsAccepted", 1);
        // The menu holds no objectives: a mission's controller clears this in OnDestroy before MainMenu loads.
        ObjectiveController.Singleton = null;
        var menu = StartMenu(out _, out Button play);
        menu.gameObject.AddComponent<UIAlphaAtlasFixup>();
        var label = play.gameObject.AddComponent<Text>();
        // The play button gets a translated label, so the test can see whether text under a hidden
        // panel is refreshed.
        label.gameObject.AddComponent<LabelTranslator>().CurrentStringIndex = TranslationManager.TranslationType.READY;
        // The selector sits under SettingsPanel, which stays inactive until the settings are
        // opened below.
        var selector = NewSelector(menu.SettingsPanel);
        Engine.Step();
        Assert.Equal("Ready", label.text);

        menu.ButtonsPanel.SetActive(false);
        menu.SettingsPanel.SetActive(true);
        Engine.Step();
        // Six presses of Next from English are expected to reach Spanish, the seventh of the nine
        // languages.
        for (int i = 0; i < 6; i++)
            selector.NextLanguage();
        Assert.Equal("Español", selector.LanguageText.text);
        // The button row, and the label with it, is inactive when Apply runs. Escape then closes
        // the settings, and the label must already read Spanish.
        selector.ApplyButton.GetComponent<Button>().onClick.Invoke();
        Escape();

        Assert.True(menu.ButtonsPanel.activeSelf);
        Assert.Equal("Listo", label.text);
    }

    [Fact]
    public void TheShippedTableHasItsOwnTextForEachOfferedLanguage()
    {
        Engine.Reset();
        // No Translations asset is registered here, so the manager works from the table it ships
        // with rather than the two-row table used above.
        StartManagers();
        var offered = new[] { SystemLanguage.French, SystemLanguage.Italian, SystemLanguage.Russian, SystemLanguage.Turkish,
            SystemLanguage.Portuguese, SystemLanguage.Spanish, SystemLanguage.Japanese, SystemLanguage.Korean };
        foreach (var language in offered)
        {
            // Each offered language must give its own text for this key. Getting the English
            // string back would mean its column is empty.
            TranslationManager.Singleton.ChangeLanguage(language);
            Assert.NotEqual("Select a mission", TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.SELECT_A_MISSION));
        }
    }

    [Fact]
    public void ALabelUnderAScaledCanvasKeepsItsFontSizeOnEveryRefresh()
    {
        Engine.Reset();
        StartLanguageScene(out Text label, out _, out _);
        // Scaling the canvas to 0.3 makes the translator's size arithmetic run through a non-unit
        // scale.
        label.GetComponentInParent<CanvasScaler>().transform.localScale = new Vector3(0.3f, 0.3f, 1);
        var translator = label.GetComponent<LabelTranslator>();
        translator.FixedFontSize = -1;
        // 38 is chosen because at this scale it does not survive a round trip, as the comment
        // below works through.
        label.fontSize = 38;

        // 38 at scale 0.3 passes 11, which scales back to 37 if the size is rebuilt from it.
        for (int i = 0; i < 3; i++)
            translator.Start();

        Assert.Equal(38, label.fontSize);
    }

    // ---- comics ----

    [Fact]
    public void NextWalksTheComicAndTheLastSlideMovesOnToTheLevelBehindLoading()
    {
        Engine.Reset();
        // Three slides named Comic1_Intro/0 to /2, with MainInGame as the scene to load
        // afterwards. The comic music must be on one of the two music sources.
        var comic = StartComic("Comic1_Intro", 3, "MainInGame", out AudioControl audio);
        Assert.Equal("Comic1_Intro/0", comic.TargetImage.texture.name);
        Assert.Contains("Music/Comics", Tracks(audio));

        // Each Next clicks once and then steps ten frames, so the slide change has settled before
        // the texture is read.
        Next(comic);
        Assert.Equal("Comic1_Intro/1", comic.TargetImage.texture.name);
        Next(comic);
        Assert.Equal("Comic1_Intro/2", comic.TargetImage.texture.name);
        // On the last slide the level is still ComicBook; the level only changes on the click
        // after it.
        Assert.Equal("ComicBook", Application.loadedLevelName);

        // The click on the last slide starts the load, and one frame later the overlay must be up.
        // When it clears, the school track has replaced the comic music.
        comic.NextButton.onClick.Invoke();
        Engine.Step();
        Assert.True(Loading.Singleton.gameObject.activeSelf);
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);
        Assert.Equal("MainInGame", Application.loadedLevelName);
        Assert.Contains("Music/School", Tracks(audio));
    }

    [Fact]
    public void FinalBossComicChainsIntoTheCompletedGameComicOneSlideAClick()
    {
        Engine.Reset();
        // The follow-up comic is registered before the chain reaches it, because the comic is
        // loaded by the name held in PrefabName.
        RegisterComic("Comic6_CompletedGame", 3);
        var comic = StartComic("Comic5_FinalBoss", 2, "GumballHQ", out _);
        Next(comic);
        comic.NextButton.onClick.Invoke();
        // The click on the last slide does not leave for GumballHQ. Instead it switches PrefabName
        // to the completed-game comic.
        Assert.Equal("Comic6_CompletedGame", ComicController.PrefabName);

        // A click and an Escape in the half second before the second comic starts.
        comic.NextButton.onClick.Invoke();
        Input.SetKeyUp(KeyCode.Escape);
        // Allows up to 60 frames for the second comic's first slide. The stray click and Escape
        // must not skip it or move it along.
        StepUntil(() => comic.TargetImage.texture.name == "Comic6_CompletedGame/0", 60);
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);
        Assert.Equal("ComicBook", Application.loadedLevelName);

        Next(comic);
        Assert.Equal("Comic6_CompletedGame/1", comic.TargetImage.texture.name);
        Next(comic);
        Assert.Equal("Comic6_CompletedGame/2", comic.TargetImage.texture.name);
        Assert.Equal("ComicBook", Application.loadedLevelName);

        comic.NextButton.onClick.Invoke();
        // Only the last comic's final click leaves for GumballHQ, the scene StartComic set for
        // completion.
        StepUntil(() => Application.loadedLevelName == "GumballHQ");
    }

    [Fact]
    public void ALoadAttachedByTheComicHoldsTheCoverThenTakesItAwayOnce()
    {
        Engine.Reset();
        var comic = StartComic("Comic1_Intro", 1, "MainInGame", out _);
        comic.NextButton.onClick.Invoke();
        StepUntil(() => Application.loadedLevelName == "MainInGame");
        // Marks the moment the scene switched. The overlay must stay up more than 1.8 s after it:
        // the 0.4 s hold plus the 1.5 s exit add up to 1.9 s.
        float loaded = Time.time;
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);
        // Held 0.4 s from the scene's release, then 1.5 s to leave.
        Assert.True(Time.time - loaded > 1.8f);
        // The main screen's height ends at 2160 once the overlay has gone, which the test takes as
        // the single exit having finished.
        Assert.Equal(2160f, Loading.Singleton.MainScreen.sizeDelta.y);
    }

    // ---- character animation ----

    [Fact]
    public void AnAnimationSwitchedToKeepsItsParticleLayerOrderAndOthersSortByHeight()
    {
        Engine.Reset();
        var character = Inactive("Character");
        // The height of 2.5 feeds the height-based sorting order checked at the end.
        character.transform.position = new Vector3(0, 2.5f, 0);
        var animator = character.AddComponent<Animator>();
        var chooser = character.AddComponent<BakedAnimChooser>();
        chooser.animationNames = new[] { "Idle", "Sparkle" };
        chooser.animationObjects = chooser.animationNames.Select(n => Child(character, n)).ToArray();
        foreach (var anim in chooser.animationObjects)
        {
            anim.AddComponent<Animator>();
            // Every animation starts at order 500. Only the one on ParticleLayer must keep that
            // value.
            anim.AddComponent<MeshRenderer>().sortingOrder = 500;
            var clip = anim.AddComponent<GAF.Core.GAFMovieClip>().settings;
            clip.spriteLayerValue = 500;
            clip.spriteLayerID = SortingLayer.NameToID(anim.name == "Sparkle" ? "ParticleLayer" : "Default");
        }
        character.SetActive(true);

        // Each animation is played in turn, the chooser is refreshed at frame 0 and one frame is
        // stepped. After that, the animation's own object must be active.
        foreach (var anim in chooser.animationObjects)
        {
            animator.Play(anim.name);
            chooser.updateToFrameAnimatorWithRefresh(0);
            Engine.Step();
            Assert.True(anim.activeSelf);
        }
        // Idle, on the Default layer, has been re-sorted by height. Sparkle, on ParticleLayer,
        // keeps 500.
        Assert.Equal(-225, chooser.animationObjects[0].GetComponent<MeshRenderer>().sortingOrder);
        Assert.Equal(500, chooser.animationObjects[1].GetComponent<MeshRenderer>().sortingOrder);
    }

    // ---- web pages and promotions ----

    [Fact]
    public void WebPageHoldsTheOverlayFallsBackToItsLocalFileAndCloses()
    {
        Engine.Reset();
        StartManagers();
        // The page is opened from MainMenu, and the test checks that MainMenu is still the loaded
        // level after the overlay clears.
        Application.LoadLevel("MainMenu");
        Engine.Step();
        var background = Inactive("WebViewBackground").AddComponent<WebViewBackground>();
        var page = new GameObject("PrivacyButton").AddComponent<ShowWebText>();
        page.url = "http://example.com/privacy";
        page.localFile = "/privacy.html";
        page.background = background;

        page.ShowPage();
        var view = page.GetComponent<UniWebView>();
        // The view is expected to load localFile under the Android asset path rather than the
        // remote url.
        Assert.Equal("file:///android_asset/Android/privacy.html", view.url);
        // The top inset is 15% of screen height in integer arithmetic; a 720-pixel screen gives
        // 720 * 15 / 100 = 108.
        Assert.Equal(Screen.height * 15 / 100, view.insets.top);
        // Loading holds while the view loads. Once it clears, waitForWebView must be reset and the
        // background left inactive.
        Assert.True(Loading.Singleton.gameObject.activeSelf);
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);
        Assert.False(Loading.Singleton.waitForWebView);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.False(background.gameObject.activeSelf);

        // Closing removes the UniWebView component, and the removal only shows after one frame.
        page.ClosePage();
        Engine.Step();
        Assert.Null(page.GetComponent<UniWebView>());
    }

    [Theory]
    [InlineData("Stand-in", true)]
    [InlineData("Kindle Fire", false)]
    public void PromotionServiceStartsAndStaysOnlyOffTheStoreDevice(string device, bool kept)
    {
        Engine.Reset();
        // The device model alone decides the outcome. On the store device model the controller is
        // gone once MainMenu loads; on any other model it stays.
        SystemInfo.deviceModel = device;
        var controller = new GameObject("Upsight").AddComponent<UpsightController>();
        Engine.Step();
        Application.LoadLevel("MainMenu");
        Engine.Step();
        // The bool cast uses Unity's object test, which gives false for a destroyed component.
        Assert.Equal(kept, (bool)controller);
    }

    [Fact]
    public void MoreGamesShowsTheErrorPanelOnAFailedRequestOrOfflineOnTheStoreDevice()
    {
        Engine.Reset();
        var trigger = Inactive("Promotions").AddComponent<UpsightPerformanceTrigger>();
        trigger.ButtonsPanel = Child(trigger.gameObject, "ButtonsPanel");
        trigger.MoreGamesConnectionError = Child(trigger.gameObject, "MoreGamesConnectionError");
        trigger.MoreGamesConnectionError.SetActive(false);
        trigger.gameObject.SetActive(true);

        // MoreGames makes content requests. A failure for game_play leaves the buttons alone, and
        // only a failure for game_moregames opens the error panel.
        trigger.MoreGames();
        RequestFails("game_play");
        Assert.True(trigger.ButtonsPanel.activeSelf);
        RequestFails("game_moregames");
        Assert.False(trigger.ButtonsPanel.activeSelf);
        Assert.True(trigger.MoreGamesConnectionError.activeSelf);

        trigger.ButtonsPanel.SetActive(true);
        trigger.MoreGamesConnectionError.SetActive(false);
        // On the store device model, with a network, MoreGames opens a URL instead and keeps the
        // buttons. With no network, it shows the error panel directly.
        SystemInfo.deviceModel = "Kindle Fire";
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        trigger.MoreGames();
        Assert.NotNull(Application.lastOpenedURL);
        Assert.True(trigger.ButtonsPanel.activeSelf);
        Application.internetReachability = NetworkReachability.NotReachable;
        trigger.MoreGames();
        Assert.True(trigger.MoreGamesConnectionError.activeSelf);
    }

    // ---- helpers: the scenes' objects, created inactive, fields set, then activated ----

    static void Escape()
    {
        // A key release followed by one frame, because Escape is acted on when the key comes up.
        Input.SetKeyUp(KeyCode.Escape);
        Engine.Step();
    }

    /// <summary>
    /// Steps at most the given number of frames, default 300, and stops early once done holds. It
    /// fails the test if done is still false afterwards.
    /// </summary>
    static void StepUntil(Func<bool> done, int frames = 300)
    {
        for (int i = 0; i < frames && !done(); i++)
            Engine.Step();
        Assert.True(done());
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // Passing false to SetParent keeps the new object's local transform, so each child sits at
        // its parent's origin.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        // Objects start inactive so their fields can be set before Awake and OnEnable run.
        go.SetActive(false);
        return go;
    }

    static AudioControl NewAudio()
    {
        return SceneParts.Audio(Inactive("AudioControl"));
    }

    static Settings StartSettings()
    {
        var panel = Inactive("SettingsPanel");
        var settings = panel.AddComponent<Settings>();
        settings.SFXSlider = Child(panel, "SFXSlider").AddComponent<Slider>();
        settings.MusicSlider = Child(panel, "MusicSlider").AddComponent<Slider>();
        // The sliders are wired to the settings' setters as the scene's events would be. Setting
        // value in code fires these listeners.
        settings.SFXSlider.onValueChanged.AddListener(_ => settings.SetSFXVolume());
        settings.MusicSlider.onValueChanged.AddListener(_ => settings.SetMusicVolume());
        // Activating the panel and stepping a frame runs Start, which fills the sliders from the
        // saved volumes.
        panel.SetActive(true);
        Engine.Step();
        return settings;
    }

    /// <summary>
    /// The header font mapped to French, compared by reference in the language test.
    /// </summary>
    static readonly Font french = new Font { name = "FrenchHeader" };

    // The language page of the settings, with a label, an objective and a language image, on a
    // table that has French for READY and nothing else but English.
    static LanguageSelector StartLanguageScene(out Text label, out Objective objective, out LoadLanguageImage image)
    {
        // The selector's index is static and outlives a test, so it is reset to 0 through
        // reflection before every language scene.
        typeof(LanguageSelector).GetField("currentIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
        // A tab-separated table with a header row naming the languages, then READY with an empty
        // Italian cell. The empty cell drives the fallback case.
        Resources.Register("Translations", new TextAsset("KEY\tEnglish\tFrench\tItalian\nREADY\tReady\tPrêt\t\n"));
        foreach (string path in new[] { "Briefing/en", "Briefing/fr", "Briefing/it" })
            Resources.Register(path, new Texture2D { name = path.Substring(9) });

        var objectives = Inactive("ObjectiveController").AddComponent<ObjectiveController>();
        objective = Child(objectives.gameObject, "Objective").AddComponent<Objective>();
        objective.ObjectiveTextTranslationType = TranslationManager.TranslationType.READY;
        objectives.AllObjectives = new[] { objective };

        var canvas = Inactive("SettingsCanvas");
        canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<UIAlphaAtlasFixup>();
        label = Child(canvas, "Label").AddComponent<Text>();
        label.gameObject.AddComponent<LabelTranslator>().CurrentStringIndex = TranslationManager.TranslationType.READY;
        image = Child(canvas, "Briefing").AddComponent<LoadLanguageImage>();
        image.english = "Briefing/en";
        image.french = "Briefing/fr";
        image.italian = "Briefing/it";
        image.targetImage = image.gameObject.AddComponent<RawImage>();

        var selector = NewSelector(canvas);

        // The objectives and the canvas are passed in so they activate after the managers, in the
        // same pass.
        StartManagers(objectives.gameObject, canvas);
        // Only French gets a header font; labels in any other language keep their own font.
        TranslationManager.Singleton.LanguageFonts = new[] { new TranslationManager.LanguageFont { Language = SystemLanguage.French, HeaderFont = french } };
        Engine.Step();
        return selector;
    }

    static LanguageSelector NewSelector(GameObject parent)
    {
        var selector = Child(parent, "LanguageSelector").AddComponent<LanguageSelector>();
        selector.LanguageText = Child(selector.gameObject, "Language").AddComponent<Text>();
        selector.ApplyButton = Child(selector.gameObject, "Apply").AddComponent<Image>();
        // Apply calls SetLanguage. The tests check the button's interactable state and the Image's
        // sprite.
        selector.ApplyButton.gameObject.AddComponent<Button>().onClick.AddListener(selector.SetLanguage);
        selector.GreenButton = new Sprite { name = "Green" };
        selector.GreyButton = new Sprite { name = "Grey" };
        return selector;
    }

    static string[] Tracks(AudioControl audio)
    {
        // Clip names on both music sources, leaving out an empty one, since the expected track may
        // be on either source.
        return new[] { audio.AudioSourceOBJ.clip, audio.SecondarySource.clip }.Where(c => c != null).Select(c => c.name).ToArray();
    }

    static void Next(ComicController comic)
    {
        comic.NextButton.onClick.Invoke();
        for (int i = 0; i < 10; i++)
            Engine.Step();
    }

    // A comic prefab as the asset holds it: a SlideShow with blank slides named after their place.
    static void RegisterComic(string name, int slides)
    {
        var prefab = Inactive(name);
        // Slide textures are named after comic and index, for example Comic1_Intro/2, and the
        // tests compare these names with the texture shown.
        prefab.AddComponent<SlideShow>().Slides = Enumerable.Range(0, slides)
            .Select(i => new SlideShow.SlideInformation { SlideTexture = new Texture2D { name = name + "/" + i } }).ToArray();
        Resources.Register(name, prefab);
    }

    // The ComicBook scene, entered with the comic's statics set as the caller sets them.
    static ComicController StartComic(string name, int slides, string sceneOnCompletion, out AudioControl audio)
    {
        // The statics are set before ComicBook loads, the order the caller uses.
        ComicController.PrefabName = name;
        ComicController.SceneOnCompletion = sceneOnCompletion;
        RegisterComic(name, slides);
        audio = StartManagers();
        // ComicBook is loaded before the canvas is built, so the comic starts inside that level.
        Application.LoadLevel("ComicBook");
        Engine.Step();
        var root = Inactive("ComicCanvas");
        var comic = root.AddComponent<ComicController>();
        comic.TargetImage = Child(root, "Slide").AddComponent<RawImage>();
        comic.SpeechBubble = Child(root, "SpeechBubble").AddComponent<Text>();
        comic.NextButton = Child(root, "Next").AddComponent<Button>();
        comic.PreviousButton = Child(root, "Previous").AddComponent<Button>();
        comic.CountDownSlider = Child(root, "CountDown").AddComponent<Image>().rectTransform;
        comic.CanvasObjects = root.AddComponent<CanvasGroup>();
        comic.VoAudioSource = root.AddComponent<AudioSource>();
        comic.AmbienceAudioSource = root.AddComponent<AudioSource>();
        comic.Flash = Child(root, "Flash").AddComponent<Image>();
        root.SetActive(true);
        // Ten frames for the first slide to appear.
        for (int i = 0; i < 10; i++)
            Engine.Step();
        return comic;
    }

    // The promotion service reports a failed content request (the stand-in sends none).
    static void RequestFails(string placement)
    {
        // Reads the event's private backing field through reflection and raises it with the
        // placement. The null check covers the case where nothing has subscribed.
        var failed = (Action<string, string>)typeof(UpsightManager)
            .GetField("contentRequestFailedEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        failed?.Invoke(placement, "no network");
    }

    // The persistent objects of the first scene: text, tutorials, audio and the Loading overlay.
    static AudioControl StartManagers(params GameObject[] more)
    {
        var managers = Inactive("Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();

        var audio = NewAudio();

        var canvas = Inactive("LoadingCanvas");
        SceneParts.LoadingOverlay(canvas);

        // Activation order is managers first, then audio, the overlay and any extra objects, all
        // before the single frame that follows.
        foreach (var go in new[] { managers, audio.gameObject, canvas }.Concat(more))
            go.SetActive(true);
        Engine.Step();
        return audio;
    }

    static MainMenu StartMenu(out Button accept, out Button play)
    {
        var root = Inactive("MenuCanvas");
        var menu = root.AddComponent<MainMenu>();
        // Settings, credits and the error panel start hidden, and the settings and error panels
        // sit under mainMenu.
        menu.mainMenu = Child(root, "MainMenu");
        menu.termsOfUse = Child(root, "TermsOfUse");
        menu.ButtonsPanel = Child(menu.mainMenu, "ButtonsPanel");
        menu.SettingsPanel = Child(menu.mainMenu, "SettingsPanel");
        menu.SettingsPanel.SetActive(false);
        menu.CreditsPanel = Child(menu.SettingsPanel, "CreditsPanel");
        menu.CreditsPanel.SetActive(false);
        menu.CreditsButton = Child(menu.SettingsPanel, "CreditsButton");
        menu.ConnectionErrorPanel = Child(menu.mainMenu, "ConnectionErrorPanel");
        menu.ConnectionErrorPanel.SetActive(false);

        // Accept's listeners save the key, hide the terms and show the menu, in that order.
        var acceptObject = Child(menu.termsOfUse, "AcceptButton");
        var setPref = acceptObject.AddComponent<SetPlayerPrefInt>();
        setPref.key = "TermsAccepted";
        setPref.value = 1;
        accept = acceptObject.AddComponent<Button>();
        accept.onClick.AddListener(setPref.Set);
        accept.onClick.AddListener(() => menu.termsOfUse.SetActive(false));
        accept.onClick.AddListener(() => menu.mainMenu.SetActive(true));
        play = Child(menu.ButtonsPanel, "PlayButton").AddComponent<Button>();
        // Play calls LoadHQ, which the first two tests show choosing its destination from the
        // saved tutorial progress.
        play.onClick.AddListener(menu.LoadHQ);

        // The menu root is activated after the managers, in the same pass.
        StartManagers(root);
        return menu;
    }
}
