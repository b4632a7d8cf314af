/*
 * Checks services that work without a round: localized text, save data, file access under the save
 * folder, and achievements. Some tests boot the game to the title; others build just the needed
 * components with Engine.Build. Engine.Reset stands in for a restart, so a later Build or query
 * has to read back what was stored.
 */
using System.Collections.Generic;
using System.IO;
using Belvatia.Achievement;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using Belvatia.Platform;
using Belvatia.Save;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void LocalizedTextFollowsTheLanguage()
        {
            using var game = new GameRun();
            game.Start().Run("wait 1");
            var data = SingletonExisting<LocalizationData>.Instance;
            var owner = new GameObject("label");
            string shown = null;
            // AddSetter calls the setter at once with the current language's text, and again on
            // each language change while the owner object lives.
            data.AddSetter("game", "hide", text => shown = text, owner);
            Assert.Equal("隠れる", shown);

            // Switching to the next language re-runs the setter, now in English.
            Singleton<LocalizationState>.Instance.NextLanguage();
            Assert.Equal("Hide", shown);

            // Once the owner is destroyed, the setter is no longer called and the last text stays.
            Object.DestroyImmediate(owner);
            Singleton<LocalizationState>.Instance.NextLanguage();
            Assert.Equal("Hide", shown);

            // A missing key returns an empty string and logs which key and group were missing.
            Assert.Equal("", data.GetText("game", "nothing"));
            Assert.Contains("Missing nothing@game in LocalizationData", game.Output);
        }

        [Fact]
        public void DoubledSingleQuotesBecomeADoubleQuote()
        {
            using var game = new GameRun();
            LocalizationData data = null;
            Engine.Build(() =>
            {
                new GameObject("state").AddComponent<LocalizationState>();
                data = new GameObject("data").AddComponent<LocalizationData>();
                // The text asset is CSV with key, en and ja columns; two single quotes in a cell
                // read back as one double quote.
                data.groupedTextDataList = new List<LocalizationData.GroupedTextData>
                {
                    new LocalizationData.GroupedTextData { group = "g", textAssetRaw = new TextAsset("key,en,ja\nhi,Hello,''x''\n") }
                };
            });
            // Parsing completes within 0.1 s, after which IsReady is true.
            Engine.RunSeconds(0.1f);

            Assert.True(data.IsReady);
            Assert.Equal("\"x\"", data.GetText("g", "hi"));
        }

        [Fact]
        public void SaveOfAnyTypeIsReadBackByANewManager()
        {
            using var game = new GameRun();
            // The manager is generic over its data type; a plain string list is saved here.
            Engine.Build(() => new GameObject("save").AddComponent<SaveDataManager<List<string>>>());
            var manager = Singleton<SaveDataManager<List<string>>>.Instance;
            manager.saveData.Add("kept");
            manager.Save();
            // The file does not contain the stored text in plain form.
            Assert.DoesNotContain("kept", File.ReadAllText(game.SavePath("savedata.sav")));

            // After a reset, a new manager loads the list back from the file.
            Engine.Reset();
            Engine.Build(() => new GameObject("save").AddComponent<SaveDataManager<List<string>>>());
            Assert.Equal(new[] { "kept" }, Singleton<SaveDataManager<List<string>>>.Instance.saveData);
        }

        [Fact]
        public void FilesLiveUnderTheSaveFolder()
        {
            using var game = new GameRun();
            // Paths are relative names resolved inside the save folder.
            IO.WriteText("a.txt", "hi");
            IO.WriteText("b.txt", "other");
            Assert.Equal("hi", IO.ReadText("a.txt"));
            Assert.True(File.Exists(game.SavePath("a.txt")));

            // Without replace, moving onto an existing file fails and logs why; with replace it
            // overwrites the target.
            Assert.False(IO.Move("a.txt", "b.txt", false));
            Assert.Contains("replace is false", game.Output);
            Assert.True(IO.Move("a.txt", "b.txt", true));
            Assert.Equal("hi", IO.ReadText("b.txt"));
            // Once a.txt has moved, moving it again fails because the source is gone.
            Assert.False(IO.Move("a.txt", "c.txt", true));

            Assert.True(IO.Delete("b.txt"));
            Assert.False(IO.Exists("b.txt"));
        }

        [Fact]
        public void AchievementsUnlockLocallyWithoutSteamAndSurviveARestart()
        {
            using var game = new GameRun();
            var achievement = ScriptableObject.CreateInstance<AchievementObject>();
            // Scenes.Set writes the achievementId field by name.
            Scenes.Set(achievement, "achievementId", "clear_easy");
            AchievementObject unlocked = null;
            AchievementManager.Instance.onAchievementUnlocked += a => unlocked = a;

            // Unlocking raises onAchievementUnlocked with the same object and writes
            // achievements.txt.
            achievement.Unlock();
            Assert.Same(achievement, unlocked);
            Assert.True(File.Exists(game.SavePath("achievements.txt")));

            // The unlock survives a reset, and so does Clear, so both are read back from the file.
            Engine.Reset();
            Assert.True(achievement.IsUnlocked());
            achievement.Clear();
            Engine.Reset();
            Assert.False(achievement.IsUnlocked());
        }
    }
}
