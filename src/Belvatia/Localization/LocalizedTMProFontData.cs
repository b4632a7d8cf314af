/*
 * An asset created in the editor that lists the font asset and material for each language.
 * LocalizedTMProFont scans languageFontInfos in order and uses the first entry whose lang matches.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Belvatia.Localization
{
    [CreateAssetMenu(fileName = "LocalizedTMProFontData", menuName = "Belvatia/Create LocalizedTMProFontData")]
    public class LocalizedTMProFontData : ScriptableObject
    {
        [System.Serializable]
        public class LangFontInfo
        {
            public Language     lang;
            public TMP_FontAsset fontAsset;
            public Material     fontMaterial;
        }

        public List<LangFontInfo> languageFontInfos;
    }
}
