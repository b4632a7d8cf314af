// Stands in for DunGen's flow data: IntRange, RandomStream, DungeonFlow with its lines, archetypes and tile sets, and injected tiles.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DunGen
{
    public class IntRange
    {
        internal readonly int Min;
        internal readonly int Max;

        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        internal int GetRandom(RandomStream random) => random.Next(Min, Max + 1);
    }

    public sealed class RandomStream
    {
        readonly System.Random random;

        public RandomStream(int seed)
        {
            random = new System.Random(seed);
        }

        internal int Next(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);

        internal T Pick<T>(List<T> items) where T : class => items == null || items.Count == 0 ? null : items[Next(0, items.Count)];

        internal List<T> Shuffle<T>(IEnumerable<T> items)
        {
            var list = items.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Next(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }
    }

    public sealed class DungeonArchetype : ScriptableObject
    {
        public List<TileSet> TileSets = new List<TileSet>();
        public IntRange BranchingDepth = new IntRange(1, 3);
    }

    /// <summary>The host fills Tiles with tile prefabs: inactive GameObjects with a Tile and Doorway children, picked with equal chance.</summary>
    public sealed class TileSet : ScriptableObject
    {
        public List<GameObject> Tiles = new List<GameObject>();
    }

    public sealed class GlobalPropSettings
    {
    }

    public sealed class InjectedTile
    {
        internal readonly TileSet TileSet;
        internal readonly bool IsOnMainPath;
        internal readonly float NormalizedPathDepth;
        internal readonly float NormalizedBranchDepth;
        internal readonly bool IsRequired;

        public InjectedTile(TileSet tileSet, bool isOnMainPath, float normalizedPathDepth, float normalizedBranchDepth, bool isRequired = false)
        {
            TileSet = tileSet;
            IsOnMainPath = isOnMainPath;
            NormalizedPathDepth = normalizedPathDepth;
            NormalizedBranchDepth = normalizedBranchDepth;
            IsRequired = isRequired;
        }
    }

    public delegate void TileInjectionDelegate(RandomStream randomStream, ref List<InjectedTile> tilesToInject);
}

namespace DunGen.Graph
{
    /// <summary>Length counts the main path with its start and goal tiles; BranchCount is the number of branches in the whole dungeon.</summary>
    public sealed class DungeonFlow : ScriptableObject
    {
        public List<GraphLine> Lines = new List<GraphLine>();
        public IntRange Length = new IntRange(5, 10);
        public IntRange BranchCount = new IntRange(1, 3);
        public List<GlobalPropSettings> GlobalProps = new List<GlobalPropSettings>();
        public TileSet StartTileSet;
        public TileSet GoalTileSet;
    }

    /// <summary>The lines share the main path in equal parts, in order.</summary>
    public sealed class GraphLine
    {
        public List<DungeonArchetype> DungeonArchetypes = new List<DungeonArchetype>();
    }
}
