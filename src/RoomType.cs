/// <summary>
/// An enum with exactly two members, Room and Corridor.
/// </summary>
public enum RoomType
{
    Room,
    Corridor
}
