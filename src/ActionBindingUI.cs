/*
 * Shows one input binding as a row in a rebinding list: the action's localized name, joined with
 * the binding's localized name when it has one, the binding's display text, and a mark when the
 * effective path differs from the authored path. Init stores the action, binding, binding name and
 * control-scheme groups, then wires the button to the VirtualGamepad helper's Rebind, whose
 * callback re-reads the action through UpdateFromAction. That lookup matches on both the stored
 * groups and the stored name, so Init must run before any update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using DG.Tweening;
using TMPro;
using Belvatia.Data.Singleton;
using Belvatia.Input;

public class ActionBindingUI : MonoBehaviour
{
    InputAction action;
    InputBinding binding;
    string bindingName;
    string groups;

    [SerializeField]
    Image overridedMark;
    [SerializeField]
    Button rebindButton;
    [SerializeField]
    TextMeshProUGUI textAction;
    [SerializeField]
    TextMeshProUGUI textBinding;

    [Header("Localization")]
    [SerializeField]
    string textGroup;

    public void Init(bool rebindable, InputAction action, InputBinding binding, string groups)
    {
        rebindButton.interactable = rebindable;
        if (!rebindable)
        {
            // When rebinding is disabled, the button's own Image is destroyed so the row no longer
            // draws as a button; interactable is already set to false above.
            Image image = rebindButton.GetComponent<Image>();
            if (image != null)
            {
                Destroy(image);
            }
        }

        this.action = action;
        this.binding = binding;
        this.bindingName = binding.name;
        this.groups = groups;

        UpdateByBinding();

        rebindButton.onClick.AddListener(() =>
        {
            SingletonExisting<VirtualGamepad>.Instance.helper.Rebind(action, binding, (InputBinding newBinding) =>
            {
                UpdateFromAction();
            });
        });

        // Naming the button after the action gives each row its own object name, e.g.
        // "ActionRebindButton@Jump".
        rebindButton.name = "ActionRebindButton@" + action.name;
    }

    public void UpdateFromAction()
    {
        // InputBinding is a struct, so the stored copy does not see new overrides; the action's
        // current bindings are searched for the first entry whose groups and name both equal the
        // stored ones, and nothing changes if none matches.
        foreach (InputBinding actionBinding in action.bindings)
        {
            if(actionBinding.groups != groups) { continue; }
            if(actionBinding.name != bindingName) { continue; }

            UpdateWithNewBinding(actionBinding);
            break;
        }
    }

    public void UpdateWithNewBinding(InputBinding newBinding)
    {
        binding = newBinding;
        UpdateByBinding();
    }

    public void UpdateByBinding()
    {
        // The texts stay as they are until localization reports ready; a later call refreshes
        // them.
        if(!SingletonExisting<Belvatia.Localization.LocalizationData>.Instance.IsReady) { return; }

        string actionText = SingletonExisting<Belvatia.Localization.LocalizationData>.Instance.GetText(textGroup, action.name);
        // A missing translation falls back to the raw name, so neither label is left empty.
        if(string.IsNullOrEmpty(actionText)) { actionText = action.name; }

        if(string.IsNullOrEmpty(binding.name))
        {
            textAction.text = actionText;
        }
        else
        {
            string bindingText = SingletonExisting<Belvatia.Localization.LocalizationData>.Instance.GetText(textGroup, binding.name);
            if(string.IsNullOrEmpty(bindingText)) { bindingText = binding.name; }

            textAction.text = $"{actionText} - {bindingText}";
        }

        textBinding.text = VirtualGamepadHelper.ConvertBindingToDisplayName(binding);

        // MEMO 具体的にバインドを指定しているかどうかで判定するわけではない
        // 元から指定済の場合はアクションが出来た時点で
        // overridedPath も path も effectivePath も値が入っている（入力されたもの・されていないもの関係なく）
        SetOverridedMark(binding.path != binding.effectivePath);
    }

    public void SetOverridedMark(bool overrided)
    {
        overridedMark.enabled = overrided;
    }

    public Selectable GetSelectable() => rebindButton;

    /// <summary>
    /// Gives one key per row: "Move" for a binding without a name, or "Move@up" for a named
    /// binding.
    /// </summary>
    public string GetKey()
    {
        if(string.IsNullOrEmpty(binding.name)) { return action.name; }
        return action.name + "@" + binding.name;
    }
}
