/*
 * Writes the slider's value into a text label through a format string, once at Start and again on
 * every value change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Belvatia.UI.Util
{
    public class SliderValueVisualizer : MonoBehaviour
    {
        public Slider slider;
        public TextMeshProUGUI textMesh;
        /// <summary>
        /// The default prints fixed-point, so 0.5 typically reads 0.50.
        /// </summary>
        public string format = "{0:F}";

        void Awake()
        {
            slider.onValueChanged.AddListener((float _) => UpdateValue());
        }

        void Start()
        {
            UpdateValue();
        }

        public void UpdateValue()
        {
            textMesh.text = string.Format(format, slider.value);
        }
    }
}
