/*
 * Drives one seeded custom round with scripted input and checks the player's movement, sounds,
 * breath meter, interaction prompts, doors, drawers and hiding. Each test gets its round from
 * Round, which starts a custom game through RoundTests.Custom and then waits a second. The using
 * declaration disposes the GameRun when the test ends. The static helpers are properties or
 * methods that search the live scene on every call, so they see whatever objects exist at that
 * moment. The positions and angles in the asserts depend on the fixed map that seed 12345 builds.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;
using SoundType = DetectableSound.SoundType;

namespace Game.Tests
{
    /// <summary>The player in a built round (J11–J17): the seeded layout puts the start room's door at z = 3, corridors joined to corridors further on, a room with a sliding door and two twist drawers at z = 32 and a closet beside it.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Only enemy.count varies between tests; the fixed map, seed 12345, four escapees and the
        /// 1.5 nail ratio stay the same, so every test walks the same layout.
        /// </summary>
        static string Seeded(int enemies) => "{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"nail.ratio\":1.5},\"intValues\":{\"random.seed\":12345,\"enemy.count\":" + enemies + ",\"escapee.count\":4}}";

        static GameRun Round(int enemies = 0)
        {
            // english: true writes lang.txt so prompts come out in English, which the prompt-text
            // asserts compare against.
            var game = RoundTests.Custom(Seeded(enemies), english: true);
            game.Run("wait 1");
            return game;
        }

        /// <summary>
        /// These look the player and UI up again on each access rather than caching them, so they
        /// still find the right objects after Player.Reset or a scene change.
        /// </summary>
        static Player Player => Object.FindObjectOfType<Player>();
        static PlayerController Controller => Player.playerController;
        static TextMeshProUGUI Prompt => GameUI.Instance.interactableMessageText;
        /// <summary>
        /// World-space camera yaw in degrees as Unity's eulerAngles reports it (0 to 360), so the
        /// turn asserts compare against values such as 180 and 200 without wrapping.
        /// </summary>
        static float Yaw => Controller.GetCameraTransform().eulerAngles.y;

        /// <summary>A pivot's local yaw in (-180, 180].</summary>
        static float Signed(Transform pivot) => pivot.localEulerAngles.y > 180f ? pivot.localEulerAngles.y - 360f : pivot.localEulerAngles.y;

        /// <summary>
        /// Orders every live T by squared distance to the point and takes the closest; First throws
        /// if the scene has none, so each call relies on the seeded layout holding one.
        /// </summary>
        static T Nearest<T>(Vector3 to) where T : Component => Object.FindObjectsOfType<T>().OrderBy(c => (c.transform.position - to).sqrMagnitude).First();

        /// <summary>
        /// FindObjectsOfType skips destroyed objects, so an empty result means no sound of that
        /// type is alive right now, not that none was ever made.
        /// </summary>
        static List<DetectableSound> Sounds(SoundType type) => Object.FindObjectsOfType<DetectableSound>().Where(s => s.GetSoundType() == type).ToList();

        /// <summary>Puts the player at a spot facing a point, as the revive does with Player.Reset.</summary>
        static void StandFacing(Vector3 at, Vector3 target)
        {
            Player.Reset(at);
            // The direction is flattened to the XZ plane, so only yaw is set and the target's
            // height is ignored; e.g. from (0,0,0) toward (0,5,10) the head angle is 0.
            Controller.SetInitialHeadAngle(Quaternion.LookRotation(new Vector3(target.x - at.x, 0f, target.z - at.z)).eulerAngles.y);
        }

        /// <summary>Runs the commands with a control held down the whole time (e.g. Run while the stick moves).</summary>
        static void WithHeld(GameRun game, string path, params string[] commands)
        {
            // The press spans every command, so a control such as Shift stays down through waits
            // and moves alike, and it is released only after the last command.
            InputSystem.Press(path);
            game.Run(commands);
            InputSystem.Release(path);
        }

        /// <summary>An obstacle slab whose underside is just above the crouched head.</summary>
        static GameObject Ceiling()
        {
            // Placed on the obstacle layer so the controller's stand-up check can see it.
            var ceiling = new GameObject("Ceiling") { layer = LayerMask.NameToLayer(LayerManager.kNameObstacle) };
            // The player origin is at the feet, so a slab 0.75 m up sits above the 0.5 m crouched
            // capsule but below the 1.6 m standing head.
            ceiling.transform.position = Player.transform.position + new Vector3(0f, 0.75f, 0f);
            ceiling.AddComponent<BoxCollider>().size = new Vector3(2f, 0.1f, 2f);
            return ceiling;
        }

        [Fact]
        public void MoveRunCrouchTurnAndLookFollowTheInput()
        {
            using var game = Round();
            // Walking forward for one second ends at z = 1.3 from the spawn.
            game.Run("move 0 1 1");
            Assert.Equal(1.3f, Player.transform.position.z, 2);
            Assert.Equal(PlayerController.MoveMode.Walking, Controller.moveMode);

            // Holding W with Shift for one second switches to Running at 3 m/s, so z grows by
            // exactly 3, from 1.3 to 4.3.
            game.Run("hold <Keyboard>/w <Keyboard>/leftShift 1");
            Assert.Equal(PlayerController.MoveMode.Running, Controller.moveMode);
            Assert.Equal(3f, Controller.speed.magnitude, 3);
            Assert.Equal(4.3f, Player.transform.position.z, 2);

            // C toggles crouch; after half a second the capsule has shrunk to its crouched height
            // of 0.5.
            game.Run("press <Keyboard>/c", "wait 0.5");
            Assert.Equal(0.5f, Controller.characterController.height);
            var ceiling = Ceiling();
            // With the slab over the crouched head, the toggle does not stand the player up and
            // the height stays 0.5.
            game.Run("press <Keyboard>/c", "wait 0.2");
            Assert.Equal(PlayerController.MoveMode.Crouching, Controller.moveMode);
            Assert.Equal(0.5f, Controller.characterController.height);
            // A ceiling below the standing head, though well above the crouched one, keeps the player down too.
            ceiling.transform.position += new Vector3(0f, 0.6f, 0f);
            // Raised 0.6 m, the slab sits 1.35 m up: below the 1.6 m standing height and well
            // above the crouched head, and it still blocks standing.
            game.Run("press <Keyboard>/c", "wait 0.2");
            Assert.Equal(PlayerController.MoveMode.Crouching, Controller.moveMode);
            Object.Destroy(ceiling);
            // Destroy takes effect at the end of the frame, so the 0.1 s wait clears the slab
            // before the next toggle stands the player back to 1.6.
            game.Run("wait 0.1", "press <Keyboard>/c", "wait 0.2");
            Assert.Equal(1.6f, Controller.characterController.height);

            // R turns the view around over time: at 0.13 s the yaw is partway (60 to 120 degrees),
            // and by 0.33 s it has settled at 180.
            game.Run("press <Keyboard>/r", "wait 0.13");
            Assert.InRange(Yaw, 60f, 120f);
            game.Run("wait 0.2");
            Assert.Equal(180f, Yaw, 2);
            // A mouse step of 100 turns the view by 20 degrees here, i.e. 0.2 degrees per unit,
            // taking the yaw from 180 to 200.
            game.Run("look 100 0", "wait 0.3");
            Assert.Equal(200f, Yaw, 1);

            // While the controller is invalid, move, look, crouch and turn inputs all have no
            // effect: position, yaw and height stay exactly as they were.
            Controller.SetValid(false);
            var at = Player.transform.position;
            game.Run("move 0 1 1", "look 100 0", "press <Keyboard>/c", "press <Keyboard>/r", "wait 0.5");
            Assert.Equal(at, Player.transform.position);
            Assert.Equal(200f, Yaw, 1);
            Assert.Equal(1.6f, Controller.characterController.height);
        }

        [Fact]
        public void CrouchBreaksIntoARunOnlyForwardAndNotUnderACeiling()
        {
            using var game = Round();
            game.Run("press <Keyboard>/c", "wait 0.5");
            // Starting crouched, Shift while moving backwards does not break into a run.
            WithHeld(game, "<Keyboard>/leftShift", "move 0 -1 0.2");
            Assert.Equal(PlayerController.MoveMode.Crouching, Controller.moveMode);
            // A ceiling blocks the run even when moving forward.
            var ceiling = Ceiling();
            WithHeld(game, "<Keyboard>/leftShift", "move 0 1 0.2");
            Assert.Equal(PlayerController.MoveMode.Crouching, Controller.moveMode);
            Object.Destroy(ceiling);
            // The wait inside the held Shift lets the destroyed slab disappear before moving
            // forward, and only then does the crouch turn into a run.
            WithHeld(game, "<Keyboard>/leftShift", "wait 0.1", "move 0 1 0.2");
            Assert.Equal(PlayerController.MoveMode.Running, Controller.moveMode);

            // targetCamRot.y is the pitch target; a large look down of -1000 is clamped to +85 and
            // a look up of +2000 to -85, so the sign is inverted against the look input.
            game.Run("look 0 -1000", "wait 0.3");
            Assert.Equal(85f, Controller.targetCamRot.y);
            game.Run("look 0 2000", "wait 0.3");
            Assert.Equal(-85f, Controller.targetCamRot.y);
        }

        [Fact]
        public void StepsAndBreathMakeSoundsThatAnEnemyEarHears()
        {
            using var game = Round(1);
            // One enemy gives an ear to listen with; detaching it and placing it at a fixed spot
            // keeps it still while the player walks.
            var ear = Object.FindObjectsOfType<Enemy>().First().ear;
            ear.transform.SetParent(null);
            ear.transform.position = new Vector3(0f, 0.8f, 0.5f);
            var heard = new List<DetectableSound>();
            // Every sound the ear reports is collected so the asserts can filter it by type.
            ear.onHear.AddListener(heard.Add);
            var steps = Player.GetComponent<AudioSource>();

            // After half a second of walking no footstep has played yet.
            game.Run("move 0 1 0.5");
            Assert.False(steps.isPlaying);
            Assert.DoesNotContain(heard, s => s.GetSoundType() == SoundType.PlayerStepWalk);
            // By 0.6 s the first footstep plays, and exactly one walking-step sound has reached
            // the ear.
            game.Run("move 0 1 0.1");
            Assert.True(steps.isPlaying);
            var step = Assert.Single(heard, s => s.GetSoundType() == SoundType.PlayerStepWalk);
            // Each sound is a separate object named DetectableSound@ followed by digits, and a
            // walking step reaches 1.5 m.
            Assert.Matches(@"^DetectableSound@\d+$", step.name);
            Assert.Equal(1.5f, step.GetComponent<SphereCollider>().radius);
            // The step sound still exists 0.3 s later and is gone by 0.6 s; a destroyed Unity
            // object compares as false, which is what these asserts read.
            game.Run("wait 0.3");
            Assert.True(step);
            game.Run("wait 0.3");
            Assert.False(step);

            // Breath sounds fire on a steady rhythm: at least three so far, each 0.3 to 0.34 s
            // after the previous one, and the breath currently alive reaches 0.9 m.
            var breaths = heard.Where(s => s.GetSoundType() == SoundType.PlayerBreath).Select(s => s.time).ToList();
            Assert.True(breaths.Count >= 3);
            Assert.All(breaths.Zip(breaths.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 0.3f, 0.34f));
            Assert.Equal(0.9f, Sounds(SoundType.PlayerBreath).Single().GetComponent<SphereCollider>().radius);

            // 3 m aside: out of a walking step's reach (1.5), inside a running one's (5).
            heard.Clear();
            ear.transform.position = Player.transform.position + new Vector3(3f, 0.8f, 1.5f);
            // At this distance a walking second produces nothing the ear hears.
            game.Run("move 0 1 1");
            Assert.Empty(heard);
            // Running steps reach 5 m, so the ear hears them now. Every sound heard here has
            // radius 5, so breath, at 0.9 m, does not reach this far.
            WithHeld(game, "<Keyboard>/leftShift", "move 0 1 1");
            Assert.Contains(heard, s => s.GetSoundType() == SoundType.PlayerStepRun);
            Assert.All(heard, s => Assert.Equal(5f, s.GetComponent<SphereCollider>().radius));
        }

        [Fact]
        public void CrouchedStepsAndStepsOffTheFloorAreSilentToEnemies()
        {
            using var game = Round();
            var steps = Player.GetComponent<AudioSource>();
            // Crouched walking still plays the step audio, but it spawns no walking or running
            // step sound for enemies to hear.
            game.Run("press <Keyboard>/c", "move 0 1 1");
            Assert.True(steps.isPlaying);
            Assert.Empty(Sounds(SoundType.PlayerStepWalk));
            Assert.Empty(Sounds(SoundType.PlayerStepRun));

            // The second toggle stands the player up first, so the next check is about where the
            // player stands, not about crouching.
            game.Run("press <Keyboard>/c");
            // Moved to x = -20 and given half a second, the player walks without playing step
            // audio and spawns no step sound.
            StandFacing(new Vector3(-20f, 0f, 0f), new Vector3(-20f, 0f, 10f));
            game.Run("wait 0.5", "move 0 1 1");
            Assert.False(steps.isPlaying);
            Assert.Empty(Sounds(SoundType.PlayerStepWalk));
        }

        [Fact]
        public void HoldingBreathDrainsTheMeterThenForcesReleaseAndRefills()
        {
            using var game = Round();
            // The meter's content width is 92 when full, and the holding overlay starts hidden.
            var meter = Engine.FindActive("MeterBreath/Root/Content").GetComponent<RectTransform>();
            var overlay = Object.FindObjectOfType<HoldingBreathUI>().canvasGroup;
            Assert.Equal(92f, meter.sizeDelta.x);
            Assert.Equal(0f, overlay.alpha);

            // Five seconds of holding Space halves the width to 46, a drain of 9.2 per second, so
            // a full meter lasts 10 s; meanwhile the overlay is fully shown, the heartbeat plays
            // and no breath sound exists.
            game.Run("hold <Keyboard>/space 5");
            Assert.Equal(46f, meter.sizeDelta.x, 0);
            Assert.Equal(1f, overlay.alpha);
            Assert.True(Player.playerBreath.audioSourceHeartbeat.isPlaying);
            Assert.Empty(Sounds(SoundType.PlayerBreath));

            // After 10.1 s in all the meter is empty and the hold is forced to end; the overlay is
            // mid-fade and clears within 0.4 s as breath sounds return.
            game.Run("hold <Keyboard>/space 5.1");
            Assert.InRange(meter.sizeDelta.x, 0f, 1f);
            Assert.InRange(overlay.alpha, 0.1f, 0.9f);
            game.Run("wait 0.4");
            Assert.Equal(0f, overlay.alpha);
            Assert.NotEmpty(Sounds(SoundType.PlayerBreath));
            float empty = meter.sizeDelta.x;
            // Refilling adds 9.2 in two seconds, 4.6 per second, which is half the drain rate.
            game.Run("wait 2");
            Assert.Equal(empty + 9.2f, meter.sizeDelta.x, 1);

            // Half a second after a release, holding again is refused.
            game.Run("hold <Keyboard>/space 0.3", "wait 0.1");
            // The second hold starts within half a second of the first release.
            float released = meter.sizeDelta.x;
            // That hold is refused: the meter keeps refilling and breath sounds are still present.
            game.Run("hold <Keyboard>/space 0.3");
            Assert.True(meter.sizeDelta.x > released);
            Assert.NotEmpty(Sounds(SoundType.PlayerBreath));
        }

        [Fact]
        public void InteractShowsThePromptAndFiresOnceOnPressOrAfterAHold()
        {
            using var game = Round();
            // The door nearest the origin is the start room's door at z = 3, which has one
            // interactable on each side; the counters record which side fires.
            var door = Nearest<DoorOpenable>(Vector3.zero).transform;
            int near = 0, far = 0;
            door.Find("InteractableNegative").GetComponent<Interactable>().onInteract.AddListener(() => near++);
            door.Find("InteractablePositive").GetComponent<Interactable>().onInteract.AddListener(() => far++);
            // Walking 1.5 s toward the door brings it into reach, and the prompt shows the E key
            // sprite over "Open".
            game.Run("move 0 1 1.5");
            Assert.True(Prompt.enabled);
            Assert.Equal("<sprite name=key_e><br>Open", Prompt.text);
            // One press fires only the side the player stands on, and only once.
            game.Run("press <Keyboard>/e", "wait 0.5");
            Assert.Equal((1, 0), (near, far));

            var drawer = Nearest<Drawer>(new Vector3(-2.6f, 0f, 29f));
            var screw = drawer.GetComponentInChildren<Interactable>();
            var progress = new List<float>();
            int fired = 0;
            // onHolding reports the hold progress while E is held; onInteract counts completions.
            screw.onHolding.AddListener(progress.Add);
            screw.onInteract.AddListener(() => fired++);
            StandFacing(drawer.transform.position + drawer.transform.forward, screw.transform.position);
            // Crouching with a second's wait brings the screw to the view before the hold starts.
            game.Run("press <Keyboard>/c", "wait 1");
            // The view still turns while the screw is held, at the holding sensitivity (0.1 a mouse step), and the player stays put.
            float yaw = Yaw;
            var at = Player.transform.position;
            WithHeld(game, "<Keyboard>/e", "wait 0.3", "look 100 0", "wait 1.2");
            // A look of 100 during the hold turns the view 10 degrees, half the normal 20, and the
            // player does not move.
            Assert.Equal(yaw + 10f, Yaw, 1);
            Assert.Equal(at, Player.transform.position);
            // Across 1.5 s of holding there are more than 30 reports, each higher than the last,
            // ending between 1 and 1.05, and completion fires exactly once.
            Assert.True(progress.Count > 30);
            Assert.True(progress.Zip(progress.Skip(1), (a, b) => b > a).All(rising => rising));
            Assert.InRange(progress.Last(), 1f, 1.05f);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void DoorsSwingAwayFromTheUserSlideAndGoBetweenCorridors()
        {
            using var game = Round();
            var door = Nearest<DoorOpenable>(Vector3.zero);
            Transform pivot1 = door.transform.Find("Pivot1"), pivot2 = pivot1.Find("Pivot2");
            var leaf = door.GetComponentsInChildren<BoxCollider>().Single(b => b.name == "Leaf");
            // The second press comes while the door is still swinging: during the swing the leaf
            // collider is off, no prompt shows, and the door already counts as open.
            game.Run("move 0 1 1.5", "press <Keyboard>/e", "wait 0.5", "press <Keyboard>/e");
            Assert.False(leaf.enabled);
            Assert.False(Prompt.enabled);
            Assert.True(door.DungenDoor.IsOpen);
            // Once the swing finishes, the inner pivot is at 75 degrees, the leaf collider is
            // back, and the leaf sits beyond z = 3.3, away from the player on the near side. The
            // prompt switches to "Close".
            game.Run("wait 0.6");
            Assert.Equal(75f, Signed(pivot2), 2);
            Assert.True(leaf.enabled);
            Assert.True(leaf.bounds.center.z > 3.3f);
            Assert.Equal("<sprite name=key_e><br>Close", Prompt.text);
            // Closing swings the pivot back to 0 and the door counts as shut again.
            game.Run("press <Keyboard>/e", "wait 1.1");
            Assert.Equal(0f, Signed(pivot2), 2);
            Assert.False(door.DungenDoor.IsOpen);

            // Walking through, turning around and opening from the far side swings the outer pivot
            // to -75 instead, putting the leaf below z = 2.7, again away from the user.
            game.Run("move 0 1 1.7", "press <Keyboard>/r", "wait 0.4", "press <Keyboard>/e", "wait 1.1");
            Assert.Equal(-75f, Signed(pivot1), 2);
            Assert.True(leaf.bounds.center.z < 2.7f);

            var sliding = Nearest<DoorSlidable>(new Vector3(3f, 0f, 32f));
            var panel = sliding.transform.Find("Panel");
            // The player stands one metre in front of the sliding door, 0.4 m to its right, facing
            // the door along the same offset.
            StandFacing(sliding.transform.position - sliding.transform.forward + sliding.transform.right * 0.4f, sliding.transform.position + sliding.transform.right * 0.4f);
            game.Run("wait 0.1");
            Assert.Equal("<sprite name=key_e><br>Open", Prompt.text);
            // Half a second after opening, the panel is partway along (0.3 to 1 locally), and it
            // reaches 1.3 by 1.1 s.
            game.Run("press <Keyboard>/e", "wait 0.5");
            Assert.InRange(panel.localPosition.x, 0.3f, 1f);
            game.Run("wait 0.6");
            Assert.Equal(1.3f, panel.localPosition.x, 3);
            Assert.True(sliding.IsOpen);

            // Counts doorways joining two corridors; the layout has some, yet no swinging door
            // sits between two corridors.
            var corridorPairs = Object.FindObjectsOfType<DunGen.Doorway>().Count(d => d.ConnectedDoorway != null
                && d.GetComponentInParent<RoomSetup>().roomType == RoomType.Corridor && d.ConnectedDoorway.GetComponentInParent<RoomSetup>().roomType == RoomType.Corridor);
            Assert.True(corridorPairs > 0);
            Assert.DoesNotContain(Object.FindObjectsOfType<DoorOpenable>(), d => d.DungenDoor.DoorwayA.GetComponentInParent<RoomSetup>().roomType == RoomType.Corridor
                && d.DungenDoor.DoorwayB.GetComponentInParent<RoomSetup>().roomType == RoomType.Corridor);
        }

        [Fact]
        public void DrawerOpensAfterTheScrewIsTwistedAndTheScrewTurnsBackWhenLetGo()
        {
            using var game = Round();
            var drawer = Nearest<Drawer>(new Vector3(-2.6f, 0f, 29f));
            var screw = drawer.GetComponentInChildren<Interactable>();
            // Neji is the twisting part; Drawer is the part that slides out along local z.
            var neji = screw.transform.Find("Neji");
            var slide = drawer.transform.Find("Drawer");
            StandFacing(drawer.transform.position + drawer.transform.forward, screw.transform.position);
            game.Run("press <Keyboard>/c", "wait 1");
            // The prompt adds "(hold)", since the drawer opens only after a full twist.
            Assert.Equal("<sprite name=key_e><br>Open (hold)", Prompt.text);

            // A 0.4 s hold turns the screw without completing.
            game.Run("hold <Keyboard>/e 0.4");
            Assert.NotEqual(0f, neji.localEulerAngles.z);
            // Once E is released, the screw springs back to its rest rotation within 1.1 s and the
            // drawer has not moved.
            game.Run("wait 1.1");
            Assert.Equal(Quaternion.identity, neji.localRotation);
            Assert.Equal(0f, slide.localPosition.z);

            // A 1.3 s hold completes the twist; the drawer is mid-slide and no prompt shows while
            // it moves.
            game.Run("hold <Keyboard>/e 1.3");
            Assert.InRange(slide.localPosition.z, 0.01f, 0.29f);
            Assert.False(Prompt.enabled);
            // A second later the drawer is fully out at 0.3, and the prompt offers "Close".
            game.Run("wait 1");
            Assert.Equal(0.3f, slide.localPosition.z, 4);
            Assert.Equal("<sprite name=key_e><br>Close", Prompt.text);

            // A drawer that cannot close is no longer offered once open.
            var other = Nearest<Drawer>(new Vector3(2.6f, 0f, 35f));
            other.canClose = false;
            StandFacing(other.transform.position + other.transform.forward, other.GetComponentInChildren<Interactable>().transform.position);
            // This drawer opens fully like the first one.
            game.Run("wait 0.2", "hold <Keyboard>/e 1.3", "wait 1");
            Assert.Equal(0.3f, other.transform.Find("Drawer").localPosition.z, 4);
            Assert.False(Prompt.enabled);
            // Holding again does nothing, and the drawer stays at 0.3.
            game.Run("hold <Keyboard>/e 1.3", "wait 1");
            Assert.Equal(0.3f, other.transform.Find("Drawer").localPosition.z, 4);
        }

        [Fact]
        public void HidingPutsThePlayerAtTheAnchorUntilTheNextInteract()
        {
            using var game = Round();
            var closet = Nearest<HidePoint>(new Vector3(10f, 0f, 35f)).transform;
            var door = closet.Find("ClosetDoor").position;
            // The spot is one metre out from the closet door, away from the closet's centre and at
            // floor height, and the player faces the door.
            var at = new Vector3(door.x, 0f, door.z) + (new Vector3(door.x, 0f, door.z) - closet.position).normalized;
            StandFacing(at, door);
            game.Run("wait 0.2");
            Assert.Equal("<sprite name=key_e><br>Hide", Prompt.text);
            // targetCamRot.x is the yaw target; it is recorded to check the turn after hiding.
            float yaw = Controller.targetCamRot.x;

            // Two presses in a row leave the player hidden, so the second press right after hiding
            // does not bring the player out.
            game.Run("press <Keyboard>/e", "press <Keyboard>/e", "wait 0.4");
            Assert.True(Player.IsHidden);
            Assert.Equal(closet.Find("PlayerAnchor").position, Player.transform.position);
            // The player stands exactly at the closet's anchor with the view turned 180 degrees,
            // facing out, and no prompt shows.
            Assert.Equal(yaw + 180f, Controller.targetCamRot.x);
            Assert.False(Prompt.enabled);
            // While hidden, a kill attempt fails, no breath sound exists, and movement input
            // leaves the player on the anchor.
            Assert.False(Player.TryKill());
            Assert.Empty(Sounds(SoundType.PlayerBreath));
            game.Run("move 0 1 1");
            Assert.Equal(closet.Find("PlayerAnchor").position, Player.transform.position);

            // The next press brings the player out to exactly the spot they hid from, and breath
            // sounds come back.
            game.Run("press <Keyboard>/e", "wait 0.4");
            Assert.False(Player.IsHidden);
            Assert.Equal(at, Player.transform.position);
            Assert.NotEmpty(Sounds(SoundType.PlayerBreath));
        }
    }
}
