using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar.Networking;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Screens = DraroZo.Avatar.UI.Screens;
using Random = UnityEngine.Random;

namespace DraroZo.Avatar
{
    /// <summary>
    /// A building that offers the player special sales from time to time. Players can check the different sales and
    /// purchase items in exchange for certain resources.
    /// </summary>
    public class MarketShopBuilding : BaseBuilding
    {
        /// <summary>
        /// The List of Components that should be removed from an Item Placeholder
        /// (because it is not necessary for displaying the item and because they use a lot of processing power). 
        /// </summary>
        private static readonly List<Type> _componentsToRemove = new List<Type>
        {
            typeof(UnityEngine.AI.NavMeshObstacle), typeof(BaseItem), typeof(NetworkIdentity), typeof(Collider),
            typeof(DraroZo.Avatar.Audio.InteractableAudioHandler), typeof(TintHandler)
        };

        /// <summary>
        /// Instance of <see cref="LanroraLogger"/> to log info, warnings and errors to.
        /// </summary>
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(MarketShopBuilding));

        /// <summary>
        /// Delegate for when an <see cref="SyncedSaleData"/> is updated
        /// </summary>
        public delegate void SaleDataUpdateHandler(SyncedSaleData saleData);

        /// <summary>
        /// Invoked when something is changed within any <see cref="SyncedSaleData"/>
        /// </summary>
        public event SaleDataUpdateHandler SaleDataUpdated;

        /// <summary>
        /// Invoked on all clients, when one of the <see cref="SimpleSaleSlot"/>s on this Building was reset
        /// </summary>
        [SyncEvent]
        public event SaleDataUpdateHandler EventSaleSlotPriceFactorReset;

        /// <summary>
        /// The List containing the data of the various available Sales in this Market Shop. Synchronized with all Clients.
        /// </summary>
        private SaleSyncList _saleList = new SaleSyncList();

        /// <summary>
        /// The List containing the data of the various available Placeholder Replacements for Items
        /// </summary>
        [SerializeField]
        private List<ItemPlaceholderData> _itemPlaceholderData = new List<ItemPlaceholderData>();

        /// <summary>
        /// The List containing the data of the various available Sales in this Market Shop
        /// </summary>
        public SaleSyncList SaleList => _saleList;

        /// <summary>
        /// The Globalized Name of this Market Shop
        /// </summary>
        [SyncVar]
        private string _marketShopName;

        /// <summary>
        /// The Globalized Name of this Market Shop
        /// </summary>
        public string MarketShopName => _marketShopName;

        /// <summary>
        /// The point from which to spawn Item FX animation objects
        /// </summary>
        [SerializeField]
        private Transform _itemEffectSpawnPoint;

        /// <summary>
        /// The various Placeholders to spawn Item Visualizations in
        /// </summary>
        [SerializeField]
        private Transform[] _itemPlaceholders;

        /// <summary>
        /// Dictionary assigning Placeholder IDs to their respective GameObjects
        /// </summary>
        private Dictionary<int, List<SpawnedItemPlaceholderTuple>> _spawnedItems;

        /// <summary>
        /// Dictionary assigning Placeholder IDs to their respective Animator Components
        /// </summary>
        private Dictionary<int, Animator> _slotAnimators;

        /// <summary>
        /// Overriden setting of Client-only State
        /// </summary>
        /// <param name="localClientReady">True if the player's client is ready and no longer loading scenes or rooms</param>
        protected override void SetupAsClient(bool localClientReady)
        {
            base.SetupAsClient(localClientReady);
            // The callback is hooked before the first refresh, so later list changes also update
            // the placeholders; the refresh then shows sales already synced.
            _saleList.Callback = OnSaleListUpdated;
            UpdateItemPlaceholders();
        }

        /// <summary>
        /// Overriden Building additional Initialization
        /// </summary>
        /// <param name="isNewBuilding">True if the building was just built by the player</param>
        protected override void HandleAdditionalInitialization(bool isNewBuilding)
        {
        }

