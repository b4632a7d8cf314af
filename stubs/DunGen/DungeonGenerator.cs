// Stands in for DunGen's DungeonGenerator: lays out, from a DungeonFlow and a seed, a main path, its branches and the injected tiles, joined through their doorways.
using System;
using System.Collections.Generic;
using System.Linq;
using DunGen.Graph;
using UnityEngine;

namespace DunGen
{
    /// <summary>
    /// Only three states exist here, and Status jumps straight from NotStarted to Complete or
    /// Failed; DunGen's GenerationStatus also reports the stages in between.
    /// </summary>
    public enum GenerationStatus
    {
        NotStarted,
        Complete,
        Failed
    }

    public class DungeonGenerator
    {
        const float Slack = 0.05f;

        public DungeonFlow DungeonFlow;
        public int Seed;
        public bool ShouldRandomizeSeed = true;
        public TileInjectionDelegate TileInjectionMethods;

        RandomStream random;
        readonly List<Node> nodes = new List<Node>();
        readonly Dictionary<GameObject, Shape> shapes = new Dictionary<GameObject, Shape>();
        int budget;

        public Dungeon CurrentDungeon { get; private set; }
        public GenerationStatus Status { get; private set; }

        internal void Generate(GameObject root)
        {
            if (CurrentDungeon != null) UnityEngine.Object.DestroyImmediate(CurrentDungeon.gameObject);
            CurrentDungeon = null;
            nodes.Clear();
            shapes.Clear();
            if (ShouldRandomizeSeed) Seed = new System.Random().Next();
            random = new RandomStream(Seed);
            string problem = Plan(root.transform.position);
            // A failed plan is not retried with another attempt here; DunGen's generator makes
            // further attempts before it reports failure.
            if (problem != null)
            {
                nodes.Clear();
                Status = GenerationStatus.Failed;
                Debug.LogError("DunGen: generation failed: " + problem);
                return;
            }
            Status = GenerationStatus.Complete;
            Engine.Build(() => CurrentDungeon = Build(root));
        }

        /// <summary>Places every tile as data first: the main path by depth-first search, then each branch tile by tile; returns what went wrong, or null.</summary>
        string Plan(Vector3 origin)
        {
            var flow = DungeonFlow;
            if (flow == null) return "no DungeonFlow";
            int length = Math.Max(2, flow.Length.GetRandom(random));
            var injected = new List<InjectedTile>();
            TileInjectionMethods?.Invoke(random, ref injected);

            var archetypes = new DungeonArchetype[length];
            var sets = new TileSet[length];
            for (int i = 0; i < length; i++)
            {
                int lines = flow.Lines.Count;
                var line = lines == 0 ? null : flow.Lines[Math.Min(lines - 1, i * lines / (length - 1))];
                archetypes[i] = random.Pick(line?.DungeonArchetypes);
                sets[i] = i == 0 ? flow.StartTileSet : i == length - 1 ? flow.GoalTileSet : random.Pick(archetypes[i]?.TileSets);
            }
            var taken = new bool[length];
            foreach (var tile in injected.Where(t => t.IsOnMainPath))
            {
                int slot = FreeSlot(taken, Mathf.Clamp(Mathf.RoundToInt(tile.NormalizedPathDepth * (length - 1)), 0, length - 1));
                if (slot < 0)
                {
                    if (tile.IsRequired) return "no place on the main path for an injected tile";
                    continue;
                }
                taken[slot] = true;
                sets[slot] = tile.TileSet;
            }
            for (int i = 0; i < length; i++)
            {
                if (sets[i] == null || !sets[i].Tiles.Any(t => t != null)) return "no tile for main path position " + i;
            }
            budget = 20000;
            if (!PlaceMain(0, sets, archetypes, origin)) return "the main path does not fit";

            int branchCount = flow.BranchCount.GetRandom(random);
            var branchTiles = injected.Where(t => !t.IsOnMainPath).Select(t => (tile: t, branch: branchCount > 0 ? random.Next(0, branchCount) : -1)).ToList();
            var placed = new HashSet<InjectedTile>();
            var anchors = nodes.Count > 2 ? nodes.Skip(1).Take(nodes.Count - 2).ToList() : nodes.ToList();
            for (int b = 0; b < branchCount; b++)
            {
                bool started = false;
                foreach (var anchor in random.Shuffle(anchors.Where(n => n.used.Contains(false) && n.archetype != null)))
                {
                    int depth = Math.Max(1, anchor.archetype.BranchingDepth.GetRandom(random));
                    var branchSets = Enumerable.Range(0, depth).Select(_ => random.Pick(anchor.archetype.TileSets)).ToArray();
                    var slots = new InjectedTile[depth];
                    foreach (var (tile, _) in branchTiles.Where(x => x.branch == b))
                    {
                        int slot = Mathf.Clamp(Mathf.RoundToInt(tile.NormalizedBranchDepth * (depth - 1)), 0, depth - 1);
                        slots[slot] = tile;
                        branchSets[slot] = tile.TileSet;
                    }
                    if (branchSets.Any(s => s == null)) return "an archetype has no tile set";
                    var previous = anchor;
                    for (int d = 0; d < depth; d++)
                    {
                        var node = Candidates(previous, branchSets[d], d < depth - 1, origin).FirstOrDefault();
                        if (node == null) break;
                        node.archetype = anchor.archetype;
                        Add(node);
                        if (slots[d] != null) placed.Add(slots[d]);
                        previous = node;
                        started = true;
                    }
                    if (started) break;
                }
                if (!started) break;
            }
            if (injected.Any(t => t.IsRequired && !t.IsOnMainPath && !placed.Contains(t))) return "no place in the branches for an injected tile";
            return null;
        }

