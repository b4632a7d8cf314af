/*
 * Drives the title screen through a scripted GameRun. Each test builds a fresh run and can seed an
 * encrypted save holding cleared modes. It then issues click, drag, press and wait commands.
 * Afterwards it checks UI state, the run's output text, files written to the save folder, the
 * active scene and the GameSettingsHolder singleton. The using blocks dispose each run, so every
 * section starts from its own game state.
 */
using System.IO;
using Belvatia;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using Belvatia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TitleTests
    {
        /// <summary>
        /// When clearedSave JSON is given, it is encrypted and written as savedata.sav before
        /// Start, so the title can read it on load; with null there is no save, and Custom stays
        /// locked.
        /// </summary>
        static GameRun Title(string clearedSave = null)
        {
            var game = new GameRun();
            if (clearedSave != null)
            {
                game.WriteSave("savedata.sav", new AESEncription("IV_PLACEHOLDER16").Encrypt(clearedSave, "KEY_PLACEHOLDER_"));
            }
            // The 3-second wait lets the title's fade-in finish, which the first test's fader and
            // image checks rely on.
            return game.Start().Run("wait 3");
        }

        /// <summary>
        /// The lookup happens at call time, so it reflects whatever scene the last Run call left
        /// active.
        /// </summary>
        static T Find<T>(string path) => Engine.FindActive(path).GetComponent<T>();

        [Fact]
        public void TitleFadesInWithTheLanguageAndCustomLockedUntilAClear()
        {
            using (var game = Title())
            {
                game.Run("show");
                Assert.Contains("textLanguage: 日本語", game.Output);
                Assert.Contains("textVersion: v1.0", game.Output);
                Assert.False(Object.FindObjectOfType<LoadingUI>().enabled);
                Assert.False(Object.FindObjectOfType<ScreenFader>().IsFading);
                Assert.False(Find<Image>("ScreenFader/Canvas/Image").enabled);
                Assert.False(Find<Button>("buttonCustom").interactable);
                Assert.True(Find<Image>("imageCustomLocked").enabled);
            }
            // Listing a mode in clearedModeSet unlocks Custom; the fourth test unlocks it with an
            // empty time record too.
            using (var game = Title("{\"clearedModeSet\":[1],\"timeRecordDict\":{\"Easy\":100.0}}"))
            {
                Assert.True(Find<Button>("buttonCustom").interactable);
                Assert.False(Find<Image>("imageCustomLocked").enabled);
            }
        }

        [Fact]
        public void LanguageButtonSwitchesEveryTextAndTheGameStartSavesIt()
        {
            using var game = Title();
            // One click switches Japanese to English, and the labels are re-rendered at once, as
            // the following show output proves.
            game.Run("click buttonLanguage", "show");
            Assert.Contains("textLanguage: English", game.Output);
            Assert.Contains("Label: Start custom game", game.Output);
            Assert.Contains("Label: Enemies", game.Output);

            game.Run("click buttonStart", "click buttonEasy", "wait 0.1");
            // lang.txt holds the Language value as an integer string, written once the game
            // starts, hence the short wait after buttonEasy.
            Assert.Equal(((int)Language.English).ToString(), File.ReadAllText(game.SavePath("lang.txt")));

            // Back at the title (as after giving up), switching back to the first language is saved too.
            SceneManager.LoadScene("TitleScene");
            game.Run("wait 3", "click buttonLanguage", "click buttonStart", "click buttonEasy", "wait 0.1");
            Assert.Equal(((int)Language.Japanese).ToString(), File.ReadAllText(game.SavePath("lang.txt")));
        }

        [Fact]
        public void PresetStartsTheOpeningOnceWithItsSettings()
        {
            using var game = Title();
            game.Run("click buttonStart");
            // Both presets are invoked in the same frame; the holder ending up Hard shows the
            // second click did not restart the opening with Normal.
            Find<Button>("buttonHard").onClick.Invoke();
            Find<Button>("buttonNormal").onClick.Invoke();
            game.Run("wait 0.1");
            Assert.Equal("OpeningScene", SceneManager.GetActiveScene().name);
            var holder = Singleton<GameSettingsHolder>.Instance;
            Assert.Equal(GameMode.Hard, holder.gameMode);
            Assert.Equal(3, holder.gameSettings.numEnemies);
            Assert.False(holder.gameSettings.fixMap);
        }

        [Fact]
        public void CustomGameImportsPresetsAndStartsWithTheFormsValues()
        {
            using var game = Title("{\"clearedModeSet\":[1],\"timeRecordDict\":{}}");
            game.Run("click buttonStart", "click buttonCustom", "click buttonImportHard");
            // Importing Hard fills the form with that preset, so enemy.count reads 3.
            Assert.Equal("3", Find<TextMeshProUGUI>("Preferences_int_enemy.count/IntInput/Value").text);

            // The second path names no slider; the run reports "cannot drag" in Output instead of
            // throwing.
            game.Run("drag Preferences_float_dungeon.length/Slider 0.8", "drag Preferences_float_nothing/Slider 0.8");
            Assert.Equal("0.80", Find<TextMeshProUGUI>("Preferences_float_dungeon.length/Value").text);
            Assert.Contains("cannot drag Preferences_float_nothing/Slider", game.Output);

            // Minus lowers escapee.count by one, and the holder later shows 4, so the imported
            // Hard value was 5; starting also writes the form to preferences.txt.
            game.Run("click Preferences_int_escapee.count/IntInput/Minus", "click buttonStartCustomGame");
            Assert.Contains("\"enemy.count\": 3", File.ReadAllText(game.SavePath("preferences.txt")));
            var holder = Singleton<GameSettingsHolder>.Instance;
            Assert.Equal(GameMode.Custom, holder.gameMode);
            Assert.Equal(3, holder.gameSettings.numEnemies);
            Assert.Equal(4, holder.gameSettings.numEscapee);
            // Precision 3 absorbs float rounding of the slider value.
            Assert.Equal(0.8f, holder.gameSettings.dungeonLength, 3);
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ExitQuitsTheGame()
        {
            using var game = Title();
            game.Run("click buttonExit");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void OpeningIsSkippedByStartOrEndsByItself()
        {
            using (var game = Title())
            {
                game.Run("click buttonStart", "click buttonEasy", "wait 1");
                var black = Find<Image>("Canvas/BlackImage");
                Assert.False(black.enabled);
                // Gamepad start skips the opening; the black image comes on to cover the switch to
                // GameScene.
                game.Run("press <Gamepad>/start");
                Assert.True(black.enabled);
                Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            }
            using (var game = Title())
            {
                // Still in the opening at 29 seconds but in GameScene by 31, so the opening ends
                // on its own in between.
                game.Run("click buttonStart", "click buttonEasy", "wait 29");
                Assert.Equal("OpeningScene", SceneManager.GetActiveScene().name);
                game.Run("wait 2");
                Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            }
        }
    }
}