        /// <summary>
        /// Shows the <see cref="MarketShopPanel"/>
        /// </summary>
        /// <param name="connection">The connection of the client to send the RPC to</param>
        /// <param name="saleIds">The IDs of the Sales</param>
        /// <param name="priceFactorValues">The Values of the Price Factors for the corresponding Sales</param>
        [TargetRpc]
        private void TargetShowMarketShopPanel(NetworkConnection connection, int[] saleIds, float[] priceFactorValues)
        {
            if (_panelManager == null)
            {
                _logger.Error("Unable to access Panel Manager");
                return;
            }

            Dictionary<int, float> idToPriceFactorDict = new Dictionary<int, float>();
            // Price factors are only mapped when both arrays have the same length; otherwise the
            // panel receives an empty dictionary.
            int salesSize = priceFactorValues.Length;

            if (saleIds.Length == salesSize)
            {
                for (int i = 0; i < salesSize; i++)
                {
                    _logger.InfoFormat("Received Price Factor {0} for Sale ID {1}", priceFactorValues[i], saleIds[i]);
                    // A repeated sale ID keeps the price factor that comes last in the arrays.
                    idToPriceFactorDict[saleIds[i]] = priceFactorValues[i];
                }
            }

            // If the shown panel is not a MarketShopPanel, the cast yields null and no shop info
            // is set.
            MarketShopPanel panel = _panelManager.ShowPanel(PanelViewIdentifier.MARKET_SHOP, false, true) as MarketShopPanel;

            if (panel != null)
            {
                panel.SetupMarketShopInfo(this, idToPriceFactorDict);
            }
        }

        /// <summary>
        /// Performed on all Clients if an item was purchased, handles necessary actions when this happens.
        /// </summary>
        /// <param name="buyer">The <see cref="NetworkIdentity"/> of the buyer</param>
        /// <param name="purchasedItemId">The ID of the purchased item</param>
        /// <param name="purchasedItemIconPath">The icon path of the purchased item</param>
        /// <param name="purchasedItemAmount">The amount of the item that was purchased</param>
        [ClientRpc]
        private void RpcItemPurchased(NetworkIdentity buyer, int purchasedItemId, string purchasedItemIconPath, int purchasedItemAmount)
        {
            // Without the local player's identity the buyer cannot be compared, so neither effect
            // is shown.
            if (_playerSpawner == null || _playerSpawner.Player == null || _playerSpawner.Player.NetworkIdentity == null)
            {
                _logger.Error("Unable to get Player's Network Identity");
                return;
            }

            // Only the buying client gets the fly effect to the inventory button; every other
            // client shows an indicator above the buyer.
            if (_playerSpawner.Player.NetworkIdentity == buyer)
            {
                if (_uifxManager != null)
                {
                    // Falls back to the building's own position when no spawn point is assigned.
                    Vector3 spawnPoint = _itemEffectSpawnPoint != null ? _itemEffectSpawnPoint.position : transform.position;
                    _uifxManager.InitiateItemFlyFX(spawnPoint, new ItemTuple
                    {
                        Id = purchasedItemId, 
                        Value = 1
                    }, ItemFlyTargetIdentifier.INVENTORY_BUTTON, true);
                }
            }
            else
            {
                // The buyer may not be spawned on this client, in which case no object is found.
                GameObject otherPlayerObject = ClientScene.FindLocalObject(buyer.netId);

                if (otherPlayerObject == null)
                {
                    _logger.ErrorFormat("No Object Found with Net ID {0}", buyer.netId);
                    return;
                }

                UNETPlayer player = otherPlayerObject.GetComponent<UNETPlayer>();

                if (player == null)
                {
                    Debug.LogErrorFormat("Object with Net ID {0} is not a Player", buyer.netId);
                    return;
                }

                player.ShowItemPurchasedIndicator(purchasedItemIconPath);
            }
        }

