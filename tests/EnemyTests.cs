using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Belvatia.Data.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Xunit;
using Status = EnemyBehaviorStatemachine.Status;

namespace Game.Tests
{
    /// <summary>Enemies (J26), death and revival (J27), giving up (J32) and the music (J34), in a small seeded custom round.</summary>
    public class EnemyTests
    {
        static GameRun Round(int seed, int enemies, bool english = false, int figures = 2) => RoundTests.Custom(
            "{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.05,\"branch.amount\":0.3,\"branch.length\":0.1},\"intValues\":{\"random.seed\":"
            + seed + ",\"enemy.count\":" + enemies + ",\"escapee.count\":" + figures + "}}", english).Run("wait 0.5");

        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        static MainGameSystem.GameStatus GameStatus => Find<MainGameSystem>().gameStatus;

        static AudioSource Bgm => Find<MusicManager>().audioSourceBGM;

        /// <summary>Puts the enemy at a spot, facing another.</summary>
        static void Place(Enemy enemy, Vector3 position, Vector3 facing)
        {
            enemy.agentHelper.agent.Warp(position);
            enemy.transform.rotation = Quaternion.LookRotation(facing - position);
        }

        /// <summary>Puts the enemy 1.2 m behind the player (facing +z), facing away, and runs frames until it leaves Patrol or for 0.4 s (a breath comes every 0.3 s).</summary>
        static void BehindPlayer(GameRun game, Enemy enemy)
        {
            var at = Find<Player>().transform.position;
            Place(enemy, at + new Vector3(0f, 0f, -1.2f), at + new Vector3(0f, 0f, -3f));
            for (int i = 0; i < 24 && enemy.behaviour.GetStatus() == Status.Patrol; i++) game.Run("wait 0.02");
        }

        /// <summary>Puts the player where the hand, facing +z, reaches the target's interactable.</summary>
        static void StandAt(Component target)
        {
            var at = target.GetComponentInChildren<Interactable>().transform.position;
            Find<Player>().transform.position = new Vector3(at.x, 0f, at.z - 0.6f);
        }

        /// <summary>Stands the player so that the hand, facing +z, reaches the target's interactable, and presses Interact.</summary>
        static void Reach(GameRun game, Component target)
        {
            StandAt(target);
            game.Run("wait 0.1", "press <Keyboard>/e");
        }

        /// <summary>Lets the enemy at the player from 2.5 m in front, and runs until the kill.</summary>
        static void Die(GameRun game, Enemy enemy)
        {
            var at = Find<Player>().transform.position;
            Place(enemy, at + new Vector3(0f, 0f, 2.5f), at);
            game.Run("wait 2.5");
            Assert.Equal(Status.Killing, enemy.behaviour.GetStatus());
        }

