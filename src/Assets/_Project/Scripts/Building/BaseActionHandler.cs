/*
 * Shared base for networked avatar action handlers, where the server sends targeted RPCs that run
 * only on the client owning the given connection. That client then opens the store popup, forwards
 * a missing-materials popup to the local object whose component implements
 * IRequireMissingMaterialHandling, or records a virtual transaction with the event service.
 * Transaction data arrives as parallel id and value arrays that are paired up again on the client.
 * The lifecycle hooks are left empty, so Awake is the one method a subclass must supply.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public abstract class BaseActionHandler : NetworkedAvatarMonoBehaviour, IRequireMissingMaterialHandling
    {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BaseActionHandler));


        #region Init

        protected abstract void Awake();

        /// <summary>
        /// These update and setup overrides satisfy the networked base class with empty bodies;
        /// derived handlers may override them again when they need per-frame or setup work.
        /// </summary>
        protected override void OnClientUpdate()
        {

        }

        protected override void OnServerUpdate()
        {

        }

        protected override void SetupAsClient(bool localClientReady)
        {

        }

        protected override void SetupAsServer()
        {

        }

        #endregion

        #region RPCs

        /// <summary>
        /// Runs on the client behind connection. The category goes into PopupArgs.IntArgs as its
        /// only integer, and the final false is passed to ShowBuildingPopup unchanged.
        /// </summary>
        [TargetRpc]
        protected void TargetShowStore(NetworkConnection connection, int category)
        {
            if (_buildingUIManager == null)
            {
                Debug.Log("Unable to Show Store Popup - No access to Building UI Manager");
                return;
            }

            UI.PopupArgs args = new UI.PopupArgs();
            args.IntArgs.Add(category);
            _buildingUIManager.ShowBuildingPopup(UI.BuildingPopupIdentifier.OPEN_STORE, args, false);
        }

        [TargetRpc]
        protected void TargetShowMissingMaterialsPopup(NetworkConnection connection, NetworkIdentity target, int identifier,
                                                    int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths)
        {
            if (target == null)
            {
                _logger.Error("Unable to Show Missing Materials Popup, missing target for handling");
                return;
            }

            // The target is looked up again by netId in this client's scene, so the popup goes to
            // the local instance of that object, which need not be this component.
            GameObject handlerObject = ClientScene.FindLocalObject(target.netId);
            if (handlerObject == null)
            {
                _logger.ErrorFormat("Unable to Show Missing Materials Popup, no Handler Object found with netID {0}", target.netId);
                return;
            }

            IRequireMissingMaterialHandling handler = handlerObject.GetComponent<IRequireMissingMaterialHandling>();
            if (handler == null)
            {
                _logger.ErrorFormat("Unable to Show Missing Materials Popup, Handler Object with netID doesn't implement IRequireMissingMaterialHandling", target.netId);
                return;
            }

            // The identifier crosses the network as an int and is cast back to
            // MissingMaterialsIdentifier before dispatch.
            handler.HandleShowMissingMaterialsPopup((MissingMaterialsIdentifier)identifier, missingMaterialsParameters, missingItemAmounts, missingItemIconPaths);
        }

        /// <summary>
        /// Does nothing by default; a derived handler overrides this to react when it is the object
        /// resolved by TargetShowMissingMaterialsPopup.
        /// </summary>
        public virtual void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths)
        {
            // no-op
        }

        [TargetRpc]
        protected void TargetRecordTransaction(NetworkConnection connection, int sourceId, int targetId,
                                                    int[] receivedProductIds, int[] receivedProductValues, int[] spentProductIds, int[] spentProductValues)
        {
            if (_events == null)
            {
                _logger.Warn("Unable to Log Building Transaction, no access to event service");
                return;
            }

            int receivedCount = receivedProductIds.Length;
            int spentCount = spentProductIds.Length;

            // Ids and values are parallel arrays, so a length mismatch on either side stops the
            // whole record and nothing is logged.
            if (receivedProductValues.Length != receivedCount)
            {
                _logger.Error("Mismatch in Received Product Ids/Values when logging transaction");
                return;
            }

            if (spentProductValues.Length != spentCount)
            {
                _logger.Error("Mismatch in Spent Product Ids/Values when logging transaction");
                return;
            }

            System.Collections.Generic.List<KeyValueTuple> receivedMaterials = new System.Collections.Generic.List<KeyValueTuple>();
            System.Collections.Generic.List<KeyValueTuple> spentMaterials = new System.Collections.Generic.List<KeyValueTuple>();

            // Example: ids {3, 7} with values {5, 1} become the pairs (3, 5) and (7, 1).
            for (int i = 0; i < receivedCount; ++i)
                receivedMaterials.Add(new KeyValueTuple { Key = (int)receivedProductIds[i], Value = (int)receivedProductValues[i] });

            for (int i = 0; i < spentCount; ++i)
                spentMaterials.Add(new KeyValueTuple { Key = (int)spentProductIds[i], Value = (int)spentProductValues[i] });


            // Source and target also arrive as ints and are cast to their enums here.
            _events.RecordVirtualTransaction((TransactionSource)sourceId, (TransactionTarget)targetId, receivedMaterials, spentMaterials);
        }

        #endregion
    }
}
