// The GameScene's UIs and the managers beside them: HUD, kill and revive screens, pause menu with its tabs, in-game preferences and key config, dialogs, tutorials, give-up scene, music and sounds, materials, candles, preferences reflector.
using System.Collections.Generic;
using Belvatia.Localization;
using Belvatia.Preferences;
using Belvatia.UI.TabPage;
using Belvatia.UISound;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static GameHost.Scenes;

namespace GameHost
{
    internal static class GameUIs
    {
        /// <summary>
        /// Builds every piece in a fixed order on one shared Canvas. BuildPauseUI must run before
        /// the PreferencesReflector is made, because the PreferencesManager it returns is handed to
        /// the reflector at the end. Game effects go through the "Game" group and music through the
        /// "BGM" group.
        /// </summary>
        internal static void Build()
        {
            // Both groups share this one mixer. Every AudioSource made below is routed through one
            // of the two groups, so the mixer is the single point where game sound and music are
            // split.
            var mixer = new AudioMixer { name = "AudioMixer" };
            var game = new AudioMixerGroup { name = "Game", audioMixer = mixer };
            var bgm = new AudioMixerGroup { name = "BGM", audioMixer = mixer };
            // All screen UIs are parented under this transform. The give-up scene, the managers
            // and the tutorial trigger areas are made outside it.
            var canvas = Add<Canvas>("Canvas").transform;

            BuildGameUI(canvas);
            BuildKillUI(canvas, game);
            BuildReviveUI(canvas, game);
            BuildTutorials(canvas);
            // The PreferencesManager returned here is kept for the reflector at the end of Build.
            var manager = BuildPauseUI(canvas);
            BuildDialogs(canvas, game);
            BuildGiveUp(game);

            var other = Add<OtherSoundEffect>("OtherSoundEffect");
            Set(other, "audioSource", Source(other.gameObject, game));
            other.soundOpenExit = new OtherSoundEffect.SoundSettings { clip = Clip("OpenExit", 3f) };
            var music = Add<MusicManager>("MusicManager");
            music.audioSourceBGM = Source(music.gameObject, bgm);
            Set(music, "clipNormal", Clip("BGMNormal", 120f));
            Set(music, "clipEscape", Clip("BGMEscape", 60f));
            var uiSound = Add<UISoundManager>("UISoundManager");
            // Each string is the name of a clip member and also the source of the clip's name.
            // Substring(6) drops the six-letter "clipOn" prefix, so "clipOnSelect" loads "Select"
            // and "clipOnToggleOff" loads "ToggleOff". All seven use the same 0.2f argument.
            foreach (var clip in new[] { "clipOnSelect", "clipOnButtonClicked", "clipOnSliderValueChanged", "clipOnPointerDown", "clipOnPointerUp", "clipOnToggleOn", "clipOnToggleOff" })
            {
                Set(uiSound, clip, Clip(clip.Substring(6), 0.2f));
            }

            var materials = Add<MaterialManager>("MaterialManager");
            materials.matWallFormer = new Material { name = "WallFormer" };
            materials.matWallLatter = new Material { name = "WallLatter" };

            // The candle is made as a bare GameObject rather than through Add. Its Light child is
            // named "Fire". It is then passed to Engine.Prefab and given to the CandleManager as
            // its candlePrefab.
            var candle = new GameObject("Candle").AddComponent<Candle>();
            candle.fireGO = Add<Light>("Fire", candle.transform).gameObject;
            Engine.Prefab(candle.gameObject);
            var candles = Add<CandleManager>("CandleManager");
            Set(candles, "centerLight", Add<Light>("CenterLight", candles.transform));
            Set(candles, "candlePrefab", candle);

            var reflector = Add<PreferencesReflector>("PreferencesReflector");
            Set(reflector, "preferencesManager", manager);
            // Maps a 0..1 value linearly onto -80..0 decibels. A value of 1 gives 0 dB, 0 gives
            // -80 dB, and 0.5 gives -40 dB.
            reflector.valueToDecibelCurve = AnimationCurve.Linear(0f, -80f, 1f, 0f);
            // A null parent leaves this volume at the top of the scene rather than under the
            // canvas or another object.
            Set(reflector, "globalVolume", PostVolume("GlobalVolume", null));
        }

