/*
 * Links each tab button to its page, so selecting one tab focuses that tab and page and unfocuses
 * all the others. Initialize attaches one handler to every tab's onSelect event. Activate and
 * MoveTab then drive selection by calling Select on the current tab, which runs that handler. The
 * handlers and MoveTab share currentTabIndex, and LockTab blocks only MoveTab, not clicks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belvatia.UI.TabPage
{
    public class TabPageManager : MonoBehaviour
    {
        [System.Serializable]
        public class TabPageSetting
        {
            public TabUI tab;
            public TabPageUI tabPageUI;
            /// <summary>
            /// Set in Initialize to the entry's list position and compared against currentTabIndex
            /// in the select handler.
            /// </summary>
            [HideInInspector] public int index;
        }

        [SerializeField] List<TabPageSetting> tabPageSettings;

        int currentTabIndex;

        bool initialized;
        bool isLocked;

        void Awake()
        {
            Initialize();
        }

        private void Start()
        {
            Activate();
        }

        public void Show()
        {
            Activate();
        }
        
        /// <summary>
        /// Hides every page but leaves the tab visuals and currentTabIndex unchanged.
        /// </summary>
        public void Hide()
        {
            foreach (var tabPage in tabPageSettings)
                tabPage.tabPageUI.Unfocus();
        }

        void Initialize()
        {
            // This guard lets Activate call Initialize before or after Awake without subscribing
            // the handlers twice.
            if (initialized)
                return;
            initialized = true;
            
            for (int i = 0; i < tabPageSettings.Count; ++i)
            {
                var tabPage = tabPageSettings[i];
                tabPage.index = i;
                // tabPage is declared inside the loop body, so each handler captures its own
                // entry.
                tabPage.tab.onSelect += () =>
                {
                    // Clicks also reach this handler, so the index follows pointer selection as
                    // well as MoveTab.
                    currentTabIndex = tabPage.index;
                    foreach (var tabPageSetting in tabPageSettings)
                    {
                        if (tabPageSetting.index == currentTabIndex)
                        {
                            tabPageSetting.tab.SetFocused(true);
                            tabPageSetting.tabPageUI.SetFocus(true);
                        }
                        else
                        {
                            tabPageSetting.tab.SetFocused(false);
                            tabPageSetting.tabPageUI.SetFocus(false);
                        }
                    }
                };
            }
        }

        void Activate()
        {
            if (!initialized)
                Initialize();

            if (tabPageSettings.Count == 0)
                return;

            // Reselects the remembered tab, so Show reopens the page that was last open.
            tabPageSettings[currentTabIndex].tab.Select();
        }

        public void MoveTab(int shiftIndex)
        {
            if (isLocked)
                return;
            
            currentTabIndex += shiftIndex;
            // Any negative result jumps to the last tab. With 3 tabs, index 0 with shift -1
            // becomes 2, and index 2 with shift +1 becomes 3 % 3 = 0.
            if (currentTabIndex < 0)
                currentTabIndex = tabPageSettings.Count - 1;
            currentTabIndex %= tabPageSettings.Count;
            
            Activate();
        }

        public void LockTab(bool locked)
        {
            isLocked = locked;
        }
    }
}
