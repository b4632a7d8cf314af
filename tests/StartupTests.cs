/*
 * Boots the game from an empty save folder and checks what startup restores. It covers the
 * language from lang.txt, with fallback to Japanese, and the encrypted save round trip, including
 * a save that fails to decrypt. The last test checks the best-time rule in GameSaveData directly,
 * without booting.
 */
using System;
using System.IO;
using Belvatia;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using Belvatia.Save;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    public class StartupTests
    {
        [Fact]
        public void BootRestoresTheSavedLanguageAndOpensTheTitle()
        {
            using var game = new GameRun();
            // lang.txt holds the Language enum's integer value as text.
            game.WriteSave("lang.txt", ((int)Language.English).ToString());
            game.Start().Run("wait 2", "show");

            Assert.Contains("lang is set from file", game.Output);
            Assert.Equal(Language.English, Singleton<LocalizationState>.Instance.language);
            Assert.Contains("scene: TitleScene", game.Output);
        }

        /// <summary>
        /// Either no file at all or text that does not parse leaves the language Japanese, and each
        /// case writes its own log line.
        /// </summary>
        [Theory]
        [InlineData(null, "SaveLanguageSetting exist? False")]
        [InlineData("klingon", "TryParse 'English' failed!")]
        public void BootWithoutAUsableLanguageFileStaysJapanese(string content, string expectedLog)
        {
            using var game = new GameRun();
            if (content != null) game.WriteSave("lang.txt", content);
            game.Start().Run("wait 2", "show");

            Assert.Contains(expectedLog, game.Output);
            Assert.Equal(Language.Japanese, Singleton<LocalizationState>.Instance.language);
            Assert.Contains("scene: TitleScene", game.Output);
        }

        [Fact]
        public void SavedGameIsEncryptedAndReadBackAtTheNextStart()
        {
            using var game = new GameRun();
            game.Start().Run("wait 1");
            var manager = Singleton<SaveDataManager<GameSaveData>>.Instance;
            // ClearGame returns true for the first clear of a mode.
            Assert.True(manager.saveData.ClearGame(GameMode.Easy, 125.3f));
            manager.Save();

            // The save decrypts to JSON in which the time is stored under the mode's name.
            var json = JObject.Parse(new AESEncription("IV_PLACEHOLDER16").Decrypt(File.ReadAllText(game.SavePath("savedata.sav")), "KEY_PLACEHOLDER_"));
            Assert.Equal(125.3f, (float)json["timeRecordDict"]["Easy"]);

            // A second Start in the same GameRun reads the file back into a fresh manager.
            game.Start().Run("wait 1");
            var loaded = Singleton<SaveDataManager<GameSaveData>>.Instance.saveData;
            Assert.Contains(GameMode.Easy, loaded.clearedModeSet);
            Assert.Equal(125.3f, loaded.timeRecordDict[GameMode.Easy]);
        }

        [Fact]
        public void SaveThatDoesNotDecryptStartsEmpty()
        {
            using var game = new GameRun();
            // Content that does not decrypt is logged and replaced by empty save data.
            game.WriteSave("savedata.sav", "not a save");
            game.Start().Run("wait 1");

            Assert.Contains("Decryption failed. Save data will be overwritten.", game.Output);
            Assert.Empty(Singleton<SaveDataManager<GameSaveData>>.Instance.saveData.clearedModeSet);
        }

        [Fact]
        public void ClearGameKeepsOnlyTheBestTime()
        {
            // A slower time is rejected and a faster one replaces it, so 150 is kept.
            var data = new GameSaveData();
            Assert.True(data.ClearGame(GameMode.Hard, 200f));
            Assert.False(data.ClearGame(GameMode.Hard, 250f));
            Assert.True(data.ClearGame(GameMode.Hard, 150f));
            Assert.Equal(150f, data.timeRecordDict[GameMode.Hard]);
        }
    }
}
