/*
 * Bool preference definition whose default is written by RestoreFromPreset.
 */
using UnityEngine;
namespace Belvatia.Preferences
{
    [System.Serializable]
    public class PreferencesDefBool : PreferencesDefBase
    {
        [Header("Bool")]
        public bool defaultValue = true;
    }
}
