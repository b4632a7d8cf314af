/*
 * Turns one group/key pair into text in the current language and broadcasts it through
 * onTextUpdated. Start waits for both LocalizationState and LocalizationData, then subscribes to
 * OnLanguageChangedLate and to each key modifier's OnChanged. A change of language or modifier
 * state therefore re-runs UpdateText. IsReady shows that the first text has been produced.
 */
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace Belvatia.Localization
{
    public class LocalizedString : MonoBehaviour
    {
        public class UnityEventString : UnityEvent<string>{}

        [HideInInspector]
        public string text;

        public string group;
        public string key;

        public List<LocalizedStringKeyModifierBase> keyModifiers;

        public UnityEventString onTextUpdated = new UnityEventString();

        bool isReady;
        public bool IsReady => isReady;

        void Awake()
        {
            isReady = false;
        }

        async UniTaskVoid Start()
        {
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.WaitUntil(() => Singleton<LocalizationState>.Instance.IsReady, cancellationToken: token);
            // LocalizationData becomes ready only after its first Setup, so the GetText calls
            // below return real text rather than empty strings.
            await UniTask.WaitUntil(() => SingletonExisting<LocalizationData>.Instance.IsReady, cancellationToken: token);

            // The late event is used because LocalizationData rebuilds its tables on
            // OnLanguageChanged, which fires first.
            Singleton<LocalizationState>.Instance.OnLanguageChangedLate.AddListener(UpdateText);
            UpdateText();

            foreach (var modifier in keyModifiers)
            {
                modifier.OnChanged += UpdateText;
            }
            
            isReady = true;
        }

        void OnDestroy()
        {
            foreach (var modifier in keyModifiers)
            {
                modifier.OnChanged -= UpdateText;
            }

            // Modifier events are detached before this check, so they are released even during
            // shutdown.
            if (Singleton<LocalizationState>.IsShuttingDown) return;

            Singleton<LocalizationState>.Instance?.OnLanguageChangedLate?.RemoveListener(UpdateText);
        }

        public void UpdateText()
        {
            if (keyModifiers == null || keyModifiers.Count == 0)
            {
                text = SingletonExisting<LocalizationData>.Instance.GetText(this.group, this.key);
            }
            else
            {
                string modifiedKey = key;
                foreach (LocalizedStringKeyModifierBase keyModifier in keyModifiers)
                {
                    // Modifiers run in list order, each taking the previous result. With key
                    // "jump" and one input-type modifier while a gamepad is active, the lookup key
                    // becomes "jump_pad".
                    modifiedKey = keyModifier.ModifyKey(modifiedKey);
                }

                text = SingletonExisting<LocalizationData>.Instance.GetText(this.group, modifiedKey);
            }
            
            this.onTextUpdated?.Invoke(this.text);
        }
    }
}
