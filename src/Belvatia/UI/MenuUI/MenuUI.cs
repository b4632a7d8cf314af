using System;
using System.Collections.Generic;
using UnityEngine;

namespace Belvatia.UI.MenuUI
{
    /// <summary>
    /// A stack of pages: Open shows a page over the current one, Back returns to the page before.
    /// Buttons call Open and the cancel input calls Back, both wired in the scene.
    /// </summary>
    public class MenuUI : MonoBehaviour
    {
        [SerializeField] MenuUIPage firstPage;

        readonly Stack<MenuUIPage> pages = new Stack<MenuUIPage>();

        public event Action onFocusedPageWasChanged;

        public MenuUIPage CurrentPage => pages.Count > 0 ? pages.Peek() : null;

        void Start()
        {
            // Opened in Start so that listeners added in Awake see the first page.
            Open(firstPage);
        }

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
