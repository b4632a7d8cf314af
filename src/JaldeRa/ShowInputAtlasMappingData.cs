/*
 * Builds a TextMeshPro string with one sprite tag per atlas map entry across all listed mapping
 * data, on Awake or from the context menu.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace JaldeRa
{
    public class ShowInputAtlasMappingData : MonoBehaviour
    {
        public List<Belvatia.InputAtlasMappingData> inputAtlasMappingDataList;
        public TextMeshProUGUI tmpro;

        private void Awake()
        {
            UpdateText();
        }

        [ContextMenu("UpdateText")]
        public void UpdateText()
        {
            var text = "";
            foreach (var data in inputAtlasMappingDataList)
            {
                foreach (var atlasMap in data.inputAtlasMapList)
                {
                    // Each entry appends a sprite tag named after atlasName, followed by the
                    // literal text "abc".
                    text += $"<sprite name=\"{atlasMap.atlasName}\">abc";
                }
            }

            // The existing text is replaced, not appended to.
            tmpro.text = text;
        }
    }
}
