/*
 * Sends building requests from the local client as network commands and hands each reply back to
 * the caller. The requests cover construct, upgrade, repair, boost, produce, add animals, buy from
 * the market shop, and complete or discard quests. Each public request method stores the caller's
 * callback in a dedicated field, then issues the matching Cmd with the target building's
 * NetworkIdentity and this handler's own _networkIdentity as sender. The matching
 * TargetInvoke...Callback RPC later runs the stored callback and clears it, so a newer request of
 * the same kind replaces an older one's callback. Construction differs: its callback survives
 * non-OK results, and HandleShowMissingMaterialsPopup can rebuild a construction from packed
 * integers and offer to resend it with purchaseMissingMaterials set.
 */
using System;
using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.Networking;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    public class BuildingActionHandler : BaseActionHandler
    {
        /// <summary>
        /// Slot layout of the int array HandleShowMissingMaterialsPopup receives for a
        /// construction: four header values, then GRID_LENGTH x coordinates followed by GRID_LENGTH
        /// y coordinates.
        /// </summary>
        enum MissingMaterialRpcParameterIndex
        {
            GEM_COST        = 0,
            BUILDING_ID     = 1,
            BUILDING_ROTATION = 2,
            GRID_LENGTH     = 3,
            COORD_START     = 4
        }
        /// <summary>
        /// Number of header slots before COORD_START; a valid array has exactly this many entries
        /// plus two per grid tile.
        /// </summary>
        private const int MISSING_MATERIAL_RPC_MIN_PARAMETER_LENGTH = 4;
        /// <summary>
        /// Each field holds the callback of the one pending request of its kind until its
        /// TargetInvoke RPC consumes it.
        /// </summary>
        private System.Action<bool>             _instantFinishCallback;
        private System.Action<bool>             _repairBuildingCallback;
        private System.Action<bool>             _upgradeBuildingCallback;
        private System.Action                   _boostBuildingCallback;
        private System.Action                   _completeBuildingUpgradeCallback;
        private System.Action<bool>             _startProductionCallback;
        private System.Action                   _addAnimalCallback;
        private System.Action<ConstructResultIdentifier>            _constructBuildingCallback;
        private System.Action<bool, float, int> _purchaseMarketShopItemCallback;
        private System.Action<bool>             _completeQuestCallback;
        private System.Action<bool>             _discardQuestCallback;


        public BuildingActionHandler() { }

        /// <summary>
        /// Starts with no pending requests, so a reply arriving before any request finds a null
        /// callback and does nothing.
        /// </summary>
        protected override void Awake()
        {
            _instantFinishCallback              = null;
            _upgradeBuildingCallback            = null;
            _completeBuildingUpgradeCallback    = null;
            _startProductionCallback            = null;
            _addAnimalCallback                  = null;
            _repairBuildingCallback             = null;
            _boostBuildingCallback              = null;
            _constructBuildingCallback          = null;
            _purchaseMarketShopItemCallback     = null;
            _completeQuestCallback              = null;
            _discardQuestCallback               = null;
        }

        /// <summary>
        /// Publishes this instance through the inherited _buildingActionHandler field when set up
        /// as the local client.
        /// </summary>
        protected override void SetupAsLocalClient()
        {
            _buildingActionHandler = this;
        }

        #region COMMANDS
        /// <summary>
        /// When building is null nothing is sent, and callback is neither stored nor ever called;
        /// every building-based request below behaves the same way.
        /// </summary>
        public void InstantFinish(BaseBuilding building, System.Action<bool> callback)
        {
            if(building != null)
            {
                // Overwrites any earlier instant-finish callback still waiting for its reply.
                _instantFinishCallback = callback;
                CmdInstantFinish(building.NetworkIdentity, _networkIdentity);
            }
        }

        public void RepairBuilding(BrokenBuilding building, System.Action<bool> callback)
        {
            if(building != null)
            {
                _repairBuildingCallback = callback;
                CmdRepairBuilding(building.NetworkIdentity, _networkIdentity);
            }
        }

        /// <summary>
        /// purchaseMissingMaterials is forwarded unchanged to the command; a null callback is
        /// simply skipped by the reply RPC.
        /// </summary>
        public void UpgradeBuilding(BaseBuilding building, bool purchaseMissingMaterials, System.Action<bool> callback = null)
        {
            if(building != null)
            {
                _upgradeBuildingCallback = callback;
                CmdUpgradeBuilding(building.NetworkIdentity, purchaseMissingMaterials, _networkIdentity);
            }
        }

        public void BoostBuilding(CanMineBuilding building, System.Action callback = null)
        {
            if(building != null)
            {
                _boostBuildingCallback = callback;
                CmdBoostBuilding(building.NetworkIdentity, _networkIdentity);
            }
        }

        public void CompleteBuildingUpgrade(BaseBuilding building, System.Action callback = null)
        {
            if(building != null)
            {
                _completeBuildingUpgradeCallback = callback;
                CmdCompleteBuildingUpgrade(building.NetworkIdentity, _networkIdentity);
            }
        }

        public void StartProduction(ProductionBuilding building, int productionId, bool purchaseMissingMaterials, System.Action<bool> callback)
        {
            if (building != null)
            {
                _startProductionCallback = callback;
                CmdStartProduction(building.NetworkIdentity, productionId, purchaseMissingMaterials, _networkIdentity);
            }
        }

        public void AddAnimal(AnimalFarmBuilding building, System.Action callback = null)
        {
            if (building != null)
            {
                _addAnimalCallback = callback;
                CmdAddAnimal(building.NetworkIdentity, _networkIdentity);
            }
        }

        /// <summary>
        /// Flattens the placement tiles into two parallel coordinate arrays and requests
        /// construction without buying missing materials. For example, tiles (3,5) and (4,5) become
        /// xCoords {3,4} and yCoords {5,5}.
        /// </summary>
        public void ConstructBuilding(int buildingId, int rotation, List<TileData> placementGrid, System.Action<ConstructResultIdentifier> callback)
        {
            // Stored before the grid is checked, so it replaces the previous construction callback
            // even when the method returns early without sending anything.
            _constructBuildingCallback = callback;
            if (placementGrid == null)
            {
                Debug.LogError("BuildingActionHandler -- ConstructBuilding called with null placement grid");
                return;
            }

            int gridSize = placementGrid.Count;
            int[] xCoords = new int[gridSize];
            int[] yCoords = new int[gridSize];
            // Any null tile aborts the whole request, so a partial grid is never sent.
            for (int i = 0; i < gridSize; ++i)
            {
                if(placementGrid[i] == null)
                {
                    Debug.LogError("BuildingActionHandler -- ConstructBuilding failed, null Tile found from placement grid");
                    return;
                }

                xCoords[i] = placementGrid[i].XCoordinate;
                yCoords[i] = placementGrid[i].YCoordinate;
            }
            // Passes false for purchaseMissingMaterials; the popup's resend in
            // HandleShowMissingMaterialsPopup passes true instead.
            CmdConstructBuilding(buildingId, rotation, xCoords, yCoords, false, _networkIdentity);
        }

        /// <summary>
        /// The reply carries success plus an updated price factor and price, which are passed
        /// straight to callback.
        /// </summary>
        public void PurchaseMarketShopItem(MarketShopBuilding building, int saleId, bool purchaseMissingMaterials, System.Action<bool, float, int> callback = null)
        {
            if (building != null)
            {
                _purchaseMarketShopItemCallback = callback;
                CmdPurchaseMarketShopItem(building.NetworkIdentity, saleId, purchaseMissingMaterials, _networkIdentity);
            }
        }

        public void CompleteQuest(QuestGiverBuilding building, int slotId, System.Action<bool> callback = null)
        {
            if(building != null)
            {
                _completeQuestCallback = callback;
                CmdCompleteQuest(building.NetworkIdentity, slotId, _networkIdentity);
            }
        }

        public void DiscardQuest(QuestGiverBuilding building, int slotId, System.Action<bool> callback = null)
        {
            if(building != null)
            {
                _discardQuestCallback = callback;
                CmdDiscardQuest(building.NetworkIdentity, slotId, _networkIdentity);
            }
        }

        /// <summary>
        /// UNET Command: called on the client and executed on the server with the serialized
        /// arguments.
        /// </summary>
        [Command]
        private void CmdConstructBuilding(int buildingId, int rotation, int[] xCoords, int[] yCoords, bool purchaseMissingMaterials, 
            NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdInstantFinish(NetworkIdentity target, NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdRepairBuilding(NetworkIdentity target, NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdCompleteBuildingUpgrade(NetworkIdentity target, NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdUpgradeBuilding(NetworkIdentity target, bool purchaseMissingMaterials,
                                        NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdBoostBuilding(NetworkIdentity target, NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdStartProduction(NetworkIdentity target, int productionId, bool purchaseMissingMaterials, NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdAddAnimal(NetworkIdentity target, NetworkIdentity sender)
        {
        }

        [Command]
        private void CmdPurchaseMarketShopItem(NetworkIdentity target, int saleId, bool purchaseMissingMaterials, NetworkIdentity sender)
        {

        }

        [Command]
        private void CmdCompleteQuest(NetworkIdentity target, int slotId, NetworkIdentity sender)
        {

        }

        [Command]
        private void CmdDiscardQuest(NetworkIdentity target, int slotId, NetworkIdentity sender)
        {

        }
        #endregion COMMANDS

        #region RPCS
        /// <summary>
        /// TargetRpc runs on the owning client. Invoking the callback and then nulling it makes
        /// each reply fire it at most once, and a reply with no pending callback is ignored.
        /// </summary>
        [TargetRpc]
        private void TargetInvokeInstantFinishCallback(NetworkConnection connection, bool successful)
        {
            if(_instantFinishCallback != null)
            {
                _instantFinishCallback(successful);
                _instantFinishCallback = null;
            }
        }

        [TargetRpc]
        private void TargetInvokeRepairBuildingCallback(NetworkConnection connection, bool successful)
        {
            if (_repairBuildingCallback != null)
            {
                _repairBuildingCallback(successful);
                _repairBuildingCallback = null;
            }
        }

        [TargetRpc]
        private void TargetInvokeUpgradeBuildingCallback(NetworkConnection connection, bool successful)
        {
            if(_upgradeBuildingCallback != null)
            {
                _upgradeBuildingCallback(successful);
                _upgradeBuildingCallback = null;
            }
        }

        /// <summary>
        /// Boost, complete-upgrade and add-animal replies carry no result, so their callbacks take
        /// no arguments.
        /// </summary>
        [TargetRpc]
        private void TargetInvokeBoostBuildingCallback(NetworkConnection connection)
        {
            if(_boostBuildingCallback != null)
            {
                _boostBuildingCallback();
                _boostBuildingCallback = null;
            }
        }

        [TargetRpc]
        private void TargetInvokeCompleteBuildingUpgradeCallback(NetworkConnection connection)
        {
            if(_completeBuildingUpgradeCallback != null)
            {
                _completeBuildingUpgradeCallback();
                _completeBuildingUpgradeCallback = null;
            }
        }

        [TargetRpc]
        private void TargetInvokeStartProductionCallback(NetworkConnection connection, bool successful)
        {
            if (_startProductionCallback != null)
            {
                _startProductionCallback(successful);
                _startProductionCallback = null;
            }
        }

        [TargetRpc]
        private void TargetInvokeAddAnimalCallback(NetworkConnection connection)
        {
            if (_addAnimalCallback != null)
            {
                _addAnimalCallback();
                _addAnimalCallback = null;
            }
        }

        /// <summary>
        /// The int result is cast back to ConstructResultIdentifier before the callback is invoked.
        /// </summary>
        [TargetRpc]
        private void TargetInvokeConstructBuildingCallback(NetworkConnection connection, int result)
        {
            if (_constructBuildingCallback != null)
            {
                _constructBuildingCallback((ConstructResultIdentifier)result);
                // Only an OK result clears the callback. Any other result leaves it registered, so
                // a later construction reply, such as one following the popup's resend, reaches
                // the same caller.
                if(result == (int)ConstructResultIdentifier.OK)
                    _constructBuildingCallback = null;
            }
        }

        /// <summary>
        /// Handles construction shortfalls itself and defers every other identifier to the base
        /// implementation.
        /// </summary>
        public override void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, 
            int[] missingItemAmounts, string[] missingItemIconPaths)
        {
            if(identifier == MissingMaterialsIdentifier.CONSTRUCT)
            {
                if(_buildingUIManager == null)
                {
                    Debug.LogError("Unable to Show Missing Materials Popup - No access to Building UI Manager");
                    return;
                }

                //Verify we have been passed valid missingMaterialParameters
                if(missingMaterialsParameters == null || missingMaterialsParameters.Length < MISSING_MATERIAL_RPC_MIN_PARAMETER_LENGTH ||
                    missingMaterialsParameters.Length != MISSING_MATERIAL_RPC_MIN_PARAMETER_LENGTH + (missingMaterialsParameters[(int)MissingMaterialRpcParameterIndex.GRID_LENGTH] * 2))
                {
                    // Reached when the array is null, shorter than the header, or not exactly 4 +
                    // 2 * GRID_LENGTH long; for example, GRID_LENGTH 2 needs exactly 8 entries.
                    // The length test runs before GRID_LENGTH is read, so slot 3 is only read once
                    // it exists, and a GRID_LENGTH of 0 yields empty coordinate arrays.
                    Debug.LogError("Unable to Show Missing Materials Popup, invalid parameters");
                    return;
                }

                //Rebuild XCoords and YCoords Arrays from parameters object
                int gridLength = missingMaterialsParameters[(int)MissingMaterialRpcParameterIndex.GRID_LENGTH];
                // For example, with gridLength 2 the array reads [gem, id, rot, 2, x0, x1, y0,
                // y1].
                int[] xCoords = new int[gridLength];
                int[] yCoords = new int[gridLength];
                for (int i = 0; i < gridLength; ++i)
                {
                    // x values start at COORD_START and y values at COORD_START + gridLength; for
                    // gridLength 2 and i = 1, x is read from index 5 and y from index 7.
                    int xCoordIndex = (int)MissingMaterialRpcParameterIndex.COORD_START + i;
                    int yCoordIndex = ((int)MissingMaterialRpcParameterIndex.COORD_START + gridLength) + i;
                    if (xCoordIndex >= missingMaterialsParameters.Length || yCoordIndex >= missingMaterialsParameters.Length)
                    {
                        Debug.LogErrorFormat("Unable to Show Missing Materials Popup, check your math (XCoord Index {0}, YCoord Index {1}, parameter amount {2}", xCoordIndex, yCoordIndex, missingMaterialsParameters.Length);
                        return;
                    }
                    xCoords[i] = missingMaterialsParameters[xCoordIndex];
                    yCoords[i] = missingMaterialsParameters[yCoordIndex];
                }

                //Build Popup Arg object
                PopupArgs popupArgs = new PopupArgs();
                // The popup's int arguments are the gem cost first, then each missing item amount
                // in order. Icon paths go into StringArgs in that same order, so both lists must
                // line up item for item.
                popupArgs.IntArgs.Add(missingMaterialsParameters[(int)MissingMaterialRpcParameterIndex.GEM_COST]);
                popupArgs.IntArgs.AddRange(missingItemAmounts);
                popupArgs.StringArgs.AddRange(missingItemIconPaths);
                // Confirming resends the original construction with purchaseMissingMaterials true,
                // reusing the captured parameter array and the rebuilt coordinate arrays.
                popupArgs.CallbackArgs.Add(delegate()
                {
                    CmdConstructBuilding(missingMaterialsParameters[(int)MissingMaterialRpcParameterIndex.BUILDING_ID], missingMaterialsParameters[(int)MissingMaterialRpcParameterIndex.BUILDING_ROTATION], 
                        xCoords, yCoords, true, _networkIdentity);
                });

                //Show Popup
                _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_MATERIALS, popupArgs, false);
            }
            else
                base.HandleShowMissingMaterialsPopup(identifier, missingMaterialsParameters, missingItemAmounts, missingItemIconPaths);
        }

        /// <summary>
        /// Same consume-once pattern; the price values are passed through exactly as received.
        /// </summary>
        [TargetRpc]
        private void TargetInvokePurchaseMarketShopItemCallback(NetworkConnection connection, bool successful, float updatedPriceFactor, int updatedPrice)
        {
            if (_purchaseMarketShopItemCallback != null)
            {
                _purchaseMarketShopItemCallback(successful, updatedPriceFactor, updatedPrice);
                _purchaseMarketShopItemCallback = null;
            }
        }

        /// <summary>
        /// Quest completion and discard use separate fields, so one pending request of each kind
        /// can be outstanding at the same time.
        /// </summary>
        [TargetRpc]
        private void TargetInvokeCompleteQuestCallback(NetworkConnection connection, bool successful)
        {
            if(_completeQuestCallback != null)
            {
                _completeQuestCallback(successful);
                _completeQuestCallback = null;
            }
        }

        /// <summary>
        /// Clears after invoking, so a second discard reply without a new request does nothing.
        /// </summary>
        [TargetRpc]
        private void TargetInvokeDiscardQuestCallback(NetworkConnection connection, bool successful)
        {
            if(_discardQuestCallback != null)
            {
                _discardQuestCallback(successful);
                _discardQuestCallback = null;
            }
        }
        #endregion RPCS
    }
}
