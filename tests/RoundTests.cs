/*
 * Starts custom rounds from the title screen and checks how the round is built: the same seed
 * gives the same rooms, the dungeon length sets the room count, and missing holders lower the
 * figure count. It also checks failure handling, the HUD, a tutorial fade, and the dungeon tree
 * analysis. Custom, which PlayerTests also uses, writes the files a fresh GameRun reads at boot,
 * then clicks through the title into a custom game. Some tests read private MainGameSystem fields
 * by reflection to damage the dungeon flow before the next wait lets the round build.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Belvatia.Data.Singleton;
using DunGen;
using DunGen.Graph;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class RoundTests
    {
        /// <summary>Starts a custom game from the title with the given form values (the preferences file the form loads).</summary>
        internal static GameRun Custom(string values, bool english = false, string keybindings = null)
        {
            var game = new GameRun();
            // The save is written encrypted in the same form StartupTests decrypts, marking mode 1
            // as cleared with no time records.
            game.WriteSave("savedata.sav", new Belvatia.AESEncription("IV_PLACEHOLDER16").Encrypt("{\"clearedModeSet\":[1],\"timeRecordDict\":{}}", "KEY_PLACEHOLDER_"));
            // The custom form loads its values from preferences.txt, so this JSON sets up the
            // round.
            game.WriteSave("preferences.txt", values);
            if (english) game.WriteSave("lang.txt", "0");
            if (keybindings != null) game.WriteSave("keybindings.txt", keybindings);
            // Three seconds reach the title; the clicks then go through the start and custom menus
            // and start the game.
            return game.Start().Run("wait 3", "click buttonStart", "click buttonCustom", "click buttonStartCustomGame");
        }

        /// <summary>
        /// The same values as PlayerTests' rounds, but with two enemies.
        /// </summary>
        const string Seeded = "{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"nail.ratio\":1.5},\"intValues\":{\"random.seed\":12345,\"enemy.count\":2,\"escapee.count\":4}}";

        /// <summary>
        /// Reads the room count from the generator's "Total Num of Rooms" log line as a string.
        /// </summary>
        static string Rooms(string output) => Regex.Match(output, @"Total Num of Rooms: (\d+)").Groups[1].Value;

        [Fact]
        public void SeededCustomRoundIsBuiltTheSameEveryTime()
        {
            string first;
            using (var game = Custom(Seeded))
            {
                game.Run("wait 2");
                Assert.Contains("MainGameSystem.Initialize -> True", game.Output);
                first = Rooms(game.Output);
                Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Enemy>().Length);
                Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<HidableEscapeeHolder>().Count(h => h.HasEscapee));
                // Nails are counted in holders plus loose pickups outside any holder, so a pickup
                // sitting in a holder is not counted twice.
                int nails = UnityEngine.Object.FindObjectsOfType<ItemHolder>().Count(h => h.HasItem && h.CurrentIdent == Item.Ident.Nail)
                    + UnityEngine.Object.FindObjectsOfType<PickableItemBase>().Count(p => p.ident == Item.Ident.Nail && p.GetComponentInParent<ItemHolder>() == null);
                Assert.Equal(6, nails);
                // Two seconds in, no screen fader is still fading.
                Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Belvatia.UI.ScreenFader>(), f => f.IsFading);
            }
            // A second boot with identical values logs the same room count.
            using (var game = Custom(Seeded))
            {
                game.Run("wait 1");
                Assert.Equal(first, Rooms(game.Output));
            }
        }

        [Fact]
        public void RoomCountFollowsTheDungeonLength()
        {
            // With zero length and no branches, seed 7 builds exactly four rooms.
            using var game = Custom("{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.0,\"branch.amount\":0.0},\"intValues\":{\"random.seed\":7}}");
            game.Run("wait 1");
            Assert.Equal("4", Rooms(game.Output));
        }

        [Fact]
        public void TooFewHoldersLowerTheFigureCount()
        {
            // Asks for ten escapees in that four-room map.
            using var game = Custom("{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.0,\"branch.amount\":0.0},\"intValues\":{\"random.seed\":7,\"escapee.count\":10}}");
            game.Run("wait 1");
            Assert.Contains("指定数分のEscapeeを設置できませんでした", game.Output);
            // Fewer are placed, somewhere from 1 to 9, after the warning line is logged, and the
            // game settings are lowered to the number actually placed.
            var placed = UnityEngine.Object.FindObjectsOfType<HidableEscapeeHolder>().Count(h => h.HasEscapee);
            Assert.InRange(placed, 1, 9);
            Assert.Equal(placed, Singleton<GameSettingsHolder>.Instance.gameSettings.numEscapee);
        }

        /// <summary>
        /// Reads a private instance field of the live MainGameSystem by name.
        /// </summary>
        static T Field<T>(string name) =>
            (T)typeof(MainGameSystem).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<MainGameSystem>());

        [Fact]
        public void FailedBuildShowsTheMessageAndSubmitGoesToTheTitle()
        {
            using (var game = Custom(Seeded))
            {
                var flow = Field<DungeonFlow>("dungeonFlow");
                // Gathers every tile set the flow can draw from: each line's archetypes, the start
                // and goal sets and the private steps set.
                var sets = flow.Lines.SelectMany(l => l.DungeonArchetypes).SelectMany(a => a.TileSets).Concat(new[] { flow.StartTileSet, flow.GoalTileSet, Field<TileSet>("stepsTileSet") });
                // Removes every PatrolPoint from those tile prefabs, including ones on inactive
                // children, before the round is built.
                foreach (var point in sets.SelectMany(s => s.Tiles).SelectMany(t => t.GetComponentsInChildren<PatrolPoint>(true))) UnityEngine.Object.DestroyImmediate(point);
                // The build then logs the patrol point error and shows the failure message.
                game.Run("wait 1", "show");
                Assert.Contains("[Error] No PatrolPoints", game.Output);
                Assert.Contains("マップを生成できませんでした。", game.Output);
                // Pressing Enter on the message returns to TitleScene.
                game.Run("press <Keyboard>/enter", "wait 0.1");
                Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
            }
            using (var game = Custom(Seeded))
            {
                // An empty start tile set makes Initialize return false and shows the same
                // message.
                Field<DungeonFlow>("dungeonFlow").StartTileSet.Tiles.Clear();
                game.Run("wait 1", "show");
                Assert.Contains("MainGameSystem.Initialize -> False", game.Output);
                Assert.Contains("マップを生成できませんでした。", game.Output);
            }
        }

        [Fact]
        public void HudShowsOneIconPerFigureAndThePlayTime()
        {
            using var game = Custom(Seeded, english: true);
            // After 65.1 s the HUD shows one icon per escapee, four in all, and the play time
            // formatted as "01m 05s".
            game.Run("wait 65.1");
            Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<Image>().Count(i => i.name == "NailedEscapeeIcon(Clone)"));
            Assert.Equal("01m 05s", Engine.FindActive("TextTimeRecord").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void TutorialShownAlwaysFadesInAtSetupWithThePlayerAway()
        {
            // No round is started; the tutorial is assembled by hand in an empty GameRun, with no
            // player present.
            using var game = new GameRun();
            new GameObject("TutorialUIArea").AddComponent<TutorialUIArea>();
            var go = new GameObject("TutorialUI");
            // The object stays inactive while components are added so that canvasGroup is set
            // before activation.
            go.SetActive(false);
            var tutorial = go.AddComponent<TutorialUI>();
            GameHost.Scenes.Set(tutorial, "canvasGroup", go.AddComponent<CanvasGroup>());
            tutorial.showAlways = true;
            go.SetActive(true);
            // With showAlways set, Setup fades the tutorial fully in within 1.1 s.
            tutorial.Setup();
            Engine.RunSeconds(1.1f);
            Assert.Equal(1f, go.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void DungeonTreeRunsFromTheStartThroughBranches()
        {
            using var game = Custom(Seeded);
            game.Run("wait 1");
            var tree = Singleton<DungeonTreeAnalyzer>.Instance;
            // A second analysis (as after a new generation) starts afresh: no room or branch twice.
            int rooms = tree.Rooms.Count, main = tree.MainPathRooms.Count, inBranches = tree.Branches.Sum(b => b.Rooms.Count);
            // Runs the analysis a second time on the current dungeon; the counts must match the
            // first run.
            tree.AnalyzeDungeon(UnityEngine.Object.FindObjectOfType<RuntimeDungeon>().Generator.CurrentDungeon);
            Assert.Equal((rooms, main, inBranches), (tree.Rooms.Count, tree.MainPathRooms.Count, tree.Branches.Sum(b => b.Rooms.Count)));
            // The first main-path room has depth 0 and no parent, and every other room appears
            // among its parent's nextRooms.
            var start = tree.MainPathRooms[0];
            Assert.Equal(0, start.roomInfo.mainPathDepth);
            Assert.Null(start.roomInfo.fromRoom);
            Assert.All(tree.Rooms.Where(r => r != start), r => Assert.Contains(r, r.roomInfo.fromRoom.roomInfo.nextRooms));
            Assert.NotEmpty(tree.Branches);
            foreach (var branch in tree.Branches)
            {
                var root = branch.Rooms[0];
                // A branch's first room hangs off a main-path room at the branch's MainDepth, and
                // every room in the branch carries the branch's index.
                Assert.True(root.roomInfo.fromRoom.roomInfo.isMainPath);
                Assert.Equal(branch.MainDepth, root.roomInfo.fromRoom.roomInfo.mainPathDepth);
                Assert.All(branch.Rooms, r => Assert.Equal(branch.BranchIndex, r.roomInfo.branchIndexOfRoom));
            }
        }
    }
}
