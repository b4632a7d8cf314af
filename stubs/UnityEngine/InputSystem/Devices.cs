// Stands in for the Input System's controls and devices: the keyboard, mouse and gamepad that the host presses, with their buttons, sticks and deltas.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputControl parent;
        internal readonly List<InputControl> children = new List<InputControl>();
        internal InternedString[] aliasList = new InternedString[0];

        public string name { get; internal set; }
        public string layout { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => (parent == null ? "" : parent.path) + "/" + name;
        public string displayName => Words(name);
        /// <summary>
        /// Always the same as displayName in this stub. Unity's layouts can give a shorter name for
        /// some controls, such as the gamepad shoulders.
        /// </summary>
        public string shortDisplayName => displayName;
        public ReadOnlyArray<InternedString> aliases => new ReadOnlyArray<InternedString>(aliasList);

        /// <summary>The path below the device, e.g. "leftStick/left".</summary>
        internal string relativePath => parent == null ? "" : parent.parent == null ? name : parent.relativePath + "/" + name;
        internal virtual float magnitude => 0f;

        internal T Add<T>(T control, string name, string layout, params string[] aliases) where T : InputControl
        {
            control.name = name;
            control.layout = layout;
            control.parent = this;
            control.device = device;
            control.aliasList = aliases.Select(a => new InternedString(a)).ToArray();
            children.Add(control);
            return control;
        }

        internal IEnumerable<InputControl> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));

        internal virtual void Clear()
        {
        }

        public override string ToString() => layout + ":" + path;

        static string Words(string text)
        {
            var words = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (i == 0) words.Append(char.ToUpperInvariant(text[i]));
                else if (char.IsUpper(text[i])) words.Append(' ').Append(text[i]);
                else words.Append(text[i]);
            }
            return words.ToString();
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl
    {
        internal InputDevice(string name)
        {
            this.name = layout = name;
            device = this;
        }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Only these keys exist in this stub, while Unity's keyboard has many more. A path that
        /// names any other key finds no control.
        /// </summary>
        static readonly string[] keyNames = ("a b c d e f g h i j k l m n o p q r s t u v w x y z 1 2 3 4 5 6 7 8 9 0 space enter tab escape backspace "
            + "leftShift rightShift leftCtrl rightCtrl leftAlt rightAlt upArrow downArrow leftArrow rightArrow").Split(' ');

        internal readonly ButtonControl anyKey;

        /// <summary>
        /// Always present in this stub, and the same goes for Mouse.current and Gamepad.current. In
        /// Unity, current is null when no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        Keyboard() : base("Keyboard")
        {
            anyKey = Add(new ButtonControl(), "anyKey", "AnyKey");
            foreach (var key in keyNames) Add(new KeyControl(), key, "Key");
        }

        public KeyControl aKey => Key("a");
        public KeyControl dKey => Key("d");
        public KeyControl eKey => Key("e");
        public KeyControl qKey => Key("q");
        public KeyControl leftArrowKey => Key("leftArrow");
        public KeyControl rightArrowKey => Key("rightArrow");
        public KeyControl leftShiftKey => Key("leftShift");

        KeyControl Key(string key) => (KeyControl)children.First(c => c.name == key);

        internal void RefreshAnyKey() => anyKey.Set(children.OfType<KeyControl>().Any(k => k.isPressed) ? 1f : 0f);
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name) : base(name)
        {
            delta = Add(new DeltaControl(), "delta", "Delta");
            position = Add(new Vector2Control(), "position", "Vector2");
        }

        public DeltaControl delta { get; }
        public Vector2Control position { get; }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();

        /// <summary>
        /// Unity's mouse also has scroll, forward and back controls. Here only the three buttons
        /// are added to delta and position.
        /// </summary>
        Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl(), "leftButton", "Button");
            rightButton = Add(new ButtonControl(), "rightButton", "Button");
            Add(new ButtonControl(), "middleButton", "Button");
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new Gamepad();

        Gamepad() : base("Gamepad")
        {
            Add(new ButtonControl(), "buttonSouth", "Button", "a", "cross");
            Add(new ButtonControl(), "buttonEast", "Button", "b", "circle");
            Add(new ButtonControl(), "buttonWest", "Button", "x", "square");
            Add(new ButtonControl(), "buttonNorth", "Button", "y", "triangle");
            leftShoulder = Add(new ButtonControl(), "leftShoulder", "Button");
            rightShoulder = Add(new ButtonControl(), "rightShoulder", "Button");
            foreach (var button in new[] { "leftTrigger", "rightTrigger", "leftStickPress", "rightStickPress", "start", "select" })
            {
                Add(new ButtonControl(), button, "Button");
            }
            leftStick = Add(new StickControl(), "leftStick", "Stick");
            leftStick.AddDirections();
            Add(new StickControl(), "rightStick", "Stick").AddDirections();
            dpad = Add(new DpadControl(), "dpad", "Dpad");
            dpad.AddDirections();
        }

        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public StickControl leftStick { get; }
        public DpadControl dpad { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;

        public override float ReadValue() => value;

        internal override float magnitude => Mathf.Abs(value);

        internal virtual void Set(float newValue) => value = newValue;

        internal override void Clear() => value = 0f;
    }

    public class ButtonControl : AxisControl
    {
        int pressFrame = -1;

        public bool isPressed => value >= 0.5f;

        /// <summary>The host presses between frames, so the press belongs to the next frame.</summary>
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        internal override void Set(float newValue)
        {
            if (!isPressed && newValue >= 0.5f) pressFrame = Time.frameCount + 1;
            value = newValue;
            if (parent is DpadControl dpad) dpad.value = dpad.FromDirections();
            if (this is KeyControl && device is Keyboard keyboard) keyboard.RefreshAnyKey();
        }

        internal override void Clear()
        {
            value = 0f;
            pressFrame = -1;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    /// <summary>
    /// Unity's Vector2Control has x and y axis children. This stub has none, so a path such as
    /// "&lt;Gamepad&gt;/leftStick/x" finds nothing.
    /// </summary>
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        /// <summary>Up, down, left and right buttons of a stick or d-pad.</summary>
        internal ButtonControl[] directions;

        public override Vector2 ReadValue() => value;

        internal override float magnitude => value.magnitude;

        internal void AddDirections() =>
            directions = new[] { "up", "down", "left", "right" }.Select(d => Add(new ButtonControl(), d, "Button")).ToArray();

        internal Vector2 FromDirections() => new Vector2(directions[3].value - directions[2].value, directions[0].value - directions[1].value);

        internal void Set(Vector2 newValue)
        {
            if (directions != null)
            {
                directions[0].Set(Mathf.Max(0f, newValue.y));
                directions[1].Set(Mathf.Max(0f, -newValue.y));
                directions[2].Set(Mathf.Max(0f, -newValue.x));
                directions[3].Set(Mathf.Max(0f, newValue.x));
            }
            value = newValue;
        }

        internal override void Clear() => value = Vector2.zero;
    }

    public class StickControl : Vector2Control
    {
        public ButtonControl left => directions[2];
        public ButtonControl right => directions[3];
    }

    public class DpadControl : Vector2Control
    {
        public ButtonControl left => directions[2];
        public ButtonControl right => directions[3];
    }

    public class DeltaControl : Vector2Control
    {
        /// <summary>The frame after which the host's delta returns to zero.</summary>
        internal int lastFrame;
    }
}
