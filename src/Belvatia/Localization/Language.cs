namespace Belvatia.Localization
{
    public enum Language
    {
        English,
        Japanese,
        Korean,
        SChinese
    }
}
