/*
 * A shared yes/no dialog that is shown and hidden through a CanvasGroup. Open sets the title and
 * callback, records the current selection and selects No. A button click closes the dialog when
 * the matching close flag allows it, then passes the choice to the callback. Close restores the
 * selection that Open recorded.
 */
using System;
using Belvatia.Data.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class YesNoUI : SingletonExisting<YesNoUI>
{
    [SerializeField] CanvasGroup canvasGroup;

    public TextMeshProUGUI titleText;
    public Button buttonYes;
    public Button buttonNo;


    private Action<bool> action;
    bool closeOnNo = true;
    bool closeOnYes = true;
    private GameObject lastSelected;

    public bool IsOpen => isOpen;

    /// <summary>
    /// Starts true so that the Close call in Awake runs its body and hides the group.
    /// </summary>
    bool isOpen = true;

    protected override void Awake()
    {
        base.Awake();
        // Stops when the base reports this instance destroyed, so that instance wires no buttons.
        if (IsDestoyed)
            return;

        buttonYes.onClick.AddListener(() => OnClick(true));
        buttonNo.onClick.AddListener(() => OnClick(false));
        Close();
    }

    void OnClick(bool yes)
    {
        // Closing before the callback runs lets the callback call Open again, and with the
        // matching flag false the dialog stays open while the callback handles the choice.
        if ((yes && closeOnYes) || 
            (!yes && closeOnNo))
            Close();

        action?.Invoke(yes);
    }

    public void Open(string title, Action<bool> callback, bool closeOnNo=true, bool closeOnYes=true)
    {
        // A second Open while the dialog is visible is ignored, so the first title and callback
        // stay in place.
        if (isOpen)
            return;
        isOpen = true;

        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;

        titleText.text = title;
        action = callback;

        this.closeOnNo = closeOnNo;
        this.closeOnYes = closeOnYes;

        lastSelected = EventSystem.current.currentSelectedGameObject;
        buttonNo?.Select();
    }

    public void Close()
    {
        if (!isOpen)
            return;
        isOpen = false;

        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        // When Close runs from Awake, lastSelected is still null, so the current selection is
        // cleared.
        EventSystem.current.SetSelectedGameObject(lastSelected);
    }
}
