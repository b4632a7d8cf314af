public enum GameMode
{
    Undefined,
    Easy,
    Normal,
    Hard,
    Custom
}
