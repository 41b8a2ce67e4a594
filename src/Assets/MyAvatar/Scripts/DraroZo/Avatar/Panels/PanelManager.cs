/*
 * Manages the game's UI panels, popups, a toast and a debug HUD. Panel and popup prefabs are
 * loaded from Resources the first time their identifier is requested, then kept in lookup tables
 * and parented under the full-screen, half-screen or overlay roots. SetupPanel is the single path
 * that changes the current panel. It closes popups, resolves the view, chooses between showing the
 * panel, showing closed-panel controls in its place, or first returning to idle, and then raises
 * PanelChanged and PanelClosed. Additive opens push the previous id onto a stack that
 * ShowPreviousPanel pops. Awake must run before the other members, because it resolves the
 * fullscreen handler, creates the stack and picks the default panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Unity adds a PanelFullscreenHandler next to this component, so the GetComponent calls in
    /// Awake and in the PanelFullscreenHandler property have one to find.
    /// </summary>
    [RequireComponent(typeof(PanelFullscreenHandler))]
    public class PanelManager : AvatarMonoBehaviour
    {
        public delegate void PanelChangeEventHandler(PanelViewIdentifier panelId);
        /// <summary>
        /// Both events are static, so subscribers hear every PanelManager instance. SetupPanel and
        /// ShowIdlePanel raise PanelChanged and then PanelClosed, each with the id that has just
        /// become current, such as IDLE after ShowIdlePanel.
        /// </summary>
        public static event PanelChangeEventHandler PanelChanged;
        public static event PanelChangeEventHandler PanelClosed;

        #region Global
        /// <summary>
        /// Configured panels. AddPanelViewToLookup takes the first entry whose Id matches, loads
        /// its PanelPrefabPath from Resources and stores the instance on that same entry.
        /// </summary>
        [Header("Panel Handling")]
        [SerializeField]
        private PanelView[] _panelViews;
        #endregion

        #region ClosedPanelControls
        /// <summary>
        /// Controls shown in place of a panel when it is requested with forceOpen false while the
        /// handler is fullscreen. Each entry pairs a control id with a display name and the
        /// permission bits it needs.
        /// </summary>
        [Header("Closed Panel Controls")]
        [SerializeField]
        private ClosedPanelControlItemData[] _closedPanelControlData;

        [SerializeField]
        private Transform _closedPanelControlItemParent;

        [SerializeField]
        private ClosedPanelControlItem _closedPanelControlItemPrefab;

        /// <summary>
        /// Filled lazily by AddClosedPanelControlToLookup. Ids with no configured entry are never
        /// stored, so they are searched for again on every setup.
        /// </summary>
        private Dictionary<ClosedPanelControlIdentifier, ClosedPanelControlItemData> _closedPanelControlDataLookup;

        /// <summary>
        /// Pool of instantiated control items, reused by index on each setup. Items are only
        /// deactivated here, never destroyed.
        /// </summary>
        private List<ClosedPanelControlItem> _cachedClosedPanelControlItems;
        #endregion

        #region Popup
        /// <summary>
        /// Popup configuration. The runtime instance is written back into each entry's Popup
        /// property when it is first requested.
        /// </summary>
        [Header("Popup Handling")]
        [SerializeField]
        private PopupData[] _popups;
        #endregion

        /// <summary>
        /// Used as the default panel when the player's permissions include OWN for the current
        /// level instance.
        /// </summary>
        [SerializeField]
        private PanelViewIdentifier _defaultViewInHomeInstance = PanelViewIdentifier.IDLE;

        /// <summary>
        /// Used as the default panel in every other case, including when there is no level instance
        /// service.
        /// </summary>
        [SerializeField]
        private PanelViewIdentifier _defaultViewWhenVisiting = PanelViewIdentifier.IDLE;

        /// <summary>
        /// Panels that HandleWorldInput and ShowDefaultPanel leave in place instead of replacing
        /// them with the default panel.
        /// </summary>
        [SerializeField]
        private List<PanelViewIdentifier> _preservedPanels = new List<PanelViewIdentifier>()
        {
            PanelViewIdentifier.IDLE,
            PanelViewIdentifier.BUILD_OPTIONS,
            PanelViewIdentifier.INVENTORY,
            PanelViewIdentifier.CONSTRUCTION_INFO,
            PanelViewIdentifier.INVENTORY_ITEM_DETAILS,
            PanelViewIdentifier.VISITING_INSTANCE,
            PanelViewIdentifier.STORE,
            PanelViewIdentifier.NPC_CHAT_DIALOG,
        };

        /// <summary>
        /// Requesting one of these while it is already current returns to idle, so a second press
        /// of the same button closes it.
        /// </summary>
        [SerializeField]
        private List<PanelViewIdentifier> _toggleablePanels = new List<PanelViewIdentifier>()
        {
            PanelViewIdentifier.BUILD_OPTIONS,
            PanelViewIdentifier.INVENTORY,
            PanelViewIdentifier.STORE,
        };


        public PanelViewIdentifier CurrentPanelId
        {
            get { return _currentPanelId; }
        }

        public BasePanel CurrentPanel
        {
            get { return _currentPanel; }
        }

        /// <summary>
        /// Resolves the handler on first access. The rest of the class reads
        /// _panelFullscreenHandler directly and relies on Awake having set it.
        /// </summary>
        public PanelFullscreenHandler PanelFullscreenHandler
        {
            get
            {
                if (_panelFullscreenHandler == null)
                {
                    _panelFullscreenHandler = GetComponent<PanelFullscreenHandler>();
                }
                return _panelFullscreenHandler;
            }
        }

        /// <summary>
        /// Searched once among the children and cached after the first non-null result.
        /// </summary>
        public BattleOverlayHandler BattleOverlayHandler
        {
            get
            {
                if (_battleOverlayHandler == null)
                {
                    _battleOverlayHandler = GetComponentInChildren<BattleOverlayHandler>();
                }
                return _battleOverlayHandler;
            }
        }

        public PopupIdentifier CurrentPopupId
        {
            get { return _currentPopupId; }
        }

        [Header("Group References")]
        [SerializeField]
        private RectTransform _halfScreenPanelParent;
        
        [SerializeField]
        private RectTransform _overlayParent;

        [SerializeField]
        private RectTransform _fullScreenPanelParent;

        /// <summary>
        /// Filled lazily by AddPanelViewToLookup. Only panels whose prefab loaded successfully are
        /// stored.
        /// </summary>
        private Dictionary<PanelViewIdentifier, PanelView> _panelViewLookup;

        /// <summary>
        /// NONE until Awake shows its first panel. It then holds either IDLE or the id of the last
        /// panel that SetupPanel set up.
        /// </summary>
        private PanelViewIdentifier _currentPanelId;

        /// <summary>
        /// The panel that was current when ShowIdlePanel last ran. SetupPanel closes it on the next
        /// switch to a different panel, which covers full-screen panels that ShowIdlePanel leaves
        /// open.
        /// </summary>
        private BasePanel _lastClosedPanel;

        private BasePanel _currentPanel;

        /// <summary>
        /// Ids of panels that were current when another panel was opened additively, with the most
        /// recent on top.
        /// </summary>
        private Stack<PanelViewIdentifier> _openPanels;

        /// <summary>
        /// Chosen once in Awake. It replaces NONE in SetupPanel and is the fallback when the stack
        /// is empty.
        /// </summary>
        private PanelViewIdentifier _currentDefaultPanelId;

        private PanelFullscreenHandler _panelFullscreenHandler;

        private BattleOverlayHandler _battleOverlayHandler;

        private Popup _popup;

        private Toast _toast;

        private DebugHUD _debugHUD;

        private Animator _mainCanvas;

        private Dictionary<PopupIdentifier, BasePopup> _popupLookup;

        private PopupIdentifier _currentPopupId;

        /// <summary>
        /// The order matters: the handler is initialised first, state is reset, the toast and popup
        /// are ensured, the default panel is chosen, and only then is the first panel shown.
        /// </summary>
        void Awake()
        {
            if (_panelFullscreenHandler == null)
            {
                _panelFullscreenHandler = GetComponent<PanelFullscreenHandler>();
            }

            if (_panelFullscreenHandler != null)
            {
                _panelFullscreenHandler.Init(this);
            }

            ToggleDebugHUD();

            // MyAvatar: Ensure the panel parents will resize properly
            var rect = transform as RectTransform;
            if (rect != null)
            {
                rect.anchorMin = new Vector2(0f, 0f);
                rect.anchorMax = new Vector2(1f, 1f);
                rect.sizeDelta = Vector2.zero;
            }

            // These must be set before the ShowPanel or ShowIdlePanel call below, which clears the
            // stack and compares against the current id.
            _currentPanelId = PanelViewIdentifier.NONE;
            _openPanels = new Stack<PanelViewIdentifier>();

            // MyAvatar: Load the toast from the Resources folder and attach it to the Overlay panel
            _toast = FindObjectOfType<Toast>();
            if (_toast == null)
            {
                _toast = GameObjectUtils.InstantiateResource<Toast>("Prefabs/UI/Toast");
                _toast.SetParent(_overlayParent, false);
                _toast.SetSiblingIndex(-1);
            }

            // MyAvatar: Load the popup from the Resources folder and attach it to the FullScreen panel
            _popup = FindObjectOfType<Popup>();
            if (_popup == null)
            {
                _popup = GameObjectUtils.InstantiateResource<Popup>("Prefabs/UI/Popup");
                _popup.SetParent(_fullScreenPanelParent, false);
                _popup.SetSiblingIndex(-1); // Move it to the front of the UI

            }

            // Deactivated even when an existing Popup was found in the scene.
            // ShowPopup(PopupDataTuple) is expected to bring it back through Setup.
            _popup.SetGameObjectActive(false);

            // MyAvatar: For now there is a single default behaviour - check if the player is an owner of the current
            // level instance to pick a default panel ID, otherwise use the visiting instance as the default panel ID.
            if (_levelInstanceService != null && ((_levelInstanceService.CurrentPermissions & PermissionsType.OWN) == PermissionsType.OWN))
            {
                // The owner test passes only when every bit of OWN is present in the current
                // permissions.
                _currentDefaultPanelId = _defaultViewInHomeInstance;
            }
            else 
            {
                _currentDefaultPanelId = _defaultViewWhenVisiting;
            }

            // A stored value of 1 opens the refund info panel instead of idle. Any other value, or
            // no key, falls back to 0 and shows idle.
            if(PlayerPrefs.GetInt("ShowRefundInfo", 0) == 1)
            {
                ShowPanel(PanelViewIdentifier.REFUND_INFO);
            }
            else
            {        
                ShowIdlePanel();
            }

            // This is subscribed after the first panel is shown, so a fullscreen change made
            // during Awake does not reach OnFullscreenStateChanged.
            RegisterEventListeners();
        }

        void OnDestroy()
        {
            UnregisterEventListeners();
        }

        /// <summary>
        /// The Animator is looked up by scene object name only once and cached. Showing the UI sets
        /// HideUI to false, and hiding it sets HideUI to true.
        /// </summary>
        public void SetGameUIVisibility(bool isVisible)
        {
            if (_mainCanvas == null)
            {
                _mainCanvas = GameObjectUtils.GetComponentFromSceneObject<Animator>("MainCanvas");
            }
            AnimatorUtils.SetBool(_mainCanvas, "HideUI", !isVisible);
        }

        /// <summary>
        /// The int is cast with no range check. A value with no configured panel ends in the "No
        /// panel found" error inside SetupPanel.
        /// </summary>
        public void ShowPanel(int panelId)
        {
            ShowPanel((PanelViewIdentifier)panelId);
        }

        /// <summary>
        /// A non-additive show forgets the history, while an additive show remembers the current id
        /// first. The push happens even if SetupPanel then ignores the request, such as an offline
        /// chat.
        /// </summary>
        public BasePanel ShowPanel(PanelViewIdentifier panelId, bool showPanelAdditive = false, bool forceOpen = true, bool closeAllPopups = true)
        {
            if (!showPanelAdditive)
            {
                _openPanels.Clear();
            }
            else
            {
                _openPanels.Push(_currentPanelId);
            }

            BasePanel panel = SetupPanel(panelId, forceOpen, closeAllPopups);

            return panel;
        }

        /// <summary>
        /// Example: after ShowPanel(INVENTORY) and then ShowPanel(INVENTORY_ITEM_DETAILS, true),
        /// the stack holds INVENTORY, so this call reopens INVENTORY. With an empty stack it shows
        /// the default panel through ShowPanel, which clears the stack again.
        /// </summary>
        public void ShowPreviousPanel()
        {
            if(_openPanels.Count < 1)
            {
                ShowPanel(_currentDefaultPanelId);
            }
            else
            {
                SetupPanel(_openPanels.Pop());
            }
        }

        /// <summary>
        /// Returns the panel that is current afterwards, or null for IDLE or an unknown id. The
        /// early returns below leave the current panel untouched.
        /// </summary>
        private BasePanel SetupPanel(PanelViewIdentifier panelId, bool forceOpen = true, bool closeAllPopups = true)
        {
            // Popups are closed before any early return, so even a request that gets ignored
            // closes them.
            if (closeAllPopups)
            {
                CloseAllPopups();
            }

            // NONE stands for "the default panel", which lets callers ask for the default without
            // knowing it.
            if (panelId == PanelViewIdentifier.NONE)
            {
                panelId = _currentDefaultPanelId;
            }

            switch (panelId)
            {
                // While the chat service is missing or not ONLINE, the request is dropped and the
                // current panel stays.
                case PanelViewIdentifier.CHAT_MAIN_PANEL:
                    if (_chatService == null || _chatService.Status != ServiceStatus.ONLINE)
                    {
                        return _currentPanel;
                    }
                    break;
                // IDLE has no panel object, so it is handled by ShowIdlePanel and never reaches
                // the lookup.
                case PanelViewIdentifier.IDLE:
                    ShowIdlePanel();
                    return null;
            }

            // Re-requesting the current panel does not reopen it. HAPPINESS is set up again to
            // refresh it, toggleable panels go back to idle, and anything else is returned
            // unchanged.
            if (_currentPanelId == panelId)
            {
                if (panelId == PanelViewIdentifier.HAPPINESS && _currentPanel != null)
                {
                    _currentPanel.Setup();
                    return _currentPanel;
                }

                // Was otherwise just return to IDLE, but now check if the current panel isn't part of 
                // the TOGGLEABLE_PANEL_IDS list before returning to idle.   
                if (_toggleablePanels.Contains(_currentPanelId))
                {
                    ShowIdlePanel();
                    return _currentPanel;
                }

                return _currentPanel;
            }

            // This closes whatever ShowIdlePanel left behind before the new panel is set up.
            if (_lastClosedPanel != null)
            {
                _lastClosedPanel.Close();
                _lastClosedPanel = null;
            }

            // Get the current panel
            PanelView panel;
            // On a miss, the panel is instantiated and cached. AddPanelViewToLookup returns null
            // when the id is not configured or its prefab fails to load.
            if (_panelViewLookup == null || !_panelViewLookup.TryGetValue(panelId, out panel))
            {
                // Panel isn't in the lookup table - add it. Returns null if there
                panel = AddPanelViewToLookup(panelId);
            }

            if (panel == null)
            {
                Debug.LogError(string.Format("No panel found for ID {0}", panelId));
                return null;
            }

            // Check if we can allow additional panels to be open and we are currently in fullscreen
            if (!forceOpen && _panelFullscreenHandler.IsFullscreen && panel.ClosedPanelControls.Length > 0)
            {
                // This branch is reached when the caller allows it (forceOpen false), the handler
                // is fullscreen and the panel defines closed controls. The old panel closes and
                // the new panel's controls are shown while fullscreen stays on.
                if (_currentPanel != null)
                {
                    _currentPanel.Close();
                }

                SetupClosedPanelControls(panel);
            }
            else if (panel.PanelType == PanelTypeIdentifier.FULL_SCREEN)
            {
                // Show the panel
                _panelFullscreenHandler.SetFullscreen(false);
                // A full-screen panel leaves fullscreen mode and replaces the old panel directly,
                // without going through idle.
                if (_currentPanel != null)
                {
                    _currentPanel.Close();
                }
            }
            else
            {
                // Half-screen and overlay panels first reset to idle. That closes the old panel,
                // raises IDLE events and sets fullscreen on, and then the new panel is set up on
                // top.
                ShowIdlePanel();
            }

            // Show the panel
            _currentPanelId = panel.Id;
            // Every branch that gets here, including the closed-controls branch, makes the
            // requested panel current and calls its Setup.
            _currentPanel = panel.PanelObject;
            _currentPanel.Setup();

            // Let's not forget to raise the panel changed event
            if (PanelChanged != null)
            {
                // PanelChanged fires only after _currentPanelId and _currentPanel hold the new
                // values.
                PanelChanged(_currentPanelId);
            }

            if (PanelClosed != null)
            {
                PanelClosed(_currentPanelId);
            }

            return _currentPanel;
        }

        /// <summary>
        /// Closes the panels recorded on the stack and empties it, then hides the closed-panel
        /// controls. The current panel and _currentPanelId are not changed, and ids that were never
        /// loaded are skipped.
        /// </summary>
        public void CloseAllOpenPanels() 
        {
            if (_panelViewLookup != null) {
                while(_openPanels.Count > 0) {
                    // Get the current panel
                    PanelViewIdentifier lastPanel = _openPanels.Pop();

                    PanelView panel;
                    if (_panelViewLookup.TryGetValue(lastPanel, out panel) && panel.PanelObject != null)
                    {
                        panel.PanelObject.Close();
                    }
                }
            }
            else 
            {
                _openPanels.Clear();
            }
            DisableClosedPanelControls();
        }
        
        private void DisableLastClosedPanel()
        {
            if(_lastClosedPanel != null && _panelFullscreenHandler.IsFullscreen)
            {
                _lastClosedPanel.Close();
                _lastClosedPanel = null;
            }
        }

        /// <summary>
        /// Fills the pooled control items in order, one per control the player may use. It then
        /// hides pool entries past the last one used.
        /// </summary>
        private void SetupClosedPanelControls(PanelView panel)
        {
            int panelCounter = 0;
            for (int i = 0; i < panel.ClosedPanelControls.Length; i++)
            {
                var id = panel.ClosedPanelControls[i];

                // Check if this item is in the collection
                ClosedPanelControlItemData data;
                // The cache list is created inside AddClosedPanelControlToLookup. The first lookup
                // always reaches that method, because the dictionary starts out null.
                if (_closedPanelControlDataLookup == null || !_closedPanelControlDataLookup.TryGetValue(id, out data))
                {
                    // Data isn't in the lookup table. Add it.
                    data = AddClosedPanelControlToLookup(id);
                    if (data == null)
                    {
                        continue;
                    }
                }

                // If we don't have the required permissions, don't show the control
                if (_levelInstanceService == null || ((_levelInstanceService.CurrentPermissions & data.RequiredPermissions) != data.RequiredPermissions))
                {
                    // A control is shown only if every bit of RequiredPermissions is held. For
                    // example, a requirement of OWN passes when the permissions are OWN plus
                    // others, and a requirement of zero always passes. With no level instance
                    // service, every control is skipped.
                    continue;
                }

                ClosedPanelControlItem controlItem;
                // panelCounter counts the items actually shown, so a skipped or rejected control
                // does not leave a gap in the pool.
                if (panelCounter >= _cachedClosedPanelControlItems.Count)
                {
                    controlItem = Instantiate(_closedPanelControlItemPrefab);
                    controlItem.SetParent(_closedPanelControlItemParent, false);

                    _cachedClosedPanelControlItems.Add(controlItem);
                }
                else
                {
                    controlItem = _cachedClosedPanelControlItems[panelCounter];
                }

                // id is declared inside the loop, so each delegate reports its own control. The
                // counter advances only when Setup returns true, and a rejected item is reused for
                // the next control.
                if (controlItem.Setup(id, data.Name, delegate() {
                    HandleClosedPanelControlPressed(id);
                }))
                {
                    controlItem.SetGameObjectActive(true);
                    panelCounter ++;
                }
            }

            // Disable any remaining controls we have
            DisableClosedPanelControls(panelCounter);
        }

        /// <summary>
        /// Hides pool items from index onward. The default of 0 hides them all, and a null pool
        /// means nothing was ever created.
        /// </summary>
        private void DisableClosedPanelControls(int index = 0)
        {
            if (_cachedClosedPanelControlItems == null)
            {
                return;
            }

            for (; index < _cachedClosedPanelControlItems.Count; index++)
            {
                _cachedClosedPanelControlItems[index].SetGameObjectActive(false);
            }
        }

        /// <summary>
        /// Forwards the press to the current panel.
        /// </summary>
        private void HandleClosedPanelControlPressed(ClosedPanelControlIdentifier id)
        {
            if (_currentPanel == null)
            {
                Debug.LogErrorFormat("Closed panel control {0} pressed with a null panel. Whoops", id);
                return;
            }

            // The id is captured before the call, so if the panel handles the press by switching
            // to another panel, fullscreen is not turned off underneath the new one.
            var currentPanelId = _currentPanelId;
            if (_currentPanel.HandlePanelControlPressed(id) && currentPanelId == _currentPanelId)
            {
                _panelFullscreenHandler.SetFullscreen(false);
            }
        }

        /// <summary>
        /// Ensures both the pool list and the lookup exist, then finds the first configured entry
        /// with this id. Only found entries are cached.
        /// </summary>
        private ClosedPanelControlItemData AddClosedPanelControlToLookup(ClosedPanelControlIdentifier id)
        {
            if (_cachedClosedPanelControlItems == null)
            {
                _cachedClosedPanelControlItems = new List<ClosedPanelControlItem>();
            }

            // Check if the lookup table has been initialised
            if (_closedPanelControlDataLookup == null)
            {
                _closedPanelControlDataLookup = new Dictionary<ClosedPanelControlIdentifier, ClosedPanelControlItemData>();
            }

            ClosedPanelControlItemData data = _closedPanelControlData.FirstOrDefault(d => d.Id == id);
            if (data != null)
            {
                _closedPanelControlDataLookup[id] = data;
            }

            return data;
        }

        /// <summary>
        /// Clicks in the world dismiss non-preserved panels. The panel is told it was hidden, and
        /// then the default panel is shown, which also clears the panel stack.
        /// </summary>
        public void HandleWorldInput()
        {
            if(!_preservedPanels.Contains(_currentPanelId))
            {
                if(_currentPanel != null)
                {
                    _currentPanel.HandleHidden();
                }
                
                ShowPanel(_currentDefaultPanelId);
            }
        }

        /// <summary>
        /// Unlike HandleWorldInput, this does not call HandleHidden. The preserved-panel check can
        /// be skipped with ignoreCurrentPanelCheck.
        /// </summary>
        public void ShowDefaultPanel(bool ignoreCurrentPanelCheck = false, bool closeAllPopups = true)
        {
            if(!_preservedPanels.Contains(_currentPanelId) || ignoreCurrentPanelCheck == true)
            {
                ShowPanel(_currentDefaultPanelId, closeAllPopups: closeAllPopups);
            }
        }

        /// <summary>
        /// Returns the UI to the no-panel state. It always leaves the handler fullscreen and the
        /// closed-panel controls hidden, and it does not change _currentPanel.
        /// </summary>
        public void ShowIdlePanel()
        {
            // This is remembered even when the panel is closed below, so the next SetupPanel
            // closes it again and clears the reference.
            _lastClosedPanel = _currentPanel;

            PanelView panel;
            if (_panelViewLookup != null && _panelViewLookup.TryGetValue(_currentPanelId, out panel))
            {
                // A full-screen panel shown while the handler is not fullscreen stays open here.
                // It is closed later through _lastClosedPanel.
                if (PanelFullscreenHandler.IsFullscreen || panel.PanelType != PanelTypeIdentifier.FULL_SCREEN)
                {
                    panel.PanelObject.Close();
                }
            }

            _currentPanelId = PanelViewIdentifier.IDLE;

            // Reset the closed panel controls
            DisableClosedPanelControls();

            // Let's not forget to raise the panel changed event
            if (PanelChanged != null)
            {
                PanelChanged(_currentPanelId);
            }

            if (PanelClosed != null)
            {
                PanelClosed(_currentPanelId);
            }

            // This runs after the events, so listeners see the IDLE id while fullscreen is still
            // off if a full-screen panel was showing.
            _panelFullscreenHandler.SetFullscreen(true);
        }

        /// <summary>
        /// The result is null when the shown panel does not implement IInfoPanel or no panel was
        /// shown, and in those cases ShowInfo is skipped.
        /// </summary>
        public IInfoPanel ShowInfoPanel(PanelViewIdentifier panelId, int infoId, bool showAdditive = false, bool forceOpen = true)
        {
            IInfoPanel infoPanel = ShowPanel(panelId, showAdditive, forceOpen) as IInfoPanel;
            if (infoPanel != null)
            {
                infoPanel.ShowInfo(infoId);
            }

            return infoPanel;
        }

        public void ShowCutscenePanel(int cutsceneId, Action callback)
        {
            CutscenePanel cutscenePanel = ShowPanel(PanelViewIdentifier.CUTSCENE_PANEL) as CutscenePanel;
            if (cutscenePanel != null)
            {
                cutscenePanel.Setup(cutsceneId, callback);
            }
        }

        public void ShowUsernameDialogPanel(Action callback)
        {
            OnboardingUsernameDialog onboardingUsernameDialog = ShowPanel(PanelViewIdentifier.USERNAME_DIALOG) as OnboardingUsernameDialog;
            if (onboardingUsernameDialog != null)
            {
                onboardingUsernameDialog.Activate(callback);
            }
        }

        /// <summary>
        /// Only ProductionBuilding and its subclasses map to an upgrade panel. Other building types
        /// leave panelId as NONE, and nothing is shown.
        /// </summary>
        public void ShowBuildingUpgradePanel(BaseBuilding building)
        {
            if(building == null)
            {
                return;
            }

            PanelViewIdentifier panelId = PanelViewIdentifier.NONE;
            if(typeof(ProductionBuilding).IsAssignableFrom(building.GetType()))
            {
                panelId = PanelViewIdentifier.UPGRADE_PRODUCTION_BUILDING;
            }

            if(panelId != PanelViewIdentifier.NONE)
            {
                BaseUpgradePanel upgradePanel = ShowPanel(panelId) as BaseUpgradePanel;
                if(upgradePanel != null)
                {
                    upgradePanel.SetupUpgradePanel(building);
                }
            }
        }

        private void DisableExistingPanels()
        {
            BasePanel[] panels = FindObjectsOfType<BasePanel>();

            for (int i = 0; i < panels.Length; i++) 
            {
                panels[i].SetGameObjectActive(false);
            }
        }

        /// <summary>
        /// Instantiates the configured prefab, parents it under the root that matches its PanelType
        /// and leaves it inactive until Setup. It returns the view only if the prefab loaded.
        /// </summary>
        private PanelView AddPanelViewToLookup(PanelViewIdentifier panelId)
        {
            if (_panelViewLookup == null)
            {
                _panelViewLookup = new Dictionary<PanelViewIdentifier, PanelView>();
            }

            if (_panelViews == null)
            {
                return null;
            }

            // With duplicate ids in _panelViews, only the first entry is ever used.
            PanelView panelView = _panelViews.FirstOrDefault(v => v.Id == panelId);
            if (panelView != null)
            {
                BasePanel panel = GameObjectUtils.InstantiateResource<BasePanel>(panelView.PanelPrefabPath);
                if (panel == null)
                {
                    Debug.LogError(string.Format("Unable to load Panel from resources for ID {0}", panelView.Id));
                    return null;
                }

                panelView.PanelObject = panel;
                _panelViewLookup[panelView.Id] = panelView;

                // MyAvatar: Let's not forget to add the panel to it's respective parent
                switch (panelView.PanelType)
                {
                    case PanelTypeIdentifier.FULL_SCREEN:
                        panel.SetParent(_fullScreenPanelParent, false);
                        break;
                    case PanelTypeIdentifier.HALF_SCREEN:
                        panel.SetParent(_halfScreenPanelParent, false);
                        break;
                    case PanelTypeIdentifier.OVERLAY:
                        panel.SetParent(_overlayParent, false);
                        break;
                }

                panel.SetGameObjectActive(false);
            }

            return panelView;
        }

        /// <summary>
        /// The HUD is only enabled on BRANCH or DEV builds when the DebugHUD preference is 1. It is
        /// instantiated once and then reused on later toggles.
        /// </summary>
        public void ToggleDebugHUD() {
            if (GameConfig.BuildType == BuildTypeIdentifier.BRANCH || GameConfig.BuildType == BuildTypeIdentifier.DEV)
            {
                // Enable if PlayerPrefs state is true
                if (PlayerPrefs.GetInt("DebugHUD", 0) == 1)
                {
                    // MyAvatar: Instantiate the debug HUD if it does not already exist
                    if (_debugHUD == null)
                    {
                        _debugHUD = GameObjectUtils.InstantiateResource<DebugHUD>("Prefabs/UI/DebugHUD");
                        _debugHUD.SetParent(_fullScreenPanelParent, false);
                        _debugHUD.SetSiblingIndex(0);
                    }

                    _debugHUD.SetGameObjectActive(true);
                }
                else  {
                    _debugHUD.SetGameObjectActive(false);
                }
            } 
            else 
            {
                // Otherwise ensure the debug HUD is disabled
                _debugHUD.SetGameObjectActive(false);
            }
        }

        public void ShowToast(string message)
        {
            if (_toast != null)
            {
                _toast.ShowToast(message);
            }
            else
            {
                Debug.LogError("PanelManager -- No Toast available");
            }
        }

        /// <summary>
        /// Uses the single generic Popup prepared in Awake, not the identifier-based popups.
        /// </summary>
        public void ShowPopup(PopupDataTuple popupData)
        {
            if (_popup == null)
            {
                Debug.LogError("PanelManager -- Fatal Error, no Popup found");
                return;
            }

            _popup.Setup(popupData);
        }

        /// <summary>
        /// Loads the popup on first use. With a click blocker available and enabled, a full-screen
        /// blocker is registered whose press closes this popup.
        /// </summary>
        public BasePopup ShowPopup(PopupIdentifier popupId, Action closePopupCallback = null, PopupArgs args = null, bool enableClickblocker = true)
        {
            BasePopup popup;
            if (_popupLookup == null || !_popupLookup.TryGetValue(popupId, out popup))
            {
                // Popup isn't in the lookup table, so let's try and add it, which may also return null if there
                // is no configuration for it
                popup = AddPopupToLookup(popupId);
            }

            // MyAvatar: If our popup isn't null, setup it accordingly
            if (popup != null)
            {
                popup.Setup(closePopupCallback, args);

                if (_clickBlockerController != null && enableClickblocker)
                {
                    _clickBlockerController.RegisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN, delegate () {
                        ClosePopup(popupId);
                    });
                }

                _currentPopupId = popupId;
            }
            else
            {
                Debug.LogErrorFormat("Could not find popup with ID {0}", popupId);
                // An unknown id still runs the close callback once, right away, so the caller's
                // continuation is not left waiting.
                if (closePopupCallback != null) {
                    closePopupCallback();
                }
            }

            return popup;
        }

        /// <summary>
        /// Only popups that were loaded through ShowPopup can be closed here. The current popup id
        /// becomes NONE whichever popup was closed.
        /// </summary>
        public void ClosePopup(PopupIdentifier popupId, bool disableClickblocker = true)
        {
            if (_popupLookup == null)
            {
                return;
            }

            BasePopup popup;
            if (_popupLookup.TryGetValue(popupId, out popup))
            {
                popup.Close();

                if (_clickBlockerController != null && disableClickblocker)
                {
                    _clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);
                }

                _currentPopupId = PopupIdentifier.NONE;
            }
        }

        /// <summary>
        /// Entries whose Popup was never instantiated are skipped, so unused popups are not loaded
        /// just to close them.
        /// </summary>
        public void CloseAllPopups()
        {
            for (int i = 0; i < _popups.Length; i++)
            {
                if (_popups[i].Popup != null)
                {
                    _popups[i].Popup.Close();
                }
            }
        }

        /// <summary>
        /// Returns true only for a popup that has been loaded and whose GameObject is active in the
        /// hierarchy.
        /// </summary>
        public bool IsPopupOpen(PopupIdentifier id)
        {
            BasePopup basePopup;
            return (_popupLookup != null &&
                _popupLookup.TryGetValue(id, out basePopup) &&
                basePopup != null &&
                basePopup.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Mirrors AddPanelViewToLookup for popups: the first matching entry is instantiated,
        /// parented by Type, hidden and cached. Unknown ids return null without being cached.
        /// </summary>
        private BasePopup AddPopupToLookup(PopupIdentifier popupId)
        {
            if (_popupLookup == null)
            {
                _popupLookup = new Dictionary<PopupIdentifier, BasePopup>();
            }

            if (_popups == null)
            {
                return null;
            }

            PopupData popupData = _popups.FirstOrDefault(d => d.Id == popupId);
            if (popupData != null)
            {
                // Instantiate the popup prefab
                popupData.Popup = GameObjectUtils.InstantiateResource<BasePopup>(popupData.PrefabPath);

                // Add it to the lookup table
                _popupLookup[popupData.Id] = popupData.Popup;

                // MyAvatar: Not forgetting to ensure the popup gets added to the proper parent
                switch (popupData.Type)
                {
                    case PanelTypeIdentifier.FULL_SCREEN:
                        popupData.Popup.SetParent(_fullScreenPanelParent, false);
                        break;
                    case PanelTypeIdentifier.HALF_SCREEN:
                        popupData.Popup.SetParent(_halfScreenPanelParent, false);
                        break;
                    case PanelTypeIdentifier.OVERLAY:
                        popupData.Popup.SetParent(_overlayParent, false);
                        break;
                }

                popupData.Popup.SetSiblingIndex(-1);
                popupData.Popup.SetGameObjectActive(false);

                return popupData.Popup;
            }

            return null;
        }
        
        /// <summary>
        /// Subscribes through the property so the handler is resolved. UnregisterEventListeners in
        /// OnDestroy removes the same delegate.
        /// </summary>
        private void RegisterEventListeners()
        {
            PanelFullscreenHandler.FullscreenStateChanged += OnFullscreenStateChanged;
        }

        private void UnregisterEventListeners()
        {
            PanelFullscreenHandler.FullscreenStateChanged -= OnFullscreenStateChanged;
        }
        
        /// <summary>
        /// Leaving fullscreen means a panel has taken over, so the closed-panel controls are
        /// hidden.
        /// </summary>
        private void OnFullscreenStateChanged(bool fullscreen)
        {
            // MyAvatar: Reset closed panel controls when exiting fullscreen mode
            if (!fullscreen)
            {
                DisableClosedPanelControls();
            }
        }

        /// <summary>
        /// Unity serializes the public fields only. Popup is an auto-property, so it stays null
        /// until AddPopupToLookup fills it at runtime.
        /// </summary>
        [Serializable]
        private class PopupData
        {
            public PopupIdentifier Id;
            public string PrefabPath;
            public PanelTypeIdentifier Type;

            public BasePopup Popup { get; set; }
        }

        /// <summary>
        /// Every bit in RequiredPermissions must be present in the current permissions for the
        /// control to be shown.
        /// </summary>
        [Serializable]
        private class ClosedPanelControlItemData
        {
            public ClosedPanelControlIdentifier Id;
            public PermissionsType RequiredPermissions;
            public string Name;
        }
    }
}
