/*
 * Tests that build a small mission scene in code and check how loot reaches the HUD: enemy coin
 * and gem drops, golden items and blueprints, desks, safes and crates, and the spy cards some of
 * these unlock. Each test calls Scene first, which resets Engine, records logged errors and builds
 * the canvas whose LootCollected the assertions read. The other helpers add what a case needs:
 * drop prefabs, the ObjectiveController and player, a spy with its card pop-up, or a lootable
 * tile. Run then advances frames, and NoErrors fails the test if anything logged an error or
 * exception meanwhile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LootTests
{
    /// <summary>
    /// Filled by the log hook in Scene with message plus stack trace; NoErrors joins them so a
    /// failure shows every logged error at once.
    /// </summary>
    readonly List<string> errors = new List<string>();
    LootCollected loot;

    // The mission scene's parts the loot needs: sound, camera, managers, the HUD canvas with LootCollected.
    void Scene()
    {
        Engine.Reset();
        // Only Error and Exception entries are kept, so warnings and plain logs never fail a test.
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(msg + trace); };
        var audio = new GameObject("AudioControl").AddComponent<AudioControl>();
        // One AudioSource serves both fields, and LootSounds and CoinSounds share a single
        // one-clip array.
        audio.OneShotAudioSource = audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.LootSounds = audio.CoinSounds = new[] { new AudioClip { name = "Loot" } };
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("Translations").AddComponent<TranslationManager>();
        new GameObject("TutorialManager").AddComponent<TutorialManager>();

        var canvas = new GameObject("MainCanvas") { tag = "MainCanvas" };
        // The canvas stays inactive while LootCollected's references are set, so its Awake and
        // OnEnable run at SetActive(true) with CoinText and GemTargets already in place.
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<UIAlphaAtlasFixup>();
        loot = canvas.AddComponent<LootCollected>();
        loot.CoinText = Add<Text>(canvas, "CoinText");
        loot.CoinTarget = loot.CoinText.transform;
        // Four gem targets, indices 0 to 3, line up with the four values that
        // GetGemValuesCurrentMission is compared against.
        loot.GemTargets = new[] { 0, 1, 2, 3 }.Select(i => Child(canvas, "Gem" + i).transform).ToArray();
        canvas.SetActive(true);
        Engine.Step();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the child's local transform at its defaults under the
        // parent.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    static void Run(float seconds)
    {
        // About 30 steps per simulated second, so Run(0.5f) gives roughly 15 frames; the float sum
        // may add one step at the end.
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    void NoErrors()
    {
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    // A dropped coin or gem prefab: the world object with its HUD icon as an inactive child.
    static T Drop<T>(string name) where T : Collectable
    {
        var drop = new GameObject(name).AddComponent<T>();
        var icon = Child(drop.gameObject, "UiImage");
        // The HUD icon starts inactive, so only code that activates it makes it appear.
        icon.SetActive(false);
        icon.AddComponent<Image>();
        drop.UiImage = icon.AddComponent<UiLoot>();
        // Registered as a prefab, so the loot code creates copies of it and leaves this object as
        // the template.
        Engine.MakePrefab(drop.gameObject);
        return drop;
    }

    // The run's ObjectiveController and the player the pickups speak through (its Start needs the whole map, so it stays off).
    static PlayerStateController MissionAndPlayer(int chapter, int level)
    {
        var oc = new GameObject("ObjectiveController");
        oc.SetActive(false);
        var controller = oc.AddComponent<ObjectiveController>();
        // An empty objective list lets the controller run without mission objectives.
        controller.AllObjectives = new Objective[0];
        controller.ChapterIndex = chapter;
        controller.CurrentMissionLevel = level;
        oc.SetActive(true);

        var player = new GameObject("Player").AddComponent<PlayerStateController>();
        player.enabled = false;
        player.DamageText = Add<Text>(Add<Canvas>(player.gameObject, "PlayerCanvas").gameObject, "DamageText");
        player.PlayerSoundCont = player.gameObject.AddComponent<PlayerSound>();
        player.PlayerSoundCont.Celebration = new[] { new AudioClip { name = "Yay" } };
        return player;
    }

    static T GoldenItem<T>(string name) where T : GoldenItemPickUp
    {
        var item = new GameObject(name).AddComponent<T>();
        item.GoldItemType = "GoldBriefcases";
        item.GoldItemName = "GoldBriefcase";
        // Listed missions 2 and 5; the golden item test starts at level 2 and later tries 5 and
        // the unlisted 3.
        item.SpawnMissionNumbers = new[] { 2, 5 };
        return item;
    }

    // A spy of the scene, and the "CharacterCard" pop-up that a card pickup loads.
    static Spy SpyInScene(Spy.SpyType type)
    {
        var spy = new GameObject(type.ToString()).AddComponent<Spy>();
        spy.TypeOfSpy = type;
        spy.SpyStats.CurrentLevel = 1;
        var card = new GameObject("CharacterCard").AddComponent<SpyCard>();
        card.gameObject.AddComponent<RectTransform>();
        card.SpyCardObject = Add<CanvasGroup>(card.gameObject, "SpyCardObject").gameObject;
        card.SpyCardObject.SetActive(false);
        card.CloseButton = Child(card.gameObject, "Close");
        card.UnlockedInformation = Child(card.gameObject, "Unlocked");
        card.Portrait = Add<Image>(card.gameObject, "Portrait");
        // All six card text fields share one Text, because the tests only check the card's layout
        // and state, not its text.
        card.Name = card.Level = card.CurrentSuccessRate = card.NextLevelIncrease = card.XP = card.Description = Add<Text>(card.gameObject, "Texts");
        Engine.MakePrefab(card.gameObject);
        // The card pickup loads the pop-up by this name, so it must be registered before any card
        // drops.
        Resources.Register("CharacterCard", card);
        return spy;
    }

    static T Lootable<T>(string name, Vector3 tile) where T : LootableObject
    {
        var go = new GameObject(name);
        go.transform.position = tile;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        // A trigger collider, so the player's collider entering the tile is reported as a contact
        // rather than blocking movement.
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var lootable = go.AddComponent<T>();
        lootable.CoinPrefab = Drop<Collectable>("Coin");
        // One coin per looted object; the lootable tests count on exactly this.
        lootable.LootValue = 1;
        lootable.SpyCardPrefab = new GameObject("SpyCardPickUp").AddComponent<SpyCardPickUp>();
        Engine.MakePrefab(lootable.SpyCardPrefab.gameObject);
        return lootable;
    }

    [Fact]
    public void EnemyCoinsAndGemsFlyToTheHudAndAGemKindAtMaxIsNotDropped()
    {
        Scene();
        var enemy = new GameObject("Enemy").AddComponent<EnemyLootDrop>();
        enemy.CoinPrefab = Drop<Collectable>("Coin");
        enemy.LootValue = 3;
        // With this chance the test expects the first drop to always include the gem.
        enemy.GemDropChance = -1f;
        enemy.Gems = new[] { Drop<Gem>("DefGem") };
        enemy.Gems[0].Type = Gem.GemType.DEF;

        enemy.DropLoot();
        Run(2f);
        // Marking DEF gems at their max before the second drop makes that drop skip the gem: coins
        // reach 3 + 3 = 6 while Gem_Def stays 1.
        PlayerPrefs.SetInt("Gem_DefMAX", 1);
        enemy.DropLoot();
        Run(2f);

        NoErrors();
        Assert.Equal(6, loot.currentCoinCount);
        Assert.Equal("6", loot.CoinText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("Gem_Def"));
        // The single DEF gem shows up at index 1 of this mission's gem values.
        Assert.Equal(new[] { 0, 1, 0, 0 }, loot.GetGemValuesCurrentMission());
        // Every flying icon must be destroyed once it reaches the HUD.
        Assert.Empty(Object.FindObjectsOfType<UiLoot>());
    }

    [Fact]
    public void AGoldenItemAddsABlueprintOnceAndIsNotSpawnedAgainInThatMission()
    {
        Scene();
        var player = MissionAndPlayer(0, 2);
        var item = GoldenItem<GoldenItemPickUp>("GoldenItem");
        // One step lets the item's start-up checks run against mission level 2 before it is
        // collected.
        Engine.Step();

        item.Collect();
        Run(0.5f);

        NoErrors();
        // A destroyed Unity object compares as false, so this checks the item removed itself after
        // pickup.
        Assert.False(item);
        Assert.Equal(1, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Equal(1, loot.BluePrintCount);
        // The pickup message goes through the player's damage text, translated from the item's
        // translation type.
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(item.GoldItemTranslationType), player.DamageText.text);

        // The same mission again: the item removes itself; another listed mission still has it, an unlisted one not.
        var again = GoldenItem<GoldenItemPickUp>("GoldenItem");
        Engine.Step();
        // The level is changed before each new item so its start-up check sees the new mission
        // number.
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
        var prefab = GoldenItem<BluePrints>("BluePrint");
        Engine.MakePrefab(prefab.gameObject);

        // Constructing the object is what triggers the drop; the instance itself is not kept.
        new BlueprintSpawnedFromEnemy(prefab, Vector3.zero);
        Run(0.5f);

        NoErrors();
        Assert.Equal(blueprints, loot.BluePrintCount);
        Assert.Equal(blueprints, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Empty(Object.FindObjectsOfType<BluePrints>());
    }

    [Fact]
    public void ADeskSteppedOnIsLootedAndGivesCarriesCardWhileASafeIsRefused()
    {
        Scene();
        var player = MissionAndPlayer(0, 2);
        var carrie = SpyInScene(Spy.SpyType.CARRIE);
        var desk = Lootable<StudentDesk>("Desk", new Vector3(3, 2, 0));
        // The desk checks for a spy card and loots half a second after the player stops on it.
        desk.CheckForCard = true;
        desk.LootDelay = 0.5f;
        desk.GreyedOut = Color.grey;
        var safe = Lootable<StudentDesk>("Safe", new Vector3(5, 2, 0));
        safe.Safe = true;
        player.PlayerTurnNotifier = new GameObject("YourTurn").AddComponent<YourTurn>();
        player.PlayerTurnNotifier.ObjectTransform = player.PlayerTurnNotifier.gameObject.AddComponent<RectTransform>();
        player.PlayerTurnNotifier.YourTurnText = Add<Text>(player.PlayerTurnNotifier.gameObject, "Text");
        // The player's body, as the trigger contacts see it, steps onto the desk.
        player.gameObject.AddComponent<PlayerInput>().enabled = false;
        // The player's layer and body let the desk's trigger see it as the player.
        player.gameObject.layer = LayerMask.NameToLayer("Player");
        player.gameObject.AddComponent<Rigidbody2D>();
        // A half-unit box placed at the desk's position lies inside the desk's collider.
        player.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        player.transform.position = desk.transform.position;

        // Three seconds cover the 0.5 s loot delay plus the coin flight and the card pop-up.
        Run(3f);

        NoErrors();
        Assert.True(desk.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Looted"));
        Assert.Equal(Color.grey, desk.GetComponent<SpriteRenderer>().color);
        Assert.Equal(1, loot.currentCoinCount);
        Assert.Equal(1, PlayerPrefs.GetInt("NumberSafesCollected"));
        // Carrie's saved state moves from locked to not equipped, meaning her card was unlocked.
        Assert.Equal((int)Spy.EquippedState.NOT_EQUIPPED, PlayerPrefs.GetInt(carrie.SpyName + "State"));
        Assert.Equal(1, loot.SpyCardCount);
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverSpycard"));
        var card = Object.FindObjectOfType<SpyCard>();
        // The card pop-up is parented to the HUD canvas and shown fully opaque with its unlocked
        // section active.
        Assert.Same(loot.transform, card.transform.parent);
        Assert.True(card.UnlockedInformation.activeSelf);
        Assert.Equal(1f, card.SpyCardObject.GetComponent<CanvasGroup>().alpha);

        // The safe: the player may not stop on it, and a tap only asks for the tech watch.
        player.transform.position = safe.transform.position;
        Run(0.2f);
        // Standing on the safe sets no turn message and loots nothing.
        Assert.Equal("", player.PlayerTurnNotifier.YourTurnText.text);
        safe.Collect();
        Run(0.2f);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.UNLOCK_WITH_TECH_WATCH), player.PlayerTurnNotifier.YourTurnText.text);
        // The refused safe adds no coin, so the count stays at the desk's one.
        Assert.Equal(1, loot.currentCoinCount);
    }

    [Fact]
    public void CratesCountTowardAlansCardAndAMetalCrateOpensOnlyOnceBlasted()
    {
        Scene();
        MissionAndPlayer(0, 2);
        var alan = SpyInScene(Spy.SpyType.ALAN);
        // Starting at 99: the plain crate brings it to 100, the refused metal crate adds nothing,
        // and the blasted one makes 101, which unlocks Alan.
        PlayerPrefs.SetInt("LootedAmount", 99);
        var crate = Lootable<Crate>("Crate", new Vector3(1, 1, 0));
        var metal = Lootable<Crate>("MetalCrate", new Vector3(2, 1, 0));
        metal.MetalCrate = true;
        Engine.Step();

        crate.Collect();
        metal.Collect();
        Run(1f);
        Assert.Equal(100, PlayerPrefs.GetInt("LootedAmount"));
        Assert.Equal(1, loot.currentCoinCount);
        // At 100 looted crates Alan is still locked.
        Assert.Equal(Spy.EquippedState.LOCKED, alan.CurrentEquippedState);

        // A stink-bomb blast clears the lock, as StinkBombAbility does; the 101st crate gives Alan's card.
        metal.MetalCrate = false;
        metal.Collect();
        Run(1f);

        NoErrors();
        Assert.Equal(101, PlayerPrefs.GetInt("LootedAmount"));
        Assert.Equal(2, loot.currentCoinCount);
        Assert.Equal(Spy.EquippedState.NOT_EQUIPPED, alan.CurrentEquippedState);
        Assert.Equal(1, loot.SpyCardCount);
    }

    [Fact]
    public void WithoutAlanOrCarrieInTheSceneNoCardDropsAndADeskIsStillLooted()
    {
        Scene();
        MissionAndPlayer(0, 2);
        Spy none;
        // With no Alan spy in the scene SpawnCard returns false.
        Assert.False(new Alan().SpawnCard(out none));
        var desk = Lootable<StudentDesk>("Desk", new Vector3(3, 2, 0));
        desk.CheckForCard = true;
        desk.Collect();
        Run(2f);

        NoErrors();
        Assert.Equal(1, loot.currentCoinCount);
        // No card drops, but the desk still pays its single coin.
        Assert.Equal(0, loot.SpyCardCount);
    }
}
