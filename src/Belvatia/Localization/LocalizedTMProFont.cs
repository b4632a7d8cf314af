/*
 * Switches a TextMeshPro text's font asset and material to the ones configured for the current
 * language. Awake saves the original font and material as the fallback. Start waits for
 * LocalizationState, subscribes to OnLanguageChangedLate and applies the font once. OnEnable
 * applies it again, so a re-enabled object picks up changes it missed while disabled. Without a
 * font data asset, every method returns early.
 */
using System.Collections;
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using TMPro;
using UnityEngine;

namespace Belvatia.Localization
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizedTMProFont : MonoBehaviour
    {
        TextMeshProUGUI tmpro;

        public LocalizedTMProFontData localizedTMProFontData;

        TMP_FontAsset defaultFontAsset;
        Material      defaultMaterial;

        void Awake()
        {
            tmpro = GetComponent<TextMeshProUGUI>();

            defaultFontAsset = tmpro.font;
            defaultMaterial  = tmpro.fontMaterial;
        }

        IEnumerator Start()
        {
            // With no data asset nothing is subscribed, which matches the early return in
            // OnDestroy.
            if (localizedTMProFontData == null) yield break;
            yield return new WaitUntil(() => Singleton<LocalizationState>.Instance.IsReady);

            Singleton<LocalizationState>.Instance.OnLanguageChangedLate?.AddListener(UpdateFont);
            UpdateFont();
        }

        void OnDestroy()
        {
            if (localizedTMProFontData == null) return;
            if (Singleton<LocalizationState>.IsShuttingDown) return;

            Singleton<LocalizationState>.Instance?.OnLanguageChangedLate?.RemoveListener(UpdateFont);
        }

        void OnEnable()
        {
            if (localizedTMProFontData == null) return;
            
            // OnEnable also runs before Start. If LocalizationState is not ready yet, UpdateFont
            // returns early and Start applies the font later.
            UpdateFont();
        }

        public void UpdateFont()
        {
            if (localizedTMProFontData == null) return;
            if (!Data.Singleton.Singleton<LocalizationState>.Instance.IsReady) return;

            // The first matching entry wins; a language that is not listed restores the saved
            // default font and material.
            foreach (var langFontInfo in localizedTMProFontData.languageFontInfos)
            {
                if (langFontInfo.lang == Data.Singleton.Singleton<LocalizationState>.Instance.language)
                {
                    tmpro.font         = langFontInfo.fontAsset;
                    tmpro.fontMaterial = langFontInfo.fontMaterial;
                    return;
                }
            }

            tmpro.font         = defaultFontAsset;
            tmpro.fontMaterial = defaultMaterial;
        }
    }
}
