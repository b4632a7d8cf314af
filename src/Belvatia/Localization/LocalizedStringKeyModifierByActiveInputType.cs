/*
 * Appends a suffix to the localization key based on the device kind ActiveInputDetector saw last.
 * It asks subscribers to refresh whenever that kind changes. The detector is fetched in Awake,
 * which creates one if none exists, and its onInputTypeChanged is relayed as OnChanged.
 */
using Belvatia.Input;
using UnityEngine;

namespace Belvatia.Localization
{
    public class LocalizedStringKeyModifierByActiveInputType : LocalizedStringKeyModifierBase
    {
        public string keyboardSuffix = "_km";
        /// <summary>
        /// This has the same default as the keyboard suffix, so keyboard and mouse pick the same
        /// key, e.g. "attack_km" for both.
        /// </summary>
        public string mouseSuffix    = "_km";
        public string gamepadSuffix  = "_pad";

        ActiveInputDetector activeInputDetector;

        void Awake()
        {
            activeInputDetector = ActiveInputDetector.Instance;
            // Removed in OnDestroy, so the detector does not keep this modifier alive after it is
            // destroyed.
            activeInputDetector.onInputTypeChanged.AddListener(OnInputTypeChanged);
        }

        void OnDestroy()
        {
            if (activeInputDetector != null)
            {
                activeInputDetector.onInputTypeChanged.RemoveListener(OnInputTypeChanged);
            }
        }

        void OnInputTypeChanged(ActiveInputDetector.InputType inputType)
        {
            // The argument is ignored; ModifyKey reads the detector's current type when the text
            // is looked up again.
            FireOnChangedByInherited();
        }

        public override string ModifyKey(string key)
        {
            switch (activeInputDetector.ActiveInputType)
            {
                case ActiveInputDetector.InputType.Keyboard:
                    return key + keyboardSuffix;
                case ActiveInputDetector.InputType.Mouse:
                    return key + mouseSuffix;
                case ActiveInputDetector.InputType.Gamepad:
                    return key + gamepadSuffix;
                default: return key;
            }
        }
    }
}
