/*
 * Walks a generated DunGen dungeon as a tree from the first main-path tile. Each tile's
 * RoomSetup.roomInfo gets its main depth, branch index, branch depth, parent and children, and
 * rooms go into flat lists. AnalyzeDungeon clears the lists, runs the recursive AnalyzeTile, then
 * builds the Branches list and reversed copies. Rooms off the main path are grouped into branches
 * keyed by the main-path depth they hang from and their branch index.
 */
using DunGen;
using System;
using System.Collections.Generic;
using System.Linq;
using Belvatia.Data.Singleton;
using UnityEngine;

public class DungeonTreeAnalyzer : Singleton<DungeonTreeAnalyzer>
{
	/// <summary>
	/// One side branch: every off-path room sharing a (main depth, branch index) pair, in
	/// depth-first visit order.
	/// </summary>
	[Serializable]
	public class Branch
	{
		/// <summary>
		/// Stays -1 until AddToBranch adds a room.
		/// </summary>
		protected internal int mainDepth = -1;
		public int MainDepth => mainDepth;
		protected internal int branchIndexOfRoom = -1;
		public int BranchIndex => branchIndexOfRoom;
		protected internal List<RoomSetup> rooms = new List<RoomSetup>();
		protected internal List<RoomSetup> roomsReversed = new List<RoomSetup>();
		public IReadOnlyList<RoomSetup> Rooms => rooms;
		public IReadOnlyList<RoomSetup> RoomsReversed => roomsReversed;
	}

	private Dungeon dungeon;
	/// <summary>
	/// Keyed by (main depth, branch index); Branches is built from its values in dictionary
	/// enumeration order, which is not sorted.
	/// </summary>
	private Dictionary<Tuple<int, int>, Branch> branchDict = new Dictionary<Tuple<int, int>, Branch>();
	private List<Branch> branches;
	public IReadOnlyList<Branch> Branches => branches;
	private List<RoomSetup> rooms = new List<RoomSetup>();
	public IReadOnlyList<RoomSetup> Rooms => rooms;
	private List<RoomSetup> mainPathRooms = new List<RoomSetup>();
	public IReadOnlyList<RoomSetup> MainPathRooms => mainPathRooms;
	private List<RoomSetup> mainPathRoomsReversed = new List<RoomSetup>();
	public IReadOnlyList<RoomSetup> MainPathRoomsReversed => mainPathRoomsReversed;
	private List<RoomSetup> branchPathRooms = new List<RoomSetup>();
	public IReadOnlyList<RoomSetup> BranchPathRooms => branchPathRooms;

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Results from an earlier call are replaced. Rooms are listed in depth-first visit order, and
	/// the reversed lists run from the last visited back to the first.
	/// </summary>
	public void AnalyzeDungeon(Dungeon aDungeon)
	{
		dungeon = aDungeon;
		branchDict.Clear();
		rooms.Clear();
		mainPathRooms.Clear();
		branchPathRooms.Clear();
		HashSet<GameObject> mainPathGOs = new HashSet<GameObject>(dungeon.MainPathTiles.Select(tile => tile.gameObject));
		var branchPathGOs = new HashSet<GameObject>(dungeon.BranchPathTiles.Select(tile => tile.gameObject));

		// The first main-path tile is the root, with no parent, depth 0 and branch index 0; an
		// empty main path makes ElementAt throw.
		var startTile = dungeon.MainPathTiles.ElementAt(0);
		AnalyzeTile(null, startTile, 0, 0, 0, ref mainPathGOs);

		branches = branchDict.Values.ToList();
		foreach (var branch in branches)
		{
			branch.roomsReversed = new List<RoomSetup>(branch.rooms);
			branch.roomsReversed.Reverse();
		}

		mainPathRoomsReversed = new List<RoomSetup>(mainPathRooms);
		mainPathRoomsReversed.Reverse();
	}

	/// <summary>
	/// from is the parent tile; doorways leading back to it are skipped so the walk does not return
	/// the way it came.
	/// </summary>
	private void AnalyzeTile(Tile from, Tile tile, int mainDepth, int branchIndexOfRoom, int branchDepth, ref HashSet<GameObject> mainPathGOs)
	{
		bool isMainPath = mainPathGOs.Contains(tile.gameObject);

		var roomComp = tile.GetComponent<RoomSetup>();
		roomComp.roomInfo = new RoomSetup.RoomInfo();
		roomComp.roomInfo.isMainPath = isMainPath;
		roomComp.roomInfo.mainPathDepth = mainDepth;
		roomComp.roomInfo.branchIndexOfRoom = branchIndexOfRoom;
		roomComp.roomInfo.branchPathDepth = branchDepth;
		roomComp.roomInfo.fromRoom = from?.GetComponent<RoomSetup>();
		roomComp.roomInfo.nextRooms = new List<RoomSetup>();

		// Drops null and unconnected doorways as well as the one leading back to from.
		var nextDoorways = tile.AllDoorways.Where(doorway => doorway?.ConnectedDoorway != null && doorway.ConnectedDoorway.Tile != from);

		var isEndOfPath = nextDoorways.Count() == 0;
		roomComp.roomInfo.isEndOfPath = isEndOfPath;
		if (isMainPath)
		{
			mainPathRooms.Add(roomComp);
		}
		else
		{
			branchPathRooms.Add(roomComp);
			AddToBranch(mainDepth, branchIndexOfRoom, branchDepth, roomComp);
		}

		rooms.Add(roomComp);

		var idx = 0;
		foreach (var doorway in nextDoorways)
		{
			var nextTile = doorway.ConnectedDoorway.Tile;
			roomComp.roomInfo.nextRooms.Add(nextTile.GetComponent<RoomSetup>());

			// Another main-path tile increases main depth by one and resets branch index to 0,
			// keeping branchDepth.
			if (mainPathGOs.Contains(nextTile.gameObject))
			{
				AnalyzeTile(tile, nextTile, mainDepth + 1, 0, branchDepth, ref mainPathGOs);
			}
			else
			{
				// Leaving the main path, the branch index is the count of side exits already taken
				// from this main room. Example: a depth-3 main room with two side exits yields
				// branches (3,0) and (3,1). Deeper rooms keep that key and add 1 to branchDepth,
				// so forks inside a branch land in the same Branch.
				AnalyzeTile(tile, nextTile, mainDepth, isMainPath ? idx : branchIndexOfRoom, branchDepth + 1, ref mainPathGOs);
				idx++;
			}
		}
	}

	private void AddToBranch(int mainDepth, int branchIndexOfRoom, int branchDepth, RoomSetup room)
	{
		Branch branch = null;
		// Creates the branch on first use; mainDepth and branch index are rewritten on each add
		// but always equal the key.
		var key = new Tuple<int, int>(mainDepth, branchIndexOfRoom);
		if (!branchDict.TryGetValue(key, out branch))
		{
			branch = new Branch();
			branchDict[key] = branch;
		}

		branch.mainDepth = mainDepth;
		branch.branchIndexOfRoom = branchIndexOfRoom;
		branch.rooms.Add(room);
	}
}
