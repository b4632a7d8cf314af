/*
 * Runs full custom rounds through RoundTests.Custom and checks the pause menu from the player's
 * side: time scale, cursor, canvas visibility and which game actions stay enabled. It also checks
 * that preference changes apply at once and persist to the next round, that key rebinding is
 * saved, reverted and shown in tutorial prompts, and that bindings for an absent pad leave input
 * working. Each round waits about two seconds before pressing Escape to open the menu. Private
 * fields are read through reflection. A final standalone test drives ScrollRectSnapOnSelected on a
 * hand-built horizontal list.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Belvatia.Data.Singleton;
using Belvatia.Preferences;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PauseTests
    {
        /// <summary>
        /// Small is the custom-round settings string every round test here starts from; its values
        /// are passed through as they stand.
        /// </summary>
        const string Small = "{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.0,\"branch.amount\":0.0},\"intValues\":{\"random.seed\":5,\"escapee.count\":1}}";

        /// <summary>
        /// The pause canvas group is a private field read through reflection. An alpha of 1 means
        /// shown and 0 means hidden.
        /// </summary>
        static CanvasGroup PauseCanvas() =>
            (CanvasGroup)typeof(PauseUI).GetField("canvasGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SingletonExisting<PauseUI>.Instance);

        static MyInputActions.GameActions Actions => SingletonExisting<VirtualGamepad>.Instance.gameActions;

        [Fact]
        public void PauseStopsTheGameAndContinueRestoresIt()
        {
            using var game = RoundTests.Custom(Small);
            game.Run("wait 2", "press <Keyboard>/escape");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Cursor.visible);
            Assert.Equal(1f, PauseCanvas().alpha);
            // While paused, Interact is disabled but Pause stays enabled so Escape can close the
            // menu, and HoldBreath stays enabled too.
            Assert.False(Actions.Interact.enabled);
            Assert.True(Actions.Pause.enabled && Actions.HoldBreath.enabled);

            game.Run("press <Keyboard>/escape");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Cursor.visible);
            Assert.True(Actions.Interact.enabled);

            // The handlers are attached after the menu tab is open. From the menu page, E moves to
            // PreferencesPage, and two presses of Q land on KeyConfigGamepadPage.
            game.Run("press <Keyboard>/escape", "click tabMenu");
            string focused = null;
            foreach (var page in Object.FindObjectsOfType<Belvatia.UI.TabPage.TabPageUI>()) page.OnFocused += () => focused = page.name;
            game.Run("press <Keyboard>/e");
            Assert.Equal("PreferencesPage", focused);
            game.Run("press <Keyboard>/q", "press <Keyboard>/q");
            Assert.Equal("KeyConfigGamepadPage", focused);

            game.Run("click tabMenu", "click buttonContinue");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0f, PauseCanvas().alpha);
        }

        static float BgmDecibel()
        {
            // The mixer comes from the first AudioSource under MusicManager, inactive ones
            // included, that has an output group. BGMVolume must be an exposed parameter, or
            // GetFloat fails the assertion.
            var mixer = Object.FindObjectOfType<MusicManager>().GetComponentsInChildren<AudioSource>(true).Select(a => a.outputAudioMixerGroup).First(g => g != null).audioMixer;
            Assert.True(mixer.GetFloat("BGMVolume", out var decibel));
            return decibel;
        }

        [Fact]
        public void ChangedPreferencesApplyAtOnceAreSavedOnLeavingTheTabAndLoadedNextRound()
        {
            using var game = RoundTests.Custom(Small);
            game.Run("wait 2", "press <Keyboard>/escape", "click tabPreferences");
            game.Run("drag Preferences_float_volume.bgm/Slider 0.5");
            // The expected decibel value is taken from the reflector's own curve at 0.5, so the
            // test follows any change to that curve.
            var expected = Object.FindObjectOfType<PreferencesReflector>().valueToDecibelCurve.Evaluate(0.5f);
            Assert.Equal(expected, BgmDecibel());

            // Leaving the preferences tab is what writes gamepreferences.txt.
            game.Run("click tabMenu");
            Assert.Contains("\"volume.bgm\": 0.5", File.ReadAllText(game.SavePath("gamepreferences.txt")));

            // A new round started from the title screen must show the same decibel value, which
            // proves the saved preference was loaded.
            game.Start().Run("wait 3", "click buttonStart", "click buttonCustom", "click buttonStartCustomGame", "wait 2");
            Assert.Equal(expected, BgmDecibel());
        }

        [Fact]
        public void RebindingInteractToFIsSavedAndRevertRemovesIt()
        {
            using var game = RoundTests.Custom(Small);
            game.Run("wait 2", "press <Keyboard>/escape", "click tabKeyConfigKeyMouse");
            // Comparing against the localized text and also requiring it to be non-empty stops two
            // empty strings from passing.
            var header = Engine.FindActive("KeyConfigKeyMousePage/Rows/HeaderTemplate(Clone)/Text").GetComponent<TMPro.TMP_Text>().text;
            Assert.Equal(SingletonExisting<Belvatia.Localization.LocalizationData>.Instance.GetText("pause", "keyconf-keymouse"), header);
            Assert.NotEmpty(header);
            // The row is found by its key and by its grandparent's name, so only the key and mouse
            // page's Interact row matches.
            var row = Object.FindObjectsOfType<ActionBindingUI>().First(r => r.GetKey() == "Interact" && r.transform.parent.parent.name == "KeyConfigKeyMousePage");
            EventSystem.current.Click(row.GetSelectable().gameObject);
            game.Run("wait 0.1", "press <Keyboard>/f", "wait 1");
            Assert.True(((Image)typeof(ActionBindingUI).GetField("overridedMark", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).enabled);

            // Closing the menu saves keybindings.txt, with each override written as
            // Action::Group:path.
            game.Run("press <Keyboard>/escape");
            Assert.Contains("Interact::KeyboardMouse:<Keyboard>/f", File.ReadAllText(game.SavePath("keybindings.txt")));
            bool interacted = false;
            Actions.Interact.started += _ => interacted = true;
            game.Run("press <Keyboard>/f");
            Assert.True(interacted);

            // Revert to default followed by closing the menu must remove the Interact entry from
            // the file.
            game.Run("press <Keyboard>/escape", "click tabKeyConfigKeyMouse", "click KeyConfigKeyMousePage/buttonRevertToDefault", "press <Keyboard>/escape");
            Assert.DoesNotContain("Interact::", File.ReadAllText(game.SavePath("keybindings.txt")));

            // The tutorial prompt shows the keyboard sprite first and switches to the pad sprite
            // after a gamepad button press.
            Assert.Contains("key_e", Engine.FindActive("TutorialInteract").GetComponent<TMPro.TMP_Text>().text);
            game.Run("press <Gamepad>/buttonWest", "wait 1");
            Assert.Contains("pad_south", Engine.FindActive("TutorialInteract").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void BindingsOfAPadThatIsNotConnectedShowTheirPathAndLeaveInputWorking()
        {
            // Turn was rebound on another kind of pad, which is not connected now.
            using var game = RoundTests.Custom(Small, keybindings: "Turn::Gamepad:<DualShockGamepad>/touchpadButton\n");
            game.Run("wait 2", "press <Gamepad>/buttonWest", "wait 1");
            // A binding whose device is not connected is shown by its control name in brackets.
            Assert.Contains("[touchpadButton]", Engine.FindActive("TutorialTurn").GetComponent<TMPro.TMP_Text>().text);

            var helper = SingletonExisting<VirtualGamepad>.Instance.helper;
            // Rebinding with that absent-pad binding must not start a wait or leave any action
            // disabled, so keyboard Interact still fires afterwards.
            helper.Rebind(Actions.Turn, new UnityEngine.InputSystem.InputBinding { path = "<DualShockGamepad>/touchpadButton", groups = "Gamepad" }, null);
            Assert.False(helper.IsWaitingBind);
            Assert.True(Actions.Interact.enabled && Actions.Turn.enabled);
            bool interacted = false;
            Actions.Interact.started += _ => interacted = true;
            game.Run("press <Keyboard>/e");
            Assert.True(interacted);
        }

        [Fact]
        public void MenuSoundsFollowTheSliderAndSkipASelectRightAfterAClick()
        {
            using var game = RoundTests.Custom(Small);
            game.Run("wait 2", "press <Keyboard>/escape", "click tabPreferences");
            var source = Object.FindObjectOfType<Belvatia.UISound.UISoundManager>().GetComponent<AudioSource>();
            // Setting the slider to 0.5 plays SliderValueChanged at pitch 0.75.
            Engine.FindActive("Preferences_float_volume.game").GetComponentInChildren<Slider>().value = 0.5f;
            Assert.Equal("SliderValueChanged", source.clip.name);
            Assert.Equal(0.75f, source.pitch);

            game.Run("click tabKeyConfigKeyMouse", "click KeyConfigKeyMousePage/buttonRevertToDefault");
            // Selecting another object first makes the next selection a real change. Right after
            // the click, that selection plays ButtonClicked instead of Select.
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("tabMenu"));
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("KeyConfigKeyMousePage/buttonRevertToDefault"));
            Assert.Equal("ButtonClicked", source.clip.name);
            // After 0.2 seconds the same change of selection plays Select again.
            game.Run("wait 0.2");
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("tabMenu"));
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("KeyConfigKeyMousePage/buttonRevertToDefault"));
            Assert.Equal("Select", source.clip.name);
        }

        static RectTransform Rect(string name, Transform parent, Vector2 size)
        {
            var rect = new GameObject(name).AddComponent<RectTransform>();
            // SetParent with false keeps local values, so sizes and positions stay in the parent's
            // space.
            if (parent != null) rect.SetParent(parent, false);
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = size;
            return rect;
        }

        [Fact]
        public void KeyboardSelectionScrollsAHorizontalListToShowTheItem()
        {
            using var game = new GameRun();
            // A 300-wide viewport over a row of six 100-wide items, every pivot at the top left.
            var viewport = Rect("Viewport", null, new Vector2(300f, 100f));
            viewport.gameObject.AddComponent<ScrollRect>();
            var content = Rect("Content", viewport, new Vector2(600f, 100f));
            var items = Enumerable.Range(0, 6).Select(i =>
            {
                var item = Rect("Item" + i, content, new Vector2(100f, 100f));
                item.localPosition = new Vector3(100f * i, 0f, 0f);
                var snap = item.gameObject.AddComponent<ScrollRectSnapOnSelected>();
                snap.axisX = true;
                snap.axisY = false;
                return (ISelectHandler)snap;
            }).ToList();

            // Item 4 lies past the right edge: the content moves left until the item ends at the right edge.
            items[4].OnSelect(null);
            Engine.RunSeconds(0.5f);
            // Item 4 spans x 400 to 500 and the viewport is 300 wide. Moving the content to −200
            // puts the item's right edge at 500 − 200 = 300.
            Assert.Equal(-200f, content.anchoredPosition.x, 3);

            // Scrolled to the end, item 1 lies past the left edge: the content moves right until the item is one item in.
            content.anchoredPosition = new Vector2(-400f, 0f);
            // Both positions are set so the scroll starts from the end, where item 1 spans 100 to
            // 200 and is shown at −300 to −200, left of the viewport. The expected result of 0
            // puts item 1 at x 100.
            content.localPosition = new Vector3(-400f, 0f, 0f);
            items[1].OnSelect(null);
            Engine.RunSeconds(0.5f);
            Assert.Equal(0f, content.anchoredPosition.x, 3);
        }
    }
}
