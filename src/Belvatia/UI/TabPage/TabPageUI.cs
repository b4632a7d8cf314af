/*
 * Shows or hides one tab page through its CanvasGroup. It remembers which of its descendants held
 * the UI selection and restores that selection when the page gets focus again. Focus and Unfocus
 * act only on a change of state, except that the first call of either one always runs, so the page
 * starts in a known state. OnFocused and OnUnfocused are raised after the group has been updated.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Belvatia.UI.TabPage
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TabPageUI : MonoBehaviour
    {
        CanvasGroup canvasGroup;

        public event Action OnFocused, OnUnfocused;

        /// <summary>
        /// Forces the first Focus or Unfocus through. hasFocus starts false, so without this a
        /// first Unfocus would be skipped and the page would stay visible.
        /// </summary>
        bool firstTime = true;
        bool hasFocus;

        /// <summary>
        /// Set by Unfocus to the selected descendant. It stays null, and nothing is reselected,
        /// until a selected descendant is seen.
        /// </summary>
        public GameObject lastSelected;

        public bool debugPrint;

        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void SetFocus(bool focus)
        {
            if (focus)
                Focus();
            else
                Unfocus();
        }

        public void Focus()
        {
            if (firstTime || !hasFocus)
            {
                if (debugPrint)
                    print("focusing '" + name + "'");
                
                if (lastSelected != null)
                {
                    EventSystem.current.SetSelectedGameObject(lastSelected);
                }

                firstTime = false;
                hasFocus = true;
                
                // Null only if Awake has not run yet, so the group is fetched here.
                if (canvasGroup == null)
                    canvasGroup = GetComponent<CanvasGroup>();
                
                // Shows the page and lets it take input without activating it, so child objects
                // keep their state.
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
                
                OnFocused?.Invoke();
            }
        }

        public void Unfocus()
        {
            if (firstTime || hasFocus)
            {
                if (debugPrint)
                    print("unfocusing '" + name + "'");

                // Recorded only when the selection lies inside this page, so leaving while
                // something outside the page is selected keeps the earlier choice.
                GameObject currentHighlighted = EventSystem.current.currentSelectedGameObject;
                if (currentHighlighted != null && IsInChildren(transform, currentHighlighted))
                    lastSelected = EventSystem.current.currentSelectedGameObject;
                
                firstTime = false;
                hasFocus = false;
                
                if (canvasGroup == null)
                    canvasGroup = GetComponent<CanvasGroup>();
                
                // Hides the page and stops it receiving clicks and navigation while the object
                // stays active.
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
                
                OnUnfocused?.Invoke();
            }
        }

        /// <summary>
        /// Depth-first search of all descendants that returns true at the first match. The parent
        /// itself does not count as a match.
        /// </summary>
        bool IsInChildren(Transform parent, GameObject target)
        {
            bool result = false;
            foreach (Transform child in parent)
            {
                result |= child.gameObject == target;
                if (result)
                    return result;
                result = IsInChildren(child, target);
            }

            return result;
        }
    }
}
