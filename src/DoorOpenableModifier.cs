/*
 * Removes a door standing between two corridor rooms. On Start it follows the DunGen door to both
 * doorways and finds each one's parent RoomSetup. It destroys this whole object when both rooms
 * are corridors, and leaves the door in place if either room can't be found.
 */
using UnityEngine;

[RequireComponent(typeof(DoorOpenable))]
public class DoorOpenableModifier : MonoBehaviour
{
    DoorOpenable doorOpenable;
    void Awake()
    {
        doorOpenable = GetComponent<DoorOpenable>();
    }

    void Start()
    {
        var roomA = doorOpenable?.DungenDoor?.DoorwayA?.GetComponentInParent<RoomSetup>();
        var roomB = doorOpenable?.DungenDoor?.DoorwayB?.GetComponentInParent<RoomSetup>();
        if (roomA == null || roomB == null)
            return;

        var isCorridorA = roomA != null && roomA.roomType == RoomType.Corridor;
        var isCorridorB = roomB != null && roomB.roomType == RoomType.Corridor;

        if (isCorridorA && isCorridorB)
            Destroy(gameObject);
    }
}