        /// <summary>
        /// Fills the HUD: texts, two icon rows, and the meters and on/off dots. Each icon row gets
        /// a container plus one Image created inside it and handed over as that row's template.
        /// </summary>
        static void BuildGameUI(Transform canvas)
        {
            var ui = Add<GameUI>("GameUI", canvas);
            Set(ui, "canvasGroup", ui.gameObject.AddComponent<CanvasGroup>());
            ui.interactableMessageText = Add<TextMeshProUGUI>("InteractableMessageText", ui.transform);
            ui.textTimeRecord = Add<TextMeshProUGUI>("TextTimeRecord", ui.transform);
            var figures = Add<RectTransform>("NailedEscapees", ui.transform);
            Set(ui, "rootOfNailedEscapee", figures);
            Set(ui, "nailedEscapeeTemplate", Add<Image>("NailedEscapeeIcon", figures));
            var nails = Add<RectTransform>("Nails", ui.transform);
            Set(ui, "rootOfNails", nails);
            Set(ui, "nailTemplate", Add<Image>("NailIcon", nails));
            // Both battery meters pass hideIfOne = false and so hide at zero, while the breath
            // meter hides when full.
            ui.meterLightBattery = Meter("MeterLightBattery", ui.transform, false);
            ui.onOffUILight = OnOff("OnOffLight", ui.transform);
            ui.meterRadioBattery = Meter("MeterRadioBattery", ui.transform, false);
            ui.onOffUIRadio = OnOff("OnOffRadio", ui.transform);
            ui.meterBreath = Meter("MeterBreath", ui.transform, true);
        }

        /// <summary>
        /// Creates a meter with a 100 by 12 root and a Content child that carries the meter Image.
        /// The two hide flags are always opposite. For example, hideIfOne = true gives hideIfZero =
        /// false.
        /// </summary>
        static MeterUI Meter(string name, Transform parent, bool hideIfOne)
        {
            var meter = Add<MeterUI>(name, parent);
            var root = Add<RectTransform>("Root", meter.transform);
            root.sizeDelta = new Vector2(100f, 12f);
            var content = Add<RectTransform>("Content", root);
            Set(meter, "root", root);
            Set(meter, "content", content);
            Set(meter, "meterImage", content.gameObject.AddComponent<Image>());
            Set(meter, "canvasGroup", meter.gameObject.AddComponent<CanvasGroup>());
            meter.hideIfZero = !hideIfOne;
            meter.hideIfOne = hideIfOne;
            return meter;
        }

        /// <summary>
        /// An on/off indicator holds a single "Dot" image child.
        /// </summary>
        static OnOffUI OnOff(string name, Transform parent)
        {
            var onOff = Add<OnOffUI>(name, parent);
            Set(onOff, "dot", Add<Image>("Dot", onOff.transform));
            return onOff;
        }

        /// <summary>
        /// Sets up the death screen with its visuals and sound. The hand-print template is created
        /// beside the HandPrints root, not inside it. All three clips play through one AudioSource
        /// on the KillUI object, routed to the given group.
        /// </summary>
        static void BuildKillUI(Transform canvas, AudioMixerGroup group)
        {
            var kill = Add<KillUI>("KillUI", canvas);
            Set(kill, "root", Add<RectTransform>("HandPrints", kill.transform));
            Set(kill, "handPrintTemplate", Add<Image>("HandPrint", kill.transform));
            Set(kill, "fillImage", Add<Image>("Fill", kill.transform));
            Set(kill, "textNumKilled", Add<TextMeshProUGUI>("TextNumKilled", kill.transform));
            Set(kill, "audioSource", Source(kill.gameObject, group));
            Set(kill, "clipHandPrints", Clip("HandPrints", 1f));
            Set(kill, "clipCardiogramStop", Clip("CardiogramStop", 3f));
            Set(kill, "clipCardiogramStopLoop", Clip("CardiogramStopLoop", 2f));
        }

