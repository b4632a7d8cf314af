/*
 * Restores the player's chosen language at startup and writes it back when it changes, through a
 * single instance that survives scene loads. Start awaits LoadAsync and then sets isReady.
 * LoadAsync waits for LocalizationState and IO, then reads the saved file and applies the Language
 * it parses to. When no file exists and Steam is initialized, it picks the language from the Steam
 * UI language instead. SaveAsync waits for the same two conditions plus isReady, then writes the
 * current language as its integer value, but only when it differs from lastLanguage, which both
 * methods share.
 */
using Cysharp.Threading.Tasks;
using Belvatia.Data.Singleton;
using Belvatia.Platform;
using UnityEngine;

namespace Belvatia.Localization
{
    /// <summary>
    /// Save and load language setting.
    /// </summary>
    public class LanguageSettingsPersistence : Singleton<LanguageSettingsPersistence>
    {
        /// <summary>
        /// File name passed to IO, which resolves it under the save folder of the persistent data
        /// path.
        /// </summary>
        public string saveIdentifier = "lang.txt";

        /// <summary>
        /// Language most recently loaded or written; SaveAsync compares against it to skip writes
        /// that would change nothing.
        /// </summary>
        private Language lastLanguage;

        public bool IsReady => isReady;
        private bool isReady;

        protected override void Awake()
        {
            base.Awake();
            
            // When the base reports this instance destroyed, stop before making it persistent.
            if (IsDestoyed)
            {
                return;
            }
            
            SetDontDestroyOnLoad();
        }

        private async UniTask Start()
        {
            await LoadAsync();
            // Set only after loading finishes, so SaveAsync cannot write before lastLanguage holds
            // the loaded value.
            isReady = true;
        }
        
        public async UniTask LoadAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.WaitUntil(() => LocalizationState.Instance.IsReady, cancellationToken: token);
            await UniTask.WaitUntil(() => IO.IsReady(), cancellationToken: token);

            // Taken before any file or Steam choice. When no file exists and Steam picks a
            // different language, lastLanguage keeps the old value, so the first SaveAsync writes
            // the Steam choice.
            lastLanguage = LocalizationState.Instance.language;
            print($"SaveLanguageSetting identifier {saveIdentifier}");

            var exist = IO.Exists(saveIdentifier);
            print($"SaveLanguageSetting exist? {exist}");
            if (exist)
            {
                var content = IO.ReadText(saveIdentifier);
                print($"SaveLanguageSetting content of file = {content}");

                // Enum.TryParse accepts names and numeric strings alike, so the number SaveAsync
                // writes (for example "2") maps back to the enum member with that value.
                if (System.Enum.TryParse(content, out Language lang))
                {
                    print("lang is set from file");
                    LocalizationState.Instance.language = lang;

                    lastLanguage = lang;
                }
                else
                {
                    print($"TryParse '{lang}' failed!");
                }
            }
            else
            {
                // With no saved file and Steam not initialized, the language LocalizationState
                // already holds is left unchanged.
                if (SteamManager.Initialized)
                {
                    var language = Steamworks.SteamUtils.GetSteamUILanguage();
                    Debug.Log("Steam API language: " + language);

                    // Only the Steam codes "japanese" and "schinese" are matched; every other
                    // Steam language falls back to English.
                    if (language == "japanese")
                    {
                        LocalizationState.Instance.language = Language.Japanese;
                    }
                    else if (language == "schinese")
                    {
                        LocalizationState.Instance.language = Language.SChinese;
                    }
                    else
                    {
                        LocalizationState.Instance.language = Language.English;
                    }
                }
            }
        }

        public async UniTask SaveAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.WaitUntil(() => LocalizationState.Instance.IsReady, cancellationToken: token);
            await UniTask.WaitUntil(() => IO.IsReady(), cancellationToken: token);
            // Waiting for isReady keeps a save that is requested early from running before the
            // initial load.
            await UniTask.WaitUntil(() => isReady, cancellationToken: token);
            
            print($"Save() {lastLanguage} ==? {LocalizationState.Instance.language}");
            // Writes only when the language differs from the one last loaded or saved; lastLanguage
            // follows each write, so switching back to an earlier language is saved too.
            if (lastLanguage != LocalizationState.Instance.language)
            {
                // Stored as the enum's integer as text, for example "1", not as its name.
                IO.WriteText(saveIdentifier, ((int)LocalizationState.Instance.language).ToString());
                lastLanguage = LocalizationState.Instance.language;
                print("did Save language");
            }
        }
    }
}
