using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Belvatia.UI.MenuUI
{
    /// <summary>
    /// A stack of pages: Open shows a page over the current one, Back returns to the page before.
    /// Buttons call Open, wired in the scene, and the cancel action calls Back.
    /// </summary>
    public class MenuUI : MonoBehaviour
    {
        [SerializeField] MenuUIPage firstPage;
        [SerializeField] InputActionReference cancelAction;

        readonly Stack<MenuUIPage> pages = new Stack<MenuUIPage>();

        public event Action onFocusedPageWasChanged;

        public MenuUIPage CurrentPage => pages.Count > 0 ? pages.Peek() : null;

        void Start()
        {
            // Opened in Start so that listeners added in Awake see the first page.
            Open(firstPage);
        }

        void OnEnable()
        {
            if (cancelAction == null)
                return;
            cancelAction.action.performed += OnCancel;
            cancelAction.action.Enable();
        }

        void OnDisable()
        {
            if (cancelAction != null)
                cancelAction.action.performed -= OnCancel;
        }

        void OnCancel(InputAction.CallbackContext context) => Back();

        public void Open(MenuUIPage page)
        {
            if (page == null || page == CurrentPage)
                return;

            if (CurrentPage != null)
                CurrentPage.Unfocus();
            pages.Push(page);
            page.Focus(false);
            onFocusedPageWasChanged?.Invoke();
        }

        /// <summary>
        /// Does nothing on the first page, so cancel never leaves the menu empty.
        /// </summary>
        public void Back()
        {
            if (pages.Count <= 1)
                return;

            pages.Pop().Unfocus();
            CurrentPage.Focus(true);
            onFocusedPageWasChanged?.Invoke();
        }
    }
}
