using System.Linq;
using DunGen;
using DunGen.Graph;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
    // A tile as the flow asset would hold it: a 3x3 floor of "Walkable" sprites round the root, doorways
    // half a unit beyond the edge (forward pointing out), kept inactive as a template.
    static GameObject TilePrefab(string name, bool westDoor, bool eastDoor, bool objectiveSpawner)
    {
        var tile = new GameObject(name);
        tile.SetActive(false);
        tile.AddComponent<TaggedDungeonPiece>();
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
            {
                var floor = new GameObject("Floor");
                floor.transform.SetParent(tile.transform);
                floor.transform.localPosition = new Vector3(x, y, 0);
                floor.tag = "Walkable";
                var sr = floor.AddComponent<SpriteRenderer>();
                sr.sprite = new Sprite();
                sr.sortingLayerName = "Floor";
            }
        if (westDoor)
            Doorway(tile, new Vector3(-1.5f, 0, 0), Vector3.left);
        if (eastDoor)
            Doorway(tile, new Vector3(1.5f, 0, 0), Vector3.right);
        if (objectiveSpawner)
        {
            var spawner = new GameObject("ObjectiveSpawner");
            spawner.transform.SetParent(tile.transform);
            spawner.transform.localPosition = new Vector3(0, 1, 0);
            spawner.AddComponent<ObjectiveSpawner>();
            spawner.AddComponent<GlobalProp>().GroupID = 0;
        }
        return tile;
    }

    static void Doorway(GameObject tile, Vector3 pos, Vector3 forward)
    {
        var door = new GameObject("Doorway");
        door.transform.SetParent(tile.transform);
        door.transform.localPosition = pos;
        door.transform.rotation = Quaternion.AngleAxis(90f, Vector3.Cross(Vector3.forward, forward));
        door.AddComponent<Doorway>();
    }

    // The mission scene: tutorial done, a collect objective, the chapter's flow registered, A*, the
    // runtime dungeon, player and door; returns the map generator, not yet awake.
    // With a prefab, the objective is the controller's only one and the prefab is what its spawners place.
    internal static MapGenerator MissionScene(Objective objective, int rangeCount = 5, Objective prefab = null)
    {
        PlayerPrefs.SetString("TutorialProgress", "{\"InGameCompleted\":true,\"HqComplete\":true}");
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        new GameObject("TranslationManager").AddComponent<TranslationManager>();

        var ocGo = new GameObject("ObjectiveController");
        ocGo.SetActive(false);
        var oc = ocGo.AddComponent<ObjectiveController>();
        oc.AllObjectives = prefab ? new[] { objective } : new Objective[0];
        oc.Prefabs = prefab ? new[] { prefab } : new Objective[0];
        oc.CurrentObjective = objective;
        oc.CurrentDifficulty = ObjectiveController.Difficulty.EASY;
        ocGo.SetActive(true);

        var flow = new DungeonFlow();
        for (int i = 0; i < rangeCount; i++)
            flow.GlobalPropRanges.Add(new IntRange(0, 0));
        flow.Tiles.Add(TilePrefab("Start", false, true, false));
        flow.Tiles.Add(TilePrefab("Room", true, true, true));
        Resources.Register("SchoolFlow", flow);

        new GameObject("A*").AddComponent<AstarPath>();

        var mapGo = new GameObject("MapGenerator");
        mapGo.SetActive(false);
        var map = mapGo.AddComponent<MapGenerator>();
        map.DungeonGenerator = new GameObject("Dungeon Generator").AddComponent<RuntimeDungeon>();
        map.DungeonFlows = new[] { "SchoolFlow" };
        map.RoomsPerDifficulty = new[] { new IntRange(2, 2), new IntRange(3, 3), new IntRange(4, 4) };
        map.Player = new GameObject("Player").transform;
        map.Door = new GameObject("Door").AddComponent<Animator>();
        map.Explosion = new GameObject("Explosion").AddComponent<Animator>();
        map.androidSpriteMaterial = new Material(Shader.Find("Sprites/Default"));
        return map;
    }

    // The in-game HUD's objective counter: the "ObjectiveSymbol" icon under a Text, under the atlas fix-up.
    internal static Text Hud()
    {
        var hud = new GameObject("HUD");
        hud.AddComponent<UIAlphaAtlasFixup>();
        var counter = hud.AddComponent<Text>();
        var icon = new GameObject("ObjectiveIcon");
        icon.tag = "ObjectiveSymbol";
        icon.AddComponent<Image>();
        icon.transform.SetParent(hud.transform);
        return counter;
    }

    [Fact]
    public void GeneratedMapRevealsTheStartRoomPlacesThePlayerAndScansTheGraph()
    {
        Engine.Reset();
        var objective = new GameObject("Collect").AddComponent<CollectObjective>();
        objective.NumberToCollect = 2;
        // A flow with exactly five prop ranges (MapGenerator's guard wrote index 5 of it).
        var map = MissionScene(objective, 5);

        map.gameObject.SetActive(true);

        Dungeon dungeon = map.DungeonGenerator.Generator.CurrentDungeon;
        Assert.NotNull(dungeon);
        // Two objects to collect: three rooms (one more), and enough objective spawners.
        Assert.Equal(3, dungeon.MainPathTiles.Count);
        Assert.True(dungeon.GetComponentsInChildren<ObjectiveSpawner>(true).Length >= 2);
        var start = (TaggedDungeonPiece)dungeon.MainPathTiles[0];
        var next = (TaggedDungeonPiece)dungeon.MainPathTiles[1];
        Assert.True(start.revealed);
        Assert.False(next.revealed);
        Assert.All(next.GetComponentsInChildren<SpriteRenderer>(true), sr => Assert.Equal(0f, sr.color.a));
        // The last room's far door is sealed: a blocker, and the floor inside it is no longer walkable.
        var last = dungeon.MainPathTiles[2];
        Assert.Contains(last.GetComponentsInChildren<SpriteRenderer>(), sr => sr.name == "Blocker");
        // The player stands on the eighth walkable floor of the start room, on a node of the scanned graph.
        Vector3 p = map.Player.position;
        Assert.Equal(new Vector3(1, 0, 0), p - start.transform.position);
        var node = AstarPath.active.GetNearest(p).node;
        Assert.NotNull(node);
        Assert.Equal(p, (Vector3)node.position);
        Assert.Equal(map.Door.transform.position, p);
        Assert.Equal(1, PlayerPrefs.GetInt("ShowLarryOnReturn"));
    }

    [Fact]
    public void WalkingThroughADoorRevealsTheNextRoom()
    {
        Engine.Reset();
        var objective = new GameObject("Collect").AddComponent<CollectObjective>();
        objective.NumberToCollect = 2;
        var map = MissionScene(objective);
        Text counter = Hud();
        var player = map.Player.gameObject;
        player.layer = LayerMask.NameToLayer("Player");
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<CharacterStateController>().Shadow = new GameObject("Shadow").AddComponent<SpriteRenderer>();
        map.gameObject.SetActive(true);
        Dungeon dungeon = map.DungeonGenerator.Generator.CurrentDungeon;
        var start = dungeon.MainPathTiles[0];
        var next = (TaggedDungeonPiece)dungeon.MainPathTiles[1];

        // In the middle of the start room nothing more is shown; the spawners have placed the objectives.
        player.transform.position = start.transform.position;
        Engine.Step(0.1f);
        Assert.False(next.revealed);
        Assert.Equal("0 / 2", counter.text);
        // The edge of the next room by the door is half shown.
        SpriteRenderer edge = next.GetComponentsInChildren<SpriteRenderer>().First(sr => sr.transform.position == next.transform.position + new Vector3(-1, 0, 0));
        Assert.Equal(0.5f, edge.color.a);

        // Onto the floor by the east door: the next room fades in.
        player.transform.position = start.transform.position + new Vector3(1, 0, 0);
        Engine.Step(0.1f);
        Engine.Step(0.5f);
        Assert.True(next.revealed);
        Assert.All(next.GetComponentsInChildren<SpriteRenderer>(), sr => Assert.InRange(sr.color.a, 0.2f, 0.99f));
        Engine.Step(1.5f);
        Assert.All(next.GetComponentsInChildren<SpriteRenderer>(), sr => Assert.Equal(1f, sr.color.a));
        Assert.False(((TaggedDungeonPiece)dungeon.MainPathTiles[2]).revealed);
    }

    static T Put<T>(GameObject parent, string name, float x, float y) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go.AddComponent<T>();
    }

    static T Prefab<T>(string name) where T : Component
    {
        var go = Engine.MakePrefab(new GameObject(name));
        go.AddComponent<SpriteRenderer>();
        return go.AddComponent<T>();
    }

    // The rooms' fillers start with the map: crates over the room floors, an enemy of a type due at
    // this mission level, a dog house from level 8 (chapter 0), a blueprint, and a spy's card once due.
    [Theory]
    [InlineData(3)]
    [InlineData(10)]
    public void RoomFillersFillTheGeneratedRooms(int level)
    {
        Engine.Reset();
        var objective = new GameObject("Collect").AddComponent<CollectObjective>();
        objective.NumberToCollect = 2;
        var map = MissionScene(objective);
        Hud();
        ObjectiveController.Singleton.CurrentMissionLevel = level;
        var flow = (DungeonFlow)Resources.Load("SchoolFlow");
        foreach (GameObject t in flow.Tiles)
            t.AddComponent<BoxCollider>().size = new Vector3(3, 3, 1);
        GameObject room = flow.Tiles[1];

        var loot = new GameObject("LootSpawner");
        loot.SetActive(false);
        var spawner = loot.AddComponent<LootableObjectSpawner>();
        spawner.LootableObjects = new LootableObject[] { Prefab<Crate>("Crate") };
        spawner.DungeonGenerator = map.DungeonGenerator;
        var enemies = Put<EnemySpawnPoint>(room, "EnemySpawn", -1, -1);
        var guard = Prefab<EnemyStateController>("Guard");
        var tank = Prefab<EnemyStateController>("Tank");
        guard.enabled = tank.enabled = false;
        enemies.Enemies = new[]
        {
            new EnemySpawnPoint.EnemySpawnDetails { Enemies = new[] { guard }, FirstSpawn = new[] { 0 }, LastSpawn = new[] { 3 } },
            new EnemySpawnPoint.EnemySpawnDetails { Enemies = new[] { tank }, FirstSpawn = new[] { 4 }, LastSpawn = new[] { -1 } },
        };
        Put<DogHouseSpawnPoint>(room, "DogHouseSpawn", 0, 0).DogHouse = Engine.MakePrefab(new GameObject("DogHouse"));
        Put<BluePrintSpawner>(room, "BluePrintSpawn", 1, -1).ObjectToSpawn = Prefab<Transform>("BluePrint").gameObject;
        Put<SpyCardSpawner>(room, "SpyCardSpawn", -1, 1).ObjectToSpawn = Prefab<SpyCardPickUp>("Card").gameObject;
        var tina = new GameObject("Tina").AddComponent<Spy>();
        tina.TypeOfSpy = Spy.SpyType.TINA;
        tina.SpawnInMission = true;

        map.gameObject.SetActive(true);
        loot.SetActive(true);
        Engine.Step(0.1f);

        Dungeon dungeon = map.DungeonGenerator.Generator.CurrentDungeon;
        Tile start = dungeon.MainPathTiles[0];
        var crates = Object.FindObjectsOfType<Crate>();
        Assert.NotEmpty(crates);
        Assert.Contains(crates, c => c.transform.parent != start.transform);
        foreach (Crate c in crates)
        {
            Vector3 p = c.transform.position;
            Assert.Contains(c.transform.parent.GetComponentsInChildren<SpriteRenderer>(), f => f.tag == "Walkable" && f.transform.position == p);
            Assert.DoesNotContain(crates, n => (n.transform.position - p).sqrMagnitude == 1f);
            Assert.Equal(c.transform.parent == start.transform ? 1f : 0f, c.GetComponent<SpriteRenderer>().color.a);
        }

        Tile filled = dungeon.MainPathTiles[1];
        Transform enemySpawn = filled.transform.Find("EnemySpawn");
        Transform enemy = enemySpawn.GetChild(0);
        Assert.Equal(level < 4 ? "Guard(Clone)" : "Tank(Clone)", enemy.name);
        Assert.Equal(enemySpawn.position + new Vector3(0, 0, 0.5f), enemy.position);
        Assert.Equal(level >= 8 ? 1 : 0, filled.transform.Find("DogHouseSpawn").childCount);
        // The special loot stands in the room in the marker's place, hidden; the markers are gone.
        Transform blueprint = filled.transform.Find("BluePrint(Clone)");
        Assert.Equal(filled.transform.position + new Vector3(1, -1, 0), blueprint.position);
        Assert.Equal(0f, blueprint.GetComponent<SpriteRenderer>().color.a);
        Assert.Null(filled.transform.Find("BluePrintSpawn"));
        Assert.Null(filled.transform.Find("SpyCardSpawn"));
        var card = Object.FindObjectOfType<SpyCardPickUp>();
        Assert.Equal(level >= 10, card != null);
        Assert.Equal(level >= 10, tina.Spawned);
        if (card)
            Assert.Same(tina, card.AssociatedSpy);
    }

    // Each tile in an enemy's sight carries one faint sight marker.
    [Fact]
    public void TilesAnEnemyWatchesAreMarked()
    {
        var map = TurnTests.Build(TurnTests.Grid(6, 2), new Vector2(0, 0));
        TurnTests.Enemy(map, new Vector2(5, 1), 50, 30);
        TurnTests.Start(map);

        foreach (TileLOSTracker tile in Object.FindObjectsOfType<TileLOSTracker>())
        {
            Vector3 p = tile.transform.position;
            SpriteRenderer marker = tile.ReturnSprite();
            Assert.Equal(p.y == 1 && p.x >= 2, marker != null);
            if (marker)
            {
                Assert.Equal(0.2f, marker.color.a);
                Assert.Equal(p, marker.transform.position);
            }
        }
    }

    // The dungeon test scene has no objective controller: the school flow is generated, every room
    // shown, the player placed, and after ten seconds the loader scene runs again.
    [Fact]
    public void DungeonTestSceneGeneratesTheSchoolFlowAndReloads()
    {
        Engine.Reset();
        Application.LoadLevel("DungeonTestScene");
        Engine.Step(0.1f);
        var map = MissionScene(new GameObject("Collect").AddComponent<CollectObjective>());
        Object.DestroyImmediate(ObjectiveController.Singleton.gameObject);
        var test = new GameObject("DungeonTest");
        test.SetActive(false);
        RuntimeDungeon runtime = test.AddComponent<RuntimeDungeon>();
        test.AddComponent<DungeonTest>();

        map.gameObject.SetActive(true);
        test.SetActive(true);
        Engine.Step(0.1f);

        Dungeon dungeon = map.DungeonGenerator.Generator.CurrentDungeon;
        Assert.All(dungeon.AllTiles, t => Assert.True(((TaggedDungeonPiece)t).revealed));
        Assert.Equal(dungeon.MainPathTiles[0].transform.position + new Vector3(1, 0, 0), map.Player.position);
        Assert.NotNull(AstarPath.active.GetNearest(map.Player.position).node);
        Assert.NotEmpty(runtime.Generator.CurrentDungeon.MainPathTiles);
        for (int i = 0; i < 100; i++)
            Engine.Step(0.1f);
        Assert.Equal("DungeonTestLoader", Application.loadedLevelName);
    }
}
