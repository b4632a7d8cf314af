/*
 * Int preference definition: a default written by RestoreFromPreset, plus min and max fields.
 */
using UnityEngine;
namespace Belvatia.Preferences
{
    [System.Serializable]
    public class PreferencesDefInt : PreferencesDefBase
    {
        [Header("Int")]
        public int defaultValue = 0;
        public int minValue = 0;
        public int maxValue = 1;
    }
}
