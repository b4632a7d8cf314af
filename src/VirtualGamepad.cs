/*
 * Owns the game's input actions and hands them to an on-screen gamepad helper. Awake creates the
 * action set, lists the game actions and enables them. Start then waits for the helper to be set
 * up with all of them plus a quick-use subset, and afterwards sets IsReady. The enable and disable
 * methods act on that list, while OnEnable and OnDisable switch the whole Game action map.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Belvatia.Data.Singleton;
using Belvatia.Input;
using UnityEngine;
using UnityEngine.InputSystem;

public class VirtualGamepad : SingletonExisting<VirtualGamepad>
{
    public VirtualGamepadHelper helper;

    private MyInputActions inputActions;
    private MyInputActions.GameActions gameActions_;
    private bool isReady = false;

    public MyInputActions.GameActions gameActions => gameActions_;
    public bool IsReady => isReady;

    protected override void Awake()
    {
        base.Awake();

        // When the base reports this instance destroyed, Awake stops here without building any
        // actions.
        if (IsDestoyed)
        {
            return;
        }

        inputActions = new MyInputActions();

        gameActions_ = inputActions.Game;

        actions = new List<InputAction>()
        {
            gameActions.Move,
            gameActions.Look,
            gameActions.Interact,
            gameActions.Turn,
            gameActions.Run,
            gameActions.Crouch,
            gameActions.LeftItem,
            gameActions.RightItem,
            gameActions.ToggleRadioMode,
            gameActions.HoldBreath,
            gameActions.Pause,
        };

        EnableAllActions();
    }

    private async UniTask Start()
    {
        // Every listed action except Move and Look.
        var quickUseKeys = new List<InputAction>()
        {
            gameActions.Interact,
            gameActions.Turn,
            gameActions.Run,
            gameActions.Crouch,
            gameActions.LeftItem,
            gameActions.RightItem,
            gameActions.ToggleRadioMode,
            gameActions.HoldBreath,
            gameActions.Pause,
        };

        await helper.SetupAsync(actions, quickUseKeys);

        // IsReady stays false until the helper's setup finishes; if the setup throws, it is never
        // set.
        isReady = true;
    }

    /// <summary>
    /// Starts empty and is replaced in Awake; Start and the enable and disable methods read the
    /// list built there.
    /// </summary>
    private List<InputAction> actions = new List<InputAction>();

    public void EnableAllActions()
    {
        foreach (var action in actions)
        {
            action.Enable();
        }
    }

    public void DisableAllActions()
    {
        foreach (var action in actions)
        {
            action.Disable();
        }
    }

    /// <summary>
    /// Actions in allowedActions stay enabled; a null list disables everything.
    /// </summary>
    public void DisableAllActions(List<InputAction> allowedActions)
    {
        foreach (var action in actions)
        {
            if (!(allowedActions?.Contains(action) ?? false))
            {
                action.Disable();
            }
        }
    }

    /// <summary>
    /// Acts on the whole Game map rather than on the actions list.
    /// </summary>
    private void OnEnable()
    {
        gameActions.Enable();
    }

    private void OnDisable() {
        gameActions.Disable();
    }
}
