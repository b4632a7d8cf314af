// The dungeon's tiles as their prefabs hold them (start, goal, two rooms, a corridor, the steps tile, their doors and contents), the flow and archetype, and the TV, twist drawer and lamp that fill the rooms' anchors.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belvatia.Localization;
using DunGen;
using DunGen.Graph;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.VFX;
using static GameHost.Scenes;
using AnchorType = DungeonAnchor.AnchorType;

namespace GameHost
{
    /// <summary>
    /// Builds the dungeon's tile prefabs, its two door prefabs, the flow and archetype, and the
    /// prefabs that fill the TV, drawer and lamp anchors. Build first fills the static fields
    /// (layers, floor and wall materials, glow prefab, props) that every tile builder reads, so it
    /// must run before any of them. SetEscapeePrefab runs afterwards, once GameActors has made the
    /// escapee, and links it into every holder.
    /// </summary>
    internal static class GameTiles
    {
        /// <summary>
        /// Every room's box is this high; Room stretches it to cover from 0.2 m below the floor to
        /// 3 m up.
        /// </summary>
        const float Height = 3f;

        /// <summary>
        /// The layer indices are resolved once in Build; Touch, Shelf, Solid and Room read them.
        /// </summary>
        static int interactableLayer, obstacleLayer, roomLayer;
        static StepMaterial floorMaterial;
        static Material wallMaterial;
        static VisualEffect glowPrefab;
        /// <summary>
        /// RoomB assigns this same list to its generator, so every generator shares one list
        /// instance.
        /// </summary>
        static List<RandomGenerator.Prop> props;

        internal static Tiles Build()
        {
            interactableLayer = LayerMask.NameToLayer(LayerManager.kNameInteractable);
            obstacleLayer = LayerMask.NameToLayer(LayerManager.kNameObstacle);
            // Room triggers go on Ignore Raycast, which raycasts skip by default, so the large
            // tile boxes do not catch rays.
            roomLayer = LayerMask.NameToLayer("Ignore Raycast");
            floorMaterial = GamePlayer.StepMaterial("Tatami");
            wallMaterial = Mat("Wall");
            glowPrefab = Prefab<VisualEffect>("EscapeeGlow");
            props = new List<RandomGenerator.Prop> { new RandomGenerator.Prop { prefab = Engine.Prefab(new GameObject("PropBoxes")) }, new RandomGenerator.Prop { prefab = Engine.Prefab(new GameObject("PropChair")) } };
            // Each door prefab is built once. RoomB uses the sliding door; every other tile uses
            // the hinged one.
            var hinged = HingedDoor();
            var sliding = SlidingDoor();

            var tiles = new Tiles();
            tiles.archetype = ScriptableObject.CreateInstance<DungeonArchetype>();
            tiles.archetype.name = "BaseArchetype";
            // The Rooms set holds two tiles and the Corridors set one. The start, goal and steps
            // tiles each get a set of their own, outside the archetype.
            tiles.archetype.TileSets.Add(TileSetOf("Rooms", RoomA(hinged), RoomB(sliding)));
            tiles.archetype.TileSets.Add(TileSetOf("Corridors", Corridor(hinged)));
            tiles.flow = ScriptableObject.CreateInstance<DungeonFlow>();
            tiles.flow.name = "DungeonFlow";
            // The flow has a single line that uses only the base archetype.
            tiles.flow.Lines.Add(new GraphLine { DungeonArchetypes = new List<DungeonArchetype> { tiles.archetype } });
            tiles.flow.StartTileSet = TileSetOf("Start", StartRoom(hinged));
            tiles.flow.GoalTileSet = TileSetOf("Goal", GoalRoom(hinged));
            // The steps set is not put into the flow; it is handed to MainGameSystem separately.
            tiles.stepsTileSet = TileSetOf("Steps", StepsRoom(hinged));
            // Only these three anchor types map to prefabs here; outlets reach MainGameSystem
            // through its own outletPrefab field.
            tiles.anchorPrefabs.Add(new MainGameSystem.DungeonAnchorToPrefab { anchorType = AnchorType.TVOnSmallTansu, prefab = Television() });
            tiles.anchorPrefabs.Add(new MainGameSystem.DungeonAnchorToPrefab { anchorType = AnchorType.DrawerTwist, prefab = TwistDrawer() });
            tiles.anchorPrefabs.Add(new MainGameSystem.DungeonAnchorToPrefab { anchorType = AnchorType.Shomei, prefab = Lamp() });
            return tiles;
        }

