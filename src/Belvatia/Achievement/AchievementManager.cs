/*
 * Tracks unlocked achievements in two places: Steam user stats, used when Steam is initialized and
 * ignoreSteamworks is off, and a local set of IDs saved as an encrypted JSON file. Awake requests
 * the current Steam stats and loads the local file once. IsUnlocked then answers from a per-ID
 * cache that is filled on the first query. Unlock and Clear change local state only when the Steam
 * call succeeds or Steam is not in use, then update the cache and the set, raise their event and
 * save.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Steamworks;
using Belvatia.Data.Singleton;
using UnityEngine;

namespace Belvatia.Achievement
{
    public class AchievementManager : Singleton<AchievementManager>
    {
        [Header("Serialize")] 
        public string identifier = "achievements.txt";
        /// <summary>
        /// Save and TryLoad both build the cipher from aesIV and pass key, so the file reads back
        /// only with the same pair.
        /// </summary>
        public string aesIV = "IV_PLACEHOLDER__";
        public string key = "KEY_PLACEHOLDER_";
        
        /// <summary>
        /// IDs written to the file; TryLoad replaces the whole set with the deserialized one.
        /// </summary>
        private HashSet<string> achievements = new();
        /// <summary>
        /// Once an ID has an entry, IsUnlocked returns it without asking Steam or the set again;
        /// only Unlock and Clear rewrite entries after that.
        /// </summary>
        private Dictionary<string, bool> cache = new();

        public event Action<AchievementObject> onAchievementUnlocked;
        public event Action<AchievementObject> onAchievementCleared;

        public bool IsReady => didLoad;
        private bool didLoad = false;

        [Header("Debug")] public bool ignoreSteamworks;
        
        protected override void Awake()
        {
            base.Awake();

            // Stops setup when IsDestoyed is set after the base Awake, so the steps below run only
            // for the surviving instance.
            if (IsDestoyed)
            {
                return;
            }
            
            this.SetDontDestroyOnLoad();
            
            if (SteamManager.Initialized)
            {
                SteamUserStats.RequestCurrentStats();
            }

            TryLoad();
        }

        public bool IsUnlocked(AchievementObject acv)
        {
            var unlocked = false;

            // A cached false is returned just like a cached true.
            if (cache.TryGetValue(acv.AchievementId, out unlocked))
            {
                return unlocked;
            }

            bool achieved;

            // The local set is used when Steam is off, ignored, or GetAchievement itself returns
            // false.
            if (SteamManager.Initialized &&
                ignoreSteamworks == false &&
                SteamUserStats.GetAchievement(acv.AchievementId, out achieved)
               )
            {
                cache[acv.AchievementId] = achieved;
                return achieved;
            }
            else
            {
                unlocked = achievements.Contains(acv.AchievementId);
                cache[acv.AchievementId] = unlocked;
                return unlocked;
            }
        }

        public void Unlock(AchievementObject acv)
        {
            if (IsUnlocked(acv))
            {
                return;
            }

            // Stays true when Steam is not in use, so the unlock is then recorded locally only.
            var success = true;
            
            if (SteamManager.Initialized && ignoreSteamworks == false)
            {
                var result = SteamUserStats.SetAchievement(acv.AchievementId);
                success = result;
                // StoreStats runs only after a successful SetAchievement; a failed set leaves the
                // cache, the set and the file untouched.
                if (result)
                {
                    SteamUserStats.StoreStats();
                }
            }

            if (success)
            {
                cache[acv.AchievementId] = true;

                achievements.Add(acv.AchievementId);
                onAchievementUnlocked?.Invoke(acv);
                Save();
            }
        }

        public void Clear(AchievementObject acv)
        {
            if (IsUnlocked(acv) == false)
            {
                return;
            }

            // Same flow as Unlock: a failed ClearAchievement keeps the achievement marked
            // unlocked.
            var success = true; 
            
            if (SteamManager.Initialized && ignoreSteamworks == false)
            {
                var result = SteamUserStats.ClearAchievement(acv.AchievementId);
                success = result;
                if (result)
                {
                    SteamUserStats.StoreStats();
                }
            }
            
            if (success)
            {
                cache[acv.AchievementId] = false;

                achievements.Remove(acv.AchievementId);
                onAchievementCleared?.Invoke(acv);
                Save();
            }
        }

        [ContextMenu("Print Debug")]
        public void PrintDebug()
        {
            var message = $"AchievementsManager ({achievements.Count})\n";
            foreach (var achievement in achievements)
            {
                message += $"- {achievement}\n";
            }

            print(message);
        }

        public void Save()
        {
            // Before TryLoad runs the set is still empty, so writing then would overwrite the
            // stored IDs.
            if (didLoad == false)
            {
                Debug.LogWarning("Try saving but not loaded. Saving was skipped.");
                return;
            }
            
            var json = JsonConvert.SerializeObject(achievements);

            var crypt = new AESEncription(aesIV);
            var enc = crypt.Encrypt(json, key);
            Belvatia.Platform.IO.WriteText(identifier, enc);
        }

        private void TryLoad()
        {
            if (didLoad)
            {
                return;
            }
            
            // With no file the set stays empty, yet didLoad is still set, so the first Save
            // creates the file.
            if (Belvatia.Platform.IO.Exists(identifier))
            {
                var enc = Belvatia.Platform.IO.ReadText(identifier);

                var crypt = new AESEncription(aesIV);
                var json = crypt.Decrypt(enc, key);

                achievements = JsonConvert.DeserializeObject<HashSet<string>>(json);
            }

            didLoad = true;
        }

    }
}
