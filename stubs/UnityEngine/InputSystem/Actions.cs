// Stands in for the Input System's actions: bindings, action maps and assets, and the started/performed/canceled callbacks that bound controls raise.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Processors;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button
    }

    public sealed class InputAction
    {
        internal InputBinding[] bindingList = new InputBinding[0];
        readonly InputActionType type;
        Vector2 lastValue;
        bool inProgress;
        InputControl activeControl;
        int performedFrame = -1;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) this.AddBinding(new InputBinding { path = binding });
        }

        public string name { get; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList);
        public bool enabled { get; private set; }
        public bool triggered => performedFrame == Time.frameCount;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>A control already held when the action is enabled raises nothing until it changes.</summary>
        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            inProgress = false;
            // Unity makes an initial state check for Value actions, so a control already held when
            // the action is enabled raises started and performed in the next update. Here
            // lastValue takes in that held value, so nothing is raised.
            lastValue = Evaluate().value;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            bool wasInProgress = inProgress;
            Forget();
            if (wasInProgress) canceled?.Invoke(new CallbackContext(this, activeControl));
        }

        internal void Forget()
        {
            enabled = false;
            inProgress = false;
            InputSystem.enabledActions.Remove(this);
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default;
            var (value, amount, _) = Evaluate();
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)value;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)amount;
            // Any other type gives default in this stub. Unity throws when the requested type does
            // not match the value type of the bound control.
            return default;
        }

        /// <summary>After a control changed: a button starts and performs at its press point and cancels on release; a value performs on every change.</summary>
        internal void Refresh()
        {
            if (!enabled) return;
            var (value, amount, control) = Evaluate();
            if (value == lastValue) return;
            lastValue = value;
            bool actuated = type == InputActionType.Button ? amount >= 0.5f : amount > 0f;
            if (control != null) activeControl = control;
            var context = new CallbackContext(this, activeControl);
            if (actuated && !inProgress)
            {
                inProgress = true;
                started?.Invoke(context);
                Perform(context);
            }
            else if (actuated && type == InputActionType.Value)
            {
                Perform(context);
            }
            else if (!actuated && inProgress)
            {
                inProgress = false;
                canceled?.Invoke(context);
            }
        }

        void Perform(CallbackContext context)
        {
            performedFrame = Time.frameCount + 1;
            performed?.Invoke(context);
        }

        /// <summary>The strongest of the bound controls (effective paths), a 2D vector composite counting as one.</summary>
        (Vector2 value, float amount, InputControl control) Evaluate()
        {
            (Vector2 value, float amount, InputControl control) best = (Vector2.zero, 0f, null);
            for (int i = 0; i < bindingList.Length; i++)
            {
                var binding = bindingList[i];
                if (binding.isPartOfComposite) continue;
                if (binding.isComposite)
                {
                    var parts = new Dictionary<string, float>();
                    InputControl strongest = null;
                    for (int j = i + 1; j < bindingList.Length && bindingList[j].isPartOfComposite; j++)
                    {
                        foreach (var axis in InputSystem.FindControls(bindingList[j].effectivePath).OfType<AxisControl>())
                        {
                            parts.TryGetValue(bindingList[j].name ?? "", out float current);
                            if (axis.value <= current) continue;
                            parts[bindingList[j].name ?? ""] = axis.value;
                            strongest = axis;
                        }
                    }
                    float Part(string part) => parts.TryGetValue(part, out float v) ? v : 0f;
                    var vector = NormalizeVector2Processor.Process(new Vector2(Part("right") - Part("left"), Part("up") - Part("down")));
                    if (vector.magnitude > best.amount) best = (vector, vector.magnitude, strongest);
                    continue;
                }
                foreach (var control in InputSystem.FindControls(binding.effectivePath))
                {
                    if (control.magnitude <= best.amount) continue;
                    if (control is Vector2Control stick) best = (stick.value, stick.magnitude, stick);
                    else if (control is AxisControl axis) best = (new Vector2(axis.value, 0f), axis.value, axis);
                }
            }
            return best;
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control)
            {
                this.action = action;
                this.control = control;
            }

            public InputAction action { get; }
            public InputControl control { get; }

            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }
    }

    public struct InputBinding
    {
        public enum DisplayStringOptions
        {
        }

        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;

        /// <summary>
        /// The options and control arguments are ignored in this stub. Only the effective path
        /// decides the text.
        /// </summary>
        public string ToDisplayString(DisplayStringOptions options = 0, InputControl control = null) => InputControlPath.Describe(effectivePath, false);

        public override string ToString() => (string.IsNullOrEmpty(name) ? "" : name + ":") + effectivePath + (string.IsNullOrEmpty(groups) ? "" : "[" + groups + "]");
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(actionList.ToArray());

        public void Enable() => actionList.ForEach(a => a.Enable());

        public void Disable() => actionList.ForEach(a => a.Disable());
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps.ToArray());

        public void AddActionMap(InputActionMap map) => maps.Add(map);
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction target;

        public InputAction action => target;

        /// <summary>Host: a reference to an action, as a scene's inspector holds one.</summary>
        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.name = action?.name ?? "";
            reference.target = action;
            return reference;
        }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default)
        {
            var action = new InputAction(name, type);
            map.actionList.Add(action);
            return action;
        }

        /// <summary>Appends a binding; the parts of a composite follow it.</summary>
        public static void AddBinding(this InputAction action, InputBinding binding)
        {
            // Unity's AddBinding returns a syntax object for chaining further settings. This stub
            // returns nothing and only appends the binding.
            Array.Resize(ref action.bindingList, action.bindingList.Length + 1);
            action.bindingList[action.bindingList.Length - 1] = binding;
        }
    }
}