        static void BuildReviveUI(Transform canvas, AudioMixerGroup group)
        {
            var revive = Add<ReviveUI>("ReviveUI", canvas);
            Set(revive, "canvasGroup", revive.gameObject.AddComponent<CanvasGroup>());
            Set(revive, "numberText", Add<TextMeshProUGUI>("NumberText", revive.transform));
            Set(revive, "leftArrow", Add<Image>("LeftArrow", revive.transform));
            Set(revive, "rightArrow", Add<Image>("RightArrow", revive.transform));
            // A Value action takes a 2D direction. For each keyboard scheme it gets a composite
            // binding followed by its four parts. The parts must come right after their composite,
            // so moving these AddBinding calls apart would break the composite.
            var navigate = new InputAction("Navigate", InputActionType.Value);
            foreach (var keys in new[] { new[] { "Arrows", "upArrow", "downArrow", "leftArrow", "rightArrow" }, new[] { "WASD", "w", "s", "a", "d" } })
            {
                navigate.AddBinding(new InputBinding { name = keys[0], path = "2DVector", isComposite = true });
                // Index i runs 1..4 over both the key array and the part names. For example, in
                // the WASD set i = 2 yields the part "down" bound to "<Keyboard>/s", and i = 4
                // yields "right" on "d". Index 0 of the key array names the composite instead.
                for (int i = 1; i < 5; i++)
                {
                    navigate.AddBinding(new InputBinding { name = new[] { "", "up", "down", "left", "right" }[i], path = "<Keyboard>/" + keys[i], groups = "KeyboardMouse", isPartOfComposite = true });
                }
            }
            // The gamepad stick and d-pad are plain bindings rather than composites. They sit
            // after both keyboard composites in the binding list.
            navigate.AddBinding(new InputBinding { path = "<Gamepad>/leftStick", groups = "Gamepad" });
            navigate.AddBinding(new InputBinding { path = "<Gamepad>/dpad", groups = "Gamepad" });
            Set(revive, "actionNavigate", InputActionReference.Create(navigate));
            Set(revive, "actionSubmit", UIAction("Submit", "<Keyboard>/enter", "<Gamepad>/buttonSouth"));
            Set(revive, "audioSource", Source(revive.gameObject, group));
            Set(revive, "clipCardiogramAliveLoop", Clip("CardiogramAliveLoop", 1f));
            // A separate child object gives audioSourceSE its own AudioSource, distinct from the
            // one on ReviveUI itself. The channel-switch and revived-voice clips are assigned
            // beside it. SetParent with false keeps the local transform at its defaults under
            // ReviveUI.
            var se = new GameObject("SE");
            se.transform.SetParent(revive.transform, false);
            Set(revive, "audioSourceSE", Source(se, group));
            Set(revive, "clipSwitchChannel", Clip("SwitchChannel", 0.3f));
            Set(revive, "clipRevivedVoice", Clip("RevivedVoice", 2f));
        }

        /// <summary>The tutorials (the first one shows the controls, with show.control), each with its action icons and an area at the start room.</summary>
        static void BuildTutorials(Transform canvas)
        {
            var parent = Add<RectTransform>("Tutorials", canvas);
            // The ids 0 and 1 tie each TutorialUI to the TutorialUIArea created with the same id.
            Tutorial(parent, 0, "Move", "Look", "Run", "Crouch", "Turn", "Interact");
            Tutorial(parent, 1, "LeftItem", "RightItem", "ToggleRadioMode", "HoldBreath");
        }

