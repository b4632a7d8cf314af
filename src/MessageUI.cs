/*
 * Shows a modal message with a title and calls a stored callback when the submit action is
 * performed. Open subscribes OnSubmit and Close unsubscribes it, and isOpen starts true so that
 * the Close in Awake actually runs and leaves the window hidden. OnSubmit closes the window before
 * invoking the callback, so the callback can open a new message.
 */
using System;
using TMPro;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// メッセージウインドウ
/// </summary>
public class MessageUI : SingletonExisting<MessageUI>
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    public TextMeshProUGUI titleText;
    [SerializeField]
    InputActionReference submitAction;

    private bool isOpen = true;
    public bool IsOpen => isOpen;

    private Action action;

    protected override void Awake()
    {
        base.Awake();
        if (IsDestoyed) { return; }

        Close();

        submitAction.action.Enable();
    }

    /// <summary>
    /// オープン
    /// </summary>
    public void Open(string title, Action callback)
    {
        // A second Open while a message is shown is ignored, and the first title and callback
        // stay.
        if(isOpen) { return; }

        isOpen = true;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;

        titleText.text = title;
        action = callback;
        submitAction.action.performed += OnSubmit;
    }

    /// <summary>
    /// クローズ
    /// </summary>
    public void Close()
    {
        if (!isOpen) { return; }

        isOpen = false;

        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        submitAction.action.performed -= OnSubmit;
    }

    private void OnSubmit(InputAction.CallbackContext ctx)
    {
        Close();
        action?.Invoke();
    }
}
