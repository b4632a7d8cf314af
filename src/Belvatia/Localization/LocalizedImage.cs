/*
 * Swaps an Image's sprite to match the current language. Awake keeps the sprite set in the editor
 * as the fallback and indexes the sprites configured per language. Start waits for
 * LocalizationState, applies the sprite once and then listens on OnLanguageChangedLate. OnDestroy
 * unsubscribes unless the state object is shutting down.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace Belvatia.Localization
{
    /// <summary>
    /// ローカライズ対応イメージを設定するクラス
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class LocalizedImage : MonoBehaviour
    {
        Image image;

        [System.Serializable]
        public class LangSprite
        {
            public Language language;
            public Sprite   sprite;
        }

        [SerializeField] List<LangSprite> langSprites;

        Dictionary<Language, Sprite> dict;

        Sprite defaultSprite;
        void Awake()
        {
            image         = GetComponent<Image>();
            defaultSprite = image.sprite;

            dict = new Dictionary<Language, Sprite>();
            foreach (LangSprite langSprite in langSprites)
            {
                // If a language is listed twice, its last sprite wins.
                dict[langSprite.language] = langSprite.sprite;
            }
        }

        async UniTaskVoid Start()
        {
            // The wait is cancelled if this object is destroyed first, so no listener is added for
            // a dead component.
            await UniTask.WaitUntil(() => Singleton<LocalizationState>.Instance.IsReady, cancellationToken: this.GetCancellationTokenOnDestroy());
            UpdateSprite();
            Singleton<LocalizationState>.Instance.OnLanguageChangedLate?.AddListener(UpdateSprite);
        }

        void OnDestroy()
        {
            if (Singleton<LocalizationState>.IsShuttingDown) return;

            Singleton<LocalizationState>.Instance?.OnLanguageChangedLate?.RemoveListener(UpdateSprite);
        }

        /// <summary>
        /// A language without an entry falls back to the original sprite instead of keeping the
        /// previous language's one.
        /// </summary>
        void UpdateSprite()
        {
            if (dict.TryGetValue(Singleton<LocalizationState>.Instance.language, out var sprite))
            {
                image.sprite = sprite;
                return;
            }
            image.sprite = defaultSprite;
        }
    }
}
