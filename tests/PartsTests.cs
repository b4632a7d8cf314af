/*
 * Tests scene-placed components on their own, without a full round: the input rebinding list and
 * its manager, the addressable prefab helpers, platform-filtered objects and singletons, the
 * material and mesh accessors, the debug helpers and the path debugger. Each test opens a GameRun
 * in a using block and creates objects inside Engine.Build. It fills private serialized fields
 * through Scenes.Set, then advances the engine with game.Run, Engine.Frame or Engine.RunSeconds.
 * Only after that does it assert on object state and on the captured game.Output, so the order of
 * steps inside each test matters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belvatia;
using Belvatia.AddressableAssets;
using Belvatia.Input;
using Belvatia.Input.UI;
using Belvatia.Nintendo.Switch;
using Belvatia.Platform;
using Cysharp.Threading.Tasks;
using GameHost;
using JaldeRa;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Parts that a scene places and no game code calls (L13-L16, the debug helpers).</summary>
    public class PartsTests
    {
        /// <summary>
        /// Jump is bound twice, on the keyboard in group "keymouse" and on the gamepad in group
        /// "gamepad". Move has a gamepad binding only, and Submit sits in a separate UI map. These
        /// group strings are what the rebinding rows group by and what the saved file records.
        /// </summary>
        static InputActionAsset Keys()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            var player = new InputActionMap("Player");
            var jump = player.AddAction("Jump", InputActionType.Button);
            jump.AddBinding(new InputBinding { path = "<Keyboard>/space", groups = "keymouse" });
            jump.AddBinding(new InputBinding { path = "<Gamepad>/buttonSouth", groups = "gamepad" });
            player.AddAction("Move", InputActionType.Value).AddBinding(new InputBinding { path = "<Gamepad>/leftStick", groups = "gamepad" });
            asset.AddActionMap(player);
            var ui = new InputActionMap("UI");
            ui.AddAction("Submit").AddBinding(new InputBinding { path = "<Keyboard>/enter", groups = "keymouse" });
            asset.AddActionMap(ui);
            return asset;
        }

        /// <summary>
        /// The manager is pointed at the "Player" map. The first test expects lookups to reach only
        /// that map, so a lookup for Submit from the UI map comes back empty.
        /// </summary>
        static InputActionsManager Manager()
        {
            var manager = new GameObject("inputs").AddComponent<InputActionsManager>();
            Scenes.Set(manager, "inputActionAsset", Keys());
            Scenes.Set(manager, "targetInputActionMapName", "Player");
            return manager;
        }

        static TextMeshProUGUI Label(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// With no name, this returns the text of the first TMP_Text under the row, which suits
        /// headers holding a single label. With a name, it picks the child with that GameObject
        /// name. First throws if nothing matches, which fails the test.
        /// </summary>
        static string Shown(Transform row, string name = null) => row.GetComponentsInChildren<TMP_Text>().First(t => name == null || t.name == name).text;

        [Fact]
        public void RebindingListRebindsSavesUnderTheUserAndLoadsInANewWorld()
        {
            using var game = new GameRun();
            InputActionsManager manager = null;
            InputRebindingsUI ui = null;
            Transform root = null;
            // The header and row objects are marked with Engine.Prefab so that the UI can clone
            // them under root, one header per control scheme followed by that scheme's rows.
            Engine.Build(() =>
            {
                manager = Manager();
                new GameObject("events").AddComponent<EventSystem>();
                var header = Engine.Prefab(new GameObject("header"));
                Label("title", header.transform);
                var row = Engine.Prefab(new GameObject("row")).AddComponent<InputRebindingsUIElement>();
                row.button = row.gameObject.AddComponent<Button>();
                Scenes.Set(row, "overridedMark", row.gameObject.AddComponent<Image>());
                Scenes.Set(row, "textAction", Label("action", row.transform));
                Scenes.Set(row, "textBinding", Label("binding", row.transform));
                ui = new GameObject("rebindings").AddComponent<InputRebindingsUI>();
                root = new GameObject("root").transform;
                Scenes.Set(ui, "inputActionsManager", manager);
                Scenes.Set(ui, "textMessage", Label("message", ui.transform));
                Scenes.Set(ui, "root", root);
                Scenes.Set(ui, "prefabHeader", header);
                Scenes.Set(ui, "prefabElement", row);
                // The first entry sets no scheme name, and the test expects it to give the
                // "Keyboard & Mouse" header with the keymouse bindings. The second entry gives
                // "Gamepad" with Jump and Move.
                ui.controlSchemeHeaderInfoList = new List<InputRebindingsUI.ControlSchemeHeaderInfo>
                {
                    new InputRebindingsUI.ControlSchemeHeaderInfo(),
                    new InputRebindingsUI.ControlSchemeHeaderInfo { controlSchemeName = "gamepad", headerName = "Gamepad" },
                };
            });
            // The list is expected to be filled only after a short wait, so root is read after
            // this point.
            game.Run("wait 0.1");

            // The expected order is index 0 "Keyboard & Mouse", 1 Jump (keyboard), 2 "Gamepad", 3
            // Jump (pad), 4 Move (pad). Later clicks use indexes 1 and 4, and index 3 is used to
            // check that the gamepad Jump row stays unmarked.
            var rows = Enumerable.Range(0, root.childCount).Select(root.GetChild).ToList();
            Assert.Equal(new[] { "Keyboard & Mouse", "Jump", "Gamepad", "Jump", "Move" }, rows.Select(r => Shown(r)));
            Assert.Equal("Space [Keyboard]", Shown(rows[1], "binding"));
            Assert.True(manager.GetInputActionByName("Jump").HasValue);
            Assert.False(manager.GetInputActionByName("Submit").HasValue);
            // Match turns the optional result into the action itself, or null if the action is
            // missing.
            var jump = manager.GetInputActionByName("Jump").Match(a => a, () => null);

            // Clicking a row starts an interactive rebind: the manager waits, the action is
            // disabled meanwhile and the message label asks for input.
            EventSystem.current.Click(rows[1].gameObject);
            Assert.True(manager.IsWaitingRebind);
            Assert.False(jump.enabled);
            Assert.Equal("Waiting for your input", Shown(ui.transform));
            // The wait lets the rebind complete. After it the message is cleared, the row shows
            // the new key and its overridedMark image turns on. Row 3 stays off because only the
            // keymouse binding of Jump changed.
            game.Run("press <Keyboard>/f", "wait 0.5");
            Assert.False(manager.IsWaitingRebind);
            Assert.Equal("", Shown(ui.transform));
            Assert.Equal("F [Keyboard]", Shown(rows[1], "binding"));
            Assert.True(rows[1].GetComponent<Image>().enabled);
            Assert.False(rows[3].GetComponent<Image>().enabled);
            // The counter proves the action is enabled again and now fires on F.
            int jumps = 0;
            jump.performed += _ => jumps++;
            game.Run("press <Keyboard>/f");
            Assert.Equal(1, jumps);

            // Pressing Escape during a rebind cancels it and leaves the earlier override of F in
            // place.
            EventSystem.current.Click(rows[1].gameObject);
            game.Run("press <Keyboard>/escape", "wait 0.5");
            Assert.False(manager.IsWaitingRebind);
            Assert.Equal("<Keyboard>/f", jump.bindings[0].effectivePath);

            // On the Move row, a gamepad button press leaves the manager still waiting. Only
            // deflecting the right stick completes the rebind.
            EventSystem.current.Click(rows[4].gameObject);
            game.Run("press <Gamepad>/buttonSouth", "wait 0.5");
            Assert.True(manager.IsWaitingRebind);
            InputSystem.SetValue("<Gamepad>/rightStick", new Vector2(1f, 0f));
            game.Run("wait 0.5");
            InputSystem.SetValue("<Gamepad>/rightStick", Vector2.zero);
            Assert.Equal("Right Stick [Gamepad]", Shown(rows[4], "binding"));

            // SaveBindings writes to a file keyed by the user id "_defuser", the default id
            // asserted in a later test. Only overridden bindings are stored, so the unchanged
            // gamepad Jump binding is absent.
            manager.SaveBindings();
            var saved = InputActionsManager.Rebindings.ReadFromJsonString(File.ReadAllText(game.SavePath("keyconf@_defuser.txt"))).rebindings;
            Assert.Equal(new[] { "Jump keymouse <Keyboard>/f", "Move gamepad <Gamepad>/rightStick" }, saved.Select(r => r.action + " " + r.groups + " " + r.overridePath));

            // Engine.Reset drops the world, and a fresh manager built afterwards must apply the
            // saved overrides. The effective paths come out in binding order: Jump keyboard, Jump
            // pad, then Move.
            Engine.Reset();
            Engine.Build(() => manager = Manager());
            var loaded = manager.Actions.SelectMany(a => a.bindings).Select(b => b.effectivePath);
            Assert.Equal(new[] { "<Keyboard>/f", "<Gamepad>/buttonSouth", "<Gamepad>/rightStick" }, loaded);
        }

        [Fact]
        public void RebindingACompositeChangesNothingAndLeavesTheActionsEnabled()
        {
            using var game = new GameRun();
            InputActionsManager manager = null;
            Engine.Build(() => manager = Manager());
            var move = manager.GetInputActionByName("Move").Match(a => a, () => null);
            var jump = manager.GetInputActionByName("Jump").Match(a => a, () => null);
            // The composite is appended after Move's gamepad binding, so it sits at index 1.
            move.AddBinding(new InputBinding { name = "WASD", path = "2DVector", isComposite = true });

            // Rebinding a composite is expected to do nothing. No wait starts, neither action is
            // disabled, and a later key press leaves the composite path unchanged.
            manager.Rebind(move, move.bindings[1], null);
            Assert.False(manager.IsWaitingRebind);
            Assert.True(move.enabled && jump.enabled);
            game.Run("press <Keyboard>/f", "wait 0.5");
            Assert.Equal("2DVector", move.bindings[1].effectivePath);
        }

        [Fact]
        public void AddressableHelpersLoadInstantiateAndReleaseFromTheRegistry()
        {
            using var game = new GameRun();
            GameObject a = null;
            PrefabLoader loader = null;
            PrefabInstantiater one = null;
            PrefabsInstantiater all = null;
            Engine.Build(() =>
            {
                a = Engine.Prefab(new GameObject("A"));
                // Registry keys "a" and "b" are what each AssetReferenceGameObject below resolves
                // through.
                Addressables.Register("a", a);
                Addressables.Register("b", Engine.Prefab(new GameObject("B")));
                loader = new GameObject("loader").AddComponent<PrefabLoader>();
                Scenes.Set(loader, "prefabRef", new AssetReferenceGameObject("a"));
                one = new GameObject("one").AddComponent<PrefabInstantiater>();
                Scenes.Set(one, "prefabRef", new AssetReferenceGameObject("b"));
                all = new GameObject("all").AddComponent<PrefabsInstantiater>();
                Scenes.Set(all, "prefabReferences", new List<AssetReferenceGameObject> { new AssetReferenceGameObject("a"), new AssetReferenceGameObject("b") });
                Scenes.Set(all, "instantiateOnStart", true);
            });
            // Loading is asynchronous, so the loader is not ready straight after the build.
            Assert.False(loader.IsReady);
            GameObject spawned = null;
            // The local async function stores the instance once it arrives. Forget starts it
            // without awaiting, so spawned stays null until the engine advances.
            async UniTaskVoid Spawn() => spawned = await one.InstantiateAsync(new Vector3(1f, 2f, 3f), Quaternion.identity);
            Spawn().Forget();
            // The dictionary is keyed by the selector passed to SetupAsync, here the prefab's
            // name. That gives keys "A" and "B", not the registry keys.
            var dict = new AddressablePrefabDictManager<string, Transform>();
            Scenes.Set(dict, "references", new List<AssetReferenceGameObject> { new AssetReferenceGameObject("a"), new AssetReferenceGameObject("b") });
            var setup = dict.SetupAsync(prefab => prefab.name);
            // 0.2 seconds is enough for every pending load and instantiate started above to
            // finish.
            Engine.RunSeconds(0.2f);

            Assert.True(loader.IsReady);
            Assert.Same(a, loader.Prefab);
            Assert.Equal("B(Clone)", spawned.name);
            Assert.Equal(new Vector3(1f, 2f, 3f), spawned.transform.position);
            // With instantiateOnStart set, one clone is made per reference, in list order.
            var made = all.GetGameObjects();
            Assert.Equal(new[] { "A(Clone)", "B(Clone)" }, made.Select(g => g.name));
            Assert.True(setup.IsCompletedSuccessfully && dict.IsReady);
            Assert.Same(a.transform, dict.GetPrefabOf("A"));
            var fromDict = dict.Instantiate("B");
            Assert.True(fromDict.gameObject.activeInHierarchy);

            // The dictionary's and the single instantiater's ReleaseAll are expected to destroy
            // their instances. Destroying the "all" object is expected to take its clones with it.
            dict.ReleaseAll();
            one.ReleaseAll();
            Object.Destroy(one.gameObject);
            Object.Destroy(all.gameObject);
            // Unity destroys objects at the end of a frame, so time must pass before checking. A
            // destroyed object then compares equal to null.
            Engine.RunSeconds(0.05f);
            Assert.True(fromDict == null);
            Assert.True(spawned == null);
            Assert.All(made, g => Assert.True(g == null));
            // None of the release steps may write a line containing the "Addressables: " marker.
            Assert.DoesNotContain("Addressables: ", game.Output);
        }

        [Fact]
        public void PcBuildDropsSwitchOnlyObjectsShowsTheStrapGuideOnceAndTakesTheDefaultUser()
        {
            using var game = new GameRun();
            var objects = new Dictionary<string, GameObject>();
            void Place(string name, bool forSwitch, bool forPC, bool destroy)
            {
                // The tuple assignment sets the three platform flags in one statement. The
                // GameObject is also kept by name so it can be checked after a possible destroy.
                var part = (objects[name] = new GameObject(name)).AddComponent<PlatformedGameObject>();
                (part.forSwitch, part.forPC, part.destroy) = (forSwitch, forPC, destroy);
            }
            Engine.Build(() =>
            {
                Place("switchOnly", true, false, true);
                Place("switchOnlyHidden", true, false, false);
                Place("both", true, true, true);
                Place("pc", false, true, true);
            });
            // One frame is expected to apply the platform filter for a PC build. A switch-only
            // object with destroy set is destroyed, one without destroy is only deactivated, and
            // any object flagged for PC stays active.
            Engine.Frame();
            Assert.True(objects["switchOnly"] == null);
            Assert.False(objects["switchOnlyHidden"].activeSelf);
            Assert.True(objects["both"].activeSelf && objects["pc"].activeSelf);

            // Instance must return the same object on every access. A second manager added by hand
            // is expected to be destroyed after a frame.
            var guide = ControllerStrapGuideManager.Instance;
            Assert.Same(guide, ControllerStrapGuideManager.Instance);
            var second = new GameObject("another").AddComponent<ControllerStrapGuideManager>();
            // Show logs only once until Reset is called, so the second Show adds no line and the
            // Show after Reset adds exactly one.
            guide.Show();
            guide.Show();
            Assert.Single(Regex.Matches(game.Output, "Show ControllerStrapGuide"));
            guide.Reset();
            guide.Show();
            Assert.Equal(2, Regex.Matches(game.Output, "Show ControllerStrapGuide").Count);
            Engine.Frame();
            Assert.True(second == null);
            Assert.True(NintendoAccountManager.Instance.IsReady);

            // Without an initialized SteamManager, the user id falls back to "_defuser". Once it
            // is initialized with a set id, that id is returned as a string.
            Assert.Equal("_defuser", PlatformUtil.GetUserID());
            try
            {
                SteamManager.Initialized = true;
                Steamworks.SteamUser.SteamId = 76561198000000001;
                Assert.Equal("76561198000000001", PlatformUtil.GetUserID());
            }
            finally
            {
                // These are static values, so they are restored in finally to keep later tests on
                // the default user even when an assertion fails.
                SteamManager.Initialized = false;
                Steamworks.SteamUser.SteamId = 0;
            }
        }

        [Fact]
        public void AccessorsEditInstancedMaterialsAndMeshesAndDestroyThemWithTheComponent()
        {
            using var game = new GameRun();
            var red = new Material { name = "red" };
            var shape = new Mesh { name = "shape" };
            var prop = new GameObject("prop");
            var renderer = prop.AddComponent<Renderer>();
            renderer.materials = new[] { red, new Material { name = "blue" } };
            var filter = prop.AddComponent<MeshFilter>();
            filter.mesh = shape;

            // Attaching from the GameObject and from its Renderer returns the same accessor
            // component.
            var materials = MaterialAccessor.Attach(prop);
            Assert.Same(materials, MaterialAccessor.Attach(renderer));
            // The steps run in order. Every material first gets its index and green, then With
            // overwrites material 0 with red. The result is red with index 0 and green with index
            // 1.
            materials.ForEachWithIndex((material, index) => material.SetFloat("_Index", index));
            materials.ForEach(material => material.SetColor("_Color", Color.green));
            materials.With(list => list[0].SetColor("_Color", Color.red));
            var used = renderer.materials;
            // The accessor edits instanced copies. The renderer now holds a different object than
            // red, and red itself keeps its default colour.
            Assert.NotSame(red, used[0]);
            Assert.Equal(Color.red, used[0].GetColor("_Color"));
            Assert.Equal(Color.green, used[1].GetColor("_Color"));
            Assert.Equal(1f, used[1].GetFloat("_Index"));
            Assert.Equal(default(Color), red.GetColor("_Color"));

            // The mesh accessor works the same way. With hands over a copy that the filter now
            // uses, not the original shape.
            var meshes = MeshAccessor.Attach(prop);
            Assert.Same(meshes, MeshAccessor.Attach(filter));
            Mesh edited = null;
            meshes.With(mesh => edited = mesh);
            Assert.NotSame(shape, edited);
            Assert.Same(edited, filter.mesh);

            // Destroying the accessors is expected to destroy the instanced materials and mesh
            // too, while the originals survive.
            Object.Destroy(materials);
            Object.Destroy(meshes);
            Engine.RunSeconds(0.05f);
            Assert.True(used[0] == null && used[1] == null && edited == null);
            Assert.False(red == null || shape == null);

            // Attach on an object with no Renderer returns null and logs the object's name.
            Assert.Null(MaterialAccessor.Attach(new GameObject("bare")));
            Assert.Contains("bare has no Renderer", game.Output);
        }

        [Fact]
        public void DebugHelpersPrintSaveSnapBackAndForceTheTimeScale()
        {
            using var game = new GameRun();
            BelvaTiaLibDemoScript demo = null;
            ShowInputAtlasMappingData atlas = null;
            ResetPosition drifting = null;
            Engine.Build(() =>
            {
                new GameObject("libTest").AddComponent<BelvaTiaLibTest>();
                demo = new GameObject("demo").AddComponent<BelvaTiaLibDemoScript>();
                new GameObject("switch").AddComponent<JaldeRaSwitchScript>();
                atlas = new GameObject("atlas").AddComponent<ShowInputAtlasMappingData>();
                var mapping = ScriptableObject.CreateInstance<InputAtlasMappingData>();
                mapping.inputAtlasMapList.Add(new InputAtlasMappingData.InputAtlasMap { atlasName = "pad_a" });
                mapping.inputAtlasMapList.Add(new InputAtlasMappingData.InputAtlasMap { atlasName = "key_e" });
                atlas.inputAtlasMappingDataList = new List<InputAtlasMappingData> { mapping };
                atlas.tmpro = atlas.gameObject.AddComponent<TextMeshProUGUI>();
                drifting = new GameObject("drifting").AddComponent<ResetPosition>();
                drifting.transform.position = new Vector3(1f, 0f, 0f);
                new GameObject("speed").AddComponent<TimeScaleAdjuster>().timeScale = 2f;
            });
            // The text is expected to be ready right after the build. Each map's atlasName becomes
            // a sprite tag followed by "abc", in list order.
            Assert.Equal("<sprite name=\"pad_a\">abc<sprite name=\"key_e\">abc", atlas.tmpro.text);
            demo.PrintText("printed by the demo");
            // After one frame, the time scale holds the adjuster's value of 2.
            Engine.Frame();
            Assert.Equal(2f, Time.timeScale);
            // A z of 4 is left alone, but a z of 6 snaps the object back to where it started, at
            // (1, 0, 0).
            drifting.transform.position = new Vector3(1f, 0f, 4f);
            Engine.Frame();
            Assert.Equal(new Vector3(1f, 0f, 4f), drifting.transform.position);
            drifting.transform.position = new Vector3(1f, 0f, 6f);
            Engine.Frame();
            Assert.Equal(new Vector3(1f, 0f, 0f), drifting.transform.position);
            // Setting the time scale to 0 lasts only until the next frame, when the adjuster
            // forces 2 again.
            Time.timeScale = 0f;
            Engine.Frame();
            Assert.Equal(2f, Time.timeScale);
            // Running 2.4 seconds gives the timed debug helpers time to write their output and the
            // save file.
            Engine.RunSeconds(2.4f);

            var lines = game.Output.Split('\n').Select(l => l.Trim()).ToList();
            // Exactly 100 single-digit lines must appear before the "TestRandom done" line.
            Assert.Equal(100, lines.TakeWhile(l => l != "TestRandom done").Count(l => Regex.IsMatch(l, @"^\d$")));
            Assert.Contains("printed by the demo", lines);
            var writes = lines.Where(l => l.StartsWith("Write: ")).ToList();
            var reads = lines.Where(l => l.StartsWith("Read: ")).ToList();
            Assert.Equal(2, writes.Count);
            // "Write: " is 7 characters and "Read: " is 6, so the substrings compare the payloads
            // only. The values read back must match the values written, in the same order.
            Assert.Equal(writes.Select(w => w.Substring(7)), reads.Select(r => r.Substring(6)));
            Assert.True(File.Exists(game.SavePath("save")));
        }

        [Fact]
        public void PathDebuggerSendsOrWarpsTheAgentToTheClickedSpotWhileShiftIsHeld()
        {
            using var game = new GameRun();
            PathDebugger debugger = null;
            Engine.Build(() =>
            {
                var wall = new GameObject("wall").AddComponent<BoxCollider>();
                wall.transform.position = new Vector3(0f, 0f, 10f);
                wall.size = new Vector3(4f, 4f, 2f);
                debugger = new GameObject("debugger").AddComponent<PathDebugger>();
                debugger.cam = new GameObject("camera").AddComponent<Camera>();
                // A layer mask value of 1 covers only layer 0, which is where the wall is.
                debugger.layerMask = new LayerMask { value = 1 };
                debugger.agentHelper = new GameObject("agent").AddComponent<NavMeshAgentHelper>();
                debugger.agentHelper.transform.position = new Vector3(3f, 0f, 0f);
            });
            var agent = debugger.agentHelper.transform;
            InputSystem.SetValue("<Mouse>/position", new Vector2(Screen.width / 2f, Screen.height / 2f));
            // Without Shift held, a left click must leave the agent at its starting point.
            game.Run("press <Mouse>/leftButton", "wait 1");
            Assert.Equal(new Vector3(3f, 0f, 0f), agent.position);

            // With Shift held, a right click warps the agent at once. The camera at the origin
            // looks down +z through the screen centre and hits the wall's front face at z = 10 −
            // 2/2 = 9, which gives (0, 0, 9).
            InputSystem.Press("<Keyboard>/leftShift");
            game.Run("press <Mouse>/rightButton");
            Assert.Equal(new Vector3(0f, 0f, 9f), agent.position);
            InputSystem.SetValue("<Mouse>/position", Vector2.zero);
            // A Shift left click moves the agent over time instead of warping it, so the test
            // waits 3 seconds and allows 0.1 units of slack.
            game.Run("press <Mouse>/leftButton", "wait 3");
            Assert.True(Vector3.Distance(Vector3.zero, agent.position) < 0.1f);
        }
    }
}
