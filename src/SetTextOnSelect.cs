/*
 * On selection, replaces the target text with a localized string looked up by group and key, or
 * clears the text when key is empty.
 */
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 選択された場合、ターゲットのテキストを 指定したローカライズキーで置き換える。
/// </summary>
public class SetTextOnSelect : MonoBehaviour ,ISelectHandler
{
    public TextMeshProUGUI target;

    public string group;
    public string key;


    public void OnSelect(BaseEventData eventData)
    {
        // Only the empty string clears the text; a null key still goes to the lookup.
        if(key == "")
        {
            target.text = "";
            return;
        }
        target.text = SingletonExisting<LocalizationData>.Instance.GetText(group, key);       
    }
}
