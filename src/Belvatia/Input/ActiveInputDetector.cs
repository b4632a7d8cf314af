/*
 * Tracks which kind of device the player used last (keyboard, mouse or gamepad) and reports when
 * that changes. Awake builds one input action for each enabled device kind, and each action's
 * performed callback goes to Detected. Detected stores the new type and raises onInputTypeChanged
 * only when it differs from the stored one. Other code reaches the component through Instance,
 * which reuses one found in the scene or creates a new GameObject to hold it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Belvatia.Input
{
    public class ActiveInputDetector : MonoBehaviour
    {
        /// <summary>
        /// The explicit values matter because activeInputType starts at its default of 0. A fresh
        /// component therefore reports Keyboard until another device is used or the inspector sets
        /// a different value.
        /// </summary>
        public enum InputType
        {
            Keyboard = 0,
            Mouse    = 1,
            Gamepad  = 2,
        }

        public class UnityEventInputType : UnityEvent<InputType> {}

        static ActiveInputDetector instance;

        public static ActiveInputDetector Instance
        {
            get
            {
                // The search runs only while the cached reference is null. Unity's overloaded
                // equality makes a destroyed component compare equal to null, so the next access
                // searches again or creates a new object.
                if (instance == null)
                {
                    instance = FindObjectOfType<ActiveInputDetector>();
                    if (instance == null)
                    {
                        GameObject go = new GameObject("ActiveInputDetector");
                        instance = go.AddComponent<ActiveInputDetector>();
                    }
                }
                return instance;
            }
        }

        public bool detectKeyboard       = true;
        public bool detectMouseButtons   = true;
        public bool detectGamepadButtons = true;
        /// <summary>
        /// Unlike the three flags above, this one is off by default, so moving a stick does not
        /// switch the type to Gamepad unless it is enabled.
        /// </summary>
        public bool detectGamepadSticks;

        public InputType activeInputType;
        public InputType ActiveInputType => activeInputType;

        public UnityEventInputType onInputTypeChanged = new UnityEventInputType();

        public bool IsGamepadActive  => activeInputType == InputType.Gamepad;
        public bool IsMouseActive    => activeInputType == InputType.Mouse;
        public bool IsKeyboardActive => activeInputType == InputType.Keyboard;

        /// <summary>
        /// The flags are read only here, so changing them after Awake does not add or remove any
        /// action.
        /// </summary>
        void Awake()
        {
            if (detectKeyboard)
            {
                InputAction keyboardAction = new InputAction(type: InputActionType.Value, binding: "/<Keyboard>/anyKey");
                keyboardAction.performed += ctx => Detected(InputType.Keyboard);
                keyboardAction.Enable();
            }

            if (detectMouseButtons)
            {
                InputAction mouseAction = new InputAction(type: InputActionType.Value, binding: "/<Mouse>/<Button>");
                mouseAction.performed += ctx => Detected(InputType.Mouse);
                mouseAction.Enable();
            }

            if (detectGamepadButtons)
            {
                InputAction gamepadButtonAction = new InputAction(type: InputActionType.Value, binding: "/<Gamepad>/<Button>");
                gamepadButtonAction.performed += ctx => Detected(InputType.Gamepad);
                gamepadButtonAction.Enable();
            }

            if (detectGamepadSticks)
            {
                InputAction gamepadStickAction = new InputAction(type: InputActionType.Value, binding: "/<Gamepad>/<Stick>");
                gamepadStickAction.performed += ctx => Detected(InputType.Gamepad);
                gamepadStickAction.Enable();
            }
        }

        void Detected(InputType inputType)
        {
            // Repeated input of the same type returns early, so listeners hear only transitions
            // such as Keyboard to Gamepad, not every press.
            if (inputType == activeInputType) return;

            activeInputType = inputType;
            onInputTypeChanged?.Invoke(inputType);
        }
    }
}
