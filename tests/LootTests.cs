using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LootTests
{
    readonly List<string> errors = new List<string>();
    LootCollected loot;

    // The mission scene's parts the loot needs: sound, camera, the HUD canvas with LootCollected and its counters.
    void Scene()
    {
        Engine.Reset();
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(msg + trace); };

        var audio = new GameObject("AudioControl").AddComponent<AudioControl>();
        audio.OneShotAudioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.LootSounds = new[] { new AudioClip { name = "Loot" } };
        audio.CoinSounds = new[] { new AudioClip { name = "Coin" } };
        audio.PickUp = new AudioClip { name = "PickUp" };
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        var canvas = new GameObject("MainCanvas") { tag = "MainCanvas" };
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<UIAlphaAtlasFixup>();
        loot = canvas.AddComponent<LootCollected>();
        loot.CoinText = Child(canvas, "CoinText").AddComponent<Text>();
        loot.CoinTarget = loot.CoinText.transform;
        loot.GemTargets = new Transform[4];
        for (int i = 0; i < 4; i++)
            loot.GemTargets[i] = Child(canvas, "Gem" + i).transform;
        loot.PulseParent = Child(canvas, "Pulse").transform;
        canvas.SetActive(true);
        Engine.Step();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A dropped coin or gem prefab: the world object with its HUD icon as an inactive child.
    static T Drop<T>(string name) where T : Collectable
    {
        var go = new GameObject(name);
        var drop = go.AddComponent<T>();
        var icon = Child(go, "UiImage");
        icon.SetActive(false);
        icon.AddComponent<Image>();
        drop.UiImage = icon.AddComponent<UiLoot>();
        drop.UiImage.SoundType = AudioControl.SoundType.COIN;
        Engine.MakePrefab(go);
        return drop;
    }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    [Fact]
    public void EnemyCoinsFlyToTheHudAndAreCounted()
    {
        Scene();
        var enemy = new GameObject("Enemy").AddComponent<EnemyLootDrop>();
        enemy.CoinPrefab = Drop<Collectable>("Coin");
        enemy.LootValue = 3;
        enemy.GemDropChance = 1f;

        enemy.DropLoot();
        Run(2f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.Equal(3, loot.currentCoinCount);
        Assert.Equal("3", loot.CoinText.text);
        Assert.Empty(Object.FindObjectsOfType<UiLoot>());
    }

    [Fact]
    public void AGemIsBankedUnlessItsKindIsAtMax()
    {
        Scene();
        var enemy = new GameObject("Enemy").AddComponent<EnemyLootDrop>();
        enemy.CoinPrefab = Drop<Collectable>("Coin");
        enemy.LootValue = 0;
        enemy.GemDropChance = -1f;
        var gem = Drop<Gem>("DefGem");
        gem.Type = Gem.GemType.DEF;
        enemy.Gems = new[] { gem };

        enemy.DropLoot();
        Run(2f);
        PlayerPrefs.SetInt("Gem_DefMAX", 1);
        enemy.DropLoot();
        Run(2f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.Equal(1, PlayerPrefs.GetInt("Gem_Def"));
        Assert.Equal(new[] { 0, 1, 0, 0 }, loot.GetGemValuesCurrentMission());
    }

    // The mission's run state and the player the pickups speak through (its Start needs the whole map, so it stays off).
    static PlayerStateController MissionAndPlayer(int chapter, int level)
    {
        var oc = new GameObject("ObjectiveController");
        oc.SetActive(false);
        var controller = oc.AddComponent<ObjectiveController>();
        controller.AllObjectives = new Objective[0];
        controller.ChapterIndex = chapter;
        controller.CurrentMissionLevel = level;
        oc.SetActive(true);
        new GameObject("Translations").AddComponent<TranslationManager>();

        var player = new GameObject("Player").AddComponent<PlayerStateController>();
        player.enabled = false;
        var hud = new GameObject("PlayerCanvas");
        hud.AddComponent<Canvas>();
        player.DamageText = Child(hud, "DamageText").AddComponent<Text>();
        player.PlayerSoundCont = player.gameObject.AddComponent<PlayerSound>();
        player.PlayerSoundCont.Celebration = new[] { new AudioClip { name = "Yay" } };
        return player;
    }

    static GoldenItemPickUp GoldenItem<T>(string name) where T : GoldenItemPickUp
    {
        var item = new GameObject(name).AddComponent<T>();
        item.GoldItemType = "GoldBriefcases";
        item.GoldItemName = "GoldBriefcase";
        item.SpawnMissionNumbers = new[] { 2, 5 };
        return item;
    }

    [Fact]
    public void AGoldenItemAddsABlueprintOnceAndIsNotSpawnedAgainInThatMission()
    {
        Scene();
        var player = MissionAndPlayer(0, 2);
        var item = GoldenItem<GoldenItemPickUp>("GoldenItem");
        Engine.Step();

        item.Collect();
        Run(0.5f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.False(item);
        Assert.Equal(1, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Equal(1, loot.BluePrintCount);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(item.GoldItemTranslationType), player.DamageText.text);

        // The same mission again: the item removes itself; another listed mission, or another chapter, still has it.
        var again = GoldenItem<GoldenItemPickUp>("GoldenItem");
        Engine.Step();
        ObjectiveController.Singleton.CurrentMissionLevel = 5;
        var next = GoldenItem<GoldenItemPickUp>("GoldenItem");
        Engine.Step();
        ObjectiveController.Singleton.CurrentMissionLevel = 3;
        var unlisted = GoldenItem<GoldenItemPickUp>("GoldenItem");
        Engine.Step();
        Assert.False(again);
        Assert.True(next);
        Assert.False(unlisted);
    }

    [Theory]
    [InlineData(20, 1)]
    [InlineData(21, 0)]
    public void AnEnemyKillDropsABlueprintAtTheSetKillCounts(int killsBefore, int blueprints)
    {
        Scene();
        MissionAndPlayer(1, 3);
        PlayerPrefs.SetInt("EnemyKillCount", killsBefore);
        var prefab = (BluePrints)GoldenItem<BluePrints>("BluePrint");
        Engine.MakePrefab(prefab.gameObject);

        new BlueprintSpawnedFromEnemy(prefab, Vector3.zero);
        Run(0.5f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.Equal(blueprints, loot.BluePrintCount);
        Assert.Equal(blueprints, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Empty(Object.FindObjectsOfType<BluePrints>());
    }

    // The spies of the scene and the "CharacterCard" pop-up the card pickup loads.
    static Spy SpyInScene(Spy.SpyType type)
    {
        var spy = new GameObject(type.ToString()).AddComponent<Spy>();
        spy.TypeOfSpy = type;
        spy.SpyName = TranslationManager.TranslationType.ATTACK;
        spy.SpyStats.CurrentLevel = 1;
        if (Resources.Load<SpyCard>("CharacterCard") == null)
        {
            var card = new GameObject("CharacterCard").AddComponent<SpyCard>();
            card.gameObject.AddComponent<RectTransform>();
            card.SpyCardObject = Child(card.gameObject, "SpyCardObject");
            card.SpyCardObject.AddComponent<CanvasGroup>();
            card.SpyCardObject.SetActive(false);
            card.CloseButton = Child(card.gameObject, "Close");
            card.CloseButton.SetActive(false);
            card.UnlockedInformation = Child(card.gameObject, "Unlocked");
            card.Portrait = Child(card.gameObject, "Portrait").AddComponent<Image>();
            card.Name = Child(card.gameObject, "Name").AddComponent<Text>();
            card.Level = Child(card.gameObject, "Level").AddComponent<Text>();
            card.CurrentSuccessRate = Child(card.gameObject, "Rate").AddComponent<Text>();
            card.NextLevelIncrease = Child(card.gameObject, "Next").AddComponent<Text>();
            card.XP = Child(card.gameObject, "XP").AddComponent<Text>();
            card.Description = Child(card.gameObject, "Description").AddComponent<Text>();
            Engine.MakePrefab(card.gameObject);
            Resources.Register("CharacterCard", card);
        }
        return spy;
    }

    static SpyCardPickUp SpyCardPrefab()
    {
        var pickUp = new GameObject("SpyCardPickUp").AddComponent<SpyCardPickUp>();
        Engine.MakePrefab(pickUp.gameObject);
        return pickUp;
    }

    // The player's body, as the trigger contacts see it.
    static void StepOn(PlayerStateController player, Vector3 tile)
    {
        var input = player.gameObject.AddComponent<PlayerInput>();
        input.enabled = false;
        player.gameObject.layer = LayerMask.NameToLayer("Player");
        player.gameObject.AddComponent<Rigidbody2D>();
        player.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        player.transform.position = tile;
    }

    static T Lootable<T>(string name, Vector3 tile) where T : LootableObject
    {
        var go = new GameObject(name);
        go.transform.position = tile;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        return go.AddComponent<T>();
    }

    [Fact]
    public void ASpyCardUnlocksItsSpy()
    {
        Scene();
        MissionAndPlayer(0, 5);
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        var carmen = SpyInScene(Spy.SpyType.CARMEN);
        var pickUp = new GameObject("SpyCardPickUp").AddComponent<SpyCardPickUp>();
        pickUp.AssociatedSpy = carmen;
        Engine.Step();

        pickUp.Collect();
        Run(0.5f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.False(pickUp);
        Assert.Equal(1, loot.SpyCardCount);
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverSpycard"));
        Assert.Equal((int)Spy.EquippedState.NOT_EQUIPPED, PlayerPrefs.GetInt(carmen.SpyName + "State"));
        var card = Object.FindObjectOfType<SpyCard>();
        Assert.Same(loot.transform, card.transform.parent);
        Assert.True(card.UnlockedInformation.activeSelf);
        Assert.Equal(1f, card.SpyCardObject.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void ADeskSteppedOnIsLootedAndMayGiveCarriesCardWhileASafeIsRefused()
    {
        Scene();
        var player = MissionAndPlayer(0, 2);
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        var carrie = SpyInScene(Spy.SpyType.CARRIE);
        var desk = Lootable<StudentDesk>("Desk", new Vector3(3, 2, 0));
        desk.CheckForCard = true;
        desk.LootDelay = 0.5f;
        desk.GreyedOut = Color.grey;
        desk.CoinPrefab = Drop<Collectable>("Coin");
        desk.LootValue = 2;
        desk.SpyCardPrefab = SpyCardPrefab();
        var safe = Lootable<StudentDesk>("Safe", new Vector3(5, 2, 0));
        safe.Safe = true;
        player.PlayerTurnNotifier = new GameObject("YourTurn").AddComponent<YourTurn>();
        player.PlayerTurnNotifier.ObjectTransform = player.PlayerTurnNotifier.gameObject.AddComponent<RectTransform>();
        player.PlayerTurnNotifier.YourTurnText = Child(player.PlayerTurnNotifier.gameObject, "Text").AddComponent<Text>();
        StepOn(player, new Vector3(3, 2, 0));

        Run(3f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.True(desk.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Looted"));
        Assert.Equal(Color.grey, desk.GetComponent<SpriteRenderer>().color);
        Assert.Equal(2, loot.currentCoinCount);
        Assert.Equal(1, PlayerPrefs.GetInt("NumberSafesCollected"));
        Assert.Equal(Spy.EquippedState.NOT_EQUIPPED, carrie.CurrentEquippedState);
        Assert.Equal(1, loot.SpyCardCount);

        // The safe: the player may not stop on it, and a tap only asks for the tech watch.
        player.transform.position = safe.transform.position;
        Run(0.2f);
        Assert.Equal("", player.PlayerTurnNotifier.YourTurnText.text);
        safe.Collect();
        Run(0.2f);
        Assert.False(safe.PlayerCanStopOn());
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.UNLOCK_WITH_TECH_WATCH), player.PlayerTurnNotifier.YourTurnText.text);
        Assert.Equal(2, loot.currentCoinCount);
    }

    [Fact]
    public void CratesCountTowardAlansCardAndAMetalCrateOpensOnlyOnceBlasted()
    {
        Scene();
        MissionAndPlayer(0, 2);
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        var alan = SpyInScene(Spy.SpyType.ALAN);
        PlayerPrefs.SetInt("LootedAmount", 99);
        var crate = Lootable<Crate>("Crate", new Vector3(1, 1, 0));
        crate.CoinPrefab = Drop<Collectable>("Coin");
        crate.LootValue = 1;
        crate.SpyCardPrefab = SpyCardPrefab();
        var metal = Lootable<Crate>("MetalCrate", new Vector3(2, 1, 0));
        metal.MetalCrate = true;
        metal.CoinPrefab = crate.CoinPrefab;
        metal.LootValue = 1;
        metal.SpyCardPrefab = crate.SpyCardPrefab;
        Engine.Step();

        crate.Collect();
        metal.Collect();
        Run(1f);
        Assert.Equal(100, PlayerPrefs.GetInt("LootedAmount"));
        Assert.Equal(1, loot.currentCoinCount);
        Assert.Equal(Spy.EquippedState.LOCKED, alan.CurrentEquippedState);

        // A stink-bomb blast clears the lock, as StinkBombAbility does; the 101st crate gives Alan's card.
        metal.MetalCrate = false;
        metal.Collect();
        Run(1f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.Equal(101, PlayerPrefs.GetInt("LootedAmount"));
        Assert.Equal(2, loot.currentCoinCount);
        Assert.Equal(Spy.EquippedState.NOT_EQUIPPED, alan.CurrentEquippedState);
        Assert.Equal(1, loot.SpyCardCount);
    }
}
