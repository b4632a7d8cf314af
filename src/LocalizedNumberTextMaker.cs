/*
 * Spells out integers as Japanese kana readings, or as plain digits for any other language. The
 * three digit tables and GetHyaku supply the sound changes of Japanese counting, and
 * ConvertInJapanese chooses a branch by magnitude to combine them. Values of 1000 and above fall
 * back to digits.
 */
using System.Collections.Generic;
using System.Text;
using Belvatia.Localization;
using UnityEngine;

public class LocalizedNumberTextMaker
{
    static Dictionary<int, string> OneDigit = new Dictionary<int, string>()
    {
        {0, "" },
        {1, "いち" },
        {2, "に" },
        {3, "さん" },
        {4, "よん" },
        {5, "ご" },
        {6, "ろく" },
        {7, "なな" },
        {8, "はち" },
        {9, "きゅう" },
    };

    /// <summary>
    /// Maps 1 to an empty string, so 10 to 19 begin with the bare word for ten and no "one" prefix.
    /// </summary>
    static Dictionary<int, string> TenDigit = new Dictionary<int, string>()
    {
        {0, "" },
        {1, "" },
        {2, "に" },
        {3, "さん" },
        {4, "よん" },
        {5, "ご" },
        {6, "ろく" },
        {7, "なな" },
        {8, "はち" },
        {9, "きゅう" },
    };

    /// <summary>
    /// The 6 and 8 entries are shortened forms that join with the changed hyaku sound from
    /// GetHyaku.
    /// </summary>
    static Dictionary<int, string> HundredDigit = new Dictionary<int, string>()
    {
        {0, "" },
        {1, "" },
        {2, "に" },
        {3, "さん" },
        {4, "よん" },
        {5, "ご" },
        {6, "ろっ" },
        {7, "なな" },
        {8, "はっ" },
        {9, "きゅう" },
    };

    /// <summary>
    /// Chooses the reading of "hundred" after a hundreds digit. Digit 3 gives the voiced form, 6
    /// and 8 give the p-form, and any other digit gives the plain form.
    /// </summary>
    static string GetHyaku(int n)
    {
        if(n == 3)
        {
            return "びゃく";
        }
        else if(n == 6 || n == 8)
        {
            return "ぴゃく";
        }

        return "ひゃく";
    }

    public static string Convert(Language lang, int num)
    {
        if(lang == Language.Japanese)
        {
            return ConvertInJapanese(num);
        }

        return ConvertInEnglish(num);
    }

    private static string ConvertInJapanese(int num)
    {
        if(num == 0)
        {
            return "ぜろ";
        }
        else if(num < 10)
        {
            return OneDigit[num];
        }
        else if(num < 100)
        {
            var sb = new System.Text.StringBuilder();
            // For 36, tens digit 3 gives さん, then じゅう, then ろく from the ones digit. For 10, both
            // table lookups give "", so only じゅう remains.
            sb.Append(TenDigit[(num / 10) % 10]);
            sb.Append("じゅう");
            sb.Append(OneDigit[num % 10]);
            return sb.ToString();
        }
        else if(num < 1000)
        {
            var sb = new System.Text.StringBuilder();
            var hundredsDigit = (num / 100) % 10;

            sb.Append(HundredDigit[hundredsDigit]);
            sb.Append(GetHyaku(hundredsDigit));
            var tensDigit = (num / 10) % 10;
            // A zero tens digit adds nothing; for example, 305 becomes さんびゃく followed by ご.
            if(tensDigit != 0)
            {
                sb.Append(TenDigit[tensDigit]);
                sb.Append("じゅう");
            }
            sb.Append(OneDigit[num % 10]);
            return sb.ToString();
        }

        return num.ToString();
    }

    private static string ConvertInEnglish(int num)
    {
        return num.ToString();
    }

    /// <summary>
    /// Logs one string holding the readings for 0 to 999, separated by " | ".
    /// </summary>
    public static void Test(Language lang)
    {
        StringBuilder sb = new StringBuilder();

        for(int i = 0; i < 1000; i++)
        {
            sb.Append(Convert(lang, i));
            sb.Append(" | ");
        }

        Debug.Log(sb.ToString());
    }
}
