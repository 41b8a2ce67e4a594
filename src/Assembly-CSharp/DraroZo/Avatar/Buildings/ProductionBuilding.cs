/*
 * Runs a networked production building: the server picks a production recipe, and clients show it
 * with a produced-item icon, spawned item models on placeholder transforms, animator states and
 * collection feedback. Production options travel as a synced list of SyncedProductData, and the
 * chosen recipe travels as a hooked sync variable. SetupProductionData picks a recipe by id from
 * that list and stores it in Network_currentProductData. That setter and the deserialize path both
 * reach OnProducedItemIdChanged, which refreshes the icon and placeholders. Collection feedback
 * reaches clients through one RPC sent to all clients and one sent to a single connection, each
 * registered by a static key.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    public class ProductionBuilding : BaseBuilding
    {
		/// <summary>
		/// Synced list of production options; each item is written field by field and read back in
		/// exactly the same order, so adding or reordering a field means changing both methods
		/// together.
		/// </summary>
		public class ProductionDataSyncList : SyncListStruct<SyncedProductData>
		{
			public override void SerializeItem(NetworkWriter writer, SyncedProductData item)
			{
				// Int fields are cast to uint for packed writing and cast back on read, so a
				// negative value still comes back unchanged, just in more bytes.
				writer.WritePackedUInt32((uint)item.ProductionId);
				writer.WritePackedUInt32((uint)item.RequiredLevel);
				writer.Write(item.Unlocked);
				writer.Write(item.ProductionTime);
				writer.WritePackedUInt32((uint)item.ProducedItemId);
				writer.Write(item.ProducedItemName);
				writer.Write(item.ProducedItemIconPath);
				writer.WritePackedUInt32((uint)item.ProducedItemAmount);
				Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, item.RequiredItemIds);
				Unity.GeneratedNetworkCode._WriteArrayString_None(writer, item.RequiredItemIconPaths);
				Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, item.RequiredItemAmounts);
			}

			public override SyncedProductData DeserializeItem(NetworkReader reader)
			{
				return new SyncedProductData()
				{
					ProductionId = (int)reader.ReadPackedUInt32(),
					RequiredLevel = (int)reader.ReadPackedUInt32(),
					Unlocked = reader.ReadBoolean(),
					ProductionTime = reader.ReadSingle(),
					ProducedItemId = (int)reader.ReadPackedUInt32(),
					ProducedItemName = reader.ReadString(),
					ProducedItemIconPath = reader.ReadString(),
					ProducedItemAmount = (int)reader.ReadPackedUInt32(),
					RequiredItemIds = Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader),
					RequiredItemIconPaths = Unity.GeneratedNetworkCode._ReadArrayString_None(reader),
					RequiredItemAmounts = Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader)
				};
			}
		}

        /// <summary>
        /// Filled on the server and mirrored to clients; SetupProductionData looks up the active
        /// recipe in it by ProductionId.
        /// </summary>
        protected ProductionDataSyncList _productionOptions = new ProductionDataSyncList();
		
		[SyncVar]
		protected BuildingTypeIdentifier _buildingType;

		[SerializeField]
		protected GameObject _productionCompleteIndicator;

		[SerializeField]
		private GameObject _itemPlaceholderGroup;

		[SerializeField]
		private Transform[] _itemPlaceholders;

		/// <summary>
		/// Per-item overrides for spawned placeholder models. A matching ItemId replaces the
		/// default local transform (zero position, no rotation, unit scale) and can swap in a
		/// different prefab.
		/// </summary>
		[SerializeField]
		private List<ItemPlaceholderData> _productionPlaceholderData = new List<ItemPlaceholderData>()
			{
				new ItemPlaceholderData()
				{
					ItemId = 241,
					LocalPosition = new Vector3(-0.2f, 3f, 0.0f),
					LocalRotation = Vector3.zero,
					LocalScale = Vector3.one,
					ReplacementPrefab = null
				}
			};

		[SerializeField]
		private Transform _productionTargetSlotParent;

		[Header("Storage Indicator")]
		[SerializeField]
		private Animator _storageIndicatorAnimator;

		[SerializeField]
		private string _storageStateName;

		/// <summary>
		/// Passed to AnimatorUtils.PlayState together with _storageStateName; -1 is the default
		/// when no layer is set.
		/// </summary>
		[SerializeField]
		private int _storageStateLayer = -1;
                
        /// <summary>
        /// Defaults to int.MaxValue; subclasses override it to give a real threshold.
        /// </summary>
        protected virtual int _productsRequiredForQuickCollect
        {
            get
            {
				return int.MaxValue;
            }
        }

		[SyncVar]
		protected int _lifetimeProduction;

		protected ProductionConfigData _productionData;

		/// <summary>
		/// Set only through Network_currentProductData, so the host runs OnProducedItemIdChanged
		/// and clients get it by dirty bit 512.
		/// </summary>
		[SyncVar(hook = "OnProducedItemIdChanged")]
		protected SyncedProductData _currentProductData;

		public ProductionDataSyncList ProductionOptions
		{
			get
			{
				return _productionOptions;
			}
		}

		public BuildingTypeIdentifier BuildingType
		{
			get
			{
				return _buildingType;
			}
		}

		protected override bool AllowUpgrading
		{
			get
			{
				// Only buildings synced as SUPPLIER may be upgraded.
				return _buildingType == BuildingTypeIdentifier.SUPPLIER;
			}
		}

        protected virtual bool _showBuildingUIWhenProductsAvailable
        {
            get
            {
                return false;
            }
        }

		public Transform ProductionTargetSlotParent
		{
			get
			{
				// Falls back to the building's own transform when no slot parent is assigned.
				return _productionTargetSlotParent != null ? _productionTargetSlotParent : transform;
			}
		}

		public int LifetimeProduction
		{
			get
			{
				return _lifetimeProduction;
			}
		}

		public SyncedProductData CurrentProductData
		{
			get
			{
				return _currentProductData;
			}
		}
				
		protected ProductionBuildingCanvas _buildingCanvas
		{
			get { return base._buildingCanvas as ProductionBuildingCanvas; }
			set { base._buildingCanvas = value; }
		}
        
        /// <summary>
        /// Spawned placeholder models cached by produced item id, so switching back to an earlier
        /// recipe re-activates its models instead of spawning new ones; created on first use.
        /// </summary>
        private Dictionary<int, List<GameObject>> _spawnedItems;

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// The initial OnDeserialize assigns _currentProductData without the hook, so the icon and
		/// placeholders are refreshed here once the client starts.
		/// </summary>
		public override void OnStartClient()
		{
			base.OnStartClient();
            UpdateProducedItemUI();
			UpdateItemPlaceholders();
		}

		protected override void HandleAdditionalInitialization(bool isNewBuilding)
		{
		}

		[ClientRpc]
		void RpcCollectProducts()
		{
		    // Sent to every client once products are collected, so the completion marker
		    // disappears everywhere.
		    GameObjectUtils.SetGameObjectActive(_productionCompleteIndicator, false);
		}

		[TargetRpc]
		void TargetCollectProduct(NetworkConnection connection, int itemId, int itemAmount)
		{			
			// Each feedback element is optional and skipped when its reference is missing.
			if (_floatingUIManager != null)
			{
				_floatingUIManager.SpawnItemCollectionIndicator(transform.position, new ItemTuple()
				{
					Id = itemId,
					Value = itemAmount
				});
			}

			if (_soundEffectController != null)
			{
				_soundEffectController.PlaySoundEffect(SoundEffectIdentifier.ITEM_COLLECTION, transform);
			}

			if (_audioHandler != null)
			{
				_audioHandler.PlayProductionFinishAction();
			}
		}

		protected override void UpdateVisuals()
		{
		    base.UpdateVisuals();

			if (_stateData == null)
			{
				return;
			}

			if (_buildingCanvas != null)
			{
                // Shows the produced-item icon on the canvas according to the
                // collectables-available and production-completed states.
                _buildingCanvas.ToggleProductedItem(_stateData.IsStateActive(BuildingStateIdentifier.COLLECTABLES_AVAILABLE, BuildingStateIdentifier.PRODUCTION_COMPLETED));
			}

			GameObjectUtils.SetGameObjectActive(_productionCompleteIndicator, _stateData.IsStateActive(BuildingStateIdentifier.PRODUCTION_COMPLETED));
			// Placeholder models stay visible both while producing and after completion, until the
			// state changes again.
			GameObjectUtils.SetGameObjectActive(_itemPlaceholderGroup, _stateData.IsStateActive(BuildingStateIdentifier.OPERATING, BuildingStateIdentifier.PRODUCTION_COMPLETED));
		}

		protected override void UpdateAnimators()
		{
			base.UpdateAnimators();

			if (_stateData != null)
			{
				// Set Animator States
				bool isFrozen = _stateData.IsStateActive(BuildingStateIdentifier.FROZEN);
				AnimatorUtils.SetBool(_buildingMeshAnimator, "Operating", !isFrozen && _stateData.IsStateActive(BuildingStateIdentifier.OPERATING));
				AnimatorUtils.SetBool(_buildingMeshAnimator, "ProductionComplete", !isFrozen && _stateData.IsStateActive(BuildingStateIdentifier.PRODUCTION_COMPLETED));
				// The storage animator is held at the current progress while operating or
				// completed; otherwise it is reset to the start (0).
				AnimatorUtils.PlayState(_storageIndicatorAnimator, _storageStateName, _storageStateLayer, _stateData.IsStateActive(BuildingStateIdentifier.OPERATING) || _stateData.IsStateActive(BuildingStateIdentifier.PRODUCTION_COMPLETED) ? _currentProgress : 0f);
			}
		}

		protected override void SetStateDuration(BuildingStateIdentifier state)
		{
			switch (state)
			{
				case BuildingStateIdentifier.OPERATING:
					{
						// An OPERATING state lasts as long as the active recipe's ProductionTime;
						// any other state keeps the base duration.
						StateDuration = _currentProductData.ProductionTime;
						break;
					}
				default:
					{
						base.SetStateDuration(state);
						break;
					}
			}
		}

		public override void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths)
		{
			switch (identifier)
			{
				case MissingMaterialsIdentifier.PRODUCTION:
					{
						// Index 0 goes to the popup and index 1 is the production id to retry, so
						// fewer than two entries cannot be handled.
						if (missingMaterialsParameters.Length < 2)
						{
							Debug.LogError("Unable to Show Missing Materials Popup, not enough parameters");
							return;
						}

						PopupArgs popupArgs = new PopupArgs();
						popupArgs.IntArgs.Add(missingMaterialsParameters[0]);
						popupArgs.IntArgs.AddRange(missingItemAmounts);
						popupArgs.StringArgs.AddRange(missingItemIconPaths);
						// Confirming the popup calls StartProduction again for the same production
						// id, with true as the third argument.
						popupArgs.CallbackArgs.Add(() => { 
							_buildingActionHandler.StartProduction(this, missingMaterialsParameters[1], true, null); 
						});
						_buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_MATERIALS, popupArgs, false);

						break;
					}
				default:
					{
						base.HandleShowMissingMaterialsPopup(identifier, missingMaterialsParameters, missingItemAmounts, missingItemIconPaths);
						break;
					}
			}
		}
        
		/// <summary>
		/// The production id is stored as a float stat and truncated to int. An IDLE building is
		/// moved straight to OPERATING, so supplier-style buildings start producing as soon as they
		/// are set up.
		/// </summary>
		protected void SetupProviderBuilding()
		{
			float productionId;
			if (_levelData.GetStat(BuildingStatIdentifier.PRODUCTION_TYPE, out productionId))
			{
				SetupProductionData((int)productionId);
			}

			if (_stateData.IsStateActive(BuildingStateIdentifier.IDLE))
			{
				ChangeBuildingState(BuildingStateIdentifier.OPERATING, true, false);
			}
		}

		protected virtual void SetupProductionData(int productionId)
		{
			// The old CURRENT_PRODUCTION info is removed first, so it does not remain when the new
			// id has no config data.
			RemoveStateInfo(StateInfoIdentifier.CURRENT_PRODUCTION);

			if (_config != null)
			{
				_productionData = _config.GetProductionData(productionId);
			}

			if (_productionData != null)
			{
			    // When no option has this id, FirstOrDefault yields a default struct with
			    // ProductionTime 0 and ProducedItemId 0. UpdateProducedItemUI and
			    // UpdateItemPlaceholders treat those values as "nothing to show" and return early.
			    Network_currentProductData =
			        _productionOptions.FirstOrDefault(option => option.ProductionId == productionId);

				AddStateInfo(StateInfoIdentifier.CURRENT_PRODUCTION, productionId);
                
				UpdateProducedItemUI();
    			UpdateItemPlaceholders();
			}
			else
			{
				Debug.LogError(string.Format("No Production Data found for building {0} with Production Id {1}", _stateData.BuildingId, productionId));
			}
		}
        
        protected void UpdateProducedItemUI()
        {
            // A ProductionTime of 0 marks the empty default recipe, so no icon is set.
            if (_buildingCanvas == null || _config == null || _currentProductData.ProductionTime == 0f)
            {
                return;
            }
            
            // set produced item icon to be displayed while production is ongoing
            _buildingCanvas.SetProducedItemIcon(_currentProductData.ProducedItemIconPath);
        }

		protected void UpdateItemPlaceholders()
		{
			// Item id 0 is the empty default recipe, so nothing is spawned or toggled for it.
			if (_itemPlaceholders == null || _itemPlaceholders.Length == 0 || _currentProductData.ProducedItemId == 0)
			{
				return;
			}

			if (_spawnedItems == null)
			{
			    _spawnedItems = new Dictionary<int, List<GameObject>>();
			}

		    // Every cached set is shown only if its key equals the current item id, so models of
		    // earlier recipes are hidden and at most one set is visible.
		    foreach (var spawnedEntry in _spawnedItems)
			{
			    if(spawnedEntry.Value == null)
				{
					continue;
				}

				for(int j = 0; j < spawnedEntry.Value.Count; j++)
				{
				    GameObjectUtils.SetGameObjectActive(spawnedEntry.Value[j], spawnedEntry.Key == _currentProductData.ProducedItemId);
				}
			}

			// Models for this item already exist and were just re-activated.
			if (_spawnedItems.ContainsKey(_currentProductData.ProducedItemId))
			{
				return;
			}
			
			// Returning here adds no cache entry, so a later call retries once config or item data
			// becomes available.
			if (_config == null)
			{
				return;
			}
			
			ItemConfigData itemData = _config.GetItem(_currentProductData.ProducedItemId);
			if (itemData == null)
			{
				return;
			}

			List<GameObject> createdItems = new List<GameObject>();

			GameObject spawnedItem;
			Vector3 localPosition = Vector3.zero;
			Quaternion localRotation = Quaternion.identity;
			Vector3 localScale = Vector3.one;
			GameObject replacementPrefab = null;
			
			if (_productionPlaceholderData != null)
			{
				ItemPlaceholderData placeholderData = _productionPlaceholderData.FirstOrDefault(data => data.ItemId == itemData.Id);
				if (placeholderData != null)
				{
					localPosition = placeholderData.LocalPosition;
					localRotation = Quaternion.Euler(placeholderData.LocalRotation);
					localScale = placeholderData.LocalScale;
					replacementPrefab = placeholderData.ReplacementPrefab;
				}
			}
			
			// One copy is spawned per non-null placeholder transform, from the item's resource
			// prefab or from the override prefab.
			for(int i = 0; i < _itemPlaceholders.Length; i++)
            {
                if(_itemPlaceholders[i] == null)
				{
					continue;
				}

                if (replacementPrefab == null)
                {
					spawnedItem = GameObjectUtils.InstantiateResource(itemData.PrefabPath, _itemPlaceholders[i].position, _itemPlaceholders[i].rotation);
                }
                else
                {
                    spawnedItem = GameObject.Instantiate<GameObject>(replacementPrefab, _itemPlaceholders[i].position, _itemPlaceholders[i].rotation);
                }

				if (spawnedItem != null)
				{
					// The override transform is applied in each placeholder's local space after
					// parenting, so every copy sits at the same offset from its own placeholder.
					GameObjectUtils.SetParent(spawnedItem, _itemPlaceholders[i], true);
					spawnedItem.transform.localPosition = localPosition;
					spawnedItem.transform.localRotation = localRotation;
					spawnedItem.transform.localScale = localScale;

					// The copies are only decorative: item components are removed and nav mesh
					// obstacles disabled, so they act as no items and block no agents.
					BaseItem[] itemComponents = spawnedItem.GetComponentsInChildren<BaseItem>();
					for (int j = 0; j < itemComponents.Length; j++)
					{
						Destroy(itemComponents[j]);
					}

					NavMeshObstacle[] navmeshObstacles = spawnedItem.GetComponentsInChildren<NavMeshObstacle>();
					for (int j = 0; j < navmeshObstacles.Length; j++)
					{
						navmeshObstacles[j].enabled = false;
					}

					createdItems.Add(spawnedItem);
				}
            }
			                
			// The list is stored even when it is empty (every placeholder null or every spawn
			// failed), so that item id is not spawned again later.
			_spawnedItems.Add(_currentProductData.ProducedItemId, createdItems);
		}
        
        private void OnProducedItemIdChanged(SyncedProductData newData)
        {
			// Writing through the property is needed on clients, whose OnDeserialize passes the
			// new value only to this hook. On the host the setter's hook guard is already set, so
			// this does not call the hook again.
			Network_currentProductData = newData;

            UpdateProducedItemUI();
            UpdateItemPlaceholders();
        }

		public void CallRpcCollectProducts()
        {
            // Only the server may send; the message holds two header values, this RPC's registered
            // key and the object's net id, with no arguments.
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"RPC Function RpcCollectProducts called on client.");
            }
            else
            {
                NetworkWriter networkWriter = new NetworkWriter();
                networkWriter.Write((short) 0);
                networkWriter.Write((short) 2);
                networkWriter.WritePackedUInt32((uint) ProductionBuilding.kRpcRpcCollectProducts);
                networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
                this.SendRPCInternal(networkWriter, 0, "RpcCollectProducts");
            }
        }

        public void CallTargetCollectProduct(NetworkConnection connection, int itemId, int itemAmount)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"TargetRPC Function TargetCollectProduct called on client.");
            }
            else if (connection is ULocalConnectionToServer)
            {
                Debug.LogError((object)"TargetRPC Function TargetCollectProduct called on connection to server");
            }
            else
            {
                NetworkWriter networkWriter = new NetworkWriter();
                networkWriter.Write((short) 0);
                networkWriter.Write((short) 2);
                networkWriter.WritePackedUInt32((uint) ProductionBuilding.kTargetRpcTargetCollectProduct);
                networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
                // itemId and itemAmount are written in this order; the receiver reads them in the
                // same order, because C# evaluates arguments from left to right.
                networkWriter.WritePackedUInt32((uint) itemId);
                networkWriter.WritePackedUInt32((uint) itemAmount);
                this.SendTargetRPCInternal(connection, networkWriter, 0, "TargetCollectProduct");
            }
        }

        protected static void InvokeSyncList_productionOptions(NetworkBehaviour obj,
            NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"SyncList _productionOptions called on server.");
            }
            else
                ((ProductionBuilding) obj)._productionOptions.HandleMsg(reader);
        }

        protected static void InvokeRpcRpcCollectProducts(NetworkBehaviour obj,
            NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcCollectProducts called on server.");
            }
            else
                ((ProductionBuilding) obj).RpcCollectProducts();
        }

        protected static void InvokeRpcTargetCollectProduct(NetworkBehaviour obj,
            NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"TargetRPC TargetCollectProduct called on server.");
            }
            else
                ((ProductionBuilding) obj).TargetCollectProduct(ClientScene.readyConnection,
                    (int) reader.ReadPackedUInt32(), (int) reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Binds each registered key to its invoke method. The keys must match the ones written by
        /// the Call methods and by Awake, or incoming messages reach no handler.
        /// </summary>
        static ProductionBuilding()
        {
            ProductionBuilding.kRpcRpcCollectProducts = -1075132565;
            NetworkBehaviour.RegisterRpcDelegate(typeof(ProductionBuilding),
                ProductionBuilding.kRpcRpcCollectProducts,
                new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCollectProducts));
            ProductionBuilding.kTargetRpcTargetCollectProduct = -912243671;
            NetworkBehaviour.RegisterRpcDelegate(typeof(ProductionBuilding),
                ProductionBuilding.kTargetRpcTargetCollectProduct,
                new NetworkBehaviour.CmdDelegate(InvokeRpcTargetCollectProduct));
            ProductionBuilding.kList_productionOptions = -1202527339;
            NetworkBehaviour.RegisterSyncListDelegate(typeof(ProductionBuilding),
                ProductionBuilding.kList_productionOptions,
                new NetworkBehaviour.CmdDelegate(InvokeSyncList_productionOptions));
            NetworkCRC.RegisterBehaviour("ProductionBuilding", 0);
        }

        private static int kList_productionOptions;
        private static int kRpcRpcCollectProducts;
        private static int kTargetRpcTargetCollectProduct;

        private void Awake()
        {
            base.Awake();
            // Binds the options list to this behaviour under its key, so list changes are sent and
            // received through InvokeSyncList_productionOptions.
            this._productionOptions.InitializeBehaviour((NetworkBehaviour) this,
                ProductionBuilding.kList_productionOptions);
        }

        public BuildingTypeIdentifier Network_buildingType
        {
            get
            {
                return this._buildingType;
            }
            set
            {
                // Dirty bit 128 marks the building type for the next delta update.
                base.SetSyncVar<BuildingTypeIdentifier>(value, ref this._buildingType, 128U);
            }
        }

        public int Network_lifetimeProduction
        {
            get
            {
                return this._lifetimeProduction;
            }
            set
            {
                // Dirty bit 256 marks the lifetime production count.
                base.SetSyncVar<int>(value, ref this._lifetimeProduction, 256U);
            }
        }
        
        public SyncedProductData Network_currentProductData
        {
            get
            {
                return this._currentProductData;
            }
            set
            {
                SyncedProductData data = value;
                ref SyncedProductData uvName =
                    ref this._currentProductData;
                int dirtyBit = 512;
                // On a host the server also runs a client, so the hook is called directly. The
                // guard stops the nested property write inside OnProducedItemIdChanged from
                // calling the hook again.
                if (NetworkServer.localClientActive && !this.syncVarHookGuard)
                {
                    this.syncVarHookGuard = true;
                    this.OnProducedItemIdChanged(value);
                    this.syncVarHookGuard = false;
                }
                base.SetSyncVar<SyncedProductData>(data, ref uvName, (uint) dirtyBit);
            }
        }
        
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag;
            bool rtn = base.OnSerialize(writer, forceAll);
            // A full update writes the options list, building type, lifetime count and product
            // data, in the order the initial branch of OnDeserialize reads them.
            if (forceAll)
            {
                Unity.GeneratedNetworkCode._WriteStructProductionDataSyncList_ProductionBuilding(writer, _productionOptions);
				writer.Write((int)this._buildingType);
				
                writer.WritePackedUInt32((uint) this._lifetimeProduction);

                Unity.GeneratedNetworkCode._WriteSyncedProductData_None(writer, _currentProductData);
                return true;
            }
            // A delta writes the dirty mask once, before the first changed field, then only the
            // fields whose bits are set. With bits 128 and 512 set (mask 640), the mask, the
            // building type and the product data are written, in that order.
            flag = false;
            if ((base.syncVarDirtyBits & 64U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                Unity.GeneratedNetworkCode._WriteStructProductionDataSyncList_ProductionBuilding(writer, _productionOptions);
            }
            if ((base.syncVarDirtyBits & 128U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }

				writer.Write((int)this._buildingType);
            }
            if ((base.syncVarDirtyBits & 256U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint) this._lifetimeProduction);
            }
            if ((base.syncVarDirtyBits & 512U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                Unity.GeneratedNetworkCode._WriteSyncedProductData_None(writer, _currentProductData);
            }
            // The mask is written even when none of these bits is set, because OnDeserialize
            // always reads one.
            if (!flag)
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            return flag || rtn;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                Unity.GeneratedNetworkCode._ReadStructProductionDataSyncList_ProductionBuilding(reader, _productionOptions);

                this._buildingType = (BuildingTypeIdentifier)reader.ReadInt32();

                this._lifetimeProduction = (int) reader.ReadPackedUInt32();
                this._currentProductData = Unity.GeneratedNetworkCode._ReadSyncedProductData_None(reader);
                return;
            }
            // The mask is read first, and fields are read in the same bit order the writer used
            // (64, 128, 256, 512).
            int networkDirtyBits = (int) reader.ReadPackedUInt32();
            if ((networkDirtyBits & 64) != 0)
            {
                Unity.GeneratedNetworkCode._ReadStructProductionDataSyncList_ProductionBuilding(reader, _productionOptions);
            }
            if ((networkDirtyBits & 128) != 0)
            {
				this._buildingType = (BuildingTypeIdentifier)reader.ReadInt32();
			}
            if ((networkDirtyBits & 256) != 0)
            {
                this._lifetimeProduction = (int) reader.ReadPackedUInt32();
            }
            if ((networkDirtyBits & 512) != 0)
            {
                // A new product value goes through the hook, so clients refresh the icon and
                // placeholders at the same time the value is stored.
                this.OnProducedItemIdChanged(Unity.GeneratedNetworkCode._ReadSyncedProductData_None(reader));
            }
        }
    }
}