        static int FreeSlot(bool[] taken, int wanted)
        {
            for (int d = 0; d < taken.Length; d++)
            {
                foreach (int slot in new[] { wanted + d, wanted - d })
                {
                    if (slot >= 1 && slot <= taken.Length - 2 && !taken[slot]) return slot;
                }
            }
            return -1;
        }

        bool PlaceMain(int index, TileSet[] sets, DungeonArchetype[] archetypes, Vector3 origin)
        {
            if (index == sets.Length) return true;
            var previous = index == 0 ? null : nodes[nodes.Count - 1];
            foreach (var node in Candidates(previous, sets[index], index < sets.Length - 1, origin))
            {
                node.main = true;
                node.archetype = archetypes[index];
                Add(node);
                if (PlaceMain(index + 1, sets, archetypes, origin)) return true;
                Remove(node);
                if (--budget <= 0) return false;
            }
            return false;
        }

        /// <summary>Every placement of a tile from the set that joins a free doorway of parent (or stands at origin when there is none) without overlapping placed tiles; doorways leading away from the start come first, so paths seldom close in on themselves.</summary>
        IEnumerable<Node> Candidates(Node parent, TileSet set, bool needsExit, Vector3 origin)
        {
            var doors = parent == null ? new List<int> { -1 } : random.Shuffle(Enumerable.Range(0, parent.doors.Length).Where(i => !parent.used[i]))
                .OrderBy(i => Vector3.Dot(parent.dirs[i], parent.doors[i] - nodes[0].bounds.center) > 0f ? 0 : 1).ToList();
            int needed = (parent == null ? 0 : 1) + (needsExit ? 1 : 0);
            foreach (int i in doors)
            {
                foreach (var prefab in random.Shuffle(set.Tiles.Where(t => t != null)))
                {
                    var shape = ShapeOf(prefab);
                    if (shape.doors.Length < needed) continue;
                    if (parent == null)
                    {
                        var start = new Node(shape, 0, origin - shape.origin, null, -1, -1);
                        if (Fits(start)) yield return start;
                        continue;
                    }
                    // Any two doorways may join in this stub; DunGen also requires the two
                    // doorways' sockets to match.
                    foreach (int j in random.Shuffle(Enumerable.Range(0, shape.doors.Length)))
                    {
                        int turns = Enumerable.Range(0, 4).First(k => Turn(k, shape.dirs[j]) == -parent.dirs[i]);
                        Vector3 offset = parent.doors[i] - (Turn(turns, shape.doors[j] - shape.origin) + shape.origin);
                        var node = new Node(shape, turns, offset, parent, i, j);
                        if (Fits(node)) yield return node;
                    }
                }
            }
        }

        bool Fits(Node node)
        {
            Vector3 lo = node.bounds.min, hi = node.bounds.max;
            foreach (var other in nodes)
            {
                Vector3 otherLo = other.bounds.min, otherHi = other.bounds.max;
                if (lo.x < otherHi.x - Slack && hi.x > otherLo.x + Slack && lo.y < otherHi.y - Slack && hi.y > otherLo.y + Slack
                    && lo.z < otherHi.z - Slack && hi.z > otherLo.z + Slack) return false;
            }
            return true;
        }

        void Add(Node node)
        {
            nodes.Add(node);
            if (node.parent == null) return;
            node.parent.used[node.parentDoor] = true;
            node.used[node.ownDoor] = true;
        }

        void Remove(Node node)
        {
            nodes.Remove(node);
            if (node.parent == null) return;
            node.parent.used[node.parentDoor] = false;
            node.used[node.ownDoor] = false;
        }

        /// <summary>A prefab's bounds (its root colliders, else all its colliders, else a unit box around it and its doorways) and doorways, in its own world place.</summary>
        Shape ShapeOf(GameObject prefab)
        {
            if (shapes.TryGetValue(prefab, out var shape)) return shape;
            var colliders = prefab.GetComponents<Collider>();
            if (colliders.Length == 0) colliders = prefab.GetComponentsInChildren<Collider>(true);
            var doorways = prefab.GetComponentsInChildren<Doorway>(true);
            var bounds = colliders.Length > 0 ? colliders[0].bounds : new Bounds(prefab.transform.position, Vector3.one);
            foreach (var collider in colliders) bounds.Encapsulate(collider.bounds);
            if (colliders.Length == 0)
            {
                foreach (var doorway in doorways) bounds.Encapsulate(doorway.transform.position);
            }
            shape = new Shape { prefab = prefab, origin = prefab.transform.position, bounds = bounds };
            shape.doors = doorways.Select(d => d.transform.position).ToArray();
            shape.dirs = shape.doors.Select(p => Facing(bounds, p)).ToArray();
            shapes[prefab] = shape;
            return shape;
        }

