/*
 * Holds the current preference values in three string-keyed dictionaries, one per value type. The
 * manager serializes the whole object to JSON, and DebugPrint logs every entry tagged with its
 * type.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Belvatia.Preferences
{
    [System.Serializable]
    public class Preferences
    {
        public Dictionary<string, bool> boolValues = new Dictionary<string, bool>();
        public Dictionary<string, float> floatValues = new Dictionary<string, float>();
        public Dictionary<string, int> intValues = new Dictionary<string, int>();
        
        /// <summary>
        /// Logs the bools, then the floats, then the ints, one line per entry; a float of 0.5 logs
        /// as "key: 0.5 (float)".
        /// </summary>
        public void DebugPrint()
        {
            foreach(var pair in boolValues)
            {
                Debug.Log($"{pair.Key}: {pair.Value} (bool)");
            }
            
            foreach(var pair in floatValues)
            {
                Debug.Log($"{pair.Key}: {pair.Value} (float)");
            }
            
            foreach(var pair in intValues)
            {
                Debug.Log($"{pair.Key}: {pair.Value} (int)");
            }
        }
    }
}
