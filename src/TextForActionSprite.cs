/*
 * Fills a TextMeshProUGUI with the display name of an input action's binding, wrapped in optional
 * localized prefix, suffix and spacers. Start waits in turn for localization, the VirtualGamepad
 * and its helper, then resolves the prefix and suffix once. It marks the component ready and
 * re-renders whenever the helper reports a device change. With keyboard/mouse active and
 * bindingNameList non-empty, one wrapped text per listed binding is joined together. Otherwise a
 * single text for the empty binding name is shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Belvatia.Localization;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextForActionSprite : MonoBehaviour
{
    public string inputActionName;
    public List<string> bindingNameList;

    [Header("Text")]
    [SerializeField]
    private string textGroup = "";
    [SerializeField]
    private string prefixKey = "";
    [SerializeField]
    private string suffixKey = "";

    public string spacer1 = "";
    public string spacer2 = "";

    private TextMeshProUGUI tmpro;

    /// <summary>
    /// These stay empty when their key is empty, so GetText adds only the spacers around the name.
    /// </summary>
    private string prefix = "";
    private string suffix = "";

    /// <summary>
    /// Becomes true once the prefix and suffix are resolved. UpdateText and TutorialUI check it
    /// before rendering.
    /// </summary>
    private bool isReady;
    public bool IsReady => isReady;

    private void Awake()
    {
        tmpro = GetComponent<TextMeshProUGUI>();
    }

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => SingletonExisting<LocalizationData>.Instance.IsReady);
        yield return new WaitUntil(() => SingletonExisting<VirtualGamepad>.Instance.IsReady);
        yield return new WaitUntil(() => SingletonExisting<VirtualGamepad>.Instance.helper.IsReady);

        SingletonExisting<VirtualGamepad>.Instance.helper.onActiveDeviceChanged += UpdateText;

        if (!string.IsNullOrEmpty(prefixKey))
        {
            prefix = SingletonExisting<LocalizationData>.Instance.GetText(textGroup, prefixKey);
        }
        if (!string.IsNullOrEmpty(suffixKey))
        {
            suffix = SingletonExisting<LocalizationData>.Instance.GetText(textGroup, suffixKey);
        }

        isReady = true;

        UpdateText();
    }

    private void OnDestroy()
    {
        // The gamepad singleton outlives this object, so its device event must let go of it here.
        if (!VirtualGamepad.IsShuttingDown)
        {
            SingletonExisting<VirtualGamepad>.Instance.helper.onActiveDeviceChanged -= UpdateText;
        }
    }

    [ContextMenu("UpdateText")]
    public void UpdateText()
    {
        // Calls made before Start finishes only log a warning, because the prefix and suffix may
        // not be resolved yet.
        if (!isReady)
        {
            Debug.LogWarning($"{nameof(TextForActionSprite)} is not ready yet. (TextForActionSprite.UpdateText()");
            return;
        }

        UpdateText(true);
    }

    /// <summary>
    /// The bool parameter is unused. It only gives this private overload a signature different from
    /// the public UpdateText.
    /// </summary>
    private void UpdateText(bool ignored)
    {
        if (SingletonExisting<VirtualGamepad>.Instance.helper.IsKeyboardMouseActive() && bindingNameList.Count > 0)
        {
            var sb = new StringBuilder();
            // Each piece carries its own wrapping. For example, listed bindings shown as W and S
            // produce prefix, spacer1, W, spacer2, suffix, followed by the same pattern around S.
            foreach (var binding in bindingNameList)
            {
                var txt = GetText(binding);
                sb.Append(tmpro.text = txt);
            }

            tmpro.text = sb.ToString();
        }
        else
        {
            tmpro.text = GetText("");
        }
    }

    public string GetText(string aBindingName)
    {
        // When the helper has a display name, Match builds prefix, spacer1, name, spacer2 and
        // suffix. When it has none, Match logs and yields an empty string.
        return SingletonExisting<VirtualGamepad>.Instance.helper.GetBindingDisplayNameOfAction(inputActionName, aBindingName).
            Match(
                dispName => $"{prefix}{spacer1}{dispName}{spacer2}{suffix}", 
                () => 
                {
                    print($"GetText({aBindingName}) returns empty");
                    return "";
                }
            );
    }
}
