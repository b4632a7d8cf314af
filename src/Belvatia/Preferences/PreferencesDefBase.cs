/*
 * Fields shared by every preference definition; ident becomes the dictionary key.
 */
using UnityEngine;
namespace Belvatia.Preferences
{
    [System.Serializable]
    public class PreferencesDefBase
    {
        public string ident;
        public int order;
    }
}
