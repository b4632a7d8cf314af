/*
 * Asset listing the bool, float and int preferences. RestoreFromPreset writes each entry's default
 * under its ident, and when two entries share an ident the later one wins.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Belvatia.Preferences
{
    [CreateAssetMenu(menuName = "Belvatia/Create PreferencesDefinition", fileName = "PreferencesDefinition")]
    public class PreferencesDefinition : ScriptableObject
    {
        public List<PreferencesDefBool> boolSettings;
        public List<PreferencesDefFloat> floatSettings;
        public List<PreferencesDefInt> intSettings;
    }
}
