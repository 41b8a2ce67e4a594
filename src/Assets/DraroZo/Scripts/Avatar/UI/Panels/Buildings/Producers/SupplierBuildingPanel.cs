/*
 * Lists a production building's options as reusable draggable cards and starts production when a
 * card is dropped on a floating slot that tracks the building on screen. Begin, update and end
 * drag callbacks share the dragged option through _draggedProductionOption, so a drop can only act
 * on the option captured at drag start. Start must create the slot before any drag, because the
 * drag callbacks read it. A valid drop runs a resource check that may show a last-item warning
 * popup or the not-enough-resources panel before the production request is sent. While a request
 * is in flight, clicks are blocked and StateSyncPending stays true until the building is seen
 * operating, after which every card is refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	/// <summary>
	/// StateSyncPending is set here: true from the production request until the building is
	/// observed operating, or until the request fails.
	/// </summary>
	public class SupplierBuildingPanel : BaseProductionBuildingPanel, IRequireStateSyncUI
    {
        [SerializeField, Header("Production Tab")]
        private ScrollRect _productionOptionsScrollRect;

        [SerializeField]
        private Transform _productionOptionItemParent;

        [SerializeField]
        private ProductionOptionItem _productionOptionItemPrefab;

        /// <summary>
        /// Pool of option cards kept across building switches; SetupProductionTab grows it on
        /// demand and deactivates surplus cards instead of destroying them.
        /// </summary>
        private List<ProductionOptionItem> _cachedProductionOptions;

        [SerializeField, Header("Drag and Drop")]
        private DragAndDropTargetSlot _productionUISlotPrefab;
        /// <summary>
        /// Runtime instance of the slot prefab, created in Start under the floating UI manager; it
        /// stays null when the prefab or the manager is missing.
        /// </summary>
        private DragAndDropTargetSlot _productionUISlot;

        /// <summary>
        /// Captured when a drag begins and read on drop; cleared after a completed drop and in
        /// SetBuildingInfo, so an option from another building cannot start production.
        /// </summary>
        private ProductionConfigData _draggedProductionOption;
        
        /// <summary>
        /// {0} is filled with the name of the first required raw good that this production would
        /// use up completely.
        /// </summary>
        [SerializeField]
        private string _warningPopupHeaderFormat = "You're about to use your last {0}";
        [SerializeField]
        private string _warningPopupInfoFormat = "Are you sure you want to continue?";
        [SerializeField]
        private string _warningPopupConfirmLabelFormat = "Confirm";
        [SerializeField]
        private string _warningPopupCancelLabelFormat = "Cancel";

        private void Start()
        {
            // Found by scene object name; LateUpdate uses it to project the building's world
            // position to screen space.
            _renderCamera = GameObjectUtils.GetComponentFromSceneObject<Camera>("RenderCamera");

            if (_productionUISlotPrefab == null)
            {
                if (GameConfig.DebugAllFlag)
                {
                    Debug.LogError(string.Format("Production UI Slot is null on {0}", name));
                }
            }
            else if (_floatingUIManager != null)
            {
                // The slot is created hidden and is shown only while a production option is being
                // dragged.
                _productionUISlot = Instantiate(_productionUISlotPrefab);
                _productionUISlot.SetParent(_floatingUIManager.transform, false);
                _productionUISlot.SetGameObjectActive(false);
            }
        }

        private void LateUpdate()
        {
            // The slot follows the building only while it is idle, and the building's visual
            // object is preferred over its root transform when present.
            if (_productionUISlot != null && bar != null && _renderCamera != null && bar.StateData.IsStateActive(BuildingStateIdentifier.IDLE))
            {
                Vector3 buildingPosition = bar.transform.position;
                if (bar.BuildingObject != null)
                {
                    buildingPosition = bar.BuildingObject.transform.position;
                }
                _productionUISlot.SetVisualsPosition(_renderCamera.WorldToScreenPoint(buildingPosition));
            }
        }

		/// <summary>
		/// Farm fields take their options from the first Farm House. If no Farm House exists, the
		/// panel returns to the previous panel and the tab is left unchanged.
		/// </summary>
		protected virtual void SetupProductionTab(BuildingConfigData buildingConfig)
		{
            List<ProductionOptionData> filteredProductionOptions = null;

            BuildingIdentifier buildingId = (BuildingIdentifier)this.bar.BuildingId;
            if (buildingId == BuildingIdentifier.FARM_FIELD)
            {
                ProductionBuilding farmHouse = BaseBuilding.GetFirstBuildingOfType<ProductionBuilding>(BuildingIdentifier.FARM_HOUSE);
                if (farmHouse != null)
                {
                    filteredProductionOptions = GetProductionOptions(farmHouse);
                }
                else
                {
                    Debug.LogError("Farm field can't find Farm House to fetch parameters!");
                    if (_panelManager != null)
                    {
                        _panelManager.ShowPreviousPanel();
                    }
                    return;
                }
            }
            else
            {
                filteredProductionOptions = GetProductionOptions(bar);
            }

            if (_cachedProductionOptions == null)
            {
                _cachedProductionOptions = new List<ProductionOptionItem>();
            }

            if (_productionOptionItemPrefab == null)
            {
                if (GameConfig.DebugAllFlag)
                {
                    Debug.LogError("SupplierBuidlingPanel -- Production Item Prefab is null");
                }
                return;
            }

            // activeItemCount counts the cards actually set up, so it is also the index of the
            // next cached card to reuse. Example: 5 cached cards and 3 options reuse cards 0 to 2,
            // and the final loop hides cards 3 and 4.
            int activeItemCount = 0;
            if (filteredProductionOptions != null && filteredProductionOptions.Count > 0)
            {
                ProductionOptionItem productionOptionItem = null;
                for (int i = 0; i < filteredProductionOptions.Count; i++)
                {
                    if (activeItemCount < _cachedProductionOptions.Count)
                    {
                        productionOptionItem = _cachedProductionOptions[activeItemCount];
                    }
                    else
                    {
                        productionOptionItem = Instantiate(_productionOptionItemPrefab);
                        productionOptionItem.SetParent(_productionOptionItemParent, false);

                        if (productionOptionItem != null)
                        {
                            _cachedProductionOptions.Add(productionOptionItem);
                        }
                    }

                    // A local copy is needed so each begin-drag delegate captures its own config
                    // rather than whatever value a shared loop variable holds when the drag
                    // starts.
                    ProductionConfigData currentConfigData = filteredProductionOptions[i].ProductionConfigData;
                    if (productionOptionItem != null)
                    {
                        productionOptionItem.SetGameObjectActive(true);
                        productionOptionItem.Setup(bar, currentConfigData, filteredProductionOptions[i].RequiredLevel ,delegate(DragAndDropInput input)
                        {
                            this.OnProductionOptionBeginDrag(input, currentConfigData);
                        }, OnProductionOptionUpdateDrag, OnProductionOptionEndDrag, SpeedUp, CollectProducts);

                        activeItemCount++;
                    }
                }
            }

            // Hides every cached card past the last one set up; when there are no options, this
            // hides all of them.
            for (;activeItemCount < _cachedProductionOptions.Count; activeItemCount++)
            {
                _cachedProductionOptions[activeItemCount].SetGameObjectActive(false);
            }
        }

        /// <summary>
        /// Disables scrolling so the drag is not read as a scroll, sets the indicator icon from the
        /// produced item, and lets the slot receive raycasts so it can become the drop target.
        /// </summary>
        private void OnProductionOptionBeginDrag(DragAndDropInput input, ProductionConfigData draggedOption)
        {
            _draggedProductionOption = draggedOption;

            if (bar.BuildingId != 28)
            {
                _productionUISlot.SetGameObjectActive(true);
            }

            if (_draggedProductionOption == null)
            {
                Debug.Log("Null production option dragged.");
                return;
            }

            if (_productionOptionsScrollRect != null)
            {
                _productionOptionsScrollRect.enabled = false;
            }

            if (_dragAndDropIndicator != null)
            {
                ItemConfigData productItemData = _config.GetItem(draggedOption.ProducedItem.Id);
                if (productItemData == null)
                {
                    // Returning here also skips enabling raycasts on the slot for this drag.
                    return;
                }

                _dragAndDropIndicator.Setup(productItemData.IconPath);
            }

            if (_productionUISlot != null)
            {
                _productionUISlot.SetRaycastTargetState(true);
            }
        }

        /// <summary>
        /// The indicator is visible only while an option is held. Over the slot it snaps to the
        /// slot's visual centre, and elsewhere it follows the pointer.
        /// </summary>
        private void OnProductionOptionUpdateDrag(DragAndDropInput input)
        {
            _dragAndDropIndicator.SetGameObjectActive(_draggedProductionOption != null);

            if (_dragAndDropIndicator != null)
            {
                if (input.CurrentTarget != null && input.CurrentTarget == _productionUISlot)
                {
                    _dragAndDropIndicator.UpdatePosition(_productionUISlot.VisualsCenter);
                }
                else
                {
                    _dragAndDropIndicator.UpdatePosition(input);
                }
            }
        }

        /// <summary>
        /// Begin-drag UI state is undone first, so scrolling is restored and the slot is hidden
        /// even when the drop is ignored. Production starts only when the drop target is this
        /// panel's own slot.
        /// </summary>
        private void OnProductionOptionEndDrag(DragAndDropInput input)
        {
            _dragAndDropIndicator.SetGameObjectActive(false);

            _productionUISlot.SetGameObjectActive(false);
            if (_productionOptionsScrollRect != null)
            {
                _productionOptionsScrollRect.enabled = true;
            }

            if (_productionUISlot != null)
            {
                _productionUISlot.SetRaycastTargetState(false);
            }

            if (_draggedProductionOption == null || input.CurrentTarget == null)
            {
                return;
            }

            DragAndDropTargetSlot targetSlot = input.CurrentTarget as DragAndDropTargetSlot;
            if (targetSlot != null && targetSlot == _productionUISlot)
            {
				StartProduction(bar, _draggedProductionOption);
            }

            _draggedProductionOption = null;
        }

        /// <summary>
        /// Options with no required items start at once. A shortfall in any item opens the
        /// not-enough-resources panel. When resources suffice but some raw good would be used up
        /// exactly, a confirmation popup may come first. Confirming calls back with showItemWarning
        /// false, so the popup is not shown a second time.
        /// </summary>
        private void StartProduction(ProductionBuilding building, ProductionConfigData productionConfigData, bool showItemWarning = true)
        {
            if (productionConfigData.RequiredItems == null || productionConfigData.RequiredItems.Count == 0)
            {
                Debug.LogWarning($"No Required Items defined for Supplier Production {(BuildingIdentifier)building.BuildingId}, starting production automatically");
                HandleProductionStart(building, productionConfigData);
                return;
            }

            bool hasEnoughResources = true;

            // Collects required raw goods the player holds exactly enough of. A required item that
            // is also the produced item is skipped. Example: needing 2 of a raw good while holding
            // 2 adds it; holding 3 does not.
            List<ItemConfigData> hasLastItems = new List<ItemConfigData>();
            for (int i = 0; i < productionConfigData.RequiredItems.Count; i++)
            {
                int playerItemCount = _playerDataService.GetItemCount(productionConfigData.RequiredItems[i].Id);
                int requiredItemCount = productionConfigData.RequiredItems[i].Value;
                
                if (playerItemCount < requiredItemCount)
                {
                    hasEnoughResources = false;
                    // Stops at the first shortfall, so hasLastItems may be incomplete, but it is
                    // not read when resources are short.
                    break;
                }
                
                if (playerItemCount == requiredItemCount)
                {
                    if (productionConfigData.RequiredItems[i].Id != productionConfigData.ProducedItem.Id)
                    {
                        ItemConfigData itemData = _config.GetItem(productionConfigData.RequiredItems[i].Id);
                        if (itemData.Category == (int)ItemCategoryIdentifier.RAW_GOOD)
                        {
                            hasLastItems.Add(itemData);
                        }
                    }
                }
            }
            
            if (hasEnoughResources)
            {
                if (hasLastItems.Count > 0 && showItemWarning)
                {
                    // The PlayerPrefs value counts how often the warning has been shown. The popup
                    // appears only while the count is below the threshold, and each showing
                    // increments and stores it.
                    int warningShownCount = PlayerPrefs.GetInt("ItemWarning", 0);
                    
                    if (warningShownCount < 99999)
                    {
                        // Only the first collected item is named in the popup. With no cancel
                        // callback, cancelling just leaves production unstarted.
                        PopupDataTuple popupData = new PopupDataTuple
                        {
                            PopupHeader = string.Format(_warningPopupHeaderFormat, hasLastItems[0].Name),
                            PopupInfo = _warningPopupInfoFormat,
                            PopupIconPath = hasLastItems[0].IconPath,
                            ConfirmText = _warningPopupConfirmLabelFormat,
                            CancelText = _warningPopupCancelLabelFormat,
                            ConfirmCallback = (() =>
                            {
                                StartProduction(building, productionConfigData, false);
                            }),
                            CancelCallback = null
                        };
                        _panelManager.ShowPopup(popupData);
                        
                        warningShownCount++;
                        PlayerPrefs.SetInt("ItemWarning", warningShownCount);
                        // Production now depends solely on the confirm callback.
                        return;
                    }
                }
                
                HandleProductionStart(building, productionConfigData);
                
            }
            else if (_panelManager != null)
            {
                NotEnoughResourcesPanel notEnoughSupplies = _panelManager.ShowPanel(PanelViewIdentifier.NOT_ENOUGH_RESOURCES) as NotEnoughResourcesPanel;
                if (notEnoughSupplies != null)
                {
                    // The retry runs the whole check again, including the last-item warning.
                    notEnoughSupplies.ShowNotEnoughResources(productionConfigData.RequiredItems, () =>
                    {
                        _panelManager.ShowPreviousPanel();
                        StartProduction(building, productionConfigData);
                    });
                }
            }
        }

        /// <summary>
        /// Blocks full-screen clicks and sets StateSyncPending before asking the action handler to
        /// start production. On failure both are released at once; on success the release waits for
        /// HandleStartProductionCallback. The start event is recorded after the request is issued,
        /// without waiting for its outcome. Logging exceptions are caught so they cannot interrupt
        /// this flow.
        /// </summary>
        private void HandleProductionStart(ProductionBuilding building, ProductionConfigData productionConfigData)
        {
            if (_buildingActionHandler != null)
            {
                if (_clickBlockerController != null)
                {
                    _clickBlockerController.RegisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN, null);
                }

                StateSyncPending = true;
                _buildingActionHandler.StartProduction(building, productionConfigData.Id, false, delegate(bool successful)
                {
                    if (successful)
                    {
                        StartCoroutine(HandleStartProductionCallback());
                        return;
                    }

                    StateSyncPending = false;
                    if (_clickBlockerController != null)
                    {
                        _clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);
                    }
                });
            }

            if (_events == null)
            {
                Debug.LogWarning("SupplierBuildingPanel -- Unable to Log Production Start, unable to access to Game Event Service");
            }
            else
            {
                try
                {
                    _events.RecordProductionStart(building.StateData.Level, productionConfigData.Id);
                }
                catch (Exception exception)
                {
                    Debug.LogError(string.Format("SupplierBuilidingPanel -- Failed to Log Production Start, exception: {0}", exception.ToString()));
                }
            }
        }

        /// <summary>
        /// Waits one frame at a time until the building reports OPERATING with progress at most
        /// 0.5. If the building or its state data becomes null, the wait ends early and the release
        /// below still runs.
        /// </summary>
        private IEnumerator HandleStartProductionCallback()
        {
            while (bar != null && bar.StateData != null && (!bar.StateData.IsStateActive(BuildingStateIdentifier.OPERATING) || bar.CurrentProgress > 0.5f ))
            {
                yield return null;
            }

            // Refreshes every cached card, including hidden ones, so their groups reflect the
            // production that just started.
            foreach (ProductionOptionItem productionOption in _cachedProductionOptions)
            {
                if (productionOption != null)
                {
                    productionOption.SetupCardGroups();
                }
            }

            StateSyncPending = false;

            if (_clickBlockerController != null)
            {
                _clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);
            }
        }

        /// <summary>
        /// After products are collected, every cached card rebuilds its groups to match the
        /// building's new state.
        /// </summary>
        protected override void OnProductsCollected()
        {
            foreach (ProductionOptionItem productionOption in _cachedProductionOptions)
            {
                if (productionOption != null)
                {
                    productionOption.SetupCardGroups();
                }
            }
        }

        /// <summary>
        /// Drag state is cleared before the base class applies the new building. The option list is
        /// then scrolled back to its left edge.
        /// </summary>
        public override void SetBuildingInfo(ProductionBuilding building)
        {
            _draggedProductionOption = null;

            base.SetBuildingInfo(building);

            if (_productionOptionsScrollRect != null)
            {
                _productionOptionsScrollRect.horizontalNormalizedPosition = 0f;
            }
        }

        /// <summary>
        /// The production tab is built after the base tabs, from the same building config.
        /// </summary>
        protected override void HandleTabSetup(BuildingConfigData buildingConfig)
        {
            base.HandleTabSetup(buildingConfig);
            SetupProductionTab(buildingConfig);
		}

        /// <summary>
        /// Hides the drop slot and disables its raycasts, so it cannot catch input until a drag
        /// begins.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            _productionUISlot.SetGameObjectActive(false);

            if (_productionUISlot != null)
            {
                _productionUISlot.SetRaycastTargetState(false);
            }
        }

        /// <summary>
        /// Hides the indicator and the slot, so neither stays on screen if the panel closes in the
        /// middle of a drag.
        /// </summary>
        public override void Close()
        {
            base.Close();

            _dragAndDropIndicator.SetGameObjectActive(false);
            _productionUISlot.SetGameObjectActive(false);
        }
    }
}
