/*
 * Holds the label text and the Slider for one float preference row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace Belvatia.Preferences
{
    public class PreferencesFloatUI : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public Slider slider;
    }
}
