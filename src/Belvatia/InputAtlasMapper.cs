/*
 * Builds a lookup from input names to sprite atlas names out of InputAtlasMappingData assets and
 * answers queries on it, optionally wrapping the result as a TextMeshPro sprite tag. Awake fills
 * the dictionary once, after the base singleton setup. FindAtlasName therefore only sees mappings
 * from this instance's serialized list.
 */
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using TMPro;
using UnityEngine;

namespace Belvatia
{
    public class InputAtlasMapper : SingletonExisting<InputAtlasMapper>
    {
        [SerializeField]
        private List<InputAtlasMappingData> inputAtlasMappingDatas;

        public bool dontDestroyOnLoad = true;
        private Dictionary<string, string> inputAtlasDict = new Dictionary<string, string>();

        protected override void Awake()
        {
            base.Awake();
            // Stops here when the base Awake reports this instance as destroyed, so a discarded
            // instance neither persists across loads nor builds its table.
            if (IsDestoyed) { return; }

            if (dontDestroyOnLoad)
            {
                SetDontDestroyOnLoad();
            }

            Setup(inputAtlasMappingDatas);
        }

        private void Setup(List<InputAtlasMappingData> datas)
        {
            foreach (var data in datas)
            {
                var list = data.inputAtlasMapList;
                for (int i = 0; i < list.Count; i++)
                {
                    var map = list[i];

                    for (int j = 0; j < map.inputNames.Count; j++)
                    {
                        // Keys join the group and input with "@"; for example, group "Pad" and
                        // input "Jump" give "Pad@Jump". When a key repeats, the atlas name seen
                        // last wins.
                        inputAtlasDict[data.groupName + "@" + map.inputNames[j]] = map.atlasName;
                    }               
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown pair. With withTMProTag, "Pad@Jump" mapped to "A" returns
        /// "&lt;sprite name=A&gt;"; without it, just "A".
        /// </summary>
        public string FindAtlasName(string groupName, string inputName, bool withTMProTag = true)
        {
            if(inputAtlasDict.TryGetValue(groupName + "@" + inputName, out var atlasName))
            {
                if(withTMProTag)
                {
                    return "<sprite name=" + atlasName + ">";
                }

                return atlasName;
            }            
            return null;
        }
    }
}
