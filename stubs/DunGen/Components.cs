// Stands in for DunGen's scene components: RuntimeDungeon, Dungeon, Tile, Doorway, Door and DungenCharacter.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace DunGen
{
    public class RuntimeDungeon : MonoBehaviour
    {
        public DungeonGenerator Generator = new DungeonGenerator();

        /// <summary>Replaces the dungeon under this object with a new one from Generator's flow and seed.</summary>
        public void Generate() => Generator.Generate(gameObject);
    }

    public class Dungeon : MonoBehaviour
    {
        internal readonly List<Tile> mainPath = new List<Tile>();
        internal readonly List<Tile> branchPath = new List<Tile>();

        public ReadOnlyCollection<Tile> MainPathTiles => mainPath.AsReadOnly();
        public ReadOnlyCollection<Tile> BranchPathTiles => branchPath.AsReadOnly();
    }

    public class Tile : MonoBehaviour
    {
        internal static readonly List<Tile> placed = new List<Tile>();

        public List<Doorway> AllDoorways = new List<Doorway>();

        /// <summary>The world bounds the tile was placed with.</summary>
        public Bounds Bounds { get; internal set; }
    }

    /// <summary>A doorway faces out through the nearest side of its tile's bounds; DoorPrefab, when the host sets it, is the door placed in it.</summary>
    public class Doorway : MonoBehaviour
    {
        public GameObject DoorPrefab;

        public Doorway ConnectedDoorway { get; internal set; }
        public Tile Tile { get; internal set; }
    }

    public class Door : MonoBehaviour
    {
        public bool IsOpen;

        public Doorway DoorwayA { get; internal set; }
        public Doorway DoorwayB { get; internal set; }
    }

    public delegate void CharacterTileChangedEvent(DungenCharacter character, Tile previousTile, Tile newTile);

    /// <summary>Tracks the placed tile whose bounds hold the character and reports each change.</summary>
    public class DungenCharacter : MonoBehaviour
    {
        Tile currentTile;

        public event CharacterTileChangedEvent OnTileChanged;

        void Update()
        {
            Tile found = null;
            Vector3 position = transform.position;
            Tile.placed.RemoveAll(t => t == null);
            foreach (var tile in Tile.placed)
            {
                if (tile.gameObject.activeInHierarchy && tile.Bounds.Contains(position))
                {
                    found = tile;
                    break;
                }
            }
            if (found == currentTile) return;
            var previous = currentTile;
            currentTile = found;
            OnTileChanged?.Invoke(this, previous, found);
        }
    }
}