        /// <summary>The inspector's link from each tile's HidableEscapeeHolders to the escaped figure they release; the actors' builder makes that prefab after the tiles.</summary>
        internal static void SetEscapeePrefab(Tiles tiles, Escapee prefab)
        {
            // The list covers the start, goal and steps sets plus the archetype's Rooms and
            // Corridors sets. Searching with true also finds inactive children. That is five
            // holders: two in RoomA, two in RoomB and one in the steps tile, all given the same
            // prefab.
            var sets = new List<TileSet> { tiles.flow.StartTileSet, tiles.flow.GoalTileSet, tiles.stepsTileSet };
            sets.AddRange(tiles.archetype.TileSets);
            foreach (var holder in sets.SelectMany(s => s.Tiles).SelectMany(t => t.GetComponentsInChildren<HidableEscapeeHolder>(true)))
            {
                Set(holder, "escapeePrefab", prefab);
            }
        }

        // ---- tiles

        static GameObject StartRoom(GameObject door)
        {
            // The 6 m square room has one doorway, at the middle of its +Z side.
            var room = Room("TileStart", new Vector3(6f, Height, 6f), door, RoomType.Room, new Vector3(0f, 0f, 3f));
            room.isStartRoom = true;
            // The socket stands 0.4 m inside the +X wall, and a yaw of -90 turns its forward
            // toward -X, into the room.
            Socket(room, new Vector3(2.6f, 0f, -1.5f), -90f);
            // The minimum and maximum are both 1, so exactly one outlet anchor.
            room.anchorNumList.Add(Anchors(1, 1, (AnchorType.OutletAnchor, 1f)));
            Note(room.transform, new Vector3(-2.4f, 0.8f, -2.4f));
            // This lamp anchor is placed directly, not through an anchor list. From the corner at
            // (-2.4, 2.4), a yaw of 135 turns its forward toward +X and -Z, which is the room's
            // centre.
            Set(Node("DungeonAnchor", room.transform, new Vector3(-2.4f, 0f, 2.4f), 135f).gameObject.AddComponent<DungeonAnchor>(), "anchorType", AnchorType.Shomei);
            return Engine.Prefab(room.gameObject);
        }

        static GameObject GoalRoom(GameObject door)
        {
            // The goal room's only doorway is on its -Z side, opposite the exit.
            var room = Room("TileGoal", new Vector3(6f, Height, 6f), door, RoomType.Room, new Vector3(0f, 0f, -3f));
            room.isGoalRoom = true;
            var goal = Add<Goal>("Goal", room.transform);
            goal.transform.localPosition = new Vector3(0f, 0f, 2.8f);
            // The exit trigger sits 0.2 m in front of the +Z wall; it is 1.2 m wide and 2 m tall,
            // from the floor up.
            Set(goal, "intr", Touch("Exit", goal.transform, new Vector3(0f, 1f, 0f), new Vector3(1.2f, 2f, 0.3f)));
            Set(goal, "stringExit", Loc(goal.transform, "escape"));
            Set(goal, "stringClosed", Loc(goal.transform, "exit-locked"));
            return Engine.Prefab(room.gameObject);
        }

