/*
 * Builds the level for the current mission and then plays the player's entry sequence. GenerateMap
 * loads one of three kinds of level: the tutorial prefab, a stealth objective's own map prefab, or
 * a DunGen layout. For a DunGen layout, the flow, room count and prop counts are set from
 * ObjectiveController before generation. The layout is regenerated with new seeds until it has
 * enough ObjectiveSpawner components, and then its tiles, keys, click detection and A* graph are
 * set up. Every path places Player and Door on a spawn point, rescans the A* graph and starts
 * StartMission, which times the door and explosion animations, starts enemies and may show a
 * tutorial popup.
 */
using DunGen;
using DunGen.Graph;
using Pathfinding;
using System.Collections;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Overwritten from UnityEngine.Random.seed each time a layout is generated, so the inspector
    /// value only lasts until LoadNormalLevel runs.
    /// </summary>
    public int Seed = 1379552467;
    public RuntimeDungeon DungeonGenerator;
    /// <summary>
    /// Flow resource names indexed by ObjectiveController.ChapterIndex; a boss objective appends
    /// "Boss" to the chosen name.
    /// </summary>
    public string[] DungeonFlows;
    public Transform Player;
    public LootableObjectSpawner ObjectSpawner;

    /// <summary>
    /// Room count ranges for EASY, MEDIUM and HARD at indices 0, 1 and 2, read whenever a non-boss
    /// objective exists.
    /// </summary>
    public IntRange[] RoomsPerDifficulty;

    /// <summary>
    /// Set true only when the tutorial map is loaded; StartMission then skips
    /// CheckForTutorialPopUp.
    /// </summary>
    public bool TutorialLoaded;

    /// <summary>
    /// Moved to the spawn point together with Player, so its Appear animation plays at the player's
    /// spawn.
    /// </summary>
    public Animator Door;
    public Animator Explosion;
    public ObjectivePopUp PopUpControl;
    public Sprite northDoor;
    public Sprite southDoor;
    public Sprite eastDoor;
    public Sprite westDoor;
    public Material androidSpriteMaterial;
    /// <summary>
    /// Instance of the last predefined map, destroyed before the next one is created so only one
    /// exists at a time.
    /// </summary>
    GameObject currentStealth;
    /// <summary>
    /// Set true by LoadNormalLevel and left unchanged by the predefined-map path, so StartMission
    /// shows the objective popup only after a generated level has been loaded on this instance.
    /// </summary>
    bool showObjectivePopUp;

    void Awake()
    {
        // Loads the level as soon as the component wakes; TutorialManager.Singleton is read
        // without a null check once ObjectiveController exists.
        GenerateMap();
    }

    public void GenerateMap()
    {
        // The test scene, or a scene without ObjectiveController, goes straight to a generated
        // layout with the default flow.
        if (Application.loadedLevelName == "DungeonTestScene" || ObjectiveController.Singleton == null)
        {
            LoadNormalLevel();
            return;
        }

        TutorialLoaded = false;
        
        // LoadTutorialLevel(true) decides whether this mission is the tutorial. If it is, the
        // tutorial's objective replaces the current one before the Tutorial prefab is loaded.
        if (TutorialManager.Singleton.LoadTutorialLevel(true))
        {
            TutorialManager.Singleton.TutorialPause = true;
            TutorialLoaded = true;
            ObjectiveController.Singleton.CurrentObjective = TutorialManager.Singleton.TutorialObjective;
            LoadPreDefinedMapLevel(Resources.Load("Tutorial") as GameObject);
            TutorialManager.Singleton.SetUpInGameWindow();
        }
        else if (ObjectiveController.Singleton.CurrentObjective is StealthMissionObjective)
        {
            // Stealth objectives carry their own map prefab instead of a generated layout.
            LoadPreDefinedMapLevel((ObjectiveController.Singleton.CurrentObjective as StealthMissionObjective).StealthMap);
        }
        else
        {
            LoadNormalLevel();
        }
    }

    #region PreDefinedMaps
    void LoadPreDefinedMapLevel(GameObject mapPrefab)
    {
        if (currentStealth)
            Destroy(currentStealth);

        var newMap = Instantiate(mapPrefab);
        currentStealth = newMap;
        // FindChild looks among the map's children by name, and z is forced to 0.6 for the spawn
        // position.
        var startTile = newMap.transform.FindChild("StartTile");
        if (startTile)
        {
            Vector3 playerPos = startTile.position;
            playerPos.z = 0.6f;
            Player.transform.position = playerPos;
            Door.transform.position = playerPos;
        }
        else
        {
            // Fallback spawn is the eighth SpriteRenderer tagged Walkable in hierarchy order,
            // because index counts Walkable ones and must pass 6. With fewer than eight, the
            // player and door stay where they were.
            SpriteRenderer[] tiles = newMap.GetComponentsInChildren<SpriteRenderer>();
            int index = 0;
            foreach(SpriteRenderer tile in tiles)
            {
                if (index > 6 && tile.tag == "Walkable")
                {
                    Door.transform.position = tile.transform.position;
                    Player.transform.position = tile.transform.position;
                    break;
                }
                if (tile.tag == "Walkable")
                    index++;
            }
        }
        
           
        // Rescans the A* graph now that the new map exists, so pathfinding sees its tiles.
        if (AstarPath.active)
            AstarPath.active.Scan();

        StartCoroutine(StartMission(newMap));
    }

    #endregion
    #region NormalLevel
    void LoadNormalLevel()
    {
        //select level based on chapter
        string flowFile = "SchoolFlow";
        if (Application.loadedLevelName != "DungeonTestScene" && ObjectiveController.Singleton != null)
        {
            flowFile = DungeonFlows[ObjectiveController.Singleton.ChapterIndex];
            
            if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
                flowFile += "Boss";
        }


        // The flow asset is loaded by name, and the Length and GlobalPropRanges settings below are
        // written onto this loaded asset.
        DungeonFlow flow = Resources.Load(flowFile) as DungeonFlow;
        DungeonGenerator.Generator.DungeonFlow = flow;

        if (ObjectiveController.Singleton != null)
        {
            if (!(ObjectiveController.Singleton.CurrentObjective is BossObjective))
            {
                // A range of 4 to 6 rooms is the fallback if the difficulty matches none of the
                // three cases.
                IntRange range = new IntRange(4, 6);
                switch (ObjectiveController.Singleton.CurrentDifficulty)
                {
                    case ObjectiveController.Difficulty.EASY:
                        range = new IntRange(RoomsPerDifficulty[0].Min, RoomsPerDifficulty[0].Max);
                        break;
                    case ObjectiveController.Difficulty.MEDIUM:
                        range = new IntRange(RoomsPerDifficulty[1].Min, RoomsPerDifficulty[1].Max);
                        break;
                    case ObjectiveController.Difficulty.HARD:
                        range = new IntRange(RoomsPerDifficulty[2].Min, RoomsPerDifficulty[2].Max);
                        break;
                }

                // The room range is raised to at least one more than the number of items to
                // collect. Example: a MEDIUM range of 5 to 7 with NumberToCollect 6 gives
                // numToCollect 7 and a range of 7 to 7. A FindAndDeliverObjective with
                // NumberToCollect 1 is first raised to 3, so the minimum becomes 4.
                var numToCollect = ObjectiveController.Singleton.CurrentObjective.NumberToCollect;
                if (ObjectiveController.Singleton.CurrentObjective is FindAndDeliverObjective)
                    numToCollect = Mathf.Max(numToCollect, 3);

                numToCollect++;
                range.Min = Mathf.Max(range.Min, numToCollect);
                range.Max = Mathf.Max(range.Max, numToCollect);

                DungeonGenerator.Generator.DungeonFlow.Length = range;
            }

            // Prop range 0 is pinned to exactly NumberToCollect, or to zero for a boss objective.
            if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
            {
                DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[0].Min = 0;
                DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[0].Max = 0;
            }
            else
            {
                DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[0].Min = ObjectiveController.Singleton.CurrentObjective.NumberToCollect;
                DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[0].Max = ObjectiveController.Singleton.CurrentObjective.NumberToCollect;
            }
        }

        Seed = UnityEngine.Random.seed;

        DungeonGenerator.Generator.Seed = Seed;

        Debug.Log("Seed " + Seed);

        // With more than five global prop ranges, ranges 4 and 5 are both pinned to the same
        // random count.
        if (DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges.Count > 5)
        {
            int numberToCollect = UnityEngine.Random.Range(1, 2);
            DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[4].Min = numberToCollect;
            DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[5].Min = numberToCollect;
            DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[4].Max = numberToCollect;
            DungeonGenerator.Generator.DungeonFlow.GlobalPropRanges[5].Max = numberToCollect;
        }
        // Regenerates until the dungeon has at least as many ObjectiveSpawner components (inactive
        // ones included) as the objective needs. Boss objectives and scenes without
        // ObjectiveController accept the first layout.
        bool check = false;
        int count = 0;
        while (!check)
        {
            DungeonGenerator.Generator.Generate();
            var spawnerCount = DungeonGenerator.Generator.CurrentDungeon.GetComponentsInChildren<ObjectiveSpawner>(true).Length;
            if (ObjectiveController.Singleton == null)
                break;

            var objectiveCount = ObjectiveController.Singleton.CurrentObjective.NumberToCollect;
            // FindAndDeliver needs at least two spawners here, fewer than the three used when
            // sizing rooms.
            if (ObjectiveController.Singleton.CurrentObjective is FindAndDeliverObjective)
                objectiveCount = Mathf.Max(objectiveCount, 2);

            if (!(ObjectiveController.Singleton.CurrentObjective is BossObjective) && spawnerCount < objectiveCount)
            {
                // count starts at 0, so ten failed layouts are retried. If the eleventh layout
                // also falls short, NumberToCollect is lowered to the number of spawners found and
                // that layout is accepted.
                if (count >= 10)
                {
                    //reset count to reality
                    Debug.Log("Too many retries to spawn enough objectives, so lowering objective count");
                    ObjectiveController.Singleton.CurrentObjective.NumberToCollect = spawnerCount;
                    check = true;
                }
                else
                {
                    //regenerate new seed
                    Debug.Log("Insufficient objective spawners, try again");
                    // The current dungeon is cleared, detached from the generator and its root
                    // destroyed before the next Generate, so only one layout stays in the scene.
                    DungeonGenerator.Generator.CurrentDungeon.Clear();

                    GameObject toDestroy = DungeonGenerator.Generator.CurrentDungeon != null ? DungeonGenerator.Generator.CurrentDungeon.gameObject : null;

                    DungeonGenerator.Generator.DetachDungeon();

                    if (toDestroy != null)
                        Destroy(toDestroy);

                    Seed = UnityEngine.Random.seed;

                    DungeonGenerator.Generator.Seed = Seed;
                    Debug.Log("New seed " + Seed);
                    count++;
                }
            }
            else
            {
                check = true;
            }
        }
        // Every tile is expected to carry a TaggedDungeonPiece, and each one receives the
        // generator and this component.
        var tilesList = DungeonGenerator.Generator.CurrentDungeon.AllTiles;

        foreach (var tile in tilesList)
        {
            tile.GetComponent<TaggedDungeonPiece>().InIt(DungeonGenerator, this);
        }

        LockedDoorController.SetUpKeys(DungeonGenerator);

        // The spawn uses the same eighth-Walkable rule as predefined maps, searched only inside
        // the first main-path tile.
        Tile startTile = DungeonGenerator.Generator.CurrentDungeon.MainPathTiles[0];
        SpriteRenderer[] tiles = startTile.GetComponentsInChildren<SpriteRenderer>();
        int index = 0;
        bool first = false;
        foreach (SpriteRenderer tile in tiles)
        {
            if (index > 6 && tile.tag == "Walkable")
            {
                Player.transform.position = tile.transform.position;
                Door.transform.position = tile.transform.position;
                break;
            }
            if (tile.tag == "Walkable")
                index++;
            // tileOffset is taken from the first SpriteRenderer whatever its tag, as the
            // fractional part of its position. C# % keeps the sign, so (3.25, -1.5) gives (0.25,
            // -0.5).
            if (!first)
            {
                EnemyLineOfSightTrigger.tileOffset = new Vector2(tile.transform.position.x % 1, tile.transform.position.y % 1);
                first = true;
            }
        }

        DungeonGenerator.Generator.CurrentDungeon.gameObject.AddComponent<WorldClickDetection>();

        if (AstarPath.active)
            AstarPath.active.Scan();

        // Runs after the scan, so GetAdjacentGraphNodes works against the graph built for this
        // dungeon.
        var lootables = DungeonGenerator.Generator.CurrentDungeon.GetComponentsInChildren<LootableObject>();

        foreach(var lootable in lootables)
        {
            lootable.GetAdjacentGraphNodes();

        }

        showObjectivePopUp = true;

        StartCoroutine(StartMission(DungeonGenerator.Generator.CurrentDungeon.gameObject));

        // Sets the ShowLarryOnReturn flag once; nothing here clears it.
        if (PlayerPrefs.GetInt("ShowLarryOnReturn", 0) == 0)
        {
            PlayerPrefs.SetInt("ShowLarryOnReturn", 1);
        }
    }

    void OnDestroy()
    {
        //end generation so that the dungeongenerator doesn't unload the necessary components to bring other objects to the same state
        if (DungeonGenerator.Generator != null)
        {
            DungeonFlow flow = DungeonGenerator.Generator.DungeonFlow;

            DungeonGenerator.Generator.DungeonFlow = null;

            Resources.UnloadAsset(flow);
        }
    }
    #endregion

    /// <summary>
    /// Delays run in sequence: BeginMission runs after 1 s, and the door appears once enemies are
    /// set up. Its sound plays 0.2 s later, the explosion 1 s after that, and the player reappears
    /// 0.2 s later. A further 1.5 s and then 3 s pass before the tutorial check.
    /// </summary>
    IEnumerator StartMission(GameObject map)
    {
        // The test scene waits 10 s and then loads DungeonTestLoader.
        if (Application.loadedLevelName == "DungeonTestScene")
        {
            yield return (new WaitForSeconds(10f));
            Application.LoadLevel("DungeonTestLoader");
        }
        else
        {
            MissionCompleteUI.MissionCompleted = false;
            yield return (new WaitForSeconds(1f));
            ObjectiveController.Singleton.BeginMission();
            yield return (new WaitForEndOfFrame());

            // Enemies are set up one frame after BeginMission, inactive ones included. Stealth
            // missions call Setup, and other missions call FindPatrolPoint.
            var enemies = map.GetComponentsInChildren<EnemyStateController>(true);
            foreach (var ecs in enemies)
            {
                if (ecs)
                {
                    if (ObjectiveController.Singleton.CurrentObjective is StealthMissionObjective)
                    {
                        ecs.Setup();
                    }
                    else
                    {
                        ecs.FindPatrolPoint();
                    }
                }

            }


            // The player is hidden while the door and explosion play and is re-enabled at the end.
            Player.gameObject.SetActive(false);

            Door.Play("Appear");
            yield return (new WaitForSeconds(0.2f));
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.DOOR_OPEN);
            yield return (new WaitForSeconds(1f));
            Explosion.Play("ExplosionAnim");
            yield return (new WaitForSeconds(0.2f));
            Player.gameObject.SetActive(true);

            if (showObjectivePopUp)
                PopUpControl.SetupPopUp();

            yield return (new WaitForSeconds(1.5f));
        }
        yield return (new WaitForSeconds(3f));
        if (!TutorialLoaded)
            CheckForTutorialPopUp();
    }

    /// <summary>
    /// Shows at most one in-game tutorial per call, in this order: first in-game tip, power belt at
    /// GadgetIndex 1, tech watch at GadgetIndex 2, then boss boost. Each is skipped once its
    /// PlayerPrefs key is non-zero, and this method only reads those keys.
    /// </summary>
    public void CheckForTutorialPopUp()
    {
        if (InGameTutorial.Singleton)
        {
            if (PlayerPrefs.GetInt("InGameTut", 0) == 0)
            {
                InGameTutorial.Singleton.ShowFirstInGame();
                return;
            }

            if (ObjectiveController.Singleton)
            {
                if (PlayerPrefs.GetInt("PowerBeltTut", 0) == 0 && ObjectiveController.Singleton.GadgetIndex == 1)
                {
                    InGameTutorial.Singleton.ShowUnlockPowerBelt();
                    return;
                }

                if (PlayerPrefs.GetInt("TechWatchTut", 0) == 0 && ObjectiveController.Singleton.GadgetIndex == 2)
                {
                    InGameTutorial.Singleton.ShowUnlockTechWatch();
                    return;
                }

                if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
                {
                    if (PlayerPrefs.GetInt("BossBoostTut", 0) == 0)
                    {
                        InGameTutorial.Singleton.ShowBossBoostInGame();
                        return;
                    }
                }
            }
        }
    }
}
