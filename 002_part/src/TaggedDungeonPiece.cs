/*
 * A DunGen Tile that acts as a fog-of-war room. InIt, given the runtime dungeon and map generator,
 * blocks unconnected doorways and hides the room's sprites unless it is the first main-path tile
 * or the test scene. It also adds a trigger at each connected doorway that points to the
 * neighbouring room. Start acts only if revealed is already set, as InIt does for the first room,
 * and then partly reveals the neighbours. Reveal fades the whole room in, activates enemies and
 * particles, and partly reveals adjacent rooms.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using DunGen;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TaggedDungeonPiece : Tile
{
    /// <summary>
    /// When true, doorway triggers are created even for doorways with no connected tile.
    /// </summary>
    public bool LoadedRoom;
    
    /// <summary>
    /// Not serialized, so it starts false each run. It is set by InIt for the first room and by
    /// Reveal.
    /// </summary>
    [System.NonSerialized]
    public bool revealed = false;

    private void Update()
    {
    }
    
    void OnEnable()
    {
    }
    public void InIt(RuntimeDungeon dungeon, MapGenerator mapGenerator)
    {
        // The class also runs in edit mode, so setup happens only during play.
        if (Application.isPlaying == true)
        {
            AddDoorBlockers(mapGenerator);

            // The first main-path tile is the starting room. In the test scene every room starts
            // revealed.
            if (dungeon.Generator.CurrentDungeon.MainPathTiles[0].transform == transform || Application.loadedLevelName == "DungeonTestScene")
            {
                revealed = true;
            }

            // Lootable animated objects in hidden rooms get alpha 0 through SetAlpha.
            if (!revealed)
            {
                BakedAnimChooser[] anims = GetComponentsInChildren<BakedAnimChooser>();
                foreach (BakedAnimChooser anim in anims)
                {
                    if (anim.gameObject.GetComponent<LootableObject>())
                    {
                        anim.SetAlpha(revealed == true ? 1 : 0);
                    }
                }
            }

            // Includes inactive children. Each sprite keeps its colour with alpha set to 1 or 0.
            SpriteRenderer[] srs = GetComponentsInChildren<SpriteRenderer>(true);

            foreach (SpriteRenderer sr in srs)
            {
                sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, (revealed == true ? 1 : 0));
            }

            Doorway[] doorways = GetComponentsInChildren<Doorway>(true);

            foreach (Doorway doorway in doorways)
            {
                // The trigger sits half a unit behind the doorway along its forward, as a 0.5 by
                // 0.5 box on the DoorTrigger layer. roomToReveal is set only when a connected
                // doorway exists.
                if ((doorway.ConnectedDoorway != null && doorway.ConnectedDoorway.Tile != null) || LoadedRoom == true)
                {
                    GameObject trigger = new GameObject("DoorTrigger");
                    trigger.transform.parent = doorway.transform.parent;
                    trigger.transform.localRotation = Quaternion.identity;
                    trigger.transform.position = doorway.transform.position - doorway.transform.forward * 0.5f;
                    trigger.layer = LayerMask.NameToLayer("DoorTrigger");

                    BoxCollider2D collider = trigger.AddComponent<BoxCollider2D>();
                    collider.isTrigger = true;
                    collider.offset = new Vector2(0, 0);
                    collider.size = new Vector2(0.5f, 0.5f);

                    DoorTrigger trig = trigger.AddComponent<DoorTrigger>();
                    if (doorway.ConnectedDoorway)
                    {
                        trig.roomToReveal = doorway.ConnectedDoorway.Tile as TaggedDungeonPiece;
                    }

                }

            }
        }
    }

    public void Start()
    {
        if (revealed)
        {
            PartRevealAdjacentTiles(false);
        }
    }

    /// <summary>
    /// For each doorway with no connected tile, places a blocker sprite chosen by the doorway's
    /// forward: north if y &gt; 0.5, south if y &lt; -0.5, east if x &gt; 0.5, otherwise west.
    /// </summary>
    public void AddDoorBlockers(MapGenerator mapGenerator)
    {
        Doorway[] doorways = GetComponentsInChildren<Doorway>(true);

        foreach (Doorway doorway in doorways)
        {
            if (doorway.ConnectedDoorway == null || doorway.ConnectedDoorway.Tile == null)
            {
                Sprite blocker;

                GameObject go = new GameObject("Blocker");
                Vector3 extraV =  new Vector3();
                go.transform.parent = transform;

                if (doorway.transform.forward.y > 0.5f)
                {
                    blocker = mapGenerator.northDoor;
                }
                else if (doorway.transform.forward.y < -0.5f)
                {
                    blocker = mapGenerator.southDoor;
                }
                else if (doorway.transform.forward.x > 0.5f)
                {
                    blocker = mapGenerator.eastDoor;
                    extraV.y = -0.5f;
                }
                else
                {

                    blocker = mapGenerator.westDoor;
                    // East and west blockers are shifted down 0.5. Every blocker sits at z 0.6 on
                    // the Floor layer with order 2.
                    extraV.y = -0.5f;
                }


                Vector3 pos = doorway.transform.position + extraV;
                pos.z = 0.6f;
                go.transform.position = pos;
                var blockerRenderer = go.AddComponent<SpriteRenderer>();
                blockerRenderer.sprite = blocker;
                blockerRenderer.GetComponent<SpriteRenderer>().sortingLayerName = "Floor";
                blockerRenderer.GetComponent<SpriteRenderer>().sortingOrder = 2;
                blockerRenderer.GetComponent<SpriteRenderer>().sharedMaterial = mapGenerator.androidSpriteMaterial;
                // The walkable sprite within 0.1 of the point half a unit behind the blocked
                // doorway becomes a wall. It is untagged, moved to the Wall layer, and loses its
                // LOS tracker and collider.
                Vector3 doorPos = doorway.transform.position - 0.5f * doorway.transform.forward;
                foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>(true))
                {

                    if (Mathf.Abs(sr.transform.position.x - doorPos.x) <= 0.1f)
                    {
                        if (Mathf.Abs(sr.transform.position.y - doorPos.y) <= 0.1f)
                        {
                            if (sr.tag == "Walkable")
                            {
                                sr.tag = "Untagged";
                                sr.gameObject.layer = LayerMask.NameToLayer("Wall");

                                TileLOSTracker tracker = sr.GetComponent<TileLOSTracker>();
                                if (tracker != null)
                                {
                                    Destroy(tracker);
                                }

                                Collider2D collider = sr.GetComponent<Collider2D>();
                                if (collider != null)
                                {
                                    Destroy(collider);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each doorway leading to an unrevealed connected tile, that tile's Floor sprites within
    /// 1.5 of the doorway go to half alpha. They fade over 2 s if fadeIn is set, or are set at once
    /// to white at 0.5 otherwise. They also get an edge material.
    /// </summary>
    public void PartRevealAdjacentTiles(bool fadeIn)
    {
        Material defaultMaterial = Resources.Load<Material>("EdgeTile");
        Material defaultMaterialSplitAlpha = Resources.Load<Material>("EdgeTile-SplitAlpha");
        Doorway[] doorways = GetComponentsInChildren<Doorway>(true);

        foreach (Doorway doorway in doorways)
        {
            if (doorway.ConnectedDoorway != null && doorway.ConnectedDoorway.Tile != null && ((TaggedDungeonPiece)doorway.ConnectedDoorway.Tile).revealed == false)
            {


                SpriteRenderer[] srs = null;

                if (doorway.ConnectedDoorway)
                {
                    srs = doorway.ConnectedDoorway.Tile.GetComponentsInChildren<SpriteRenderer>(true);
                }
                else if (LoadedRoom)
                {
                    srs = doorway.GetComponent<ImportedDoor>().RoomToReveal.GetComponentsInChildren<SpriteRenderer>(true);
                }

                foreach (SpriteRenderer sr in srs)
                {
                    if (sr.sortingLayerName == "Floor")
                    {
                        if ((sr.transform.position - doorway.transform.position).magnitude < 1.5f)
                        {
                            if (fadeIn == true)
                                sr.DOFade(0.5f, 2.0f);
                            else
                                sr.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

                            Texture alphaTex = null;

                            // For packed sprites, the current property block's _AlphaTex decides
                            // between the split-alpha and plain edge materials. The texture is
                            // kept so it can be put back, because the new block set below replaces
                            // the old one.
                            if (sr.sprite.packed == true)
                            {
                                MaterialPropertyBlock block = new MaterialPropertyBlock();
                                sr.GetPropertyBlock(block);
                                Texture diffuseTex = block.GetTexture("_MainTex");
                                alphaTex = block.GetTexture("_AlphaTex");

                                if (alphaTex != null)
                                {
                                    sr.material = defaultMaterialSplitAlpha;
                                }
                                else
                                {
                                    sr.material = defaultMaterial;
                                }
                            }
                            else
                            {
                                sr.material = defaultMaterial;
                            }

                            // The sprite's rectangle in normalized texture coordinates.
                            float u1 = sr.sprite.textureRect.xMin / sr.sprite.texture.width;
                            float u2 = sr.sprite.textureRect.xMax / sr.sprite.texture.width;

                            float v1 = sr.sprite.textureRect.yMin / sr.sprite.texture.height;
                            float v2 = sr.sprite.textureRect.yMax / sr.sprite.texture.height;

                            // Each side's alpha factor starts at 1. The side matching the
                            // doorway's forward becomes 0, so alpha falls off away from the door
                            // into the unrevealed room.
                            float left, right, up, down;
                            left = 1.0f;
                            right = 1.0f;
                            up = 1.0f;
                            down = 1.0f;

                            if (doorway.transform.forward.y > 0.9f)
                            {
                                up = 0;
                            }
                            else if (doorway.transform.forward.y < -0.9f)
                            {
                                down = 0;
                            }

                            if (doorway.transform.forward.x > 0.9f)
                            {
                                right = 0;
                            }
                            else if (doorway.transform.forward.x < -0.9f)
                            {
                                left = 0;
                            }




                            MaterialPropertyBlock fadeBlock = new MaterialPropertyBlock();
                            fadeBlock.Clear();
                            // A linear map from texture coordinate to alpha factor. For a north
                            // doorway, x gives multiply 0 and offset 1. v gives multiply -1/(v2 -
                            // v1) and offset 1 + v1/(v2 - v1), so v1 maps to 1 and v2 to 0.
                            Vector4 _TexCoordToAlphaMultiply = new Vector4((right - left) / (u2 - u1), (up - down) / (v2 - v1));
                            Vector4 _TexCoordToAlphaOffset = new Vector4(left - u1 * _TexCoordToAlphaMultiply.x, down - v1 * _TexCoordToAlphaMultiply.y);

                            fadeBlock.SetVector("_TexCoordToAlphaMultiply", _TexCoordToAlphaMultiply);
                            fadeBlock.SetVector("_TexCoordToAlphaOffset", _TexCoordToAlphaOffset);
                            if (alphaTex)
                                fadeBlock.SetTexture("_AlphaTex", alphaTex);
                            sr.SetPropertyBlock(fadeBlock);
                            sr.gameObject.SetActive(false);
                            sr.gameObject.SetActive(true);

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the material of the last renderer whose material name contains "Default" as the room's
    /// default. Renderers with another material, such as the edge material, fade to full alpha over
    /// 2 s and then get the default back. With no default found, sprites only fade.
    /// </summary>
    public void Reveal(bool includeAdjacent = true)
    {
        SpriteRenderer[] allRenders = GetComponentsInChildren<SpriteRenderer>(true);
        Material defaultMaterial = null;

        foreach (SpriteRenderer renderer in allRenders)
        {
            if (renderer.sharedMaterial.name.Contains("Default"))
            {
                defaultMaterial = renderer.sharedMaterial;
            }
        }

        foreach (SpriteRenderer renderer in allRenders)
        {
            if (renderer.sharedMaterial != defaultMaterial && defaultMaterial != null)
            {
                SpriteRenderer srToRestore = renderer;
                renderer.DOFade(1.0f, 2.0f).OnComplete(() => { srToRestore.sharedMaterial = defaultMaterial; });
            }
            else
            {
                renderer.DOFade(1.0f, 2.0f);
            }

            // A sprite whose parent is on the Enemy layer activates that enemy's controller. Every
            // controller except a DogSpawner is also added to the enemy list.
            if (renderer.transform.parent.gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                EnemyStateController controller = renderer.transform.parent.gameObject.GetComponent<EnemyStateController>();
                if (controller && !(controller is DogSpawner))
                {
                    controller.gameObject.SetActive(true);
                    controller.AddToEnemyList();
                }
                else if (controller)
                {
                    controller.gameObject.SetActive(true);
                }
            }
        }

        BakedAnimChooser[] anims = GetComponentsInChildren<BakedAnimChooser>();
        foreach (BakedAnimChooser anim in anims)
        {
            if (anim.gameObject.GetComponent<LootableObject>() != null)
            {
                anim.SetAlpha(1.0f);
            }
        }

        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>(true);

        foreach (ParticleSystem ps in particleSystems)
        {
            ps.gameObject.SetActive(true);
        }


        // Neighbours are partly revealed with a fade. revealed is set last, after all tweens have
        // started.
        if (includeAdjacent == true)
            PartRevealAdjacentTiles(true);

        revealed = true;
    }

}