        /// <summary>
        /// Overrides the default behaviour of showing the <see cref="MissingMaterialsPopup"/> to include a specific <see cref="MissingMaterialsIdentifier"/>
        /// that actives the behaviour of showing a button to continue purchase when enough materials are acquired.
        /// </summary>
        /// <param name="identifier">The <see cref="MissingMaterialsIdentifier"/> of the Action with missing materials</param>
        /// <param name="missingMaterialsParameters">The parameters of the Action with missing materials</param>
        /// <param name="missingItemAmounts">The Item Amounts of the missing materials</param>
        /// <param name="missingItemIconPaths">The Icon Paths of the missing materials</param>
        public override void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths)
        {
            if (identifier == MissingMaterialsIdentifier.MARKET_SHOP_PURCHASE)
            {
                // At least two parameters are needed: index 0 becomes the first int argument and
                // index 1 is passed to the purchase retry.
                if (missingMaterialsParameters == null || missingMaterialsParameters.Length < 2)
                {
                    Debug.LogError("Unable to Show Missing Materials Popup, not enough parameters");
                    return;
                }
                
                PopupArgs popupArgs = new PopupArgs();
                // Order matters: the first int argument is parameter 0, followed by the missing
                // amounts.
                popupArgs.IntArgs.Add(missingMaterialsParameters[0]);
                popupArgs.IntArgs.AddRange(missingItemAmounts);
                popupArgs.StringArgs.AddRange(missingItemIconPaths);

                // The callback captures the parameter array and only runs later, when the player
                // continues the purchase from the popup.
                popupArgs.CallbackArgs.Add(delegate
                {
                    _buildingActionHandler.PurchaseMarketShopItem(this, missingMaterialsParameters[1], true);
                });
                
                _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_MATERIALS, popupArgs,
                    false);
            }
            else
            {
                base.HandleShowMissingMaterialsPopup(identifier, missingMaterialsParameters, missingItemAmounts,
                    missingItemIconPaths);
            }
        }

        /// <summary>
        /// Handles necessary behaviour when a player has interacted with this building
        /// </summary>
        /// <param name="permissions">The permissions of the player at the time of the interaction</param>
        /// <param name="showBuildingUI">True if any default UI associated with the building should be shown to the
        /// player.</param>
        protected override void HandleTargetHandleInteraction(PermissionsType permissions, bool showBuildingUI)
        {
            // The base implementation is not called, so an interaction only plays the sound and
            // opens no UI here.
            if (_audioHandler != null)
                _audioHandler.PlayInteractAction();
        }

        /// <summary>
        /// Performed on all clients when the sale list was updated on the server.
        /// </summary>
        /// <param name="operation">The kind of operation that was performed</param>
        /// <param name="itemIndex">The index of the item in the list that was updated</param>
        private void OnSaleListUpdated(SyncList<SyncedSaleData>.Operation operation, int itemIndex)
        {
            // itemIndex can fall outside the current list, for example after the last entry was
            // removed; the placeholders are still refreshed then.
            if (SaleDataUpdated != null && itemIndex >= 0 && itemIndex < _saleList.Count)
            {
                SaleDataUpdated.Invoke(_saleList[itemIndex]);
            }
            
            UpdateItemPlaceholders();
        }
        
        /// <summary>
        /// Updates the Item Placeholders based on the Sale List
        /// </summary>
        private void UpdateItemPlaceholders()
        {
            // The config is needed to resolve item prefabs when spawning.
            if (_itemPlaceholders == null || _itemPlaceholders.Length == 0 || _config == null)
            {
                // If they are not assigned, no objects will be spawned
                return;
            }

            if (_spawnedItems == null)
            {
                _spawnedItems = new Dictionary<int, List<SpawnedItemPlaceholderTuple>>();
            }

            if (_slotAnimators == null)
            {
                _slotAnimators = new Dictionary<int, Animator>();
            }

            // Hide all spawned items
            foreach (List<SpawnedItemPlaceholderTuple> placeholder in _spawnedItems.Values)
            {
                foreach (SpawnedItemPlaceholderTuple itemPlaceholder in placeholder)
                {
                    if (itemPlaceholder == null)
                    {
                        continue;
                    }

                    GameObjectUtils.SetGameObjectActive(itemPlaceholder.ItemObject, false);
                }
            }

            for (int i = 0; i < _saleList.Count; i++)
            {
                // Sales beyond the number of placeholders get no visual; nothing follows the loop,
                // so returning ends the refresh.
                if (i >= _itemPlaceholders.Length)
                {
                    // Too many sale slots, so we don't need to show any more items, since we don't have a placeholder
                    return;
                }

                // A slot without a placeholder also gets no animator update.
                if (_itemPlaceholders[i] == null)
                {
                    continue;
                }

                if (_spawnedItems.ContainsKey(i))
                {
                    // Objects for earlier items stay cached inactive per slot. Example: slot 0
                    // selling item 5, then 7, then 5 again holds objects for 5 and 7 and
                    // reactivates the one for 5. Null entries are skipped.
                    SpawnedItemPlaceholderTuple spawnedItem = _spawnedItems[i].FirstOrDefault((item) => item != null && item.ItemId == _saleList[i].SoldItemId);

                    if (spawnedItem != null)
                    {
                        // The Object for the Item already exists, so we just reactivate it
                        GameObjectUtils.SetGameObjectActive(spawnedItem.ItemObject, true);
                    }
                    else
                    {
                        // The Object for the Item doesn't exist, we add it to the list
                        _spawnedItems[i].Add(SpawnItemPlaceholder(_itemPlaceholders[i], _saleList[i].SoldItemId));
                    }
                }
                else
                {
                    // The Item hasn't even been spawned and the placeholder list for that spot doesn't even exist, create it
                    _spawnedItems[i] = new List<SpawnedItemPlaceholderTuple>
                    {
                        SpawnItemPlaceholder(_itemPlaceholders[i], _saleList[i].SoldItemId)
                    };
                }

                if (!_slotAnimators.ContainsKey(i))
                {
                    // Looked up once per slot index and cached, even if no Animator is found.
                    _slotAnimators[i] = _itemPlaceholders[i].GetComponent<Animator>();
                }
                
                AnimatorUtils.SetBool(_slotAnimators[i], "SaleActive", _saleList[i].SaleAvailable);
            }
        }

        /// <summary>
        /// Spawns the visualized item placeholder object
        /// </summary>
        /// <param name="parent">The parent object to spawn it in. Usually an existing placeholder object.</param>
        /// <param name="itemId">The ID of the item to spawn in the placeholder.</param>
        /// <returns>The Spawned GameObject</returns>
        private SpawnedItemPlaceholderTuple SpawnItemPlaceholder(Transform parent, int itemId)
        {
            // Per-item placeholder data overrides the local transform and may supply a replacement
            // prefab; without it the identity transform and the configured prefab are used.
            ItemPlaceholderData placeholderData = _itemPlaceholderData.FirstOrDefault(placeholder =>
                placeholder.ItemId == itemId);

            GameObject itemObject = null;
            Vector3 localPosition = Vector3.zero;
            Quaternion localRotation = Quaternion.identity;
            Vector3 localScale = Vector3.one;

            if (placeholderData != null)
            {
                localPosition = placeholderData.LocalPosition;
                localRotation = Quaternion.Euler(placeholderData.LocalRotation);
                localScale = placeholderData.LocalScale;
                
                if (placeholderData.ReplacementPrefab != null)
                {
                    itemObject = Instantiate(placeholderData.ReplacementPrefab);
                }
            }
            
            if (itemObject == null)
            {
                ItemConfigData itemConfig = _config.GetItem(itemId);

                if (itemConfig == null)
                {
                    // An item unknown to the config yields no entry for this slot.
                    return null;
                }

                itemObject = GameObjectUtils.InstantiateResource(itemConfig.PrefabPath, false);
            }

            if (itemObject != null)
            {
                GameObjectUtils.SetParent(itemObject, parent, true);

                // Set after parenting so the values are relative to the placeholder.
                itemObject.transform.localPosition = localPosition;
                itemObject.transform.localRotation = localRotation;
                itemObject.transform.localScale = localScale;

                // Remove all unnecessary components from the items' spawned objects

                foreach (Type type in _componentsToRemove)
                {
                    // GetComponentsInChildren(Type) searches the object itself and its active
                    // children only. Collider matches every collider subtype.
                    Component[] typeComponents = itemObject.GetComponentsInChildren(type);
                
                    if (typeComponents != null)
                    {
                        foreach (Component typeComponent in typeComponents)
                        {
                            // Destroy is deferred to the end of the frame, so the components still
                            // exist for the rest of this frame.
                            Destroy(typeComponent);
                        }
                    }
                }
            }
            
            // Activated after the component removals were requested.
            GameObjectUtils.SetGameObjectActive(itemObject, true);

            return new SpawnedItemPlaceholderTuple
            {
                ItemId = itemId, ItemObject = itemObject
            };
        }

        /// <summary>
        /// Tuple for Item Placeholder GameObject spawning and storage
        /// </summary>
        private class SpawnedItemPlaceholderTuple
        {
            /// <summary>
            /// A reference type, so FirstOrDefault returns null when no entry matches.
            /// </summary>
            public int ItemId;
            public GameObject ItemObject;
        }

        /// <summary>
        /// Class for syncing a List of <see cref="SyncedSaleData"/>
        /// </summary>
        public class SaleSyncList : SyncListStruct<SyncedSaleData>
        {
            /// <summary>
            /// The field order here must match DeserializeItem exactly; both sides read and write
            /// the same sequence.
            /// </summary>
            public override void SerializeItem(NetworkWriter writer, SyncedSaleData item)
            {
                // Signed values are written as unsigned and cast back on read, so negatives
                // round-trip. Example: -1 is written as 4294967295 and read back as -1, costing
                // the packed encoding's longest form.
                writer.WritePackedUInt32((uint) item.SaleId);
                writer.WritePackedUInt32((uint) item.SoldItemId);
                writer.WritePackedUInt32((uint) item.SoldItemAmount);
                writer.Write(item.SoldItemName);
                writer.Write(item.SoldItemIconPath);
                writer.WritePackedUInt32((uint) item.CurrencyItemId);
                writer.WritePackedUInt32((uint) item.CurrencyItemAmount);
                writer.Write(item.CurrencyItemIconPath);
                writer.WritePackedUInt32((uint) item.SalesRemaining);
                writer.WritePackedUInt32((uint) item.MaxAmountOfSales);
                // The tick count goes through ulong the same way, so a negative value also
                // survives.
                writer.WritePackedUInt64((ulong) item.RestockTimeRemainingTicks);
                writer.Write(item.RestockProgress);
                writer.Write(item.SaleAvailable);
            }

            public override SyncedSaleData DeserializeItem(NetworkReader reader)
            {
                // Object initializer members are assigned in source order, so the reads happen in
                // the same sequence as the writes.
                return new SyncedSaleData
                {
                    SaleId = (int) reader.ReadPackedUInt32(), SoldItemId = (int) reader.ReadPackedUInt32(), SoldItemAmount = (int) reader.ReadPackedUInt32(), SoldItemName = reader.ReadString(),
                    SoldItemIconPath = reader.ReadString(), CurrencyItemId = (int) reader.ReadPackedUInt32(), CurrencyItemAmount = (int) reader.ReadPackedUInt32(),
                    CurrencyItemIconPath = reader.ReadString(), SalesRemaining = (int) reader.ReadPackedUInt32(), MaxAmountOfSales = (int) reader.ReadPackedUInt32(),
                    RestockTimeRemainingTicks = (long) reader.ReadPackedUInt64(), RestockProgress = reader.ReadSingle(), SaleAvailable = reader.ReadBoolean()
                };
            }
        }
    }
}