        /// <summary>
        /// Makes one tutorial panel with one action-sprite text per action name, in the given
        /// order, plus a trigger area with the same id. The area is not placed under the canvas.
        /// </summary>
        static void Tutorial(Transform parent, int id, params string[] actions)
        {
            var tutorial = Add<TutorialUI>("TutorialUI" + id, parent);
            tutorial.tutorialId = id;
            Set(tutorial, "canvasGroup", tutorial.gameObject.AddComponent<CanvasGroup>());
            foreach (var action in actions)
            {
                var icon = Add<TextMeshProUGUI>("Tutorial" + action, tutorial.transform).gameObject.AddComponent<TextForActionSprite>();
                icon.inputActionName = action;
                Set(icon, "textGroup", "pause");
                // "Move" is the only action built from four named bindings instead of one. Its
                // list follows the order up, left, down, right. It is also the only action that
                // gets an extra localized label, keyed "Move" in the "pause" group.
                if (action == "Move")
                {
                    icon.bindingNameList = new List<string> { "up", "left", "down", "right" };
                    LocalizedText("TutorialMoveLabel", tutorial.transform, "pause", "Move");
                }
                else
                {
                    // Every other action is given its own name as suffixKey and a single space as
                    // spacer2.
                    Set(icon, "suffixKey", action);
                    icon.spacer2 = " ";
                }
            }
            var area = Add<TutorialUIArea>("TutorialUIArea" + id);
            area.tutorialId = id;
            // The area uses the built-in Ignore Raycast layer, so its trigger volume is not hit by
            // ray casts.
            area.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            var trigger = area.gameObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            // With centre y = 1 and height 4, the box spans from y = -1 to y = 3 relative to the
            // area. It covers 8 by 8 units on the ground plane, centred on the area.
            trigger.center = new Vector3(0f, 1f, 0f);
            trigger.size = new Vector3(8f, 4f, 8f);
        }

        /// <summary>PauseUI with its tabs: the menu (continue, give up), the preferences form and its manager, the key config of keyboard and mouse, and of the pad.</summary>
        static PreferencesManager BuildPauseUI(Transform canvas)
        {
            var go = new GameObject("PauseUI");
            go.transform.SetParent(canvas, false);
            // The tab manager comes before PauseUI so that PauseUI's first Close hides the tab it selects on start.
            var tabs = go.AddComponent<TabPageManager>();
            var pause = go.AddComponent<PauseUI>();
            Set(pause, "canvasGroup", go.AddComponent<CanvasGroup>());
            Set(pause, "tabPageManager", tabs);
            var tabBar = Add<RectTransform>("Tabs", go.transform);

            var menuPage = Add<TabPageUI>("MenuPage", go.transform);
            var menu = menuPage.gameObject.AddComponent<PausePageUIMenu>();
            var buttonContinue = Button("buttonContinue", menuPage.transform, "pause", "continue");
            var buttonGiveup = Button("buttonGiveup", menuPage.transform, "pause", "giveup");
            buttonContinue.gameObject.AddComponent<UISoundButton>();
            buttonGiveup.gameObject.AddComponent<UISoundButton>();
            Set(menu, "tabPageUI", menuPage);
            Set(menu, "buttonContinue", buttonContinue);
            Set(menu, "buttonGiveup", buttonGiveup);
            var giveUp = Add<LocalizedString>("StringGiveUp", menuPage.transform);
            giveUp.group = "pause";
            giveUp.key = "giveup-confirm";
            Set(menu, "stringGiveUp", giveUp);
            // Sets the Continue button as the menu page's remembered selection.
            menuPage.lastSelected = buttonContinue.gameObject;

            var preferencesPage = Add<TabPageUI>("PreferencesPage", go.transform);
            var form = preferencesPage.gameObject.AddComponent<PreferencesUI>();
            // The preferences form and its manager sit on the same object as the preferences tab
            // page. The manager is also returned to Build for the PreferencesReflector.
            var manager = preferencesPage.gameObject.AddComponent<PreferencesManager>();
            manager.definition = Asset<PreferencesDefinition>("Preferences/InGame.json");
            // The title's custom-game form keeps the default preferences.txt; this one needs its own file.
            manager.saveIdentifier = "gamepreferences.txt";
            Set(manager, "preferencesUI", form);
            BuildPreferencesForm(form);
            Set(pause, "preferencesTabPage", preferencesPage);
            Set(pause, "preferencesUI", form);
            Set(pause, "preferencesManager", manager);

            var keyMousePage = Add<TabPageUI>("KeyConfigKeyMousePage", go.transform);
            var keyMouse = KeyConfig(keyMousePage, true);
            Set(pause, "keyConfKeyMouseTabPageUI", keyMousePage);
            Set(pause, "keyConfigUIOfKeyMouse", keyMouse);
            var gamepadPage = Add<TabPageUI>("KeyConfigGamepadPage", go.transform);
            var gamepad = KeyConfig(gamepadPage, false);
            Set(pause, "keyConfGamepadTabPageUI", gamepadPage);
            Set(pause, "keyConfigUIOfGamepad", gamepad);

            // The tab order is fixed by this list: menu, preferences, keyboard-and-mouse key
            // config, then gamepad key config. Each entry pairs a tab button in the Tabs bar with
            // its page.
            Set(tabs, "tabPageSettings", new List<TabPageManager.TabPageSetting>
            {
                new TabPageManager.TabPageSetting { tab = Tab("tabMenu", tabBar, "tab-menu"), tabPageUI = menuPage },
                new TabPageManager.TabPageSetting { tab = Tab("tabPreferences", tabBar, "tab-preferences"), tabPageUI = preferencesPage },
                new TabPageManager.TabPageSetting { tab = Tab("tabKeyConfigKeyMouse", tabBar, "keyconf-keymouse"), tabPageUI = keyMousePage },
                new TabPageManager.TabPageSetting { tab = Tab("tabKeyConfigGamepad", tabBar, "keyconf-gamepad"), tabPageUI = gamepadPage },
            });
            return manager;
        }

