/*
 * Each end-of-round test drives a GameRun with scripted input commands, ends the round by using
 * the goal directly, and then checks the saved time record, the achievements file and the scenes
 * that follow. The helpers read the text of a named active object, open and use the goal, and
 * decrypt and parse the save file. The first test follows a cleared preset round through the
 * ending, credits, result and title scenes. The second checks that a custom clear goes straight to
 * the result and writes no achievements file. The third skips play and loads the result scene with
 * a hand-set GameResult to check how the time and counts are written.
 */
using System.IO;
using System.Linq;
using Belvatia;
using Belvatia.Data.Singleton;
using Belvatia.Save;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class EndTests
    {
        static string Text(string name) => Engine.FindActive(name).GetComponent<TMP_Text>().text;

        static void Exit()
        {
            // Opens the goal and fires its interactable's event at once, so a round ends without
            // the player walking there; the caller then runs frames so the effects can take place.
            var goal = Object.FindObjectOfType<Goal>();
            goal.isOpen = true;
            goal.GetComponentInChildren<Interactable>().onInteract.Invoke();
        }

        /// <summary>
        /// Reads savedata.sav, decrypts it with the IV and key strings given here, and parses the
        /// JSON into GameSaveData.
        /// </summary>
        static GameSaveData Saved(GameRun game) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<GameSaveData>(new AESEncription("IV_PLACEHOLDER16").Decrypt(File.ReadAllText(game.SavePath("savedata.sav")), "KEY_PLACEHOLDER_"));

        [Fact]
        public void ClearingAPresetSavesUnlocksAndRunsEndingCreditsAndResult()
        {
            using var game = new GameRun();
            // With lang.txt holding 0, the result time is expected in the mm'm 'ss's' form, unlike
            // the last test, which writes no lang.txt and expects kanji units.
            game.WriteSave("lang.txt", "0");
            game.Start().Run("wait 3", "click buttonStart", "click buttonEasy", "wait 1", "press <Keyboard>/space", "wait 2");
            Exit();
            game.Run("wait 0.1");
            Assert.Equal(GameMode.Easy, Singleton<GameResult>.Instance.gameMode);
            var record = Saved(game).timeRecordDict[GameMode.Easy];
            Assert.Equal(Singleton<GameResult>.Instance.time, record);
            Assert.True(File.Exists(game.SavePath("achievements.txt")));

            game.Run("wait 5");
            Assert.Equal("EndingScene", SceneManager.GetActiveScene().name);
            game.Run("wait 21");
            Assert.Equal("CreditScene", SceneManager.GetActiveScene().name);
            game.Run("show");
            Assert.Contains("Block: Developer", game.Output);
            Assert.Contains("Crew.name: The development team", game.Output);
            game.Run("press <Keyboard>/space", "wait 0.1");
            Assert.Equal("ResultScene", SceneManager.GetActiveScene().name);
            Assert.Equal("Easy", Text("textMode"));
            // The expected text rounds the run time up to whole seconds before formatting, so 61.3
            // s becomes 62 s and shows as 01m 02s.
            Assert.Equal(System.TimeSpan.FromSeconds(Mathf.CeilToInt(Singleton<GameResult>.Instance.time)).ToString("mm'm 'ss's'"), Text("textTime"));
            game.Run("press <Keyboard>/enter", "wait 3");
            Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
            // Clearing a preset mode is expected to leave the title's custom button interactable.
            Assert.True(Engine.FindActive("buttonCustom").GetComponent<UnityEngine.UI.Button>().interactable);
        }

        [Fact]
        public void ACustomClearGoesStraightToTheResultWithoutAnAchievement()
        {
            using var game = RoundTests.Custom("{\"boolValues\":{\"fixmap\":true},\"intValues\":{\"random.seed\":3}}");
            game.Run("wait 2");
            Exit();
            game.Run("wait 5");
            Assert.Equal("ResultScene", SceneManager.GetActiveScene().name);
            Assert.Equal("3", Text("textSeed"));
            Assert.False(File.Exists(game.SavePath("achievements.txt")));
            // The round is played for about 2 s before the goal is used, so the recorded custom
            // time is expected to lie between 1 and 4 s.
            Assert.InRange(Saved(game).timeRecordDict[GameMode.Custom], 1f, 4f);
        }

        [Fact]
        public void ResultTimeIsWrittenInTheLanguage()
        {
            using var game = new GameRun();
            game.Start().Run("wait 3");
            var result = Singleton<GameResult>.Instance;
            result.gameMode = GameMode.Hard;
            result.time = 125.2f;
            result.gameStatus = new MainGameSystem.GameStatus { numKilled = 2, numBeFound = 5 };
            SceneManager.LoadScene("ResultScene");
            game.Run("wait 0.1");
            // 125.2 s rounds up to 126 s, which is 2 min 6 s, shown as 02分 06秒.
            Assert.Equal("02分 06秒", Text("textTime"));
            Assert.Equal("2", Text("textNumKilled"));
            Assert.Equal("5", Text("textNumBeFound"));
        }
    }
}
