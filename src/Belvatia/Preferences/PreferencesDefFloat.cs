/*
 * Float preference definition: a default written by RestoreFromPreset, plus min and max fields.
 */
using UnityEngine;
namespace Belvatia.Preferences
{
    [System.Serializable]
    public class PreferencesDefFloat : PreferencesDefBase
    {
        [Header("Float")]
        public float defaultValue = 0.0f;
        public float minValue = 0.0f;
        public float maxValue = 1.0f;
    }
}
