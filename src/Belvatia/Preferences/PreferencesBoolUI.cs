/*
 * Holds the label text and the Toggle for one bool preference row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace Belvatia.Preferences
{
    public class PreferencesBoolUI : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public Toggle toggle;
    }
}
