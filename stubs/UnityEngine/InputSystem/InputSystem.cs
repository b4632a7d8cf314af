// Stands in for the Input System's entry points: its devices, control paths and lookups; the host presses controls through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>
        /// Exactly these three devices, made once. Unity adds and removes devices as they connect
        /// and disconnect.
        /// </summary>
        static readonly InputDevice[] deviceList = { Keyboard.current, Mouse.current, Gamepad.current };
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebindings = new List<InputActionRebindingExtensions.RebindingOperation>();

        static InputSystem()
        {
            Engine.AddResetter(Forget);
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(deviceList);

        public static InputControl FindControl(string path) => FindControls(path).FirstOrDefault();

        /// <summary>Host: presses a button or key, e.g. "&lt;Keyboard&gt;/e".</summary>
        public static void Press(string path) => SetAxis(path, 1f);

        public static void Release(string path) => SetAxis(path, 0f);

        /// <summary>Host: sets a stick, d-pad or pointer delta; a delta reads for the next frame only.</summary>
        public static void SetValue(string path, Vector2 value)
        {
            if (!(FindControl(path) is Vector2Control control)) throw new ArgumentException("No Vector2 control at " + path);
            if (control is DeltaControl delta)
            {
                delta.lastFrame = Time.frameCount + 1;
                Engine.AddSystem(EndDeltas);
            }
            control.Set(value);
            Changed(control);
        }

        static void SetAxis(string path, float value)
        {
            if (!(FindControl(path) is AxisControl control)) throw new ArgumentException("No button at " + path);
            control.Set(value);
            Changed(control);
        }

        static void Changed(InputControl control)
        {
            bool actuated = control is Vector2Control ? control.magnitude > 0f : control.magnitude >= 0.5f;
            if (actuated)
            {
                foreach (var rebinding in rebindings.ToList()) rebinding.Offer(control);
            }
            foreach (var action in enabledActions.ToList()) action.Refresh();
        }

        static void EndDeltas()
        {
            var delta = Mouse.current.delta;
            if (delta.value == Vector2.zero || Time.frameCount < delta.lastFrame) return;
            delta.Set(Vector2.zero);
            Changed(delta);
        }

        /// <summary>Engine.Reset starts a new world: actions, rebindings and held controls are forgotten.</summary>
        static void Forget()
        {
            foreach (var action in enabledActions.ToList()) action.Forget();
            rebindings.Clear();
            foreach (var control in deviceList.SelectMany(d => d.Tree())) control.Clear();
        }

        /// <summary>Every control that a path names: "&lt;Layout&gt;", a name, an alias or "*" at each level.</summary>
        internal static IEnumerable<InputControl> FindControls(string path)
        {
            if (string.IsNullOrEmpty(path)) return Enumerable.Empty<InputControl>();
            var parts = path.TrimStart('/').Split('/');
            IEnumerable<InputControl> found = deviceList.Where(d => Matches(d, parts[0]));
            foreach (var part in parts.Skip(1)) found = found.SelectMany(c => c.children).Where(c => Matches(c, part));
            return found.ToList();
        }

        static bool Matches(InputControl control, string part)
        {
            // Unity path syntax beyond layouts, names, aliases and "*" is not understood in this
            // stub. For example, a usage in braces such as {Submit} is compared as a name and
            // matches nothing.
            if (part == "*") return true;
            if (part.StartsWith("<") && part.EndsWith(">")) return IsLayout(control, part.Substring(1, part.Length - 2));
            return string.Equals(control.name, part, StringComparison.OrdinalIgnoreCase)
                || control.aliasList.Any(a => string.Equals(a.ToString(), part, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A layout matches its own controls and those based on it (a key is a button, a stick a Vector2).</summary>
        internal static bool IsLayout(InputControl control, string layout)
        {
            switch (layout.ToLowerInvariant())
            {
                case "button": return control is ButtonControl;
                case "axis": return control is AxisControl;
                case "vector2": return control is Vector2Control;
                default: return string.Equals(control.layout, layout, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions
        {
        }

        /// <summary>
        /// The options and control arguments are ignored in this stub.
        /// </summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = 0, InputControl control = null) => Describe(path, true);

        /// <summary>"&lt;Keyboard&gt;/leftShift" reads "Left Shift [Keyboard]".</summary>
        internal static string Describe(string path, bool withDevice)
        {
            if (string.IsNullOrEmpty(path)) return "";
            var control = InputSystem.FindControl(path);
            var parts = path.TrimStart('/').Split('/');
            string text = control?.displayName ?? parts.Last();
            if (!withDevice || parts.Length < 2) return text;
            return text + " [" + (control?.device.displayName ?? parts[0].Trim('<', '>')) + "]";
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;

        internal ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count => array?.Length ?? 0;

        public TValue this[int index] => array[index];

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return array[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct InternedString
    {
        /// <summary>
        /// This stub has no equality of its own, so two values compare by their exact text. Unity's
        /// InternedString compares them ignoring case.
        /// </summary>
        readonly string text;

        internal InternedString(string text)
        {
            this.text = text;
        }

        public override string ToString() => text ?? "";
    }
}

namespace UnityEngine.InputSystem.Processors
{
    internal static class NormalizeVector2Processor
    {
        internal static Vector2 Process(Vector2 value) => value.normalized;
    }
}