        /// <summary>An 8 m square room with a doorway on each side: four wall sockets, two hiding holders, a nail shelf, a closet to hide in, a patrol point with its loop.</summary>
        static GameObject RoomA(GameObject door)
        {
            var room = Room("TileRoomA", new Vector3(8f, Height, 8f), door, RoomType.Room,
                new Vector3(4f, 0f, 0f), new Vector3(-4f, 0f, 0f), new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, -4f));
            // Each socket stands 0.4 m inside a wall, and its yaw turns it into the room; for
            // example, x -3.6 with yaw 90 faces +X.
            Socket(room, new Vector3(-3.6f, 0f, -2f), 90f);
            Socket(room, new Vector3(3.6f, 0f, 2f), -90f);
            Socket(room, new Vector3(-2f, 0f, 3.6f), 180f);
            Socket(room, new Vector3(2f, 0f, -3.6f), 0f);
            // One or two anchors, chosen from TV, drawer and lamp with weights 1, 2 and 1. The
            // drawer carries half of the total weight of 4.
            room.anchorNumList.Add(Anchors(1, 2, (AnchorType.TVOnSmallTansu, 1f), (AnchorType.DrawerTwist, 2f), (AnchorType.Shomei, 1f)));
            // At most one outlet anchor, possibly none.
            room.anchorNumList.Add(Anchors(0, 1, (AnchorType.OutletAnchor, 1f)));
            SpawnAnchor(room, new Vector3(-1.5f, 0f, 1.5f));
            var patrol = Patrol(room, new Vector3(1.5f, 0f, 1.5f));
            var loop = patrol.gameObject.AddComponent<PatrolPointAudioSource>();
            var source = patrol.gameObject.AddComponent<AudioSource>();
            source.clip = Clip("PatrolCreak1", 3f);
            Set(loop, "audioSource", source);
            // The first clip in the list is the same instance the source starts with, followed by
            // PatrolCreak2.
            Set(loop, "clips", new List<AudioClip> { source.clip, Clip("PatrolCreak2", 3f) });
            Holder(room, new Vector3(-3f, 0f, 3f));
            // The two holders stand in opposite corners, 1 m in from each wall.
            Holder(room, new Vector3(3f, 0f, -3f));
            Shelf(room.transform, new Vector3(3.2f, 0.9f, 3.2f));
            // The nail shelf is 0.9 m up in the +X +Z corner, and the closet stands in the
            // opposite corner.
            Closet(room.transform, new Vector3(-3.2f, 0f, -3.2f));
            return Engine.Prefab(room.gameObject);
        }

