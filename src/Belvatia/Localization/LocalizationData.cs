/*
 * Holds the translated strings for every text group and pushes them to registered setters. Start
 * waits for LocalizationState, parses each group's CSV asset once, and then Setup builds a
 * key-to-text table for the current language. Setup runs again on every OnLanguageChanged. GetText
 * reads those tables, and AddSetter registers callbacks that get text at once and again after each
 * rebuild, until their removal test passes. IsReady turns true only after the first Setup, so
 * callers should wait for it before calling GetText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Belvatia.Data.Singleton;
using Belvatia.Format;
using UnityEngine;
using UnityEngine.Serialization;

namespace Belvatia.Localization
{
    public class LocalizationData : SingletonExisting<LocalizationData>
    {
        /// <summary>
        /// Set to false in Awake and to true at the end of Start, after the first Setup has filled
        /// the tables.
        /// </summary>
        bool ready_;
        public bool IsReady => ready_;

        /// <summary>
        /// Header of the CSV column that holds the lookup key. The language column is found by the
        /// code from LocalizationState, such as "en" or "ja".
        /// </summary>
        public string         keyIdentifier     = "key";
        public List<GroupedTextData> groupedTextDataList;

        [SerializeField] public bool dontDestroyOnLoad = true;

        Dictionary<string, Dictionary<string, string>> groupKeyTextDict =
            new Dictionary<string, Dictionary<string, string>>();

        Dictionary<string, CSV> groupCsvDict = new Dictionary<string, CSV>();

        protected override void Awake()
        {
            base.Awake();
            // When base.Awake sets IsDestoyed, this instance stops here and registers nothing.
            if (IsDestoyed) return;

            if (dontDestroyOnLoad) SetDontDestroyOnLoad();
            ready_ = false;
        }

        async UniTask Start()
        {
            // Setup needs the language code from LocalizationState, so parsing waits until that
            // object reports ready.
            await UniTask.WaitUntil(() => Data.Singleton.Singleton<LocalizationState>.Instance.IsReady);

            LoadCSV();

            Setup();
            Data.Singleton.Singleton<LocalizationState>.Instance.OnLanguageChanged?.AddListener(Setup);

            ready_ = true;
        }

        void OnDestroy()
        {
            if (Data.Singleton.Singleton<LocalizationState>.IsShuttingDown) return;

            Data.Singleton.Singleton<LocalizationState>.Instance?.OnLanguageChanged?.RemoveListener(Setup);
        }

        void LoadCSV()
        {
            foreach (GroupedTextData data in groupedTextDataList)
            {
                CSV csv = CSVHelper.ParseTextAsset(data.textAssetRaw, true, ',');
                // A later entry with the same group name replaces the table parsed for an earlier
                // one.
                groupCsvDict[data.group] = csv;
            }
        }

        void Setup()
        {
            // After Clear, the TryGetValue below finds nothing, so every group gets a new table
            // for the new language. Keys missing in that language do not keep old text.
            groupKeyTextDict.Clear();
            LocalizationState state = Data.Singleton.Singleton<LocalizationState>.Instance;
            string            code  = state.langCodeDict[state.language];

            foreach (var keyValuePair in groupCsvDict)
            {
                string group = keyValuePair.Key;
                CSV    csv   = keyValuePair.Value;

                if (!groupKeyTextDict.TryGetValue(group, out var dict))
                    dict = new Dictionary<string, string>();

                // Both headers are looked up again in each group's own CSV.
                int key  = csv.FindDef(keyIdentifier);
                int lang = csv.FindDef(code);

                for (int i = 0; i < csv.NumRow; i++)
                {
                    // Rows where either the key or the translation cannot be read are skipped, so
                    // those keys end in GetText's missing-text warning.
                    if (!csv.GetString(i, key, out var k) || !csv.GetString(i, lang, out string v)) continue;

                    // A doubled single quote in the sheet becomes a double quote, so He said
                    // ''hi'' turns into He said "hi".
                    v       = v.Replace("''", "\"");
                    // If a group has duplicate keys, the last row's text wins.
                    dict[k] = v;
                }

                groupKeyTextDict[group] = dict;
            }

            // Setup all setters
            setterList = setterList.Where(setter => !setter.shouldRemove.Invoke()).ToList();
            // Setters whose shouldRemove returned true were dropped just above. The remaining ones
            // get the new language's text in the order they were registered.
            setterList.ForEach(setter =>
            {
                string text = GetText(setter.group, setter.key);
                setter.setter.Invoke(text);
            });
        }

        public string GetText(string group, string key)
        {
            // A missing group or key logs a warning and returns an empty string rather than null,
            // so setters always receive a string.
            if (groupKeyTextDict.TryGetValue(group, out var dict) && dict.TryGetValue(key, out var text)) return text;
            Debug.LogWarning("Missing " + key + "@" + group + " in LocalizationData");
            return "";
        }

        [Serializable]
        public class GroupedTextData
        {
            public string    group;
            public TextAsset textAssetRaw;
        }

        List<TextSetter> setterList = new List<TextSetter>();

        /// <summary>
        /// The removal test runs only inside Setup, so a setter whose object was destroyed stays in
        /// the list until the next language change. The immediate call returns an empty string with
        /// a warning if it happens before the first Setup.
        /// </summary>
        public void AddSetter(string group, string key, Action<string> setter, UnityEngine.Object removeIfThisIsNull)
        {
            TextSetter textSetter = new TextSetter();
            textSetter.group     = group;
            textSetter.key       = key;
            textSetter.setter    = setter;
            textSetter.shouldRemove = () => removeIfThisIsNull == null;

            setterList.Add(textSetter);
            setter.Invoke(GetText(group, key));
        }

        /// <summary>
        /// Works like the overload above but takes any removal test, which is evaluated once per
        /// Setup.
        /// </summary>
        public void AddSetter(string group, string key, Action<string> setter, Func<bool> shouldRemove)
        {
            TextSetter textSetter = new TextSetter();
            textSetter.group     = group;
            textSetter.key       = key;
            textSetter.setter    = setter;
            textSetter.shouldRemove = shouldRemove;

            setterList.Add(textSetter);
            setter.Invoke(GetText(group, key));
        }

        private class TextSetter
        {
            public string group;
            public string key;
            public Action<string> setter;
            public Func<bool> shouldRemove;
        }
    }
}