        /// <summary>
        /// A tab has two CanvasGroup children for its focused and unfocused looks, plus a label
        /// localized from the "pause" group by the given key.
        /// </summary>
        static TabUI Tab(string name, Transform parent, string key)
        {
            var tab = Add<TabUI>(name, parent);
            Set(tab, "focused", Add<CanvasGroup>("Focused", tab.transform));
            Set(tab, "unfocused", Add<CanvasGroup>("Unfocused", tab.transform));
            LocalizedText("Label", tab.transform, "pause", key);
            return tab;
        }

        /// <summary>
        /// Adds a KeyConfigUI to the page and sets exactly one of its two setup flags. It then
        /// supplies the pieces it is wired to: a message text, a Rows root, a revert button, a
        /// group header template and an action-binding row template.
        /// </summary>
        static KeyConfigUI KeyConfig(TabPageUI page, bool keyboardMouse)
        {
            var ui = page.gameObject.AddComponent<KeyConfigUI>();
            ui.setupKeyboardConfig = keyboardMouse;
            ui.setupGamepadConfig = !keyboardMouse;
            Set(ui, "messageText", Add<TextMeshProUGUI>("MessageText", page.transform));
            Set(ui, "root", Add<RectTransform>("Rows", page.transform));
            var revert = Button("buttonRevertToDefault", page.transform, "pause", "keyconf-revert");
            revert.gameObject.AddComponent<UISoundButton>();
            Set(ui, "buttonRevertToDefault", revert);
            var header = Add<RectTransform>("HeaderTemplate", page.transform);
            Add<TextMeshProUGUI>("Text", header);
            Set(ui, "templateUIGroupsHeader", header.gameObject);
            var row = Add<ActionBindingUI>("ActionBindingTemplate", page.transform);
            var button = Add<Button>("RebindButton", row.transform);
            // The rebind button's object also gets an Image. The binding text is placed under the
            // button, while the action text and the overridden mark sit on the row.
            button.gameObject.AddComponent<Image>();
            Set(row, "rebindButton", button);
            Set(row, "overridedMark", Add<Image>("OverridedMark", row.transform));
            Set(row, "textAction", Add<TextMeshProUGUI>("TextAction", row.transform));
            Set(row, "textBinding", Add<TextMeshProUGUI>("TextBinding", button.transform));
            Set(row, "textGroup", "pause");
            Set(ui, "templateUIActionBinding", row);
            return ui;
        }

