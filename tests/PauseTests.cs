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
        const string Small = "{\"boolValues\":{\"fixmap\":true},\"floatValues\":{\"dungeon.length\":0.0,\"branch.amount\":0.0},\"intValues\":{\"random.seed\":5,\"escapee.count\":1}}";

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
            Assert.False(Actions.Interact.enabled);
            Assert.True(Actions.Pause.enabled && Actions.HoldBreath.enabled);

            game.Run("press <Keyboard>/escape");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Cursor.visible);
            Assert.True(Actions.Interact.enabled);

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
            var expected = Object.FindObjectOfType<PreferencesReflector>().valueToDecibelCurve.Evaluate(0.5f);
            Assert.Equal(expected, BgmDecibel());

            game.Run("click tabMenu");
            Assert.Contains("\"volume.bgm\": 0.5", File.ReadAllText(game.SavePath("gamepreferences.txt")));

            game.Start().Run("wait 3", "click buttonStart", "click buttonCustom", "click buttonStartCustomGame", "wait 2");
            Assert.Equal(expected, BgmDecibel());
        }

        [Fact]
        public void RebindingInteractToFIsSavedAndRevertRemovesIt()
        {
            using var game = RoundTests.Custom(Small);
            game.Run("wait 2", "press <Keyboard>/escape", "click tabKeyConfigKeyMouse");
            var row = Object.FindObjectsOfType<ActionBindingUI>().First(r => r.GetKey() == "Interact" && r.transform.parent.parent.name == "KeyConfigKeyMousePage");
            EventSystem.current.Click(row.GetSelectable().gameObject);
            game.Run("wait 0.1", "press <Keyboard>/f", "wait 1");
            Assert.True(((Image)typeof(ActionBindingUI).GetField("overridedMark", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).enabled);

            game.Run("press <Keyboard>/escape");
            Assert.Contains("Interact::KeyboardMouse:<Keyboard>/f", File.ReadAllText(game.SavePath("keybindings.txt")));
            bool interacted = false;
            Actions.Interact.started += _ => interacted = true;
            game.Run("press <Keyboard>/f");
            Assert.True(interacted);

            game.Run("press <Keyboard>/escape", "click tabKeyConfigKeyMouse", "click KeyConfigKeyMousePage/buttonRevertToDefault", "press <Keyboard>/escape");
            Assert.DoesNotContain("Interact::", File.ReadAllText(game.SavePath("keybindings.txt")));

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
            Assert.Contains("[touchpadButton]", Engine.FindActive("TutorialTurn").GetComponent<TMPro.TMP_Text>().text);

            var helper = SingletonExisting<VirtualGamepad>.Instance.helper;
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
            Engine.FindActive("Preferences_float_volume.game").GetComponentInChildren<Slider>().value = 0.5f;
            Assert.Equal("SliderValueChanged", source.clip.name);
            Assert.Equal(0.75f, source.pitch);

            game.Run("click tabKeyConfigKeyMouse", "click KeyConfigKeyMousePage/buttonRevertToDefault");
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("tabMenu"));
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("KeyConfigKeyMousePage/buttonRevertToDefault"));
            Assert.Equal("ButtonClicked", source.clip.name);
            game.Run("wait 0.2");
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("tabMenu"));
            EventSystem.current.SetSelectedGameObject(Engine.FindActive("KeyConfigKeyMousePage/buttonRevertToDefault"));
            Assert.Equal("Select", source.clip.name);
        }
    }
}