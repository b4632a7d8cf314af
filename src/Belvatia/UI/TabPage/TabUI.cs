/*
 * Acts as a tab button that raises onSelect on a pointer click or a Select call. It shows the
 * focused or unfocused look by swapping the alphas of two canvas groups.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Belvatia.UI.TabPage
{
    public class TabUI : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        CanvasGroup focused;

        [SerializeField]
        CanvasGroup unfocused;

        public event Action onSelect;

        public void SetFocused(bool focus)
        {
            // Exactly one of the two groups is visible at a time.
            focused.alpha = focus ? 1 : 0;
            unfocused.alpha = focus ? 0 : 1;
        }

        public void Select()
        {
            onSelect?.Invoke();
        }

        public void OnPointerClick(PointerEventData pointerEventData)
        {
            onSelect?.Invoke();
        }
    }
}