        /// <summary>A 6 by 10 m room with three doorways: three sockets, two hiding holders, a nail shelf, a prop picked at random, a patrol point with its timeline.</summary>
        static GameObject RoomB(GameObject door)
        {
            var room = Room("TileRoomB", new Vector3(6f, Height, 10f), door, RoomType.Room,
                new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, -5f), new Vector3(3f, 0f, 0f));
            // The side walls are 3 m from the centre, so each socket stands 0.4 m inside its wall.
            Socket(room, new Vector3(-2.6f, 0f, -3f), 90f);
            Socket(room, new Vector3(-2.6f, 0f, 3f), 90f);
            Socket(room, new Vector3(2.6f, 0f, 3f), -90f);
            room.anchorNumList.Add(Anchors(1, 2, (AnchorType.TVOnSmallTansu, 1f), (AnchorType.DrawerTwist, 2f), (AnchorType.Shomei, 1f)));
            room.anchorNumList.Add(Anchors(0, 1, (AnchorType.OutletAnchor, 1f)));
            SpawnAnchor(room, new Vector3(0f, 0f, -2f));
            var patrol = Patrol(room, new Vector3(0f, 0f, 2f));
            var director = patrol.gameObject.AddComponent<PlayableDirector>();
            // The patrol point's director is given 8 s and handed to PatrolPointTimeline.
            director.duration = 8d;
            Set(patrol.gameObject.AddComponent<PatrolPointTimeline>(), "timeline", director);
            Holder(room, new Vector3(-2.5f, 0f, 0f));
            Holder(room, new Vector3(2.5f, 0f, -4f));
            Shelf(room.transform, new Vector3(-2.5f, 0.9f, -4.5f));
            var generator = Add<RandomGenerator>("RandomGenerator", room.transform);
            generator.transform.localPosition = new Vector3(1.5f, 0f, -1.5f);
            // This is the same list instance that Build created, not a copy.
            generator.props = props;
            return Engine.Prefab(room.gameObject);
        }

        static GameObject Corridor(GameObject door)
        {
            // The corridor is 2 by 6 m with a doorway at each end, and it is marked as a corridor,
            // not a room.
            var room = Room("TileCorridor", new Vector3(2f, Height, 6f), door, RoomType.Corridor, new Vector3(0f, 0f, 3f), new Vector3(0f, 0f, -3f));
            // The half-width is 1 m, so the socket stands 0.2 m inside the -X wall.
            Socket(room, new Vector3(-0.8f, 0f, 0f), 90f);
            // The corridor only ever takes an outlet anchor, and at most one.
            room.anchorNumList.Add(Anchors(0, 1, (AnchorType.OutletAnchor, 1f)));
            SpawnAnchor(room, new Vector3(0f, 0f, 1f));
            Patrol(room, new Vector3(0f, 0f, -1f));
            return Engine.Prefab(room.gameObject);
        }

        /// <summary>The stairwell that InjectStepsTiles puts on the main path; it keeps both doorways at floor level, as the stand-in's player moves on one level only.</summary>
        static GameObject StepsRoom(GameObject door)
        {
            // This tile adds no sockets or anchor entries, so its anchor lists stay empty as Room
            // leaves them.
            var room = Room("TileSteps", new Vector3(4f, Height, 8f), door, RoomType.Room, new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, -4f));
            SpawnAnchor(room, new Vector3(-1f, 0f, -2f));
            Patrol(room, new Vector3(-1f, 0f, 2f));
            Holder(room, new Vector3(1.5f, 0f, 3.2f));
            return Engine.Prefab(room.gameObject);
        }

        /// <summary>A tile's root: Tile, RoomSetup and the trigger box that gives its bounds (from just under the floor to the ceiling); the floor with its step material, the walls, and the doorways on the box's sides.</summary>
        static RoomSetup Room(string name, Vector3 size, GameObject door, RoomType type, params Vector3[] doorways)
        {
            // The layer is set on creation, so the tile's trigger box is on Ignore Raycast from
            // the start.
            var go = new GameObject(name) { layer = roomLayer };
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // With height 3, the centre is 1.4 and the size 3.2, so the box spans from -0.2 to 3.0
            // and encloses the floor slab.
            box.center = new Vector3(0f, size.y * 0.5f - 0.1f, 0f);
            box.size = size + new Vector3(0f, 0.2f, 0f);
            var tile = go.AddComponent<Tile>();
            var room = go.AddComponent<RoomSetup>();
            room.roomType = type;
            // The lists start empty so the tile builders can Add entries; anchorNumListUpper is
            // never filled here.
            room.anchorNumList = new List<RoomSetup.AnchorNum>();
            room.anchorNumListUpper = new List<RoomSetup.AnchorNum>();
            room.roomInfo = new RoomSetup.RoomInfo();

            // The floor slab is on layer 0 (Default), which is in the player's solid mask. It
            // spans from -0.11 to -0.01, so its top sits just under the tile origin.
            var floor = Solid("Floor", go.transform, new Vector3(0f, -0.06f, 0f), new Vector3(size.x, 0.1f, size.z), 0);
            // Every tile's floor shares the one Tatami step material made in Build.
            floor.gameObject.AddComponent<StepMaterialComponent>().material = floorMaterial;
            var walls = Add<DungeonRenderer>("Walls", go.transform);
            walls.wallRenderer = walls.gameObject.AddComponent<Renderer>();
            walls.wallRenderer.sharedMaterial = wallMaterial;

            for (int i = 0; i < doorways.Length; i++)
            {
                // Doorways are named Doorway0, Doorway1 and so on, in argument order. All of them
                // share the same door prefab and are registered in AllDoorways.
                var doorway = Add<Doorway>("Doorway" + i, go.transform);
                doorway.transform.localPosition = doorways[i];
                doorway.DoorPrefab = door;
                tile.AllDoorways.Add(doorway);
            }
            return room;
        }

        static TileSet TileSetOf(string name, params GameObject[] prefabs)
        {
            var set = ScriptableObject.CreateInstance<TileSet>();
            set.name = name;
            // Tiles are added in the order given.
            set.Tiles.AddRange(prefabs);
            return set;
        }

        static RoomSetup.AnchorNum Anchors(int min, int max, params (AnchorType type, float weight)[] types) => new RoomSetup.AnchorNum
        {
            minNum = min,
            maxNum = max,
            typeWeightList = types.Select(t => new RoomSetup.TypeAndWeight { anchorType = t.type, weight = t.weight }).ToList(),
        };

        /// <summary>A wall socket for RoomSetup's anchors, its forward facing into the room.</summary>
        static void Socket(RoomSetup room, Vector3 position, float yaw) => Node("OnWallAnchor", room.transform, position, yaw).gameObject.AddComponent<OnWallAnchor>();

        /// <summary>
        /// Spawn anchors keep yaw 0, facing the tile's +Z.
        /// </summary>
        static void SpawnAnchor(RoomSetup room, Vector3 position) => Node("EnemySpawnAnchor", room.transform, position).gameObject.AddComponent<EnemySpawnAnchor>();

        static PatrolPoint Patrol(RoomSetup room, Vector3 position)
        {
            var point = Node("PatrolPoint", room.transform, position).gameObject.AddComponent<PatrolPoint>();
            // The patrol point's point field is its own transform.
            Set(point, "point", point.transform);
            return point;
        }

        /// <summary>A hiding place for a figure: its hiding point, the glow it plays while lit, and the moan source that is on only while it holds one.</summary>
        static void Holder(RoomSetup room, Vector3 position)
        {
            var holder = Node("HidableEscapeeHolder", room.transform, position).gameObject.AddComponent<HidableEscapeeHolder>();
            // The hiding point is 0.3 m above the holder.
            holder.hidingPoint = Node("HidingPoint", holder.transform, new Vector3(0f, 0.3f, 0f));
            // Only the Obstacle layer goes into this mask, not SightObstacle.
            holder.obstacleLayerMask = LayerMask.GetMask(LayerManager.kNameObstacle);
            var source = Add<AudioSource>("Audio", holder.transform);
            source.clip = Clip("EscapeeGlowLoop", 2f);
            source.loop = true;
            // The moan loops at 0.8 volume on its own Audio child.
            source.volume = 0.8f;
            Set(holder, "audioSource", source);
            // Every holder shares the single glow prefab made in Build.
            Set(holder, "visualEffectPrefab", glowPrefab);
        }

        /// <summary>An ItemHolder for a nail on a shelf.</summary>
        static ItemHolder Shelf(Transform parent, Vector3 position)
        {
            var holder = Add<ItemHolder>("ItemHolder", parent);
            holder.transform.localPosition = position;
            // The layer is set directly here because the holder is made with Add, not Touch.
            holder.gameObject.layer = interactableLayer;
            var box = holder.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The trigger box is 0.3 m square and 0.2 m tall, centred on the holder.
            box.size = new Vector3(0.3f, 0.2f, 0.3f);
            Set(holder, "intr", holder.gameObject.AddComponent<Interactable>());
            Set(holder, "strTake", Loc(holder.transform, "take"));
            // There is one entry, a Nail, shown by an empty NailVisual child at the holder's
            // origin.
            holder.infos.Add(new ItemHolder.ItemInfo { ident = Item.Ident.Nail, visualGameObject = Node("NailVisual", holder.transform, Vector3.zero).gameObject, clip = Clip("TakeNail", 0.5f) });
            return holder;
        }

        /// <summary>A closet to hide in: its door to interact with and the anchor the player is put at.</summary>
        static void Closet(Transform parent, Vector3 position)
        {
            var closet = Add<HidePoint>("Closet", parent);
            closet.transform.localPosition = position;
            // The door trigger is offset half a metre on X and Z from the closet's origin and is
            // 1.6 m tall.
            var intr = Touch("ClosetDoor", closet.transform, new Vector3(0.5f, 1f, 0.5f), new Vector3(0.8f, 1.6f, 0.8f));
            intr.audioClipOnInteract = Clip("ClosetCreak", 0.8f);
            Set(closet, "interactable", intr);
            // The player is put at the closet's origin.
            Set(closet, "playerAnchor", Node("PlayerAnchor", closet.transform, Vector3.zero));
        }

        /// <summary>A note lying in the start room, with its text per language (src/Data/Documents).</summary>
        static void Note(Transform parent, Vector3 position)
        {
            // The note lies flat in a 0.3 by 0.4 m box; the start room places it 0.8 m up in a
            // corner.
            var intr = Touch("Document", parent, position, new Vector3(0.3f, 0.05f, 0.4f));
            var document = intr.gameObject.AddComponent<Document>();
            Set(document, "stringRead", Loc(intr.transform, "read"));
            Set(document, "clip", Clip("PaperRustle", 0.6f));
            // Each language reads its own text file, Note.en.txt or Note.ja.txt, from the
            // Documents folder under DataFolder.
            Set(document, "langTextAssetList", new List<Document.LangTextAsset>
            {
                new Document.LangTextAsset { lang = Language.English, textAsset = Text(Path.Combine(DataFolder, "Documents", "Note.en.txt")) },
                new Document.LangTextAsset { lang = Language.Japanese, textAsset = Text(Path.Combine(DataFolder, "Documents", "Note.ja.txt")) },
            });
        }

        // ---- doors

        /// <summary>A hinged door: one leaf, hinged on its +X edge, that swings on pivot1 (from the positive side) or pivot2 (from the negative side), its obstacle box on the leaf, an interactable on each side.</summary>
        static GameObject HingedDoor()
        {
            var door = Add<DoorOpenable>("DoorHinged");
            door.gameObject.AddComponent<DoorOpenableModifier>();
            // Pivot1 is on the hinge edge at +0.6 on X. Pivot2 and ModelRoot sit at its origin, so
            // either pivot's rotation swings the leaf.
            var pivot1 = Node("Pivot1", door.transform, new Vector3(0.6f, 0f, 0f));
            var pivot2 = Node("Pivot2", pivot1, Vector3.zero);
            var model = Node("ModelRoot", pivot2, Vector3.zero);
            Set(door, "pivot1", pivot1);
            Set(door, "pivot2", pivot2);
            Set(door, "pivotModelRoot", model);
            // Offset -0.6 from the hinge, the 1.2 m leaf spans x -0.6 to 0.6 in door space,
            // centred on the doorway; it is 2 m tall, from the floor up.
            Set(door, "obstacleCollider", Solid("Leaf", model, new Vector3(-0.6f, 1f, 0f), new Vector3(1.2f, 2f, 0.1f), obstacleLayer));
            // The two interactables stand 0.15 m before and behind the leaf, which is 0.1 m thick.
            Set(door, "intrPos", Touch("InteractablePositive", door.transform, new Vector3(0f, 1f, 0.15f), new Vector3(1f, 1.6f, 0.1f)));
            Set(door, "intrNeg", Touch("InteractableNegative", door.transform, new Vector3(0f, 1f, -0.15f), new Vector3(1f, 1.6f, 0.1f)));
            // The closed leaf stands between the two sides, so the hand reaches only the near side's interactable.
            foreach (var side in door.GetComponentsInChildren<Interactable>(true)) side.requireReachable = true;
            Set(door, "stringOpen", Loc(door.transform, "open"));
            Set(door, "stringClose", Loc(door.transform, "close"));
            // Opening and closing both follow a straight line from 0 to 1.
            door.openingCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            door.closingCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            Set(door, "audioSource", door.gameObject.AddComponent<AudioSource>());
            Set(door, "clipCreak", Clip("DoorCreak", 1f));
            Set(door, "clipOpenKnob", Clip("DoorKnob", 0.3f));
            Set(door, "clipClosed", Clip("DoorClosed", 0.4f));
            return Engine.Prefab(door.gameObject);
        }

        /// <summary>A sliding door (fusuma): its panel with the obstacle box slides along local X.</summary>
        static GameObject SlidingDoor()
        {
            var door = Add<DoorSlidable>("DoorSliding");
            var panel = Node("Panel", door.transform, Vector3.zero);
            Set(door, "obj", panel);
            // The panel is 1.3 m wide, 2 m tall and 5 cm thick. Being under Panel, it moves with
            // the panel when it slides.
            Set(door, "obstacleCollider", Solid("PanelObstacle", panel, new Vector3(0f, 1f, 0f), new Vector3(1.3f, 2f, 0.05f), obstacleLayer));
            // The handle is a child of the panel, 0.5 m along X, so it slides with the panel.
            Set(door, "handle", Touch("Handle", panel, new Vector3(0.5f, 1f, 0f), new Vector3(0.3f, 1.2f, 0.4f)));
            // openString is set as a field, and there is no close string.
            door.openString = Loc(door.transform, "open");
            Set(door, "openCloseCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(door, "source", door.gameObject.AddComponent<AudioSource>());
            Set(door, "openDoor", Clip("FusumaSlide", 1f));
            return Engine.Prefab(door.gameObject);
        }

        // ---- anchor prefabs

        static GameObject Television()
        {
            var tv = Add<TelevisionVisual>("TelevisionOnSmallTansu");
            // The screen is 0.8 m up and 0.15 m forward; the number text is 1 cm further forward,
            // in front of the screen.
            var screen = Node("Screen", tv.transform, new Vector3(0f, 0.8f, 0.15f)).gameObject.AddComponent<Renderer>();
            screen.sharedMaterial = Mat("TVScreenOff");
            Set(tv, "screenRenderer", screen);
            Set(tv, "matScreenOff", screen.sharedMaterial);
            Set(tv, "matScreenOn", Mat("TVScreenOn"));
            var number = Add<TextMeshPro>("Number", tv.transform);
            number.transform.localPosition = new Vector3(0f, 0.8f, 0.16f);
            Set(tv, "textMeshPro", number);
            // The warp point is on the floor, 1 m in front of the TV.
            Set(tv, "warpPoint", Node("WarpPoint", tv.transform, new Vector3(0f, 0f, 1f)));
            Set(tv, "intr", Touch("Interactable", tv.transform, new Vector3(0f, 0.8f, 0f), new Vector3(0.6f, 0.5f, 0.4f)));
            Set(tv, "stringPowerOn", Loc(tv.transform, "tv-on"));
            return Engine.Prefab(tv.gameObject);
        }

        /// <summary>A chest whose drawer opens after its screw is twisted (a hold); the drawer holds a nail's ItemHolder.</summary>
        static GameObject TwistDrawer()
        {
            var drawer = Add<Drawer>("DrawerTwist");
            var go = drawer.gameObject;
            var source = go.AddComponent<AudioSource>();
            var intr = Touch("Screw", drawer.transform, new Vector3(0f, 0.5f, 0.25f), new Vector3(0.3f, 0.2f, 0.1f));
            intr.requireHold = true;
            // The screw must be held for 1 s.
            intr.requireHoldTime = 1f;
            intr.audioClipOnHoldingStart = Clip("ScrewGrip", 0.2f);
            var slide = Node("Drawer", drawer.transform, Vector3.zero);
            // The ItemHolder is nested under the Drawer node, 0.45 m up, so the nail and its
            // interactable move with the drawer.
            Shelf(slide, new Vector3(0f, 0.45f, 0f));
            Set(drawer, "intr", intr);
            Set(drawer, "child", slide);
            Set(drawer, "audioSource", source);
            Set(drawer, "clipOpen", Clip("DrawerOpen", 0.8f));
            Set(drawer, "clipClose", Clip("DrawerClose", 0.8f));
            // The visual shares the screw's Interactable and the AudioSource with the Drawer
            // component.
            var twist = go.AddComponent<TwistDrawerVisual>();
            Set(twist, "twistableNeji", Node("Neji", intr.transform, Vector3.zero));
            Set(twist, "intr", intr);
            Set(twist, "audioSource", source);
            Set(twist, "clipTwist", Clip("ScrewTwist", 0.2f));
            Set(twist, "clipTwistRevert", Clip("ScrewRevert", 0.6f));
            // The angle curve falls linearly from 0.05 at time 0 to 0 at time 10; for example, at
            // time 5 it gives 0.025.
            twist.openingAngleCurve = AnimationCurve.Linear(0f, 0.05f, 10f, 0f);
            return Engine.Prefab(go);
        }

        /// <summary>A standing lamp whose bulb cycles off, dim and bright.</summary>
        static GameObject Lamp()
        {
            var lamp = Add<ShomeiVisual>("Shomei");
            // The bulb is 1.4 m up, and its switch trigger is 0.2 m lower.
            var bulb = Node("Denkyu", lamp.transform, new Vector3(0f, 1.4f, 0f)).gameObject.AddComponent<Renderer>();
            bulb.sharedMaterial = Mat("DenkyuOff");
            Set(lamp, "rndrDenkyu", bulb);
            // The off material is the instance the bulb starts with.
            Set(lamp, "denkyuMatOff", bulb.sharedMaterial);
            Set(lamp, "denkyuMatOn1", Mat("DenkyuOn1"));
            Set(lamp, "denkyuMatOn2", Mat("DenkyuOn2"));
            Set(lamp, "intr", Touch("Switch", lamp.transform, new Vector3(0f, 1.2f, 0f), new Vector3(0.4f, 0.6f, 0.4f)));
            Set(lamp, "stringOff", Loc(lamp.transform, "lamp-off"));
            Set(lamp, "stringOn1", Loc(lamp.transform, "lamp-on1"));
            Set(lamp, "stringOn2", Loc(lamp.transform, "lamp-on2"));
            return Engine.Prefab(lamp.gameObject);
        }

        // ---- parts

        /// <summary>An Interactable on the Interactable layer, with the trigger box the hand reaches.</summary>
        static Interactable Touch(string name, Transform parent, Vector3 position, Vector3 size)
        {
            var go = Node(name, parent, position).gameObject;
            // Only the new node gets the Interactable layer, and its box is a trigger.
            go.layer = interactableLayer;
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            return go.AddComponent<Interactable>();
        }

        static BoxCollider Solid(string name, Transform parent, Vector3 position, Vector3 size, int layer)
        {
            var go = Node(name, parent, position).gameObject;
            go.layer = layer;
            var box = go.AddComponent<BoxCollider>();
            // Unlike Touch, this box is solid, with its default centre and the given layer.
            box.size = size;
            return box;
        }

        /// <summary>A LocalizedString of the game group, on the object that shows it.</summary>
        static LocalizedString Loc(Transform owner, string key)
        {
            // Each call adds another LocalizedString to the owner, so a door ends up with one for
            // open and one for close.
            var text = owner.gameObject.AddComponent<LocalizedString>();
            text.group = "game";
            text.key = key;
            return text;
        }

        /// <summary>
        /// Without a yaw argument, the node keeps the parent's facing.
        /// </summary>
        static Transform Node(string name, Transform parent, Vector3 position, float yaw = 0f)
        {
            var node = new GameObject(name).transform;
            node.SetParent(parent, false);
            node.localPosition = position;
            node.localRotation = Quaternion.Euler(0f, yaw, 0f);
            return node;
        }

        /// <summary>
        /// Unlike GameActors.Prefab, this adds the component first and returns it, rather than
        /// anything Engine.Prefab returns.
        /// </summary>
        static T Prefab<T>(string name) where T : Component
        {
            var component = Add<T>(name);
            Engine.Prefab(component.gameObject);
            return component;
        }



        /// <summary>
        /// Each call makes a new, separately named Material, just like GamePlayer.Mat.
        /// </summary>
        static Material Mat(string name) => new Material { name = name };
    }
}