        /// <summary>The document reader, the message box, the yes/no dialog and the holding-breath overlay.</summary>
        static void BuildDialogs(Transform canvas, AudioMixerGroup group)
        {
            var document = Add<DocumentUI>("DocumentUI", canvas);
            Set(document, "canvasGroup", document.gameObject.AddComponent<CanvasGroup>());
            Set(document, "textContents", Add<TextMeshProUGUI>("TextContents", document.transform));
            Set(document, "arrowPrev", Add<Image>("ArrowPrev", document.transform));
            Set(document, "textPrev", LocalizedText("TextPrev", document.transform, "game", "document-prev"));
            Set(document, "arrowNext", Add<Image>("ArrowNext", document.transform));
            Set(document, "textNext", LocalizedText("TextNext", document.transform, "game", "document-next"));
            // Rises linearly from 0 at time 0 to 1 at time 1. For example, it evaluates to 0.25 at
            // time 0.25.
            Set(document, "blinkCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            var dots = Add<RectTransform>("PageDots", document.transform);
            Set(document, "pageDotsRoot", dots);
            Set(document, "pageDotTemplate", Add<Image>("PageDot", dots));
            Set(document, "audioSource", Source(document.gameObject, group));

            var message = Add<MessageUI>("MessageUI", canvas);
            Set(message, "canvasGroup", message.gameObject.AddComponent<CanvasGroup>());
            message.titleText = Add<TextMeshProUGUI>("TitleText", message.transform);
            // Uses the same Enter and gamepad south-button bindings as ReviveUI's submit action.
            Set(message, "submitAction", UIAction("Submit", "<Keyboard>/enter", "<Gamepad>/buttonSouth"));

            var yesNo = Add<YesNoUI>("YesNoUI", canvas);
            Set(yesNo, "canvasGroup", yesNo.gameObject.AddComponent<CanvasGroup>());
            yesNo.titleText = Add<TextMeshProUGUI>("TitleText", yesNo.transform);
            yesNo.buttonYes = Button("buttonYes", yesNo.transform, "pause", "yes");
            yesNo.buttonNo = Button("buttonNo", yesNo.transform, "pause", "no");
            yesNo.buttonYes.gameObject.AddComponent<UISoundButton>();
            yesNo.buttonNo.gameObject.AddComponent<UISoundButton>();

            var breath = Add<HoldingBreathUI>("HoldingBreathUI", canvas);
            breath.canvasGroup = breath.gameObject.AddComponent<CanvasGroup>();
        }

        /// <summary>The give-up scene, apart from the level: a figure that drops, its light, camera, volume and sound.</summary>
        static void BuildGiveUp(AudioMixerGroup group)
        {
            var giveUp = Add<GiveUpScript>("GiveUpScript");
            // Places the give-up root 100 units below the origin. The figure, light, camera and
            // volume created as its children are set up there.
            giveUp.transform.position = new Vector3(0f, -100f, 0f);
            giveUp.rb = Add<Rigidbody>("GiveUpFigure", giveUp.transform);
            giveUp.lgt = Add<Light>("GiveUpLight", giveUp.transform);
            giveUp.virtualCamera = Add<CinemachineVirtualCamera>("GiveUpCamera", giveUp.transform);
            giveUp.volume = PostVolume("GiveUpVolume", giveUp.transform);
            giveUp.audioSource = Source(giveUp.gameObject, group);
            giveUp.audioSource.clip = Clip("GiveUp", 3f);
        }

        /// <summary>
        /// Each call creates a fresh VolumeProfile, names it after the volume with a "Profile"
        /// suffix, and adds four overrides to it: film grain, bloom, URP motion blur and color
        /// adjustments. Both the global volume and the give-up volume get their own profile this
        /// way.
        /// </summary>
        static Volume PostVolume(string name, Transform parent)
        {
            var volume = Add<Volume>(name, parent);
            volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.profile.name = name + "Profile";
            volume.profile.components.Add(ScriptableObject.CreateInstance<FilmGrain>());
            volume.profile.components.Add(ScriptableObject.CreateInstance<Bloom>());
            volume.profile.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.MotionBlur>());
            volume.profile.components.Add(ScriptableObject.CreateInstance<ColorAdjustments>());
            return volume;
        }

        /// <summary>
        /// Adds a LocalizedTMProUGUI to the object that Localized returns, then returns the
        /// TextMeshProUGUI found on that same object. GetComponent yields null if that object
        /// carries none.
        /// </summary>
        static TextMeshProUGUI LocalizedText(string name, Transform parent, string group, string key) =>
            Localized(name, parent, group, key).gameObject.AddComponent<LocalizedTMProUGUI>().GetComponent<TextMeshProUGUI>();

        /// <summary>
        /// Each call adds a new AudioSource, so calling it twice on one object leaves two sources
        /// there. Output is sent to the given mixer group.
        /// </summary>
        static AudioSource Source(GameObject go, AudioMixerGroup group)
        {
            var source = go.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = group;
            return source;
        }

    }
}