        /// <summary>
        /// The direction comes only from the nearest of the four vertical sides of the bounds, so a
        /// doorway never faces up or down; DunGen takes a doorway's facing from its own forward
        /// axis instead.
        /// </summary>
        static Vector3 Facing(Bounds bounds, Vector3 point)
        {
            Vector3 lo = bounds.min, hi = bounds.max;
            var sides = new[] { (hi.x - point.x, Vector3.right), (point.x - lo.x, Vector3.left), (hi.z - point.z, Vector3.forward), (point.z - lo.z, Vector3.back) };
            return sides.OrderBy(s => s.Item1).First().Item2;
        }

        /// <summary>Turns a vector by quarter turns about Y, as Quaternion.Euler(0, 90 * turns, 0) does.</summary>
        static Vector3 Turn(int turns, Vector3 v)
        {
            for (int k = 0; k < turns; k++) v = new Vector3(v.z, v.y, -v.x);
            return v;
        }

        /// <summary>Instantiates the planned tiles and a door in each joined doorway; run as one build, so Awake and OnEnable follow once all is in place.</summary>
        Dungeon Build(GameObject root)
        {
            var dungeonObject = new GameObject("Dungeon");
            dungeonObject.transform.SetParent(root.transform, false);
            var dungeon = dungeonObject.AddComponent<Dungeon>();
            foreach (var node in nodes)
            {
                var rotation = Quaternion.Euler(0f, 90f * node.turns, 0f) * node.shape.prefab.transform.rotation;
                var instance = UnityEngine.Object.Instantiate(node.shape.prefab, node.shape.origin + node.offset, rotation, dungeonObject.transform);
                node.tile = instance.GetComponent<Tile>() ?? instance.AddComponent<Tile>();
                node.tile.AllDoorways = instance.GetComponentsInChildren<Doorway>(true).ToList();
                node.tile.Bounds = node.bounds;
                Tile.placed.Add(node.tile);
                foreach (var doorway in node.tile.AllDoorways) doorway.Tile = node.tile;
                (node.main ? dungeon.mainPath : dungeon.branchPath).Add(node.tile);
            }
            foreach (var node in nodes.Where(n => n.parent != null))
            {
                var a = node.parent.tile.AllDoorways[node.parentDoor];
                var b = node.tile.AllDoorways[node.ownDoor];
                a.ConnectedDoorway = b;
                b.ConnectedDoorway = a;
                var prefab = a.DoorPrefab != null ? a.DoorPrefab : b.DoorPrefab;
                Vector3 position = node.parent.doors[node.parentDoor];
                var rotation = Quaternion.LookRotation(node.parent.dirs[node.parentDoor]);
                GameObject doorObject;
                if (prefab != null)
                {
                    doorObject = UnityEngine.Object.Instantiate(prefab, position, rotation, dungeonObject.transform);
                }
                else
                {
                    doorObject = new GameObject("Door");
                    doorObject.transform.SetParent(dungeonObject.transform, false);
                    doorObject.transform.position = position;
                    doorObject.transform.rotation = rotation;
                }
                var door = doorObject.GetComponentInChildren<Door>(true) ?? doorObject.AddComponent<Door>();
                door.DoorwayA = a;
                door.DoorwayB = b;
            }
            nodes.Clear();
            return dungeon;
        }

        class Shape
        {
            internal GameObject prefab;
            internal Vector3 origin;
            internal Bounds bounds;
            internal Vector3[] doors;
            internal Vector3[] dirs;
        }

        /// <summary>A planned tile: its prefab turned by quarter turns about the prefab's root and moved by offset.</summary>
        class Node
        {
            internal readonly Shape shape;
            internal readonly int turns;
            internal readonly Vector3 offset;
            internal readonly Bounds bounds;
            internal readonly Vector3[] doors;
            internal readonly Vector3[] dirs;
            internal readonly bool[] used;
            internal readonly Node parent;
            internal readonly int parentDoor;
            internal readonly int ownDoor;
            internal bool main;
            internal DungeonArchetype archetype;
            internal Tile tile;

            internal Node(Shape shape, int turns, Vector3 offset, Node parent, int parentDoor, int ownDoor)
            {
                this.shape = shape;
                this.turns = turns;
                this.offset = offset;
                this.parent = parent;
                this.parentDoor = parentDoor;
                this.ownDoor = ownDoor;
                doors = shape.doors.Select(Place).ToArray();
                dirs = shape.dirs.Select(d => Turn(turns, d)).ToArray();
                used = new bool[doors.Length];
                Vector3 size = shape.bounds.size;
                bounds = new Bounds(Place(shape.bounds.center), turns % 2 == 0 ? size : new Vector3(size.z, size.y, size.x));
            }

            Vector3 Place(Vector3 point) => Turn(turns, point - shape.origin) + shape.origin + offset;
        }
    }
}
