using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Issue 16: a turn on a small mission map — tap to move, wait or defend, attack, the enemies' turns,
// a kill and a faint. The host's part here also plays the Animator: it calls the animation events
// (AnimEventDetector.OnHit/OnDefend) and the state callbacks (AnimStateCallback) where the
// controller asset would.
public class TurnTests
{
    // ---- the scene, as a mission map holds it ----

    internal class Map
    {
        public PlayerStateController player;
        public PlayerInput input;
        public GameTurnController turns;
        public Gadget gadget;
        public WorldClickDetection floor;
        public Text yourTurn;
        public Text coins;
        public GameObject canvas;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static GameObject Root(Map map, string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        map.roots.Add(go);
        return go;
    }

    internal static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    internal static Text UiText(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Text>();
    }

    internal static T Prefab<T>(string name) where T : Component
    {
        return Engine.MakePrefab(new GameObject(name)).AddComponent<T>();
    }

    // Four trigger detectors beside a character, one per side.
    static void Detectors(GameObject owner)
    {
        foreach (Vector2 side in new[] { new Vector2(-1, 0), new Vector2(1, 0), Vector2.up, new Vector2(0, -1) })
        {
            var box = Child(owner, "EnemyDetector", side.x, side.y).AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.5f, 0.5f);
            box.gameObject.AddComponent<EnemyDetector>();
        }
    }

    static void Body(GameObject go, string layer)
    {
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<Seeker>();
        go.AddComponent<PathFollower>().pickNextWaypointDistance = 0.05f;
    }

