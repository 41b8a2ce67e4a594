/*
 * Turns a set of toggles into tabs. Init registers each serialized header/body pair through AddTab
 * into one ToggleGroup. Each header's value change then shows or hides the bodies to match their
 * headers' isOn. When a header turns on, UpdateActiveTab picks the first header that is on and
 * raises TabChanged only if that position differs from the previous one. Tab indices are positions
 * in the registered list, not TabId values. Init must run before ChangeTab or AddTab because it
 * creates that list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    using Utils;

    public class TabContainer : AvatarMonoBehaviour
    {
        [SerializeField]
        private int    _defaultOpenTab;
        [SerializeField]
        private Tab[]  _tabs;
        [SerializeField]
        private ToggleGroup _toggleGroup;

        [System.Serializable]
        public class Tab
        {
            public Toggle Header;
            
            public int TabId;
            public GameObject Body;
        }
        public delegate void TabEventHandler(Tab activeTab, int tabIndex);
        public event TabEventHandler TabChanged;

        private System.Collections.Generic.List<Tab>    _currentTabs;
        private Tab                                     _activeTab;

        public int CurrentTabIndex { get; private set; }

        public void Init()
        {
            if (_toggleGroup == null)
                _toggleGroup = gameObject.AddComponent<ToggleGroup>();

            // -1 means no tab is chosen yet, so the first tab found on always counts as a change
            // and raises TabChanged.
            CurrentTabIndex   = -1;
            _currentTabs      = new System.Collections.Generic.List<Tab>();
            for (int i = 0; i < _tabs.Length; i++)
            {
                // Skipped entries, and headers that AddTab rejects as null, shift later positions
                // down; with tabs A, null, C, a _defaultOpenTab of 1 opens C.
                if (_tabs[i] == null)
                    continue;
                
                AddTab(_tabs[i].Header, _tabs[i].Body, _tabs[i].TabId);
            }
            ChangeTab(_defaultOpenTab);
        }

        public void ChangeTab(int tabIndex)
        {
            // An out-of-range index changes nothing, but UpdateActiveTab still runs. Setting isOn
            // here also fires the header's listener, which runs UpdateActiveTab too; the second
            // run sees the same index and raises no second event.
            if (tabIndex >= 0 && tabIndex < _currentTabs.Count)
                _currentTabs[tabIndex].Header.isOn = true;
            UpdateActiveTab();
        }

        public void UpdateVisibleTabs(bool updateActiveTab)
        {
            for (int i = 0; i < _currentTabs.Count; i++)
            {
                GameObjectUtils.SetGameObjectActive(_currentTabs[i].Body, _currentTabs[i].Header.isOn);
            }
            if (updateActiveTab)
                UpdateActiveTab();
        }

        public void AddTab(Toggle header, GameObject body, int tabId)
        {
            if (header == null)
            {
                if ( GameConfig.DebugAllFlag )
					Debug.LogError("Trying to add a Tab with a null header");
                return;
            }
            header.group = _toggleGroup;
            // Clearing first keeps repeated Init calls from stacking handlers, but it also drops
            // any other listener on that toggle.
            header.onValueChanged.RemoveAllListeners();
            // Inside the group, turning one header on turns the old one off; both fire, but only
            // the one passing true refreshes the active tab.
            header.onValueChanged.AddListener((state) =>
            {
                UpdateVisibleTabs(state);
            });
            _currentTabs.Add(new Tab(){Header = header, Body = body, TabId = tabId});
        }

        private void UpdateActiveTab()
        {
            int previousTabIndex    = CurrentTabIndex;
            for (int i = 0; i < _currentTabs.Count; i++)
            {
                // The first header that is on wins; if none is on, the index and active tab keep
                // their earlier values and no event fires.
                if (_currentTabs[i].Header.isOn)
                {
                    _activeTab          = _currentTabs[i];
                    CurrentTabIndex     = i;
                    break;
                }
            }
    
            if (previousTabIndex != CurrentTabIndex)
            {
                if (null != TabChanged)
                    TabChanged(_activeTab, CurrentTabIndex);
            }
        }

        public void ShowDefaultTab()
        {
            ChangeTab(_defaultOpenTab);
        }
    }
}
