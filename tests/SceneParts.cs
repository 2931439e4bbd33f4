using UnityEngine;
using UnityEngine.UI;

// Objects that the scenes of many jobs hold, with their fields set as the inspector would. They are
// built on a host object the caller made, so the caller activates them with the rest of its scene.
static class SceneParts
{
    // AudioControl with its three sources, the music tracks registered and a clip, named after its
    // role, in each sound the jobs play.
    internal static AudioControl Audio(GameObject host)
    {
        var audio = host.AddComponent<AudioControl>();
        audio.AudioSourceOBJ = host.AddComponent<AudioSource>();
        audio.SecondarySource = host.AddComponent<AudioSource>();
        audio.OneShotAudioSource = host.AddComponent<AudioSource>();
        audio.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        foreach (string track in audio.MusicSoundNames)
            Resources.Register(track, new AudioClip { name = track });
        audio.LootSounds = new[] { new AudioClip { name = "Loot" } };
        audio.HitSounds = new[] { new AudioClip { name = "Hit" } };
        audio.CoinSounds = new[] { new AudioClip { name = "Coin" } };
        audio.BriefCaseSound = new[] { new AudioClip { name = "BriefCase" } };
        audio.ArrowSounds = new[] { new AudioClip { name = "Arrow" } };
        audio.Button = new[] { new AudioClip { name = "Button" } };
        audio.GemSound = new AudioClip { name = "Gem" };
        audio.SpecialLoot = new AudioClip { name = "SpecialLoot" };
        audio.NPCChat = new AudioClip { name = "NPC" };
        return audio;
    }

    // The Loading overlay on its canvas (1920 x 1080 reference), with its screen, disc and label.
    internal static Loading LoadingOverlay(GameObject canvas)
    {
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        var loadingObject = Child(canvas, "Loading");
        var loading = loadingObject.AddComponent<Loading>();
        loading.MainCanvas = canvas.AddComponent<Canvas>();
        loading.Group = loadingObject.AddComponent<CanvasGroup>();
        loading.MainScreen = Child(loadingObject, "MainScreen").AddComponent<Image>().rectTransform;
        loading.CenterDisc = Child(loadingObject, "CenterDisc").AddComponent<Image>().rectTransform;
        loading.LoadingText = Child(loadingObject, "LoadingText").AddComponent<Text>();
        loading.LoadingText.gameObject.AddComponent<LabelTranslator>();
        return loading;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
