/*
 * Tracks the dungeon tile a character is in by listening to its tile-change event, and returns
 * that tile's RoomSetup, or null before the first change.
 */
using DunGen;
using UnityEngine;

public class CurrentRoom : MonoBehaviour
{
	public DungenCharacter dungenCharacter;
	private Tile currentTile;

	public RoomSetup GetRoom()
	{
		return currentTile?.GetComponent<RoomSetup>();
	}

	private void Awake()
	{
		dungenCharacter.OnTileChanged += OnTileChanged;
	}

	private void OnTileChanged(DungenCharacter character, Tile previousTile, Tile newTile)
	{
		currentTile = newTile;
	}
}
