/*
 * Plays short scripted rounds of the game through GameRun and checks how items behave: nails, the
 * note, TVs, the lamp, the outlet, the flashlight, the radio, and nailing a figure. Each test
 * builds a round from the Small preferences through RoundTests.Custom. It then places and aims the
 * player with Face, which resets the player's position and turns the camera with mouse "look"
 * commands, and sends key presses and waits as text commands. Assertions read the interaction
 * prompt through Shown, scene objects found by type, and UI elements. FaceShelf, FaceFigure and
 * Flee build on Face and scene lookups, so several tests approach a shelf or the hidden figure the
 * same way.
 */
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ItemTests
    {
        /// <summary>A seeded 7-room round without enemies: one figure, three nails (two on shelves, one on the floor), two TVs, and the start room's lamp, outlet and note.</summary>
        const string Small = "{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.03,\"branch.amount\":0.0,\"nail.ratio\":3.0},\"intValues\":{\"random.seed\":12,\"enemy.count\":0,\"escapee.count\":1}}";

        /// <summary>
        /// Each round is built with the given preferences and language, then waited one second
        /// before any test looks at it.
        /// </summary>
        static GameRun Round(string values = Small, bool english = true) => RoundTests.Custom(values, english).Run("wait 1");

        /// <summary>
        /// Found by type on every access rather than cached.
        /// </summary>
        static Player Player => UnityEngine.Object.FindObjectOfType<Player>();

        static TextMeshProUGUI Prompt => GameUI.Instance.interactableMessageText;

        /// <summary>
        /// Gives an empty string while the prompt is disabled, so text left in a hidden prompt
        /// never passes an assertion; the tests match only the part after "&lt;br&gt;".
        /// </summary>
        static string Shown => Prompt.enabled ? Prompt.text : "";

        /// <summary>
        /// Picks the T whose position has the smallest squared distance to `to`; First throws if
        /// the scene has none.
        /// </summary>
        static T Nearest<T>(Vector3 to) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().OrderBy(c => (c.transform.position - to).sqrMagnitude).First();

        /// <summary>
        /// Invariant culture makes the look command always get a dot as the decimal separator,
        /// whatever the machine's locale.
        /// </summary>
        static string Num(float value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>Puts the player on the floor `away` m from the target along `from` (as a respawn does), then turns the view onto it with the mouse.</summary>
        static void Face(GameRun game, Vector3 target, Vector3 from, float away)
        {
            // Only the horizontal part of `from` counts. For example, target (2,1,0), from (3,5,4)
            // and away 0.5 give direction (0.6,0,0.8) and spot (2.3,1,0.4).
            var spot = target + new Vector3(from.x, 0f, from.z).normalized * away;
            // The height is set to zero, so the player stands on the floor rather than at the
            // target's height.
            Player.Reset(new Vector3(spot.x, 0f, spot.z));
            // The head anchor is read only after this short wait, once the reset has been applied.
            game.Run("wait 0.1");
            var controller = Player.playerController;
            var toTarget = target - controller.GetHeadAnchor().position;
            // Yaw is measured from +z toward +x, so a target straight along +x gives 90 degrees.
            float yaw = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
            // Pitch is negative when the target is above the head: 1 m up at 1 m horizontal
            // distance gives -45.
            float pitch = -Mathf.Atan2(toTarget.y, new Vector2(toTarget.x, toTarget.z).magnitude) * Mathf.Rad2Deg;
            // Wraps the yaw difference into [-180, 180) so the turn takes the short way. The +540
            // is needed because C# % keeps the sign of negatives. Going from 350 to 10 degrees:
            // (10-350)%360 = -340, +540 = 200, %360 = 200, -180 = 20.
            float turn = ((yaw - controller.targetCamRot.x) % 360f + 540f) % 360f - 180f;
            // Each mouse delta is an angle change divided by that axis's sensitivity. For example,
            // a current pitch of 0, a target pitch of -45 and a sensitivity of 2 give a vertical
            // delta of 22.5. The half-second wait follows the turn.
            game.Run($"look {Num(turn / controller.lookSensitivityHForMouse)} {Num((controller.targetCamRot.y - pitch) / controller.lookSensitivityVForMouse)}", "wait 0.5");
        }

        /// <summary>
        /// Counts instantiated copies by the "(Clone)" name Unity gives them, so this is the number
        /// of nail icons in the UI right now.
        /// </summary>
        static int NailIcons => UnityEngine.Object.FindObjectsOfType<Image>().Count(i => i.name == "NailIcon(Clone)");

        /// <summary>
        /// Points from the thing toward the nearest RoomSetup's position, so Face approaches from
        /// that room's side.
        /// </summary>
        static Vector3 FromRoom(Component thing) => Nearest<RoomSetup>(thing.transform.position).transform.position - thing.transform.position;

        /// <summary>Faces the nail on a shelf (not in a drawer) from its room's middle.</summary>
        static ItemHolder FaceShelf(GameRun game)
        {
            // Drawers are left out by looking for a Drawer among the holder's parents; First
            // throws if no filled shelf is left.
            var shelf = UnityEngine.Object.FindObjectsOfType<ItemHolder>().First(h => h.HasItem && h.GetComponentInParent<Drawer>() == null);
            Face(game, shelf.transform.position, FromRoom(shelf), 0.5f);
            return shelf;
        }

        /// <summary>Faces the round's one hidden figure from `away` m, crouched so that no step is heard.</summary>
        static HidableEscapeeHolder FaceFigure(GameRun game, float away)
        {
            // Single throws unless exactly one holder has a figure, which escapee.count 1 in Small
            // gives.
            var holder = UnityEngine.Object.FindObjectsOfType<HidableEscapeeHolder>().Single(h => h.HasEscapee);
            // Pressed before Face, so the reset and the turn already happen crouched.
            game.Run("press <Keyboard>/c");
            Face(game, holder.hidingPoint.position, FromRoom(holder), away);
            return holder;
        }

        /// <summary>Lights the facing figure until it runs, then waits until it stands still.</summary>
        static Escapee Flee(GameRun game)
        {
            // With the 0.5 s inside Face, this gives 6 s of facing the figure. The flashlight test
            // shows the figure still hidden at 4.5 s and gone at 6 s.
            game.Run("wait 5.5");
            var escapee = UnityEngine.Object.FindObjectOfType<Escapee>();
            // Polls in one-second steps for at most 30 s; if the figure never idles, the loop just
            // ends and the caller's own assertions catch it.
            for (int i = 0; i < 30 && escapee.behaviour.GetStatus() != EscapeeBehaviour.Status.Idling; i++) game.Run("wait 1");
            return escapee;
        }

        // J18
        [Fact]
        public void NailsFromAShelfAndTheFloorGoIntoTheInventory()
        {
            using var game = Round();
            var shelf = FaceShelf(game);
            Assert.EndsWith("<br>Take", Shown);
            game.Run("press <Keyboard>/e", "wait 0.1");
            Assert.Equal(1, Player.inventory.NumNail);
            Assert.Equal(1, NailIcons);
            Assert.False(shelf.HasItem);
            // Taking also hides the shelf's NailVisual child, not only the holder's item flag.
            Assert.False(shelf.transform.Find("NailVisual").gameObject.activeSelf);
            // A second press on the now empty shelf must not add another nail.
            game.Run("press <Keyboard>/e", "wait 0.1");
            Assert.Equal(1, Player.inventory.NumNail);

            // The floor nail is a PickableItemBase, a different type from the ItemHolder shelves,
            // so this finds it and not a shelf.
            var nail = UnityEngine.Object.FindObjectOfType<PickableItemBase>();
            // Crouches and waits a second before facing an item that lies on the floor.
            game.Run("press <Keyboard>/c", "wait 1");
            Face(game, nail.transform.position, FromRoom(nail), 0.4f);
            Assert.EndsWith("<br>Pick up nail", Shown);
            game.Run("press <Keyboard>/e", "wait 0.1");
            Assert.Equal(2, Player.inventory.NumNail);
            Assert.Equal(2, NailIcons);
            // Unity's overloaded == treats a destroyed object as null, so this shows the picked
            // nail was destroyed.
            Assert.True(nail == null);
        }

        // J19
        [Fact]
        public void NoteOpensInTheLanguagePausedAndTurnsPages()
        {
            // english: false runs the round in Japanese, so the prompt and the note are checked in
            // that language.
            using var game = Round(english: false);
            var note = Nearest<Document>(Vector3.zero).transform;
            // The note nearest the origin is used; -note.position points from it back toward the
            // origin, which is the side it is approached from.
            Face(game, note.position, -note.position, 0.4f);
            Assert.EndsWith("<br>読む", Shown);
            var ui = DocumentUI.Instance;
            var text = ui.transform.Find("TextContents").GetComponent<TextMeshProUGUI>();
            Image Arrow(string name) => ui.transform.Find(name).GetComponent<Image>();
            // Light power and position are saved so the test can show that clicks and movement are
            // ignored while the note is open.
            var light = Player.playerLight.Power;
            var at = Player.transform.position;

            game.Run("press <Keyboard>/e", "wait 0.2");
            Assert.True(ui.IsShown);
            Assert.Equal(1f, ui.GetComponent<CanvasGroup>().alpha);
            Assert.StartsWith("<align=\"center\"><size=", text.text);
            Assert.Contains("机に残されたメモ</size></align>", text.text);
            Assert.Contains("わら人形たちが", text.text);
            // Text from the second page is absent while the first page shows.
            Assert.DoesNotContain("ひとつにつき", text.text);
            // Only instantiated page dots are counted; the white one marks the current page.
            var dots = ui.transform.Find("PageDots").GetComponentsInChildren<Image>().Where(i => i.name == "PageDot(Clone)").ToList();
            Assert.Equal(2, dots.Count);
            Assert.Equal(new[] { Color.white, Color.grey }, dots.Select(d => d.color));
            Assert.False(Arrow("ArrowPrev").enabled);
            Assert.True(Arrow("ArrowNext").enabled);
            // Opening the note pauses the game by setting the time scale to zero.
            Assert.Equal(0f, Time.timeScale);
            // A light click and a move command while paused must change neither the light nor the
            // position.
            game.Run("press <Mouse>/leftButton", "move 0 1 1");
            Assert.Equal(light, Player.playerLight.Power);
            Assert.Equal(at, Player.transform.position);

            // D moves to the second page, and the left arrow moves back to the first.
            game.Run("press <Keyboard>/d");
            Assert.Contains("ひとつにつき", text.text);
            Assert.Equal(new[] { Color.grey, Color.white }, dots.Select(d => d.color));
            Assert.True(Arrow("ArrowPrev").enabled);
            Assert.False(Arrow("ArrowNext").enabled);
            game.Run("press <Keyboard>/leftArrow");
            Assert.Contains("わら人形たちが", text.text);

            // The interact key closes the note again, which brings the time scale back to 1 and
            // lets the light click work.
            game.Run("press <Keyboard>/e", "wait 0.1");
            Assert.False(ui.IsShown);
            Assert.Equal(0f, ui.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(1f, Time.timeScale);
            game.Run("press <Mouse>/leftButton");
            Assert.NotEqual(light, Player.playerLight.Power);
        }

        // J20
        [Fact]
        public void TvsAreNumberedInTheOrderTheyAreTurnedOn()
        {
            using var game = Round();
            // Sorted by z, so the loop turns the TVs on in a fixed order.
            var tvs = UnityEngine.Object.FindObjectsOfType<TelevisionVisual>().OrderBy(t => t.transform.position.z).ToList();
            Assert.Equal(2, tvs.Count);
            for (int i = 0; i < tvs.Count; i++)
            {
                var number = tvs[i].transform.Find("Number").GetComponent<TextMeshPro>();
                Assert.False(number.enabled);
                // Faced from the side the TV's forward vector points to, at 0.5 m.
                Face(game, tvs[i].transform.Find("Interactable").position, tvs[i].transform.forward, 0.5f);
                Assert.EndsWith("<br>Turn on", Shown);
                game.Run("press <Keyboard>/e", "wait 0.1");
                Assert.True(number.enabled);
                // Numbers follow the turn-on order: the first TV turned on shows 1 and the second
                // shows 2.
                Assert.Equal((i + 1).ToString(), number.text);
                Assert.Equal("TVScreenOn", tvs[i].transform.Find("Screen").GetComponent<Renderer>().sharedMaterial.name);
                // Once the TV is on, the prompt no longer offers Turn on.
                Assert.DoesNotContain("Turn on", Shown);
                Assert.Equal(i + 1, TelevisionNumberManager.Instance.NumberOfTVs);
            }
            // Turning on the second TV leaves the first one's number unchanged.
            Assert.Equal("1", tvs[0].transform.Find("Number").GetComponent<TextMeshPro>().text);
        }

        // J21
        [Fact]
        public void LampCyclesOffDimBrightAndNamesTheNextState()
        {
            using var game = Round();
            // The lamp nearest the origin is the one used here.
            var lamp = Nearest<ShomeiVisual>(Vector3.zero);
            var bulb = lamp.transform.Find("Denkyu").GetComponent<Renderer>();
            Face(game, lamp.transform.Find("Switch").position, lamp.transform.forward, 0.5f);
            Assert.EndsWith("<br>Turn on", Shown);
            Assert.Equal("DenkyuOff", bulb.sharedMaterial.name);
            // Each press moves the bulb one state on, and the prompt names the next action: off to
            // dim (Brighter), dim to bright (Turn off), bright to off (Turn on).
            foreach (var (material, next) in new[] { ("DenkyuOn1", "Brighter"), ("DenkyuOn2", "Turn off"), ("DenkyuOff", "Turn on") })
            {
                game.Run("press <Keyboard>/e", "wait 0.1");
                Assert.Equal(material, bulb.sharedMaterial.name);
                Assert.EndsWith("<br>" + next, Shown);
            }
        }

        // J22
        [Fact]
        public void OutletChargesBothItemsThenCoolsDownForAMinute()
        {
            using var game = Round();
            var outlet = Nearest<Outlet>(Vector3.zero);
            // Crouches and waits before facing the outlet.
            game.Run("press <Keyboard>/c", "wait 1");
            Face(game, outlet.transform.position, outlet.transform.forward, 0.5f);
            Assert.EndsWith("<br>Charge", Shown);
            var player = Player;
            // Both batteries start at half, so the charge can be seen rising.
            player.playerLight.battery.battery = 0.5f;
            player.radio.battery.battery = 0.5f;
            var at = player.transform.position;
            var charging = outlet.transform.Find("ChargingSound").GetComponent<AudioSource>();

            // While charging, the player holds neither the light nor the radio, both are off, and
            // the charging sound plays.
            game.Run("press <Keyboard>/e", "wait 0.1");
            Assert.False(player.hasLight);
            Assert.False(player.hasRadio);
            Assert.False(player.playerLight.Power);
            Assert.False(player.radio.Power);
            Assert.True(charging.isPlaying);
            Assert.EndsWith("<br>Stop charging", Shown);
            // A move command during charging leaves the player where they were.
            game.Run("move 0 1 2");
            Assert.Equal(at, player.transform.position);
            // Checked after the move command: the radio has charged past its starting 0.5 but is
            // not yet full.
            Assert.InRange(player.radio.battery.battery, 0.6f, 0.9f);

            // Still charging after another 2.8 s, and done 0.2 s later.
            game.Run("wait 2.8");
            Assert.False(player.hasLight);
            game.Run("wait 0.2");
            Assert.Equal(1f, player.playerLight.battery.battery, 0.001f);
            Assert.Equal(1f, player.radio.battery.battery, 0.001f);
            Assert.True(player.hasLight && player.hasRadio);
            Assert.True(player.playerLight.Power);
            Assert.True(player.radio.Power);
            Assert.False(charging.isPlaying);
            // Once charged, both items come back powered on and the outlet offers no prompt.
            Assert.Equal("", Shown);
            // A press during the cooldown does nothing. After 58 s there is still no prompt; at 60
            // s Charge is offered again.
            game.Run("press <Keyboard>/e", "wait 58");
            Assert.True(player.hasLight);
            Assert.Equal("", Shown);
            game.Run("wait 2");
            Assert.EndsWith("<br>Charge", Shown);
        }

        // J23
        [Fact]
        public void FlashlightTogglesDrainsAndRevealsAFigure()
        {
            using var game = Round();
            var light = Player.playerLight;
            Assert.True(light.Power);
            // The left mouse button toggles the light, and the on/off UI indicator follows it.
            game.Run("press <Mouse>/leftButton");
            Assert.False(light.Power);
            Assert.False(GameUI.Instance.onOffUILight.isOn);
            game.Run("press <Mouse>/leftButton");
            Assert.True(light.Power);
            Assert.True(GameUI.Instance.onOffUILight.isOn);

            // From 2 m away, the figure is still hidden after 4.5 s of facing (0.5 in Face plus 4)
            // while its holder's audio plays, and gone after 6 s.
            var holder = FaceFigure(game, 2f);
            game.Run("wait 4");
            Assert.True(holder.HasEscapee);
            Assert.True(holder.transform.Find("Audio").GetComponent<AudioSource>().isPlaying);
            game.Run("wait 1.5");
            Assert.False(holder.HasEscapee);
            // The released figure is an active object named "Escapee@" followed by the holder's
            // name.
            Assert.NotNull(Engine.FindActive("Escapee@" + holder.name));
            // A figure hidden there again (as a revive does) is watched afresh: it stays through a short look.
            holder.SetHasEscapee(true);
            game.Run("wait 1");
            Assert.True(holder.HasEscapee);

            // From full, 150 s drains the light to about half, so roughly 1/300 of the battery per
            // second.
            light.battery.battery = 1f;
            game.Run("wait 150");
            Assert.Equal(0.5f, light.battery.battery, 0.01f);
            // Near empty, one second drains the battery to exactly zero and turns the light off; a
            // click then cannot turn it back on.
            light.battery.battery = 0.001f;
            game.Run("wait 1");
            Assert.False(light.Power);
            Assert.Equal(0f, light.battery.battery);
            game.Run("press <Mouse>/leftButton");
            Assert.False(light.Power);
        }

        // J24
        [Fact]
        public void RadioTogglesSwitchesModeAndFollowsEnemiesAndFigures()
        {
            // The same round with one enemy, so the radio's enemy mode has something to follow.
            using var game = Round(Small.Replace("\"enemy.count\":0", "\"enemy.count\":1"));
            var radio = Player.radio;
            // Each sound is one AudioSource on the radio, found by clip name; Single throws unless
            // exactly one matches.
            AudioSource Source(string clip) => radio.GetComponents<AudioSource>().Single(a => a.clip != null && a.clip.name == clip);
            var enemyNoise = Source("RadioNoiseEnemy");
            var figureNoise = Source("RadioNoiseEscapee");
            var tone = Source("RadioTone");
            // The radio model's material name shows both power and mode.
            string Model() => radio.radioVisual.GetComponent<Renderer>().sharedMaterial.name;
            Assert.True(radio.Power);
            Assert.True(enemyNoise.isPlaying);
            Assert.Equal("RadioOnEnemy", Model());

            // The right mouse button toggles power; Tab switches mode and also turns the radio
            // back on.
            game.Run("press <Mouse>/rightButton");
            Assert.False(radio.Power);
            Assert.False(GameUI.Instance.onOffUIRadio.isOn);
            Assert.False(enemyNoise.isPlaying);
            Assert.Equal("RadioOff", Model());
            game.Run("press <Keyboard>/tab", "wait 0.1");
            Assert.True(radio.Power);
            Assert.True(GameUI.Instance.onOffUIRadio.isOn);
            Assert.Equal("RadioOnEscapee", Model());
            Assert.False(enemyNoise.isPlaying);
            Assert.True(figureNoise.isPlaying && tone.isPlaying);
            // With no figure nearby, the figure noise sits at 0.05 and the tone is silent.
            Assert.Equal(0.05f, figureNoise.volume, 0.001f);
            Assert.Equal(0f, tone.volume);

            var holder = FaceFigure(game, 2f);
            // At 2 m from the hidden figure, both sounds rise to at least half volume and the tone
            // pitch goes above 1.1.
            Assert.InRange(figureNoise.volume, 0.5f, 1f);
            Assert.InRange(tone.volume, 0.5f, 1f);
            Assert.True(tone.pitch > 1.1f);
            var escapee = Flee(game);
            // Faced from behind at 1 m after it fled, the figure is still followed by the tone
            // even though its holder is empty.
            Face(game, escapee.transform.position, -escapee.transform.forward, 1f);
            Assert.False(holder.HasEscapee);
            Assert.InRange(tone.volume, 0.5f, 1f);

            // C is pressed again after the press in FaceFigure, and Tab goes back to enemy mode,
            // which stops the tone.
            game.Run("press <Keyboard>/c", "press <Keyboard>/tab", "wait 1");
            Assert.Equal("RadioOnEnemy", Model());
            Assert.True(enemyNoise.isPlaying);
            Assert.False(tone.isPlaying);
            var enemy = UnityEngine.Object.FindObjectOfType<Enemy>();
            var voice = enemy.voiceViaRadio.GetComponent<AudioSource>();
            Assert.False(radio.radioMeter.alert);
            // Away from the enemy, the meter shows no alert and the enemy's voice plays through
            // the radio.
            Assert.True(voice.isPlaying);
            var head = enemy.headTransform.position;
            // The horizontal distance puts the head 3.6 m from the radio in a straight line: with
            // a rise of 1 m, sqrt(3.6² - 1²) is about 3.46 m.
            float rise = head.y - radio.transform.position.y;
            Face(game, head, enemy.transform.forward, Mathf.Sqrt(3.6f * 3.6f - rise * rise));
            // At that range the enemy is in PreApproach, the enemy noise is at 0.65, the meter
            // alerts and the radio voice stops.
            Assert.Equal(EnemyBehaviorStatemachine.Status.PreApproach, enemy.behaviour.GetStatus());
            Assert.Equal(3.6f, Vector3.Distance(enemy.headTransform.position, radio.transform.position), 0.05f);
            Assert.Equal(0.65f, enemyNoise.volume, 0.01f);
            Assert.True(radio.radioMeter.alert);
            Assert.False(voice.isPlaying);
        }

        // J25
        [Fact]
        public void AFledFigureIsNailedAndTheGoalOpens()
        {
            using var game = Round();
            var system = UnityEngine.Object.FindObjectOfType<MainGameSystem>();
            var goal = UnityEngine.Object.FindObjectOfType<Goal>();
            // The round's one candle is lit before any figure is nailed.
            var fires = UnityEngine.Object.FindObjectsOfType<Candle>().Select(c => c.fireGO).ToList();
            Assert.Single(fires);
            Assert.True(fires[0].activeSelf);
            Assert.False(goal.isOpen);

            // The holder's position is kept to check that the figure ran more than 2 m away.
            var from = FaceFigure(game, 2f).transform.position;
            var escapee = Flee(game);
            Assert.Equal(EscapeeBehaviour.Status.Idling, escapee.behaviour.GetStatus());
            Assert.True(Vector3.Distance(from, escapee.transform.position) > 2f);

            // Aims 0.3 m above the figure's origin and is worked out again on each call.
            Vector3 Figure() => escapee.transform.position + Vector3.up * 0.3f;
            Face(game, Figure(), -escapee.transform.forward, 0.5f);
            // Without a nail, the prompt says so and a press does nothing: the figure remains and
            // the count stays 0.
            Assert.EndsWith("<br>No nails", Shown);
            game.Run("press <Keyboard>/e", "wait 0.1");
            Assert.True(escapee != null);
            Assert.Equal(0, system.gameStatus.numNailed);

            // Takes a shelf nail; Face then resets the player next to the figure, so no walk back
            // is needed.
            FaceShelf(game);
            game.Run("press <Keyboard>/e");
            Face(game, Figure(), -escapee.transform.forward, 0.5f);
            Assert.EndsWith("<br>Nail it", Shown);
            // Recorded to compare with the nailed figure left behind.
            var at = escapee.transform.position;
            game.Run("press <Keyboard>/e", "wait 0.1");

            // Nailing destroys the figure, counts it and uses up the nail. It turns the figure
            // icon red, puts out the candle and the center light, and removes the nail icon. It
            // also emits a nailing sound with a radius above 5.3, opens the goal and plays
            // OpenExit.
            Assert.True(escapee == null);
            Assert.Equal(1, system.gameStatus.numNailed);
            Assert.Equal(0, Player.inventory.NumNail);
            Assert.Equal(Color.red, UnityEngine.Object.FindObjectsOfType<Image>().Single(i => i.name == "NailedEscapeeIcon(Clone)").color);
            Assert.False(fires[0].activeSelf);
            Assert.False(Engine.FindActive("CandleManager/CenterLight").GetComponent<Light>().enabled);
            Assert.Equal(0, NailIcons);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<DetectableSound>(), d => d.GetSoundType() == DetectableSound.SoundType.NailingEscapee && d.GetComponent<SphereCollider>().radius > 5.3f);
            Assert.True(goal.isOpen);
            var sound = OtherSoundEffect.Instance.GetComponent<AudioSource>();
            Assert.True(sound.isPlaying);
            Assert.Equal("OpenExit", sound.clip.name);
            // A NailedFigure appears at the figure's last position; its Figure child starts hidden
            // and shows within 3.5 s.
            var nailed = UnityEngine.Object.FindObjectOfType<NailedFigure>();
            Assert.Equal(at, nailed.transform.position);
            Assert.False(nailed.transform.Find("Figure").gameObject.activeSelf);
            game.Run("wait 3.5");
            Assert.True(nailed.transform.Find("Figure").gameObject.activeSelf);

            // The open exit offers Escape.
            Face(game, goal.transform.Find("Exit").position, -goal.transform.forward, 0.5f);
            Assert.EndsWith("<br>Escape", Shown);
        }
    }
}
