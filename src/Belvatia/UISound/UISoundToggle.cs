/*
 * Routes a Toggle's value changes and selection to UISoundManager, with separate flags to silence
 * either. Toggle changes also start the manager's short window that suppresses select sounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Belvatia.Data.Singleton;


namespace Belvatia.UISound
{
  [RequireComponent(typeof(Toggle))]
  public class UISoundToggle : MonoBehaviour, ISelectHandler
  {
    Toggle toggle;

    public bool enableOnToggled = true;
    public bool enableOnSelect = true;

    void Start()
    {
      toggle = GetComponent<Toggle>();

      toggle.onValueChanged.AddListener((value) =>
      {
        if (enableOnToggled)
        {
          UISoundManager.Instance.PlayOnToggled(value);
        }
      });
    }

    public void OnSelect(BaseEventData eventData)
    {
      if (enableOnSelect)
      {
        UISoundManager.Instance.PlayOnSelect();
      }
    }
  }
}
