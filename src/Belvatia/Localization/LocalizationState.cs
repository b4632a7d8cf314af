/*
 * Owns the current language and the mapping between Language values and the short codes used as
 * CSV column headers. Awake fills both dictionaries and sets IsReady, which the other localization
 * components wait for before subscribing. Assigning language, NextLanguage and CallOnChangedEvent
 * each raise OnLanguageChanged and then OnLanguageChangedLate. LocalizationData rebuilds its
 * tables on the first event, so components that read text listen to the late one and see the new
 * strings.
 */
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Belvatia.Localization
{
    public class LocalizationState : Singleton<LocalizationState>
    {
        bool isReady;
        public bool IsReady => isReady;

        [SerializeField] Language        lang = Language.Japanese;
        public  Language language
        {
            get { return lang; }
            // Both events fire even when the new value equals the current one.
            set
            {
                lang = value;
                OnLanguageChanged?.Invoke();
                OnLanguageChangedLate?.Invoke();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if lang has no code; only the four languages added in Awake
        /// have one.
        /// </summary>
        public string GetCode()
        {
            return langCodeDict[lang];
        }

        /// <summary>
        /// Sets the cycle order for NextLanguage, not which languages have codes.
        /// </summary>
        [SerializeField] List<Language>            langAllowedList = new List<Language> { Language.English, Language.Japanese };
        public           Dictionary<Language, string> langCodeDict;
        
        public Dictionary<string, Language> codeLangDict;

        public UnityEvent OnLanguageChanged;
        public UnityEvent OnLanguageChangedLate;

        protected override void Awake()
        {
            base.Awake();
            if (IsDestoyed) return;

            SetDontDestroyOnLoad();

            langCodeDict = new Dictionary<Language, string>();
            langCodeDict.Add(Language.English,  "en");
            langCodeDict.Add(Language.Japanese, "ja");
            langCodeDict.Add(Language.Korean,   "ko");
            langCodeDict.Add(Language.SChinese, "zh");
            
            codeLangDict = new Dictionary<string, Language>();

            // Builds the reverse map from code to Language; Add would throw if two languages
            // shared a code.
            foreach (KeyValuePair<Language, string> langCodePair in langCodeDict)
            {
                codeLangDict.Add(langCodePair.Value, langCodePair.Key);
            }

            isReady = true;
        }

        /// <summary>
        /// Switch current language to the next one among allowed languages
        /// </summary>
        public void NextLanguage()
        {
            // The cycle wraps around. With the default list [English, Japanese] and lang Japanese,
            // index 1 is the last, so the language becomes English. If lang is not in the list,
            // nothing changes and no event fires.
            for (int i = 0; i < langAllowedList.Count; i++)
            {
                if (langAllowedList[i] == lang)
                {
                    if (i + 1 >= langAllowedList.Count) language = langAllowedList[0];
                    else language                                = langAllowedList[i + 1];
                    return;
                }
            }
        }

        /// <summary>
        /// Raises both events in the same order as the language setter, without changing lang.
        /// </summary>
        public void CallOnChangedEvent()
        {
            OnLanguageChanged?.Invoke();
            OnLanguageChangedLate?.Invoke();
        }
    }
}
