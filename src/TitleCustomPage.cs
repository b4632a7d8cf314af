/*
 * Clears the shared text in Awake, then waits until the preferences UI reports ready. It then adds
 * a SetTextOnSelect to every selectable listed by the preferences UI, pointing each at that text
 * with this page's group and the selectable's identifier as the key.
 */
using Belvatia.Preferences;
using TMPro;
using UnityEngine;


public class TitleCustomPage : MonoBehaviour
{
    [SerializeField] PreferencesUI preferencesUI;
    [SerializeField] TextMeshProUGUI tmpro;

    public string group;

    void Awake()
    {
        tmpro.text = "";
    }

    System.Collections.IEnumerator Start()
    {
        yield return new WaitUntil(() => preferencesUI.IsReady);

        preferencesUI.ForEachSelectables((ident, selectables) =>
        {
            foreach (var selectable in selectables)
            {
                var setTextOnSelect = selectable.gameObject.AddComponent<SetTextOnSelect>();
                setTextOnSelect.target = tmpro;
                setTextOnSelect.group = group;
                setTextOnSelect.key = ident;
            } 
        });
    }
}
