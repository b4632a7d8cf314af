/*
 * Builds the key-rebinding list from the input actions held by the VirtualGamepad helper, one row
 * per binding whose group matches the keyboard/mouse or gamepad group name, each cloned from a
 * template under root. Awake wires the revert button and subscribes to the helper's binding-status
 * event. Start waits for localization, then Setup creates the rows and UpdateHeaderText fills in
 * the headers. The rows are kept so they can be refreshed after a revert, and their selectables
 * are exposed for focus handling. While a rebind waits for input, the status is passed on to
 * listeners and a waiting message is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Belvatia.Localization;

public class KeyConfigUI : MonoBehaviour
{
    public bool setupKeyboardConfig = true;
    public bool setupGamepadConfig = true;
    /// <summary>
    /// When true, a section is built only if Keyboard.current or Gamepad.current is non-null at
    /// setup time. When false, the section is built whatever devices are connected.
    /// </summary>
    public bool setupOnlyIfDeviceExists;
    /// <summary>
    /// Must equal a binding's groups string exactly, because MakeUIActionBindingForAction compares
    /// the two with plain string inequality. A binding whose groups string differs in any way gets
    /// no row.
    /// </summary>
    public string groupNameOfKeyboardMouse = "KeyboardMouse";
    public string groupNameOfGamepad = "Gamepad";

    public bool makeHeader = true;
    /// <summary>
    /// Actions whose name is in this list get no rows in either section. Matching is exact, through
    /// List.Contains on action.name.
    /// </summary>
    public List<string> blockedActionNameList = new() { "Pause" };

    [SerializeField]
    private TextMeshProUGUI messageText;
    [SerializeField]
    private Transform root;
    [SerializeField]
    private Button buttonRevertToDefault;

    [SerializeField]
    private GameObject templateUIGroupsHeader;
    [SerializeField]
    private ActionBindingUI templateUIActionBinding;

    private TextMeshProUGUI headerKeyboardMouseText;
    private TextMeshProUGUI headerGamepadText;

    /// <summary>
    /// Holds every row created by Setup, in creation order. Reset walks this list to re-read
    /// bindings after overrides are removed.
    /// </summary>
    private List<ActionBindingUI> actionBindingUIs = new();
    /// <summary>
    /// Holds one selectable per row, in the same order as actionBindingUIs. PauseUI selects the
    /// first entry when a key-config tab gains focus.
    /// </summary>
    private List<Selectable> selectables = new();

    public event Action<bool> OnBindingStatusChanged; //コンフィグ待機中の状態が変化した時に呼ばれるイベント

    public IReadOnlyList<Selectable> GetSelectables() => selectables;

    private void Awake()
    {
        messageText.text = "";
        // Removes overrides only for the sections this instance is set up for, then refreshes
        // every row so the shown bindings match the restored defaults.
        buttonRevertToDefault.onClick.AddListener(() =>
        {
            if (setupKeyboardConfig)
            {
                SingletonExisting<VirtualGamepad>.Instance.helper.RemoveBindingOverridesOf(groupNameOfKeyboardMouse);
            }
            if (setupGamepadConfig)
            {
                SingletonExisting<VirtualGamepad>.Instance.helper.RemoveBindingOverridesOf(groupNameOfGamepad);
            }
            Reset();
        });

        // Every status change from the shared helper reaches this instance and is relayed through
        // OnBindingStatusChanged.
        SingletonExisting<VirtualGamepad>.Instance.helper.onBindingStatusChanged += CallMeOnBindingStatusChanged;
    }

    private IEnumerator Start()
    {
        // Rows are built only after localization is ready, and the header text is set once the
        // headers exist.
        yield return new WaitUntil(() => SingletonExisting<Belvatia.Localization.LocalizationData>.Instance.IsReady);
        Setup();
        UpdateHeaderText();
    }

    /// <summary>
    /// Keyboard/mouse rows are created before gamepad rows. When both sections are built, the
    /// keyboard section comes first under root and its selectables come first in the list.
    /// </summary>
    private void Setup()
    {
        if (setupKeyboardConfig)
        {
            if (!setupOnlyIfDeviceExists || Keyboard.current != null)
            {
                MakeKeyboardMouseUI();
            }
        }

        if (setupGamepadConfig)
        {
            if (!setupOnlyIfDeviceExists || Gamepad.current != null)
            {
                MakeGamepadUI();
            }
        }

        // The templates are deactivated only after all clones are made. Each clone is activated
        // explicitly, so its state doesn't depend on the template's.
        templateUIActionBinding.gameObject.SetActive(false);
        templateUIGroupsHeader.SetActive(false);
    }

    /// <summary>
    /// Adds the optional header, then rows for each non-blocked action's keyboard/mouse bindings,
    /// in the order GetActions returns the actions. MakeGamepadUI does the same for the gamepad
    /// group.
    /// </summary>
    private void MakeKeyboardMouseUI()
    {
        if (makeHeader)
        {
            headerKeyboardMouseText = AddGroupsHeader();
        }

        var actions = SingletonExisting<VirtualGamepad>.Instance.helper.GetActions();
        foreach (var action in actions)
        {
            if (!blockedActionNameList.Contains(action.name))
            {
                MakeUIActionBindingForAction(action, groupNameOfKeyboardMouse);
            }
        }
    }

    private void MakeGamepadUI()
    {
        if (makeHeader)
        {
            headerGamepadText = AddGroupsHeader();
        }

        var actions = SingletonExisting<VirtualGamepad>.Instance.helper.GetActions();
        foreach (var action in actions)
        {
            if (!blockedActionNameList.Contains(action.name))
            {
                MakeUIActionBindingForAction(action, groupNameOfGamepad);
            }
        }
    }

    /// <summary>
    /// Only re-reads each existing row from its action; the set of rows stays as Setup made it.
    /// Unity also calls a method with this name in the editor when the component is added or reset.
    /// </summary>
    private void Reset()
    {
        foreach (var actionBinding in actionBindingUIs)
        {
            actionBinding.UpdateFromAction();
        }
    }

    /// <summary>
    /// Returns quietly if headers are off or localization is not ready. The null-conditional calls
    /// skip any header whose section was not built.
    /// </summary>
    private void UpdateHeaderText()
    {
        if (!makeHeader) return;

        LocalizationData loc = SingletonExisting<LocalizationData>.Instance;
        if (!loc.IsReady) return;

        headerKeyboardMouseText?.SetText(loc.GetText("pause", "keyconf-keymouse"));
        headerGamepadText?.SetText(loc.GetText("pause", "keyconf-gamepad"));
    }

    /// <summary>
    /// Clones the header template under root with unit local scale, activates it, and returns the
    /// first TextMeshProUGUI found on it or its children. The caller keeps that text so the
    /// localized title can be set later.
    /// </summary>
    private TextMeshProUGUI AddGroupsHeader()
    {
        GameObject header = Instantiate(templateUIGroupsHeader, Vector3.zero, Quaternion.identity, root);
        header.transform.localScale = Vector3.one;

        header.SetActive(true);

        return header.GetComponentInChildren<TextMeshProUGUI>();
    }

    /// <summary>
    /// Makes one row per binding whose group equals groupName. For example, an action with one
    /// keyboard binding and one gamepad binding gets one row in each section.
    /// </summary>
    private void MakeUIActionBindingForAction(InputAction action, string groupName)
    {
        var bindings = action.bindings;
        foreach (var binding in bindings)
        {
            if (binding.groups != groupName) continue;

            //InputActionUIを生成
            InputControl control = InputSystem.FindControl(binding.path);
            // keysOnly stays true when the path resolves to no current control. It becomes false
            // only when the resolved control's layout is exactly Vector2.
            bool keysOnly = true;
            if (control != null)
            {
                keysOnly = control.layout != "Vector2";
            }

            // Clones are parented to root with scale reset to one, so rows follow any header added
            // just before them, in creation order.
            ActionBindingUI actionBindingUI = Instantiate(templateUIActionBinding, Vector3.zero, Quaternion.identity, root);
            actionBindingUI.transform.localScale = Vector3.one;

            actionBindingUI.gameObject.SetActive(true);

            ActionBindingUI comp = actionBindingUI.GetComponent<ActionBindingUI>();
            comp?.Init(keysOnly, action, binding, groupName);
            actionBindingUIs.Add(comp);

            selectables.Add(comp.GetSelectable());
        }
    }

    /// <summary>
    /// Relays the flag to listeners first. It then shows the Japanese waiting message when the
    /// current language is Japanese and the English one otherwise, and clears the message when
    /// waiting ends.
    /// </summary>
    private void CallMeOnBindingStatusChanged(bool isWaitingBind)
    {
        OnBindingStatusChanged?.Invoke(isWaitingBind);

        bool JP = Singleton<LocalizationState>.Instance.language == Language.Japanese;
        string message = JP ? "入力を待機しています" : "Waiting for input";
        messageText.text = isWaitingBind ? message : "";
    }
}
