/*
 * Holds the label text and the IntInput for one int preference row.
 */
using Belvatia.UI.Input;using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace Belvatia.Preferences
{
    public class PreferencesIntUI : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public IntInput intInput;
    }
}