    // Floor tiles at the given cells, the managers, the HUD, the turn loop and the player at
    // playerAt with a gadget. Nothing is active yet: Start() activates it.
    internal static Map Build(IEnumerable<Vector2> floor, Vector2 playerAt)
    {
        Engine.Reset();
        PauseMenu.Paused = false;
        MissionCompleteUI.MissionCompleted = false;
        WorldClickDetection.PointerUp = false;
        SpikeTrap.SpikeTraps.Clear();
        var map = new Map();
        errors.Clear();
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error)
                errors.Add(text + "\n" + stack);
        };

        var managers = Root(map, "Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();
        SceneParts.Audio(managers);

        var objectives = Root(map, "ObjectiveController").AddComponent<ObjectiveController>();
        objectives.AllObjectives = new Objective[0];
        objectives.CurrentMissionLevel = 1;
        map.gadget = Child(objectives.gameObject, "Gadget").AddComponent<Gadget>();
        map.gadget.Abilities = new Ability[0];
        map.gadget.maxAllowedMoves = 2;
        objectives.AllGadgets = new[] { map.gadget };

        // The HUD canvas (tagged MainCanvas) with the enemies' UI holder, the loot counter and the
        // turn notifier.
        map.canvas = Root(map, "MainCanvas");
        map.canvas.tag = "MainCanvas";
        map.canvas.AddComponent<Canvas>();
        ((RectTransform)map.canvas.transform).sizeDelta = new Vector2(1280, 720);
        map.canvas.AddComponent<UIAlphaAtlasFixup>();
        Child(map.canvas, "EnemyUI").tag = "EnemyUI";
        var loot = map.canvas.AddComponent<LootCollected>();
        map.coins = loot.CoinText = UiText(map.canvas, "Coins");
        loot.CoinTarget = map.coins.transform;
        loot.PulseParent = map.canvas.transform;
        Child(map.canvas, "EnemyStatInformation").AddComponent<EnemyStatInformation>();
        var notifier = Child(map.canvas, "YourTurn").AddComponent<YourTurn>();
        notifier.gameObject.AddComponent<RectTransform>();
        notifier.ObjectTransform = (RectTransform)notifier.transform;
        map.yourTurn = notifier.YourTurnText = UiText(notifier.gameObject, "Text");

        var cam = Root(map, "Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(2, 1, -10);

        var dungeon = Root(map, "Dungeon");
        map.floor = dungeon.AddComponent<WorldClickDetection>();
        foreach (Vector2 cell in floor)
        {
            var tile = Child(dungeon, "Floor", cell.x, cell.y);
            tile.tag = "Walkable";
            tile.layer = LayerMask.NameToLayer("Floor");
            tile.AddComponent<SpriteRenderer>();
            tile.AddComponent<BoxCollider2D>();
            tile.AddComponent<TileLOSTracker>();
        }
        Root(map, "A*").AddComponent<AstarPath>();
        map.turns = Root(map, "GameTurnController").AddComponent<GameTurnController>();

        map.player = BuildPlayer(map, playerAt);
        map.input = map.player.GetComponent<PlayerInput>();
        return map;
    }

    static PlayerStateController BuildPlayer(Map map, Vector2 at)
    {
        // The character model the player loads by name.
        var model = Engine.MakePrefab(new GameObject("Gumball"));
        model.AddComponent<Animator>();
        model.AddComponent<AnimEventDetector>();
        var sound = model.AddComponent<PlayerSound>();
        var none = new AudioClip[0];
        sound.TitleStartUp = sound.Idle = sound.StartMission = sound.MissionComplete = sound.MissionFailed = none;
        sound.CombatAbility = sound.SpyGadget = sound.Celebration = sound.Attack = sound.GetHit = sound.ReturnToHQ = none;
        Child(model, "Shadow").AddComponent<SpriteRenderer>();
        Resources.Register("Gumball", model.transform);

        var go = Root(map, "Player");
        go.transform.position = at;
        Body(go, "Player");
        Child(go, "Placeholder").AddComponent<Animator>().gameObject.AddComponent<AnimEventDetector>();
        Child(go, "HitEffect").AddComponent<ParticleSystem>();
        go.AddComponent<CharacterAnimController>().Player = true;
        var input = go.AddComponent<PlayerInput>();
        input.WaitAnim = Child(go, "Wait").AddComponent<Animator>();
        input.arrow = Child(go, "Arrow").AddComponent<Animator>();
        Detectors(go);

        var p = go.AddComponent<PlayerStateController>();
        p.Stats = new[] { new CharacterStateController.CharacterStats { MaxHealth = 30, MaxTechPoints = 20, AttackDamage = 10, Defense = 2 } };
        p.InvokeMission = false;
        p.CharacterHP = Child(go, "HP").AddComponent<HealthPoints>();
        p.DamageText = UiText(map.canvas, "PlayerDamage");
        p.SecondDamageText = UiText(map.canvas, "PlayerDamage2");
        p.TechPoints = UiText(map.canvas, "TP");
        p.GadgetImage = Child(map.canvas, "GadgetIcon").AddComponent<Image>();
        p.CombatUiFade = Child(map.canvas, "CombatUI").AddComponent<CombatUI>();
        p.CombatUiFade.Group = p.CombatUiFade.gameObject.AddComponent<CanvasGroup>();
        var gameOver = Child(map.canvas, "GameOver");
        p.GameOverScreen = gameOver.AddComponent<CanvasGroup>();
        gameOver.SetActive(false);
        p.PlayerTurnNotifier = map.yourTurn.transform.parent.GetComponent<YourTurn>();
        p.DummyFadeImage = Child(go, "Dummy").AddComponent<SpriteRenderer>();
        p.HitParticle = Child(go, "Hit").AddComponent<ParticleSystem>();
        p.HitCriticalParticle = Child(go, "Crit").AddComponent<ParticleSystem>();
        p.ShockBall = Child(go, "Shock").AddComponent<ParticleSystem>();
        p.BoostParticles = Child(go, "Boost").AddComponent<ParticleSystem>();
        p.BoostAnimController = Child(go, "BoostAnim").AddComponent<Animator>();

        // The move range: ring n holds the cells n steps away.
        var ranges = Child(go, "MovementRanges");
        ranges.transform.SetParent(null);
        map.roots.Add(ranges);
        ranges.SetActive(false);
        p.MovementRanges = ranges;
        for (int n = 1; n <= 3; n++)
        {
            var ring = Child(ranges, "MovementRange" + n);
            for (int x = -n; x <= n; x++)
            {
                int y = n - Mathf.Abs(x);
                RangeCell(ring, x, y);
                if (y != 0)
                    RangeCell(ring, x, -y);
            }
        }
        return p;
    }

    static void RangeCell(GameObject ring, int x, int y)
    {
        var cell = Child(ring, "Cell", x, y);
        cell.layer = LayerMask.NameToLayer("MoveTarget");
        cell.AddComponent<SpriteRenderer>();
        cell.AddComponent<BoxCollider2D>().isTrigger = true;
        cell.AddComponent<MovementRangeCell>().removeIfOutOfPlayerRange = true;
    }

    // An enemy of the given health and attack, facing left if asked (towards a player on its left).
    internal static EnemyStateController Enemy(Map map, Vector2 at, int health, int attack, bool faceLeft = true)
    {
        return Enemy<EnemyStateController>(map, at, health, attack, faceLeft);
    }

    internal static T Enemy<T>(Map map, Vector2 at, int health, int attack, bool faceLeft = true) where T : EnemyStateController
    {
        var go = Root(map, "Enemy");
        go.transform.position = at;
        Body(go, "Enemy");
        var anim = Child(go, "Model").AddComponent<Animator>();
        anim.gameObject.AddComponent<AnimEventDetector>();
        if (faceLeft)
            anim.transform.localScale = new Vector3(-1, 1, 1);
        go.AddComponent<CharacterAnimController>();
        Child(go, "HitEffect").AddComponent<ParticleSystem>();
        Child(go, "HP").AddComponent<HealthPoints>();
        Detectors(go);

        var effects = go.AddComponent<EnemyStatusEffects>();
        effects.AllPossibleEffect = new StatusEffect[]
        {
            Effect<Blind>(EnemyStatusEffects.StatusType.BLIND, 2), Effect<Fear>(EnemyStatusEffects.StatusType.FEAR, 2),
            Effect<Shock>(EnemyStatusEffects.StatusType.SHOCK, 1), Effect<Weakness>(EnemyStatusEffects.StatusType.WEAKNESS, 2),
        };

        // Its sight: the three tiles in front of it.
        var los = Child(go, "LineOfSight");
        var sight = los.AddComponent<BoxCollider2D>();
        sight.isTrigger = true;
        sight.offset = new Vector2(faceLeft ? -1.75f : 1.75f, 0);
        sight.size = new Vector2(3.4f, 0.4f);
        los.AddComponent<EnemyLineOfSightTrigger>();

        var lootDrop = go.AddComponent<EnemyLootDrop>();
        lootDrop.LootValue = 2;
        lootDrop.GemDropChance = 1f;
        var coin = Prefab<Collectable>("Coin");
        coin.UiImage = Child(coin.gameObject, "Icon").AddComponent<UiLoot>();
        coin.UiImage.gameObject.AddComponent<Image>();
        coin.UiImage.gameObject.SetActive(false);
        lootDrop.CoinPrefab = coin;

        var e = go.AddComponent<T>();
        e.Stats = new[] { new CharacterStateController.CharacterStats { MaxHealth = health, AttackDamage = attack } };
        e.IncreaseValues = new CharacterStateController.CharacterStats[1];
        e.LevelOffset = new[] { 1 };
        e.criticalHitChance = 0;
        var ui = Engine.MakePrefab(new GameObject("EnemyUI"));
        ui.AddComponent<RectTransform>();
        UiText(ui, "EnemyDamageText");
        e.EnemyUIPrefab = (RectTransform)ui.transform;
        e.ExclamationMark = Child(go, "Exclamation").AddComponent<Animator>();
        e.ExclamationMark.gameObject.AddComponent<SpriteRenderer>();
        e.Shadow = Child(go, "Shadow").AddComponent<SpriteRenderer>();
        e.Target = Child(go, "Target");
        e.Target.SetActive(false);
        e.DeathParticles = Prefab<ParticleSystem>("Death");
        e.DeathParticles.duration = 0.2f;
        e.LOSAnimator = Engine.MakePrefab(new GameObject("LOS"));
        e.LOSAnimator.AddComponent<SpriteRenderer>();
        return e;
    }

    static T Effect<T>(EnemyStatusEffects.StatusType type, int turns) where T : StatusEffect
    {
        var effect = Prefab<T>(type.ToString());
        effect.gameObject.AddComponent<SpriteRenderer>();
        effect.StatusType = type;
        effect.NumberOfTurnsForEffect = turns;
        return effect;
    }

    internal static List<Vector2> Grid(int width, int height)
    {
        var cells = new List<Vector2>();
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                cells.Add(new Vector2(x, y));
        return cells;
    }

    // Activates the scene as a level load does, scans the graph and runs the first frames.
    internal static void Start(Map map)
    {
        foreach (GameObject root in map.roots)
        {
            root.SetActive(true);
            if (root.GetComponent<AstarPath>())
                AstarPath.active.Scan();
        }
        Frames(10);
    }

    // Errors the game logged (exceptions in Unity messages and coroutines are logged, not thrown).
    static readonly List<string> errors = new List<string>();

    internal static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }
    }

    // The EventSystem's part: a tap at a world point on the map.
    internal static void Tap(Map map, Vector2 world)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Input.SetMousePosition(screen);
        var e = new PointerEventData { position = screen };
        map.floor.OnPointerDown(e);
        map.floor.OnPointerUp(e);
    }

    // The Animator's part: the state callbacks a character's controller asset carries.
    internal static void EnterState(CharacterStateController c, string id) { StateCallback(c, id, true); }
    internal static void ExitState(CharacterStateController c, string id) { StateCallback(c, id, false); }

    static void StateCallback(CharacterStateController c, string id, bool enter)
    {
        var cb = new AnimStateCallback();
        cb.ID = id;
        Animator a = c.GetComponentInChildren<Animator>();
        if (enter)
            cb.OnStateEnter(a, a.GetCurrentAnimatorStateInfo(0), 0);
        else
            cb.OnStateExit(a, a.GetCurrentAnimatorStateInfo(0), 0);
    }

    internal static AnimEventDetector Events(CharacterStateController c)
    {
        return c.GetComponent<CharacterAnimController>().eventDetector;
    }

    internal static void At(Vector2 expected, Component c)
    {
        Assert.True(Vector2.Distance(expected, c.transform.position) < 0.1f, c.name + " is at " + c.transform.position);
    }

    // ---- the jobs ----

    [Fact]
    public void PlayerMovesWithinRangeThenTheEnemyTakesItsTurnAndItIsThePlayersTurnAgain()
    {
        var map = Build(Grid(6, 3), new Vector2(0, 1));
        var enemy = Enemy(map, new Vector2(5, 1), 20, 5, false);
        Start(map);

        Tap(map, new Vector2(2, 1));
        Frames(30);

        At(new Vector2(2, 1), map.player);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.True(map.input.IsTurnActive);
        Assert.Equal("Your Turn", map.yourTurn.text);
        At(new Vector2(5, 1), enemy);
    }

    // Also with no gadget equipped (a HUD without the gadget icon): the plain attack is the same.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PlayerFightsAnEnemyToItsDeathWhichDropsLootAndCountsTheKill(bool gadget)
    {
        var map = Build(Grid(4, 3), new Vector2(0, 1));
        if (!gadget)
            map.player.GadgetImage = null;
        var enemy = Enemy(map, new Vector2(1, 1), 12, 5);
        Start(map);
        PlayerPrefs.SetInt("EnemyKillCount", 4);

        // An adjacent foe: the combat UI shows as the player enters the combat idle.
        Tap(map, new Vector2(1, 1));
        Frames(3);
        Assert.True(map.player.isInCombat);
        EnterState(map.player, "CombatIdle");
        Frames(15);
        Assert.Equal(1f, map.player.CombatUiFade.Group.alpha);

        // The attack's hit: a foe in combat is aware, so a sure critical chance gives twice 7..13.
        map.player.criticalHitChance = 1f;
        Events(map.player).OnHit();
        ExitState(map.player, "Attack");
        Frames(60);

        Assert.True(enemy == null);
        Assert.Empty(map.turns.Enemies);
        Assert.Equal(5, PlayerPrefs.GetInt("EnemyKillCount"));
        Assert.Equal("2", map.coins.text);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.True(map.input.IsTurnActive);
        Assert.True(AstarPath.active.GetNearest(new Vector3(1, 1, 0)).node.Walkable);
        Assert.Equal(0f, map.player.CombatUiFade.Group.alpha);
    }

    [Fact]
    public void PlayerDefendsThenFaintsUnderTheEnemysAttackAndTheGameOverScreenOpens()
    {
        var map = Build(Grid(4, 3), new Vector2(0, 1));
        var enemy = Enemy(map, new Vector2(1, 1), 20, 50);
        Start(map);

        // A tap on the player's own tile beside a foe defends; the Defend animation's event ends
        // the turn.
        Tap(map, new Vector2(0, 1));
        Frames(1);
        Assert.Equal(3, map.player.boostTurns);
        Events(map.player).OnDefend();
        Frames(20);
        Assert.Equal(GameTurnController.gameTurn.enemy, map.turns.turn);

        // The enemy attacks from its combat idle; the hit takes the player's 30 health.
        EnterState(enemy, "CombatIdle");
        Events(enemy).OnHit();
        Frames(5);
        Assert.Equal(0, map.player.CharacterHP.GetCurrentHealth());
        Assert.True(PauseMenu.Paused);
        Assert.False(map.player.GameOverScreen.gameObject.activeSelf);

        Frames(40);
        Assert.True(map.player.GameOverScreen.gameObject.activeSelf);
        Assert.Equal(0f, map.player.CombatUiFade.Group.alpha);
    }

    // The range: 3 steps with 2 moves, and a cell 2 tiles away that a hole puts 4 steps away
    // (its range cell hides once the A* path comes back too long).
    [Theory]
    [InlineData(3, 1)]
    [InlineData(2, 1)]
    public void TapOutOfRangeDoesNotMoveThePlayer(int x, int y)
    {
        var floor = Grid(5, 3);
        floor.Remove(new Vector2(1, 1));
        var map = Build(floor, new Vector2(0, 1));
        Enemy(map, new Vector2(4, 2), 20, 5);
        Start(map);
        Frames(15);

        Tap(map, new Vector2(x, y));
        Frames(30);

        At(new Vector2(0, 1), map.player);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.True(map.input.IsTurnActive);
    }

    // A tap on a foe two tiles away walks up to it: the foe's tile is blocked, so the path stops
    // beside it, the player is in combat and has no moves left for this turn.
    [Fact]
    public void PlayerWalksToADistantFoeAndStopsBesideItInCombat()
    {
        var map = Build(Grid(5, 3), new Vector2(0, 1));
        var enemy = Enemy(map, new Vector2(2, 1), 20, 5);
        Start(map);

        Tap(map, new Vector2(2, 1));
        Frames(30);

        At(new Vector2(1, 1), map.player);
        Assert.Same(enemy, map.player.targetFoe);
        Assert.True(map.player.isInCombat);
        Assert.Equal(1, map.player.adjacentFoes);
        Assert.Equal(0, map.player.Follower.maxAllowedMoves);
        Assert.True(map.input.IsTurnActive);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.False(AstarPath.active.GetNearest(new Vector3(2, 1, 0)).node.Walkable);
    }

    // The foe in front (below) dies while one stays beside the player, behind its back: the
    // player leaves combat until it taps that one.
    [Fact]
    public void PlayerLeavesCombatWhenTheFoeInFrontDiesAndTheOneBehindStays()
    {
        var map = Build(Grid(4, 3), new Vector2(1, 1));
        var front = Enemy(map, new Vector2(1, 0), 5, 1);
        Enemy(map, new Vector2(0, 1), 100, 1).NumPatrolCells = 0;
        Start(map);

        Tap(map, new Vector2(1, 0));
        Frames(3);
        Assert.True(map.player.isInCombat);
        Events(map.player).OnHit();
        ExitState(map.player, "Attack");
        Frames(60);

        Assert.True(front == null);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.False(map.player.isInCombat);

        // A tap on the foe behind turns the player to it, in combat again.
        Tap(map, new Vector2(0, 1));
        Frames(3);
        Assert.True(map.player.isInCombat);
        Assert.True(map.player.IsFacingLeft());
    }

    // Defending: boosted defence (5/4) takes more off the foes' hits, and the player's hits grow
    // by 5/4, for the turns the boost lasts; leaving combat drops it.
    [Fact]
    public void DefendBoostsDefenceAndAttackUntilItRunsOut()
    {
        var map = Build(Grid(4, 3), new Vector2(0, 1));
        var enemy = Enemy(map, new Vector2(1, 1), 100, 5);
        Start(map);
        var hp = map.player.CharacterHP;
        map.player.Stats[0].Defense = 8;

        map.player.TakeDamage(enemy, 20);
        Assert.Equal(30 - 12, hp.GetCurrentHealth());
        enemy.TakeDamage(map.player, 20);
        Assert.Equal(100 - 20, enemy.CharacterHP.GetCurrentHealth());

        Tap(map, new Vector2(0, 1));
        Frames(1);
        map.player.TakeDamage(enemy, 20);
        Assert.Equal(18 - 10, hp.GetCurrentHealth());
        enemy.TakeDamage(map.player, 20);
        Assert.Equal(80 - 25, enemy.CharacterHP.GetCurrentHealth());

        // The turn it was granted does not count; three turns later it is gone.
        map.player.TurnEnded();
        Assert.Equal(3, map.player.boostTurns);
        map.player.TurnEnded();
        map.player.TurnEnded();
        map.player.TurnEnded();
        Assert.Equal(0, map.player.boostTurns);
        Assert.Equal("1To0", map.player.BoostAnimController.GetCurrentAnimatorClipInfo(0)[0].clip.name);
    }

    // The player steps into the enemy's sight: on its turn the enemy chases to the last seen tile,
    // stops beside the player and attacks.
    [Fact]
    public void EnemySpotsThePlayerChasesAndAttacks()
    {
        var map = Build(Grid(6, 3), new Vector2(0, 1));
        var enemy = Enemy(map, new Vector2(5, 1), 50, 30);
        Start(map);

        Tap(map, new Vector2(2, 1));
        Frames(20);
        At(new Vector2(2, 1), map.player);
        Assert.True(enemy.IsAwareOfPlayer());
        Frames(20);

        At(new Vector2(3, 1), enemy);
        Assert.Equal(GameTurnController.gameTurn.enemy, map.turns.turn);
        EnterState(enemy, "CombatIdle");
        Events(enemy).OnHit();
        ExitState(enemy, "Attack");
        Frames(20);

        Assert.True(map.player.CharacterHP.GetCurrentHealth() < 30);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.True(map.player.isInCombat);
    }

    // CupCakeLady: a turn warns the tiles around her when they cover the player, her next turn
    // strikes them (attack x3) if the player is still inside; either way it is the player's turn again.
    [Theory]
    [InlineData(false, 30 - (5 * 3 - 2))]
    [InlineData(true, 30)]
    public void CupCakeLadyWarnsThenStrikesTheTilesAroundHer(bool stepOut, int health)
    {
        var map = Build(Grid(6, 5), new Vector2(2, 3));
        var detection = Child(map.player.gameObject, "PlayerDetection");
        detection.layer = LayerMask.NameToLayer("PlayerDetection");
        detection.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        var lady = Enemy<CupCakeLady>(map, new Vector2(3, 2), 50, 5);
        lady.TileRange = 6;
        lady.WarningTile = Engine.MakePrefab(new GameObject("Warning"));
        lady.WarningTile.AddComponent<SpriteRenderer>();
        lady.AttackEffect = Prefab<ParticleSystem>("Blast");
        Start(map);

        Tap(map, new Vector2(2, 3));
        Frames(10);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.Contains(lady.GetComponentsInChildren<SpriteRenderer>(), r => r.name.StartsWith("Warning") && Vector2.Distance(r.transform.position, new Vector2(2, 3)) < 0.1f);

        Tap(map, stepOut ? new Vector2(0, 3) : new Vector2(2, 3));
        Frames(30);
        Assert.Equal(GameTurnController.gameTurn.enemy, map.turns.turn);
        Events(lady).OnHit();
        Frames(10);

        Assert.Equal(health, map.player.CharacterHP.GetCurrentHealth());
        Assert.DoesNotContain(lady.GetComponentsInChildren<SpriteRenderer>(), r => r.name.StartsWith("Warning"));
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.True(map.input.IsTurnActive);
    }

    // DogSpawner: not in the turn order; it puts a dog on the tile below at once and every 30 s
    // while that tile is free, and the dogs take turns like any enemy. Killed, it frees its tile.
    [Fact]
    public void DogSpawnerSpawnsDogsBelowItWhileTheTileIsFree()
    {
        var map = Build(Grid(5, 4), new Vector2(0, 3));
        var dog = Enemy(map, Vector2.zero, 10, 5);
        map.roots.Remove(dog.gameObject);
        Engine.MakePrefab(dog.gameObject).SetActive(true);
        var house = Enemy<DogSpawner>(map, new Vector2(3, 2), 40, 0);
        Object.DestroyImmediate(house.transform.Find("LineOfSight").gameObject);
        house.AnimatorController = house.transform.Find("Model").GetComponent<Animator>();
        house.SpawnAnimation = Child(house.gameObject, "Spawn").AddComponent<DogSpawnerAnimation>();
        house.SpawnAnimation.Dogs = new[] { dog };
        house.SpawnAnimation.Effect = Child(house.gameObject, "Effect").AddComponent<ParticleSystem>();
        Start(map);
        Frames(5);

        Assert.Single(house.CurrentSpawnedEnemies);
        At(new Vector2(3, 1), house.CurrentSpawnedEnemies[0]);
        Assert.Equal(new[] { house.CurrentSpawnedEnemies[0] }, map.turns.Enemies);

        // The first dog dies: 30 s later a second one takes the freed tile; while it stands
        // there no third one comes.
        var first = house.CurrentSpawnedEnemies[0];
        first.TakeDamage(map.player, 10);
        Frames(30 * 31);
        Assert.True(first == null);
        Assert.Single(house.CurrentSpawnedEnemies);
        At(new Vector2(3, 1), house.CurrentSpawnedEnemies[0]);
        Frames(30 * 31);
        Assert.Single(house.CurrentSpawnedEnemies);

        // A wait: the dog takes its turn, the house none, and it is the player's turn again.
        Tap(map, new Vector2(0, 3));
        Frames(10);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
        Assert.Equal("Your Turn", map.yourTurn.text);

        house.TakeDamage(map.player, 40);
        Frames(60);
        Assert.True(house == null);
        Assert.True(AstarPath.active.GetNearest(new Vector3(3, 2, 0)).node.Walkable);
    }

    // SpikeTrap: each player move or wait flips the traps; one flipping open under the player
    // hurts (50 - defence 2), one flipping closed does not.
    [Fact]
    public void SpikeTrapFlipsEachTurnAndHurtsThePlayerWhenItOpensUnderThem()
    {
        var map = Build(Grid(4, 3), new Vector2(0, 1));
        map.player.Stats[0].MaxHealth = 100;
        var trap = Root(map, "Spikes").AddComponent<SpikeTrap>();
        trap.transform.position = new Vector2(1, 1);
        trap.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        trap.OpenSprite = new Sprite();
        trap.ClosedSprite = new Sprite();
        var sprite = trap.gameObject.AddComponent<SpriteRenderer>();
        sprite.sprite = trap.ClosedSprite;
        Start(map);
        var hp = map.player.CharacterHP;

        Tap(map, new Vector2(1, 1));
        Frames(30);
        At(new Vector2(1, 1), map.player);
        Assert.Same(trap.OpenSprite, sprite.sprite);
        Assert.Equal(52, hp.GetCurrentHealth());

        Tap(map, new Vector2(1, 1));
        Frames(10);
        Assert.Same(trap.ClosedSprite, sprite.sprite);
        Assert.Equal(52, hp.GetCurrentHealth());

        Tap(map, new Vector2(1, 1));
        Frames(10);
        Assert.Same(trap.OpenSprite, sprite.sprite);
        Assert.Equal(4, hp.GetCurrentHealth());
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
    }

    // A long press on an enemy opens its stats and shows its move range; the release is no tap.
    // The next tap on the map closes the panel and hides the range.
    [Fact]
    public void LongPressOnAnEnemyShowsItsStatsAndRangeUntilTheNextTap()
    {
        var map = Build(Grid(6, 3), new Vector2(0, 1));
        var info = map.canvas.transform.Find("EnemyStatInformation").GetComponent<EnemyStatInformation>();
        info.Panel = Child(info.gameObject, "Panel");
        info.HealthText = UiText(info.Panel, "Health");
        info.AttackText = UiText(info.Panel, "Attack");
        var enemy = Enemy(map, new Vector2(4, 1), 20, 5);
        var press = enemy.gameObject.AddComponent<EnemyClickDetection>();
        var range = Child(enemy.gameObject, "MovementRangeSprites");
        foreach (Vector2 side in new[] { new Vector2(-1, 0), new Vector2(1, 0), Vector2.up, new Vector2(0, -1) })
            Child(range, "Cell", side.x, side.y).AddComponent<SpriteRenderer>().gameObject.AddComponent<MovementRangeCell>();
        range.SetActive(false);
        Start(map);

        var at = new PointerEventData { position = Camera.main.WorldToScreenPoint(enemy.transform.position) };
        Input.SetMousePosition(at.position);
        press.OnPointerDown(at);
        Frames(20);
        press.OnPointerUp(at);
        Frames(10);

        Assert.True(info.Panel.activeSelf);
        Assert.Equal("20/20", info.HealthText.text);
        Assert.Equal("5", info.AttackText.text);
        Assert.True(range.activeSelf);
        Assert.All(range.GetComponentsInChildren<SpriteRenderer>(), r => Assert.True(r.enabled));
        At(new Vector2(4, 1), Camera.main);
        Assert.True(map.input.IsTurnActive);

        Tap(map, new Vector2(3, 1));
        Frames(2);
        Assert.False(info.Panel.activeSelf);
        Assert.False(range.activeSelf);
    }
}
