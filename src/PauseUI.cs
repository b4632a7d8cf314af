/*
 * Singleton that owns the pause screen, toggled by the Pause action of VirtualGamepad. Open and
 * Close switch audio, tab pages, canvas alpha and the cursor together, then raise OnOpenClose.
 * Start hooks the tab pages so that focusing one selects its first control, and leaving
 * preferences saves changed settings. While either KeyConfigUI waits for a rebind, tabs are locked
 * and Close does nothing.
 */
using DG.Tweening;
using Belvatia.Data.Singleton;
using Belvatia.UI.TabPage;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;

public class PauseUI : SingletonExisting<PauseUI>
{
    [SerializeField]
    private CanvasGroup       canvasGroup;

    [SerializeField]
    private TabPageManager    tabPageManager;

    [SerializeField]
    private TabPageUI         preferencesTabPage;

    [SerializeField]
    private Belvatia.Preferences.PreferencesUI        preferencesUI;

    [SerializeField]
    private Belvatia.Preferences.PreferencesManager   preferencesManager;

    [SerializeField]
    private TabPageUI         keyConfKeyMouseTabPageUI;

    [SerializeField]
    private KeyConfigUI             keyConfigUIOfKeyMouse;

    [SerializeField]
    private TabPageUI         keyConfGamepadTabPageUI;

    [SerializeField]
    private KeyConfigUI             keyConfigUIOfGamepad;

    public event Action<bool> OnOpenClose;

    private bool isOpen;
    /// <summary>
    /// Mirrors the key-config waiting flag and is set only by OnBindingStatusChanged.
    /// </summary>
    private bool isClosingLocked;//Pause中の入力をロックしている場合に遅延閉じる処理する時に使う

    protected override void Awake()
    {
        base.Awake();
        if (IsDestoyed) return;
    }

    private void Start()
    {
        // Starts closed, which also locks and hides the cursor and runs a key-binding save.
        Close();

        preferencesTabPage.OnFocused += () => 
        {
            var selectables = preferencesUI.GetSelectables();
            if (selectables.Count > 0)
            {
                selectables[0]?.Select();
            }
        };

        //戻って設定を閉じた時は設定を保存する
        preferencesTabPage.OnUnfocused += () => 
        {
            // Saves only when the manager reports changes, so leaving the page without edits
            // writes no file.
            if (preferencesManager.IsChanged)
            {
                preferencesManager.SaveToFile();
            }
        };

        keyConfigUIOfKeyMouse.OnBindingStatusChanged += OnBindingStatusChanged;
        keyConfigUIOfGamepad.OnBindingStatusChanged += OnBindingStatusChanged;

        keyConfKeyMouseTabPageUI.OnFocused += () => 
        {
            var selectables = keyConfigUIOfKeyMouse.GetSelectables();
            selectables.ElementAt(0)?.Select();
        };

        keyConfGamepadTabPageUI.OnFocused += () => 
        {
            var selectables = keyConfigUIOfGamepad.GetSelectables();
            selectables.ElementAt(0)?.Select();
        };

        // Subscribes to started, so each press toggles the screen once.
        SingletonExisting<VirtualGamepad>.Instance.gameActions.Pause.started += TogglePauseByButton;
    }

    private void OnBindingStatusChanged(bool isWaitingRebind) 
    {
        // Both KeyConfigUI instances share this handler, so whichever one is waiting sets the
        // lock.
        isClosingLocked = isWaitingRebind;
        tabPageManager.LockTab(isWaitingRebind);
    }

    private void TogglePauseByButton(InputAction.CallbackContext ctx)
    {
        // Pause presses are ignored while a yes/no dialog is open, so the pause screen can't
        // toggle underneath the dialog.
        if (!SingletonExisting<YesNoUI>.Instance.IsOpen)
        {
            TogglePause();
        }
    }

    private void TogglePause()
    {
        if (isOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    private void Update()
    {
        if (!isOpen) return;

        // Q or left shoulder moves one tab back, and E or right shoulder moves one tab forward. If
        // both are pressed in the same frame, the back step wins. The null-conditionals tolerate a
        // missing keyboard or gamepad.
        if (Keyboard.current?.qKey?.wasPressedThisFrame == true || Gamepad.current?.leftShoulder?.wasPressedThisFrame == true)
        {
            tabPageManager.MoveTab(-1);
        }
        else if (Keyboard.current?.eKey?.wasPressedThisFrame == true || Gamepad.current?.rightShoulder?.wasPressedThisFrame == true)
        {
            tabPageManager.MoveTab(1);
        }
    }

    public void Open()
    {
        isOpen = true;

        // AudioListener.pause silences audio globally while the screen is open.
        AudioListener.pause = true;
        tabPageManager.Show();
        canvasGroup.alpha = 1;

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        OnOpenClose?.Invoke(true);
    }

    public void Close()
    {
        // Returns before changing any state, so neither Continue, give-up nor the Pause button
        // closes the screen during a rebind.
        if (isClosingLocked) return;

        isOpen = false;

        AudioListener.pause = false;
        canvasGroup.alpha = 0;
        tabPageManager.Hide();

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        // Runs on every close that gets past the lock, including the one in Start. The helper only
        // saves if bindings were modified.
        SaveKeyConfig();

        OnOpenClose?.Invoke(false);
    }

    void SaveKeyConfig()
    {
        // A thrown exception is printed and rethrown, so it leaves Close before OnOpenClose(false)
        // is raised, even though the screen is already hidden.
        try
        {
            SingletonExisting<VirtualGamepad>.Instance?.helper?.SaveBindingsIfModified();
        }
        catch (System.IO.IOException e)
        {
            print($"IOException occured {e}");
            throw e;
        }
        catch (Exception exp)
        {
            print($"Exception occured {exp}");
            throw exp;
        }
    }
}
