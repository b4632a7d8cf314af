/*
 * Loads the actions of one named action map from an input action asset, enables them, and runs
 * interactive rebinding that records key overrides. Overrides are saved to and loaded from a JSON
 * file through Platform.IO. Awake builds the action list and lookup tables first, then enables the
 * actions, hooks any debug prints, loads saved overrides and only then sets IsReady. Rebind
 * disables every managed action while it listens and re-enables them when the operation completes
 * or is cancelled. Only a successful Rebind marks the bindings as modified, and SaveBindings
 * writes nothing until that has happened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using System;

namespace Belvatia.Input
{
    public class InputActionsManager : MonoBehaviour
    {
        /// <summary>
        /// Only maps whose name equals targetInputActionMapName exactly contribute actions; if none
        /// match, actions stays empty and every name lookup returns Empty.
        /// </summary>
        [SerializeField] InputActionAsset inputActionAsset = default;
        [SerializeField] string targetInputActionMapName = default;

        [Header("Properties")]
        public bool  enableActionsOnAwake = true;
        /// <summary>
        /// Seconds a rebind keeps listening after a first match, so that a better-fitting control
        /// can replace it before the binding is applied.
        /// </summary>
        public float waitingTimeForBinding = 0.25f;
        /// <summary>
        /// Control path that cancels an interactive rebind instead of being bound.
        /// </summary>
        public string bindingForCancel = "<Keyboard>/escape";

        [Header("Bindings Serialization")]
        public string saveFileIdentifier = "keyconf";
        /// <summary>
        /// Chooses between a per-user file name and one shared name; see MakeSaveIdentifier.
        /// </summary>
        public bool   savePerUser        = true;
        public bool   loadOnAwake        = true;
        

        [Header("Debug")]
        public bool verbose = default;
        public bool printOnActionsPerformed = default;

        /// <summary>
        /// Filled by ResetActionsList and read by enable, disable, save and load, so it must be
        /// built before any of them run.
        /// </summary>
        List<InputAction> actions = new List<InputAction>();

        bool isReady = false;
        public bool IsReady {
            get {
                return isReady;
            }
        }

        public UnityEvent onBindingStatusChanged = new UnityEvent();

        /// <summary>
        /// ResetActionsList has to run first, because EnableAllActions, the print hooks and the
        /// loader all walk the actions list it fills.
        /// </summary>
        void Awake()
        {
            ResetActionsList();

            if (enableActionsOnAwake) {
                EnableAllActions();
            }

            // Handlers are attached once here to the actions present at Awake; ResetActionsList
            // later refills the list from the same asset but adds no handlers.
            if (printOnActionsPerformed) {
                foreach (var _act in actions) {
                    _act.performed += (_ctx) =>
                    {
                        print(_act.name + " was performed");
                    };
                }
            }


            if (loadOnAwake) {
                LoadBindingsWithOverride();
            }

            // Set last, so IsReady stays false until any saved overrides have been applied.
            isReady = true;
        }


        public IReadOnlyList<InputAction> Actions {
            get {
                return actions;
            }
        }

        /// <summary>
        /// Looks the name up in nameActionDict and wraps the action in an Optional, which is Empty
        /// when no managed action has that exact name.
        /// </summary>
        public Data.Optional.Optional<InputAction> GetInputActionByName(string actionName)
        {
            InputAction result;
            if (nameActionDict.TryGetValue(actionName, out result)) {
                return Data.Optional.Optional<InputAction>.Create(result);
            }
            else {
                return Data.Optional.Optional<InputAction>.Empty();
            }
        }

        void EnableAllActions()
        {
            foreach (var action in actions) {
                action.Enable();
            }
        }

        void DisableAllActions()
        {
            foreach (var action in actions) {
                action.Disable();
            }
        }

        /// <summary>
        /// Both dictionaries are replaced on every ResetActionsList call rather than cleared.
        /// </summary>
        Dictionary<string, InputAction> nameActionDict = null;
        Dictionary<string, InputBinding> actionBindingDict = null;

        /// <summary>
        /// Set only by a successful Rebind; loading overrides from file leaves it false, so an
        /// untouched session never rewrites the save file.
        /// </summary>
        bool bindingsAreModified = false;

        bool isWaitingBind = false;
        public bool IsWaitingRebind => isWaitingBind;


        /// <summary>
        /// Rebuilds the action list from the asset and the two lookups from that list; with
        /// duplicate keys the later entry wins.
        /// </summary>
        void ResetActionsList()
        {
            actions.Clear();
            foreach (var actionMap in inputActionAsset.actionMaps) {
                if (actionMap.name != targetInputActionMapName) {
                    continue;
                }
                foreach (var action in actionMap.actions) {
                    actions.Add(action);
                }
            }


            nameActionDict = new Dictionary<string, InputAction>();
            foreach (var action in actions) {
                nameActionDict[action.name] = action;
            }

            actionBindingDict = new Dictionary<string, InputBinding>();
            for (int i = 0; i < actions.Count; i++) {
                var action = actions[i];
                foreach (var binding in action.bindings) {
                    // Key is "action@groups@bindingName"; an unnamed Gamepad binding of "Jump"
                    // gives "Jump@Gamepad@". InputBinding is a struct, so stored values are
                    // copies, and rebuilding refreshes their override paths.
                    actionBindingDict[action.name + "@" + binding.groups + "@" + binding.name] = binding;
                }
            }
        }



        /// <summary>
        /// All managed actions are disabled first so that pressing the new control does not also
        /// trigger gameplay while the rebind listens; every exit path enables them again.
        /// </summary>
        public void Rebind(InputAction action, InputBinding targetBinding, Action<string> onApply)
        {
            DisableAllActions();
            var rebind = action.PerformInteractiveRebinding().WithBindingGroup(targetBinding.groups);

            var control = InputSystem.FindControl(targetBinding.path);
            // No control matches a composite or a device that is not connected: nothing is
            // rebound, and the actions come back at once.
            if (control == null) {
                rebind.Dispose();
                EnableAllActions();
                return;
            }
            printIfVerbose("control.layout: " + control.layout);

            // The layout of the control currently bound restricts which kind of control the rebind
            // will accept, so a stick slot is not rebound to a button or the reverse.
            if (control.layout == "Vector2" || control.layout == "Stick") {
                rebind.WithExpectedControlType(control.layout);
            }
            if (control.layout == "Key" || control.layout == "Button") {
                rebind.WithExpectedControlType("Key");
                rebind.WithExpectedControlType("Button");
            }
            if (control.layout == "Axis") {
                rebind.WithExpectedControlType("Axis");
            }

            // Pressing the cancel control ends the operation through OnCancel, which leaves the
            // old binding in place.
            rebind.WithCancelingThrough(bindingForCancel);
            rebind.OnMatchWaitForAnother(waitingTimeForBinding);
            rebind.OnApplyBinding((op, path) =>
            {

                // Overrides bindings in the target's group whose original path matches the
                // target's path, then reports the chosen path to the caller and marks the bindings
                // as needing a save.
                action.ApplyBindingOverride(path, targetBinding.groups, targetBinding.path);
                onApply?.Invoke(path);
                bindingsAreModified = true;
                printIfVerbose(path);
            });

            // Complete and cancel share the same cleanup: release the operation, re-enable
            // actions, clear the waiting flag and notify listeners.
            rebind.OnComplete((op) =>
            {
                op.Dispose();
                EnableAllActions();
                isWaitingBind = false;
                onBindingStatusChanged?.Invoke();
            });

            rebind.OnCancel((op) =>
            {
                op.Dispose();
                EnableAllActions();
                isWaitingBind = false;
                onBindingStatusChanged?.Invoke();
            });

            // The flag is raised after Start, and listeners are told at once, so a UI can show
            // that the manager is waiting for input.
            rebind.Start();
            isWaitingBind = true;
            onBindingStatusChanged?.Invoke();
        }

        public string MakeSaveIdentifier()
        {
            if (savePerUser) {
                return saveFileIdentifier + "@" + Platform.PlatformUtil.GetUserID() + ".txt";
            }
            else {
                return saveFileIdentifier + ".txt";
            }

        }

        [ContextMenu("Save to file")]
        public void SaveBindings() 
        {
            // Returns without writing when nothing was rebound in this session.
            if (bindingsAreModified == false) {
                return;
            }

            Rebindings rebindings = new Rebindings();
            foreach (var action in actions) {
                foreach (var binding in action.bindings) {
                    // Only bindings that carry an override different from their original path are
                    // written; unmodified bindings are left out of the file.
                    if (binding.overridePath == null || binding.overridePath == binding.path) {
                        continue;
                    }

                    var _rebinding = new Rebinding();
                    _rebinding.action = action.name;
                    _rebinding.binding = binding.name;
                    _rebinding.groups = binding.groups;
                    _rebinding.overridePath = binding.overridePath;
                    rebindings.rebindings.Add(_rebinding);

                    if (verbose) {
                        string text = "";
                        text += "=====\n";
                        text += "Binding display name: " + binding.ToDisplayString() + "\n";
                        text += "Binding toString(): " + binding.ToString() + "\n";
                        text += "Action name: " + action.name + "\n";
                        text += "Binding name: " + binding.name + "\n";
                        text += "Binding groups: " + binding.groups + "\n";
                        text += "Binding override path: " + binding.overridePath + "\n";
                        printIfVerbose(text);
                    }
                }
            }

            // The whole file is replaced each time, so the saved set is the current overrides, not
            // an accumulation.
            Platform.IO.WriteText(MakeSaveIdentifier(), rebindings.ToJsonString());
        }

        [ContextMenu("Load from file")]
        public void LoadBindingsWithOverride()
        {
            // Same name as SaveBindings, so savePerUser must have the same value when saving and
            // loading.
            var saveFileName = MakeSaveIdentifier();

            bool exists = Platform.IO.Exists(saveFileName);
            printIfVerbose($"LoadBindingsWithOverride {exists}");

            if (exists == false) {
                return;
            }

            string jsonString = Platform.IO.ReadText(saveFileName);
            var rebindings = Rebindings.ReadFromJsonString(jsonString);

            // Each saved record is matched by action name, then by groups, then by binding name;
            // an action is disabled while its overrides change and enabled again afterward.
            foreach (var rebinding in rebindings.rebindings) {
                foreach (var action in actions) {
                    if (action.name != rebinding.action) {
                        continue;
                    }
                    printIfVerbose(action.name);
                    action.Disable();

                    foreach (var binding in action.bindings) {
                        printIfVerbose(binding.groups + " =? " + rebinding.groups);
                        if (binding.groups != rebinding.groups) {
                            continue;
                        }
                        printIfVerbose(binding.name + " =? " + rebinding.binding);

                        // An empty binding name in a record matches every binding of that action
                        // in the group, so {"Jump", "", "Gamepad", path} overrides each Gamepad
                        // binding of Jump.
                        if (string.IsNullOrEmpty(rebinding.binding) == false && binding.name != rebinding.binding) {
                            continue;
                        }

                        var bindingIndex = action.GetBindingIndex(binding);
                        printIfVerbose(bindingIndex.ToString());
                        printIfVerbose("Apply " + action.name + ", " + binding.groups + ", " + rebinding.overridePath);
                        // Applies the saved path to bindings in the record's group that still have
                        // this binding's original path.
                        action.ApplyBindingOverride(rebinding.overridePath, rebinding.groups, binding.path);
                    }

                    action.Enable();
                }
            }
            
            // Re-enables every action, including any that no saved record touched.
            EnableAllActions();

            // Rebuilds the lookup dictionaries after the overrides so their stored binding copies
            // carry the new override paths.
            ResetActionsList();
        }

        void printIfVerbose(string text)
        {
            if (verbose) {
                print(text);
            }
        }


        [Serializable]
        public class Rebindings
        {
            /// <summary>
            /// Serialized by JsonUtility, which writes public fields of Serializable classes; the
            /// list is the only field, so the file is an object holding one array.
            /// </summary>
            public List<Rebinding> rebindings = new List<Rebinding>();

            public string ToJsonString()
            {
                return JsonUtility.ToJson(this, true);
            }

            public static Rebindings ReadFromJsonString(string jsonString)
            {
                return JsonUtility.FromJson<Rebindings>(jsonString);
            }
        }

        /// <summary>
        /// One saved override: the action and binding names and groups that locate the binding,
        /// plus the path that replaces it.
        /// </summary>
        [Serializable]
        public class Rebinding
        {
            public string action;
            public string binding;
            public string groups;
            public string overridePath;
        }
    }
}
