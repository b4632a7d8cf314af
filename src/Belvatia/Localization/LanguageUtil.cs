/*
 * Maps each Language to its own name in that language for menus, such as 日本語 for Japanese; a value
 * without a case yields a diagnostic string naming it.
 */
namespace Belvatia.Localization
{
    public class LanguageUtil
    {
        public static string LanguageToString(Language language)
        {
            switch (language)
            {
                case Language.English:
                    return "English";
                case Language.Japanese:
                    return "日本語";
                case Language.SChinese:
                    return "简体中文";
                default:
                    return $"Undefined string for language: {language}";
            }
        }
    }
}
