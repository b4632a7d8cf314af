using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Belvatia.UI.MenuUI
{
    /// <summary>
    /// One page of a MenuUI. It is hidden with its CanvasGroup, not deactivated, so its children
    /// keep running while another page is shown.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class MenuUIPage : MonoBehaviour
    {
        [SerializeField] Selectable firstSelected;

        CanvasGroup canvasGroup;
        GameObject lastSelected;

        void Awake()
        {
            SetVisible(false);
        }

        /// <summary>
        /// Selects the first selectable, or, when coming back to this page, the control that was
        /// selected when it was left.
        /// </summary>
        public void Focus(bool restoreSelection)
        {
            SetVisible(true);
            if (restoreSelection && lastSelected != null)
                EventSystem.current.SetSelectedGameObject(lastSelected);
            else if (firstSelected != null)
                firstSelected.Select();
        }

        public void Unfocus()
        {
            lastSelected = EventSystem.current.currentSelectedGameObject;
            SetVisible(false);
        }

        void SetVisible(bool visible)
        {
            // Focus or Unfocus can run before this Awake, so the component is fetched lazily.
            if (canvasGroup == null)
                canvasGroup = GetComponent<CanvasGroup>();

            canvasGroup.alpha = visible ? 1 : 0;
            canvasGroup.blocksRaycasts = visible;
            canvasGroup.interactable = visible;
        }
    }
}
