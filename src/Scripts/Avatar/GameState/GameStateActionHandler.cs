/*
 * Sends the local player's purchases of areas and common-area items to the server and hands each
 * result to a stored callback. PurchaseArea and PurchaseCommonAreItem store their callback, then
 * issue a Command that carries this object's network identity. Results come back through the
 * matching TargetRpc, which calls the stored callback with the success flag. When materials are
 * missing, HandleShowMissingMaterialsPopup builds a popup whose confirm action repeats the
 * purchase with purchaseMissingMaterials set to true.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

using DraroZo.Avatar.UI;

namespace DraroZo.Avatar {
    public class GameStateActionHandler : BaseActionHandler {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(GameStateActionHandler));

        /// <summary>
        /// Only one pending callback is kept per purchase kind, so a newer call replaces an older
        /// one that is still waiting for its result.
        /// </summary>
        private System.Action<bool> _purchaseAreaCallback;
        private System.Action<bool> _purchaseCommonAreaItemCallback;

        public GameStateActionHandler() { }

        protected override void Awake() {
            _purchaseAreaCallback = null;
            _purchaseCommonAreaItemCallback = null;
        }

        #region Overridden Methods
        /// <summary>
        /// Stores this instance in the inherited _gameStateActionHandler field when it is set up as
        /// the local client.
        /// </summary>
        protected override void SetupAsLocalClient() {
            _gameStateActionHandler = this;
        }

        public void PurchaseArea(int areaId, bool purchaseMissingMaterials, System.Action<bool> callback) {
            _purchaseAreaCallback = callback;
            CmdPurchaseArea(areaId, purchaseMissingMaterials, _networkIdentity);
        }
        public void PurchaseCommonAreItem(int itemId, bool purchaseMissingMaterials, System.Action<bool> callback = null) {
            _purchaseCommonAreaItemCallback = callback;
            CmdPurchaseCommonAreaItem(itemId, purchaseMissingMaterials, _networkIdentity);
        }

        [Command]
        private void CmdPurchaseArea(int areaId, bool purchaseMissingMaterials, NetworkIdentity sender) { }
        [Command]
        private void CmdPurchaseCommonAreaItem(int itemId, bool purchaseMissingMaterials, NetworkIdentity sender) { }

        /// <summary>
        /// Runs on the client of the given connection. The area callback is cleared only on
        /// success, so after a failure it is still stored for the missing-materials retry to pass
        /// along.
        /// </summary>
        [TargetRpc]
        private void TargetInvokePurchaseAreaCallback(NetworkConnection connection, bool successful) {
            if(_purchaseAreaCallback != null) {
                _purchaseAreaCallback(successful);
                if(successful) {
                    _purchaseAreaCallback = null;
                }
            }
        }
        /// <summary>
        /// Unlike the area path, this callback is cleared after every result, whether it succeeded
        /// or failed.
        /// </summary>
        [TargetRpc]
        private void TargetInvokePurchaseCommonAreaItemCallback(NetworkConnection connection, bool successful) {
            if(_purchaseCommonAreaItemCallback != null) {
                _purchaseCommonAreaItemCallback(successful);
                _purchaseCommonAreaItemCallback = null;
            }
        }

        public override void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths) {
            if(identifier == MissingMaterialsIdentifier.AREA) {
                // Both identifiers need exactly two parameters: index 0 goes into the popup and
                // index 1 is the id to purchase again. Any other count logs an error and shows
                // nothing.
                if(missingMaterialsParameters == null || missingMaterialsParameters.Length != 2) {
                    _logger.Error("Unable to Show Missing Materials Popup, not enough parameters");
                    return;
                }

                // With parameters {12, 7} and amounts {3, 1}, IntArgs becomes [12, 3, 1], and
                // confirming calls PurchaseArea(7, true, ...).
                PopupArgs args = new PopupArgs();
                args.IntArgs.Add(missingMaterialsParameters[0]);
                args.IntArgs.AddRange(missingItemAmounts);
                args.StringArgs.AddRange(missingItemIconPaths);
                // The lambda reads _purchaseAreaCallback when the popup is confirmed, not when the
                // popup is built.
                args.CallbackArgs.Add((System.Action)(() => { PurchaseArea(missingMaterialsParameters[1], true, _purchaseAreaCallback); }));

                _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_MATERIALS, args);
            } else if(identifier == MissingMaterialsIdentifier.COMMON_AREA_ITEM_PURCHASE) {
                if(missingMaterialsParameters == null || missingMaterialsParameters.Length != 2) {
                    _logger.Error("Unable to Show Missing Materials Popup, not enough parameters");
                    return;
                }

                PopupArgs args = new PopupArgs();
                args.IntArgs.Add(missingMaterialsParameters[0]);
                args.IntArgs.AddRange(missingItemAmounts);
                args.StringArgs.AddRange(missingItemIconPaths);
                args.CallbackArgs.Add((System.Action)(() => { PurchaseCommonAreItem(missingMaterialsParameters[1], true, _purchaseCommonAreaItemCallback); }));

                _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_MATERIALS, args);
            }else {
                // Any other identifier goes to the base handler.
                base.HandleShowMissingMaterialsPopup(identifier, missingMaterialsParameters, missingItemAmounts, missingItemIconPaths);
            }
        }
        #endregion
    }
}
