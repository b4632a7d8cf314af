/*
 * Plays UI sounds for a Button. Clicks arrive through a listener added in Start, and selection
 * arrives through ISelectHandler. Each path forwards to UISoundManager via Singleton when its own
 * flag is on.
 */
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Belvatia.UISound
{
    /// <summary>
    /// UISoundButtonを使用するにはUISoundManager がシーン
    /// 内に 存在していることが必須です。
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class UISoundButton : MonoBehaviour, UnityEngine.EventSystems.ISelectHandler
    {
        private Button button;

        public bool enableOnClicked = true;
        public bool enableOnSelect = true;

        private void Awake()
        {
            button = GetComponent<Button>();
        }

        private void Start()
        {
            button.onClick.AddListener(() => {

                // The flag is read at click time, so toggling it later takes effect without
                // registering the listener again.
                if (enableOnClicked)
                {
                    Singleton<UISoundManager>.Instance.PlayOnButtonClicked();
                }
                
            });
        }

        public void OnSelect(BaseEventData eventData)
        {
            if(enableOnSelect)
            {
                Singleton<UISoundManager>.Instance.PlayOnSelect();
            }

        }
    }
}
