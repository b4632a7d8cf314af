// Placeholder: filled by its own builder.
namespace GameHost
{
    internal static class GameActors
    {
        internal static Actors Build()
        {
            return new Actors();
        }
    }
}