        /// <summary>The enemies that hold a patrol point.</summary>
        static HashSet<Transform> Masters(PatrolPoint point) =>
            (HashSet<Transform>)typeof(PatrolPoint).GetField("masterSet", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(point);

        [Fact]
        public void EnemySeesChasesAndKillsThePlayer()
        {
            using var game = Round(7, 1);
            var enemy = Find<Enemy>();
            var skin = enemy.GetComponentInChildren<EnemySkin>();
            // 2.5 m in front of the player at the start, facing him: seen at once; it stops, calls, looks at him, then runs and kills.
            Place(enemy, new Vector3(0f, 0f, 2.5f), Vector3.zero);
            game.Run("wait 0.1");
            Assert.Equal(Status.PreApproach, enemy.behaviour.GetStatus());
            Assert.Equal(1, GameStatus.numBeFound);
            Assert.Equal("EnemyVoiceApproach", enemy.voice.GetComponent<AudioSource>().clip.name);
            Assert.True(skin.lookAtIK.enabled);

            game.Run("wait 1");
            Assert.Equal(Status.Approach, enemy.behaviour.GetStatus());
            Assert.Equal(enemy.behaviour.speedRun, enemy.agentHelper.agent.speed);
            game.Run("wait 1.5");
            Assert.Equal(Status.Killing, enemy.behaviour.GetStatus());
            Assert.Equal(1, GameStatus.numKilled);
            Assert.True(skin.virtualCameraForKilling.enabled);
            Assert.True(enemy.GetComponentsInChildren<Light>().Single(l => l.name == "KillLight").enabled);
        }

        [Fact]
        public void SightHasItsLimitsAHiddenPlayerIsNotSeenAndANearHeadIsFound()
        {
            using var game = Round(7, 1);
            var enemy = Find<Enemy>();
            var player = Find<Player>();
            // Too far (6.2 m), facing away, and behind the start room's closed door (at z = 3): not seen.
            foreach (var (at, facing) in new[] { (new Vector3(0f, 0f, -6.3f), Vector3.zero), (new Vector3(0f, 0f, -3f), new Vector3(0f, 0f, -6f)), (new Vector3(0f, 0f, 5f), Vector3.zero) })
            {
                Place(enemy, at, facing);
                game.Run("wait 0.1");
                Assert.Equal(Status.Patrol, enemy.behaviour.GetStatus());
            }

            // Hidden in a closet, the player is not seen from 3 m in front.
            Reach(game, Find<HidePoint>());
            Assert.True(player.IsHidden);
            var head = player.playerController.GetHeadAnchor();
            Place(enemy, head.position + new Vector3(0f, -1.5f, 3f), head.position);
            game.Run("wait 0.1");
            Assert.Equal(Status.Patrol, enemy.behaviour.GetStatus());

            // Out of it, a head within 0.3 m of the enemy's is found though not in sight.
            Place(enemy, head.position + new Vector3(0f, -1.5f, 10f), head.position + new Vector3(0f, -1.5f, 20f));
            game.Run("press <Keyboard>/e", "wait 1");
            Assert.False(player.IsHidden);
            Place(enemy, head.position + new Vector3(0f, -1.5f, -0.1f), head.position + new Vector3(0f, -1.5f, -1f));
            game.Run("wait 0.1");
            Assert.Equal(Status.PreApproach, enemy.behaviour.GetStatus());
            Assert.Equal(1, GameStatus.numBeFound);
        }

        [Fact]
        public void ChaseMusicPlaysWhileAnyEnemyChasesAndFadesAfterTheLastGivesUp()
        {
            using var game = Round(7, 2);
            var enemies = Object.FindObjectsOfType<Enemy>();
            var player = Find<Player>();
            Assert.All(enemies, e => Assert.Equal(0f, e.voiceViaRadio.GetComponent<AudioSource>().volume));
            Assert.False(Bgm.isPlaying);

            // Both see the player at a closet, half a second apart; the player hides, so neither can kill, and each gives up 5 s after its sighting.
            StandAt(Find<HidePoint>());
            var at = player.transform.position;
            Place(enemies[1], at + new Vector3(30f, 0f, 0f), at + new Vector3(40f, 0f, 0f));
            Place(enemies[0], at + new Vector3(0f, 0f, -4f), at);
            game.Run("wait 0.1");
            Assert.Equal(Status.PreApproach, enemies[0].behaviour.GetStatus());
            Assert.Equal("BGMEscape", Bgm.clip.name);
            Assert.True(Bgm.isPlaying);
            game.Run("wait 0.5");
            Place(enemies[1], at + new Vector3(4f, 0f, 0f), at);
            game.Run("wait 0.1", "press <Keyboard>/e");
            Assert.Equal(Status.PreApproach, enemies[1].behaviour.GetStatus());
            Assert.True(player.IsHidden);
            game.Run("wait 3");
            Assert.All(enemies, e => Assert.Equal(Status.Approach, e.behaviour.GetStatus()));
            Assert.All(enemies, e => Assert.True(Vector3.Distance(e.transform.position, player.transform.position) < 0.5f));
            game.Run("wait 1.6");
            Assert.Equal(Status.Wait, enemies[0].behaviour.GetStatus());
            Assert.Equal(Status.Approach, enemies[1].behaviour.GetStatus());
            Assert.Equal(1f, Bgm.volume);
            game.Run("wait 0.5");
            Assert.Equal(Status.Wait, enemies[1].behaviour.GetStatus());
            Assert.Equal(0, GameStatus.numKilled);
            game.Run("wait 2");
            Assert.InRange(Bgm.volume, 0.1f, 0.9f);
            Assert.True(Bgm.isPlaying);
            game.Run("wait 2.1");
            Assert.False(Bgm.isPlaying);
        }

        [Fact]
        public void EnemiesPatrolBranchTipsWaitAndSearchWhatTheyHear()
        {
            using var game = Round(5, 3);
            var tree = Singleton<DungeonTreeAnalyzer>.Instance;
            var points = tree.Rooms.SelectMany(r => r.PatrolPoints.Select(p => (room: r, point: p))).ToList();
            // Three enemies, three one-room branches: each tip is claimed, and only claimed points play their loop or timeline.
            Assert.Equal(3, tree.Branches.Count());
            Assert.All(points, p => Assert.Equal(!p.room.roomInfo.isMainPath, p.point.HasMaster));
            var loops = points.Where(p => p.point.GetComponent<PatrolPointAudioSource>()).ToList();
            var timelines = points.Where(p => p.point.GetComponent<PatrolPointTimeline>()).ToList();
            Assert.All(loops, p => Assert.Equal(p.point.HasMaster, p.point.GetComponent<AudioSource>().isPlaying));
            Assert.All(timelines, p => Assert.Equal(p.point.HasMaster, p.point.GetComponent<PlayableDirector>().state == PlayState.Playing));
            Assert.Contains(loops, p => p.point.HasMaster);
            Assert.Contains(timelines, p => p.point.HasMaster);

            // At its point the enemy waits 3 to 6 s, then leaves it for a free point on the main path; the loop stops.
            var loop = loops.Single(p => p.point.HasMaster).point;
            var enemy = Object.FindObjectsOfType<Enemy>().Single(e => Masters(loop).Contains(e.transform));
            enemy.agentHelper.agent.Warp(loop.GetPosition() + new Vector3(0.25f, 0f, 0f));
            game.Run("wait 2.9");
            Assert.Equal(Status.Wait, enemy.behaviour.GetStatus());
            Assert.True(loop.GetComponent<AudioSource>().isPlaying);
            game.Run("wait 3.2");
            Assert.Equal(Status.Patrol, enemy.behaviour.GetStatus());
            Assert.False(loop.HasMaster);
            Assert.False(loop.GetComponent<AudioSource>().isPlaying);
            Assert.Contains(points, p => p.room.roomInfo.isMainPath && Masters(p.point).Contains(enemy.transform));

            // The player's breath heard from 1.2 m behind: it searches where it was, then waits 1 s and patrols; the player hid meanwhile.
            var player = Find<Player>();
            StandAt(Find<HidePoint>());
            game.Run("wait 0.6");
            BehindPlayer(game, enemy);
            Assert.Equal(Status.Search, enemy.behaviour.GetStatus());
            Assert.Equal("EnemyVoiceSearch", enemy.voice.GetComponent<AudioSource>().clip.name);
            var breath = player.playerBreath.transform.position;
            game.Run("press <Keyboard>/e", "wait 1");
            Assert.True(player.IsHidden);
            Assert.Equal(Status.Wait, enemy.behaviour.GetStatus());
            Assert.True(Vector2.Distance(new Vector2(enemy.transform.position.x, enemy.transform.position.z), new Vector2(breath.x, breath.z)) < 0.5f);
            game.Run("wait 1");
            Assert.Equal(Status.Patrol, enemy.behaviour.GetStatus());
            Assert.Equal(0, GameStatus.numBeFound);
        }

        [Fact]
        public void KilledPlayerSeesTheCountAndRevivesAtTheChosenTelevision()
        {
            using var game = Round(7, 2, figures: 3);
            var system = Find<MainGameSystem>();
            var player = Find<Player>();
            var tvs = Object.FindObjectsOfType<TelevisionVisual>().ToList();
            Assert.Equal(2, tvs.Count);
            foreach (var tv in tvs) Reach(game, tv);
            Assert.Equal(2, Singleton<TelevisionNumberManager>.Instance.NumberOfTVs);
            // Two figures are nailed (what the nailing job ends in): they leave their holders.
            var holders = Object.FindObjectsOfType<HidableEscapeeHolder>().Where(h => h.HasEscapee).Take(2).ToList();
            foreach (var holder in holders)
            {
                holder.SetHasEscapee(false);
                system.CallMeOnFigureNailed(holder.transform.position);
            }
            var figures = Object.FindObjectsOfType<NailedFigure>().ToList();

            // Killed: light, radio and HUD are taken, the count shows in kana, then the cardiogram stops the timer and freezes the enemies before the revive screen.
            Die(game, Object.FindObjectsOfType<Enemy>()[0]);
            Assert.False(player.hasLight);
            Assert.False(player.hasRadio);
            Assert.Equal(0f, Find<GameUI>().GetComponent<CanvasGroup>().alpha);
            Assert.Equal(1, system.gameStatus.numKilled);
            game.Run("wait 1.2");
            var count = Engine.FindActive("TextNumKilled").GetComponent<TextMeshProUGUI>();
            Assert.True(count.enabled);
            Assert.Equal("いち", count.text);
            float time = Singleton<TimeCounter>.Instance.time;
            game.Run("wait 3");
            Assert.Equal(time, Singleton<TimeCounter>.Instance.time);
            Assert.All(Object.FindObjectsOfType<Enemy>(), e => Assert.Equal(Status.Freeze, e.behaviour.GetStatus()));
            Assert.Equal(1f, Find<ReviveUI>().GetComponent<CanvasGroup>().alpha);

            // Left from 0 wraps to the last TV; submit revives there.
            game.Run("press <Keyboard>/leftArrow");
            Assert.Equal("2", Engine.FindActive("NumberText").GetComponent<TextMeshProUGUI>().text);
            var batteries = new[] { player.playerLight.battery, player.radio.battery };
            Assert.All(batteries, b => Assert.True(b.battery < 0.999f));
            game.Run("press <Keyboard>/enter");
            Assert.All(batteries, b => Assert.InRange(b.battery, 0.999f, 1f));
            game.Run("wait 0.5");
            Assert.Equal(0f, Find<ReviveUI>().GetComponent<CanvasGroup>().alpha);
            Assert.Equal(tvs[1].GetWarpPosition(), player.transform.position);
            Assert.Equal(1, system.gameStatus.numNailed);
            Assert.True(figures[0] != null);
            Assert.True(figures[1] == null);
            Assert.True(player.hasLight && player.hasRadio);
            Assert.Equal(1f, Find<GameUI>().GetComponent<CanvasGroup>().alpha);
            Assert.True(Singleton<TimeCounter>.Instance.time > time);
            // The lost figure is hidden again; the enemies patrol again at least two main-path rooms away, or in a branch off another room.
            Assert.Equal(3, system.gameStatus.numNailed + Object.FindObjectsOfType<HidableEscapeeHolder>().Count(h => h.HasEscapee));
            var rooms = Singleton<DungeonTreeAnalyzer>.Instance.Rooms;
            int depth = rooms.Single(r => r.IsWithinCollider(player.transform.position + Vector3.up * 0.1f)).roomInfo.mainPathDepth;
            foreach (var enemy in Object.FindObjectsOfType<Enemy>())
            {
                Assert.Equal(Status.Patrol, enemy.behaviour.GetStatus());
                var room = rooms.Single(r => r.IsWithinCollider(enemy.transform.position + Vector3.up * 0.1f)).roomInfo;
                Assert.InRange(System.Math.Abs(room.mainPathDepth - depth), room.isMainPath ? 2 : 1, 100);
            }
        }

        [Fact]
        public void AnEnemyTakesNoStepOnSpawningAndRevivesInTheMiddleOfAShortPath()
        {
            // Four rooms in a row, no branches, one enemy; the one TV is in the room after the start.
            using var game = RoundTests.Custom("{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.0,\"branch.amount\":0.0},\"intValues\":{\"random.seed\":3,\"enemy.count\":1,\"escapee.count\":1}}");
            game.Run("wait 0.02");
            var enemy = Find<Enemy>();
            Assert.True(enemy.transform.position.magnitude > 5f);
            Assert.False(enemy.transform.Find("Steps").GetComponent<AudioSource>().isPlaying);

            // Revived at the TV (depth 1): the only room two away is the goal, so the enemy goes one room away, to depth 2.
            game.Run("wait 0.5");
            var tv = Find<TelevisionVisual>();
            Reach(game, tv);
            Die(game, enemy);
            game.Run("wait 4.2", "press <Keyboard>/leftArrow", "press <Keyboard>/enter");
            Assert.Equal(tv.GetWarpPosition(), Find<Player>().transform.position);
            var rooms = Singleton<DungeonTreeAnalyzer>.Instance.Rooms;
            Assert.Equal(2, rooms.Single(r => r.IsWithinCollider(enemy.transform.position + Vector3.up * 0.1f)).roomInfo.mainPathDepth);
        }

        [Fact]
        public void WithoutNailedFiguresRevivalTakesANailAndEnemiesIgnoreSoundsForFiveSeconds()
        {
            using var game = Round(7, 1, english: true);
            var player = Find<Player>();
            var enemy = Find<Enemy>();
            // A nail taken from a shelf, no TV on: the count shows in digits, a click revives at the start, the nail is lost and put back on a shelf.
            var shelves = Object.FindObjectsOfType<ItemHolder>().Where(h => h.transform.parent.GetComponent<RoomSetup>()).ToList();
            Reach(game, shelves.First(h => h.HasItem));
            Assert.Equal(1, player.inventory.NumNail);
            int nails = Object.FindObjectsOfType<ItemHolder>().Count(h => h.HasItem) + 1;

            Die(game, enemy);
            game.Run("wait 1.2");
            Assert.Equal("1", Engine.FindActive("TextNumKilled").GetComponent<TextMeshProUGUI>().text);
            game.Run("wait 3", "press <Mouse>/leftButton", "wait 0.1");
            Assert.Equal(0f, Find<ReviveUI>().GetComponent<CanvasGroup>().alpha);
            Assert.Equal(Vector3.zero, player.transform.position);
            Assert.Equal(0, player.inventory.NumNail);
            Assert.Equal(nails, Object.FindObjectsOfType<ItemHolder>().Count(h => h.HasItem));

            // The breath heard within 5 s of the revival is ignored; after that it is searched.
            BehindPlayer(game, enemy);
            Assert.Equal(Status.Patrol, enemy.behaviour.GetStatus());
            Place(enemy, new Vector3(0f, 0f, -30f), new Vector3(0f, 0f, -40f));
            game.Run("wait 5");
            BehindPlayer(game, enemy);
            Assert.Equal(Status.Search, enemy.behaviour.GetStatus());
        }

        [Fact]
        public void GivingUpFreezesFadesAndReturnsToTheTitle()
        {
            using var game = Round(7, 1);
            var enemy = Find<Enemy>();
            var system = Find<MainGameSystem>();
            var giveUp = Find<GiveUpScript>();
            // Paused in a chase (its music playing); No in the dialog gives nothing up.
            Place(enemy, new Vector3(0f, 0f, 2.5f), Vector3.zero);
            game.Run("wait 0.1", "press <Keyboard>/escape", "click buttonGiveup", "click buttonNo");
            Assert.False(system.didGiveUp);
            Assert.Equal(0f, Time.timeScale);

            // Yes: enemies freeze, the music fades over 3 s, the give-up scene plays (figure drops at 1 s, sound at 3 s, a 3 s fade from 4 s) and the title loads.
            game.Run("click buttonGiveup", "click buttonYes");
            Assert.True(system.didGiveUp);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(Status.Freeze, enemy.behaviour.GetStatus());
            Assert.True(giveUp.lgt.enabled && giveUp.virtualCamera.enabled && giveUp.volume.enabled);
            game.Run("wait 1.5");
            Assert.InRange(Bgm.volume, 0.2f, 0.8f);
            Assert.False(giveUp.rb.isKinematic);
            Assert.False(giveUp.audioSource.isPlaying);
            game.Run("wait 2");
            Assert.True(giveUp.audioSource.isPlaying);
            Assert.False(Bgm.isPlaying);
            Assert.Equal(Status.Freeze, enemy.behaviour.GetStatus());
            game.Run("wait 3.3");
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            game.Run("wait 0.4");
            Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);

            // A second round from the title: submit skips the give-up scene.
            game.Run("wait 1", "click buttonStart", "click buttonCustom", "click buttonStartCustomGame", "wait 0.5");
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            game.Run("press <Keyboard>/escape", "click buttonGiveup", "click buttonYes", "press <Keyboard>/enter", "wait 0.1");
            Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
            // The give-up scene's pending fade does not cover the title later on.
            game.Run("wait 5");
            var fader = Find<Belvatia.UI.ScreenFader>();
            Assert.False(fader.IsFading || fader.GetComponentsInChildren<UnityEngine.UI.Image>(true).Single().enabled);
        }
    }
}
