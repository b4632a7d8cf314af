// Placeholder: filled by its own builder.
namespace GameHost
{
    internal static class GameTiles
    {
        internal static Tiles Build()
        {
            return new Tiles();
        }
    }
}
