/*
 * Asset that names one input group and lists, for each atlas name, the input names that map to it.
 * InputAtlasMapper flattens these into its group@input lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belvatia
{
    [CreateAssetMenu(menuName = "Belvatia/Create InputAtlasMappingData")]
    public class InputAtlasMappingData : ScriptableObject
    {
        [System.Serializable]
        public class InputAtlasMap
        {
            public string atlasName = "";
            public List<string> inputNames = new List<string>();
        }

        public string groupName = "";
        public List<InputAtlasMap> inputAtlasMapList = new List<InputAtlasMap>();

    }
}
