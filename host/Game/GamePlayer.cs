// Placeholder: filled by its own builder.
namespace GameHost
{
    internal static class GamePlayer
    {
        internal static Player Build()
        {
            return null;
        }
    }
}
