// Stands in for the class that the Input System generates from MyInputActions.inputactions: the "Game" map, built in code.
using UnityEngine;
using UnityEngine.InputSystem;

public class MyInputActions
{
    private const string KeyboardMouse = "KeyboardMouse";
    private const string Gamepad = "Gamepad";

    private readonly InputActionMap m_Game;
    private readonly InputAction m_Game_Move;
    private readonly InputAction m_Game_Look;
    private readonly InputAction m_Game_Interact;
    private readonly InputAction m_Game_Turn;
    private readonly InputAction m_Game_Run;
    private readonly InputAction m_Game_Crouch;
    private readonly InputAction m_Game_LeftItem;
    private readonly InputAction m_Game_RightItem;
    private readonly InputAction m_Game_ToggleRadioMode;
    private readonly InputAction m_Game_HoldBreath;
    private readonly InputAction m_Game_Pause;

    public InputActionAsset asset { get; }

    public MyInputActions()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "MyInputActions";
        m_Game = new InputActionMap("Game");
        asset.AddActionMap(m_Game);

        m_Game_Move = m_Game.AddAction("Move", InputActionType.Value);
        m_Game_Move.AddBinding(new InputBinding { name = "WASD", path = "2DVector", isComposite = true });
        AddPart(m_Game_Move, "up", "<Keyboard>/w");
        AddPart(m_Game_Move, "down", "<Keyboard>/s");
        AddPart(m_Game_Move, "left", "<Keyboard>/a");
        AddPart(m_Game_Move, "right", "<Keyboard>/d");
        m_Game_Move.AddBinding(new InputBinding { path = "<Gamepad>/leftStick", groups = Gamepad });

        m_Game_Look = AddAction("Look", InputActionType.Value, "<Mouse>/delta", "<Gamepad>/rightStick");
        m_Game_Interact = AddAction("Interact", InputActionType.Button, "<Keyboard>/e", "<Gamepad>/buttonSouth");
        m_Game_Turn = AddAction("Turn", InputActionType.Button, "<Keyboard>/r", "<Gamepad>/buttonNorth");
        m_Game_Run = AddAction("Run", InputActionType.Button, "<Keyboard>/leftShift", "<Gamepad>/leftStickPress");
        m_Game_Crouch = AddAction("Crouch", InputActionType.Button, "<Keyboard>/c", "<Gamepad>/buttonEast");
        m_Game_LeftItem = AddAction("LeftItem", InputActionType.Button, "<Mouse>/leftButton", "<Gamepad>/leftTrigger");
        m_Game_RightItem = AddAction("RightItem", InputActionType.Button, "<Mouse>/rightButton", "<Gamepad>/rightTrigger");
        m_Game_ToggleRadioMode = AddAction("ToggleRadioMode", InputActionType.Button, "<Keyboard>/tab", "<Gamepad>/buttonWest");
        m_Game_HoldBreath = AddAction("HoldBreath", InputActionType.Button, "<Keyboard>/space", "<Gamepad>/rightShoulder");
        m_Game_Pause = AddAction("Pause", InputActionType.Button, "<Keyboard>/escape", "<Gamepad>/start");
    }

    private InputAction AddAction(string name, InputActionType type, string keyboardMouse, string gamepad)
    {
        var action = m_Game.AddAction(name, type);
        action.AddBinding(new InputBinding { path = keyboardMouse, groups = KeyboardMouse });
        action.AddBinding(new InputBinding { path = gamepad, groups = Gamepad });
        return action;
    }

    private static void AddPart(InputAction action, string name, string path)
    {
        action.AddBinding(new InputBinding { name = name, path = path, groups = KeyboardMouse, isPartOfComposite = true });
    }

    public GameActions Game => new GameActions(this);

    public struct GameActions
    {
        private readonly MyInputActions m_Wrapper;

        public GameActions(MyInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Move => m_Wrapper.m_Game_Move;
        public InputAction Look => m_Wrapper.m_Game_Look;
        public InputAction Interact => m_Wrapper.m_Game_Interact;
        public InputAction Turn => m_Wrapper.m_Game_Turn;
        public InputAction Run => m_Wrapper.m_Game_Run;
        public InputAction Crouch => m_Wrapper.m_Game_Crouch;
        public InputAction LeftItem => m_Wrapper.m_Game_LeftItem;
        public InputAction RightItem => m_Wrapper.m_Game_RightItem;
        public InputAction ToggleRadioMode => m_Wrapper.m_Game_ToggleRadioMode;
        public InputAction HoldBreath => m_Wrapper.m_Game_HoldBreath;
        public InputAction Pause => m_Wrapper.m_Game_Pause;

        public void Enable() => m_Wrapper.m_Game.Enable();

        public void Disable() => m_Wrapper.m_Game.Disable();
    }
}
