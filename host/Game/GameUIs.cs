// Placeholder: filled by its own builder.
namespace GameHost
{
    internal static class GameUIs
    {
        internal static void Build()
        {

        }
    }
}
