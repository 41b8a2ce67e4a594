using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;

using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using System.Collections;
using System.Linq;

namespace DraroZo.Avatar.UI
{
	/// <summary>
	/// This panel manages the Inventory Panel screen, which displays the items available in the Player's Inventory by tab filters.
	/// Players are able to perform Drag and Drop actions from this panel, send instances of GameItems into the
	/// World for placement.
	///
	/// At this time, it also manages the gifting of Items ( and the Confirmation screens that pop up during those
	/// flows ), just because of how intertwined the confirmation UI stage references were.  
	/// </summary>
	public class InventoryPanel : GhostDragAndDropPanel, ITabPanel
	{
		private const int TILE_FILTER_ID = 3;

		#region Utility Components

		[SerializeField, Header("Inventory")]
		private HintsPopupItem _itemDescriptionGroup;
		[SerializeField]
		private Material _ghostMaterial;
		[SerializeField]
		private TabContainer _tabContainer;
		[SerializeField]
		private InventoryTab _inventoryTabPrefab;
		[SerializeField]
		private InventoryContainer _inventoryContainerPrefab;
		[SerializeField]
		private Transform _inventoryContainerParent;

		#endregion // Utility Components

		#region Public Properties

		public TabContainer TabContainer { get { return _tabContainer; } }

		#endregion // Public properties

		#region Private Variables

		//The InventoryItem currently being dragged
		private InventoryItem _draggedItem;

		//A cached collection of InventoryContainers that are used to hold inventory items based on their filters
		private Dictionary<int, InventoryContainer> _cachedInventoryContainers;

		//The index of the currently active tab -- we use this to reload those tabs after building
		private int _currentlyShownTab;
		private InventoryContainer _activeContainer;

		private GameObject _ghostItemObject;

		//The currently selected item -- we use this to confirm if we selected a different item upon dragging 
		private ItemConfigData _currentSelectedItem;

		//The animal building currently targeted while dragging an animal item
		private AnimalFarmBuilding _animalBuildingTarget;

		#endregion // Private Variables

		private void Awake()
		{
			if (_tabContainer != null)
			{
				_tabContainer.TabChanged += OnTabChanged;
			}
		}

		protected override void Update()
		{
			base.Update();

			if (_inputController != null && _itemDescriptionGroup != null && _itemDescriptionGroup.gameObject.activeSelf)
			{
				// A press on the world view or on the blocker behind the description closes it.
				if (_inputController.CurrentInputOverWorldView()
					|| _inputController.CurrentInputOverUIObject(_itemDescriptionGroup.ClickBlockerObject, false))
				{
					CloseItemDescription();
				}
			}
		}

		public override void Setup()
		{
			base.Setup();

			//Editor only warnings -- Setup is called by an external MonoBehavior to maintain deterministic orders of operations
			if (_config == null)
			{
				Debug.LogError("Unable to Setup InventoryPanel -- No Config available");
				return;
			}

			if (_config.GlobalConfig == null)
			{
				Debug.LogError("Unable to Setup InventoryPanel -- No GlobalConfig available");
				return;
			}

			if (_tabContainer == null)
			{
				Debug.LogError("Unable to Setup InventoryPanel -- No TabContainer has been assigned");
				return;
			}

			if (_cachedInventoryContainers == null)
			{
				//First Setup -- Create Inventory Container Setup
				_cachedInventoryContainers = new Dictionary<int, InventoryContainer>();
				_tabContainer.TabChanged += OnTabChanged;
				_tabContainer.Init();
			}


			List<InventoryFilterTuple> filters = _config.GlobalConfig.InventoryFilters;
			foreach (InventoryFilterTuple filterInfo in filters)
			{
				//Create all of our InventoryContainers and build our tabs
				if (!_cachedInventoryContainers.ContainsKey(filterInfo.FilterId))
				{
					InventoryTab tab = Instantiate(_inventoryTabPrefab);
					InventoryContainer container = Instantiate(_inventoryContainerPrefab);

					if (container == null || tab == null)
					{
						Debug.LogError("InventoryPanel -- Failed to spawn InventoryContainer or InventoryTab");
						// A failed spawn stops the whole loop, so later filters are neither
						// created nor refreshed during this call.
						break;
					}

					tab.transform.SetParent(_tabContainer.transform, false);
					container.transform.SetParent(_inventoryContainerParent, false);

					tab.SetHeader(filterInfo.FilterName);
					_tabContainer.AddTab(tab.Toggle, container.gameObject, filterInfo.FilterId);
					_cachedInventoryContainers.Add(filterInfo.FilterId, container);

					//Register the tab as an onboarding clickable object if it has one
					OnboardingClickableObjectIdentifier clickableId;
					// A tab is registered for onboarding only when its FilterId has an entry in
					// CLICKABLE_OBJECT_LOOKUP.
					if (tab.ClickableObject != null && CLICKABLE_OBJECT_LOOKUP.TryGetValue(filterInfo.FilterId, out clickableId))
					{
						tab.ClickableObject.RegisterObject(clickableId);
					}
				}

				//Setup or update our existing containers
				_cachedInventoryContainers[filterInfo.FilterId].Setup(
					filterInfo,
					OnInventoryItemPressed,
					OnInventoryItemDragged
				);
			}

			// This restores the tab that was active before the rebuild, which OnTabChanged
			// records.
			_tabContainer.ChangeTab(_currentlyShownTab);

			//Hide this item description tray
			GameObjectUtils.SetGameObjectActive(_itemDescriptionGroup, false);
		}

		#region DragandDrop

		private void OnInventoryItemDragged(int itemID, InventoryItem draggedItem)
		{
			CloseItemDescription();
			_currentSelectedItem = _config.GetItem(itemID);

			if (_currentSelectedItem != null)
			{
				_dragAndDropIndicator.Setup(_currentSelectedItem.IconPath);
			}

			//Update our ghost tile size to reflect our current item's size
			if (_currentSelectedItem == null || _currentSelectedItem.ItemSize.x <= 0 || _currentSelectedItem.ItemSize.y <= 0)
			{
				_ghostTileSize = Vector2.one;
			}
			else
			{
				_ghostTileSize = _currentSelectedItem.ItemSize;
			}

			//Reset our rotation tracker and begin dragging -- State changed causes the ghost drag process to begin
			_ghostRotation = 0;

			//Remove our tile painting focus if it's active
			_isTileItemDraggerActivated = false;

			if (_tilePaintingController != null)
			{
				_tilePaintingController.CancelPainting();
			}

			// The order matters: the ghost is spawned from _currentSelectedItem, which is set
			// above, and it must exist before the state change starts the drag.
			SetDraggedInventoryItem(draggedItem);
			SpawnGhostItem();
			SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
		}

		private void SetDraggedInventoryItem(InventoryItem item)
		{
			// Only one inventory item glows at a time. Passing null clears the glow.
			if (_draggedItem != null)
			{
				_draggedItem.SetGlowGroupActive(false);
			}

			_draggedItem = item;

			if (_draggedItem != null)
			{
				_draggedItem.SetGlowGroupActive(true);
			}
		}

		private void OnInventoryItemPressed(int itemId)
		{
			//No item description for NPC instances
			if (_panelManager == null
				|| _levelInstanceService == null
				|| _levelInstanceService.CurrentInstanceType == Services.Client.InstanceType.NPC ||
			    _config == null)
			{
				return;
			}

			// Descriptions only open while no ghost drag or placement is in progress.
			if (_currentGhostState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST)
			{
				return;
			}

			ItemConfigData item = _config.GetItem(itemId);
			if (item != null)
			{
				if (_itemDescriptionGroup != null)
				{
					// Pressing the item that is already shown toggles its description closed.
					if ( _currentSelectedItem != item)
					{
						//Show our item description box -- open a vignette have it close it
						HintsPopup itemDescPopup = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM, CloseItemDescription) as HintsPopup;
						if (itemDescPopup != null)
						{
							itemDescPopup.SetupHintData(
								new HintDataTuple()
								{
									HintHeader = item.Name,
									HintDescription = item.Description,
									HintIconPath = item.IconPath,
									HintItemIds = item.BuildingHints
								});
						}
					
						if (_uifxManager != null) { _uifxManager.ToggleVignette(true); }

						GameObjectUtils.SetGameObjectActive(_itemDescriptionGroup, true);


						_currentSelectedItem = item;
					}
					else
					{
						CloseItemDescription();
					}
				}
			}
			else
			{
				CloseItemDescription();
			}
		}

		private void CloseItemDescription()
		{
			if (_uifxManager != null) { _uifxManager.ToggleVignette(false); }

			GameObjectUtils.SetGameObjectActive(_itemDescriptionGroup, false);
			// Clearing the selection lets the next press of the same item open the description
			// again.
			_currentSelectedItem = null;
			_panelManager.ClosePopup(PopupIdentifier.HINT_ITEM);
		}

		private void OnTabChanged(TabContainer.Tab activeTab, int tabIndex)
		{
			_currentlyShownTab = tabIndex;

			// Containers are keyed by FilterId, because Setup passes FilterId to AddTab, so the
			// index received here must be that id and not a tab position. An unknown id leaves no
			// active container.
			if (!_cachedInventoryContainers.TryGetValue(tabIndex, out _activeContainer))
			{
				if (GameConfig.DebugAllFlag)
				{
					Debug.LogErrorFormat("Could not find inventory container on index {0}", tabIndex);
				}

				_activeContainer = null;
				return;
			}
			if (_activeContainer != null) { _activeContainer.SetScrollRectEnabled(true); }
		}

		private void SpawnGhostItem()
		{
			if (_ghostObject == null)
			{
				Debug.LogError("Null ghost object.");
				return;
			}

			// Only one preview instance exists at a time. A null item leaves the ghost with no
			// preview after the old one is destroyed.
			if (_ghostItemObject != null)
			{
				Destroy(_ghostItemObject);
			}

			// A null item here means nothing is spawned, which is used in decorate mode.
			if (_currentSelectedItem == null)
				return; // Disabled NONE ITEM (for decorate mode).

			_ghostItemObject = GameObjectUtils.InstantiateResource(_currentSelectedItem.PrefabPath, _ghostObject.transform.position, Quaternion.identity);
			if (_ghostItemObject != null)
			{
				_ghostItemTintHandler = _ghostItemObject.GetComponent<TintHandler>();

				//We need to turn off the actual building colliders and navmeshes on the ghost building.
				Collider[] colliders = _ghostItemObject.GetComponentsInChildren<Collider>();
				NavMeshObstacle[] navMeshes = _ghostItemObject.GetComponentsInChildren<NavMeshObstacle>();
				Animator[] animators = _ghostItemObject.GetComponentsInChildren<Animator>();

				// The preview is visual only. Its colliders, navmesh obstacles and animators stay
				// off while it follows the ghost.
				foreach (Collider c in colliders)
				{
					c.enabled = false;
				}

				foreach (NavMeshObstacle n in navMeshes)
				{
					n.enabled = false;
				}

				foreach (Animator a in animators)
				{
					a.enabled = false;
				}

				if (_ghostMaterial != null && _ghostItemTintHandler != null)
				{
					_ghostItemTintHandler.SetRenderers(_ghostItemObject.GetComponentsInChildren<Renderer>());
					_ghostItemTintHandler.SetMaterial(_ghostMaterial);
				}
				else
				{
					_tileItemDragger = null;
				}

				GameObjectUtils.SetParent(_ghostItemObject.transform, _ghostObject.transform, true);
				// The parent keeps the world position, but the rotation is reset so the preview
				// follows the ghost's rotation.
				_ghostItemObject.transform.localRotation = Quaternion.identity;
				_ghostObject.GhostVisuals = _ghostItemObject.transform;
			}
			else if (_currentSelectedItem != null)
			{
				Debug.LogError("Could not instantiate the prefab of the currently dragged item.");
			}
		}

		protected override void HandleGhostStateChange(DragAndDropGhostStateIdentifier oldState, DragAndDropGhostStateIdentifier newState)
		{
			base.HandleGhostStateChange(oldState, newState);


			//Set Panel Fullscreen State
			if (_panelManager != null && _panelManager.PanelFullscreenHandler != null)
			{
				// The panel stays fullscreen for every ghost state except UNINITIALIZED_GHOST.
				_panelManager.PanelFullscreenHandler.SetFullscreen(newState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
			}

			//Set our Scroll Rect state -- DragandDrop Forces us to lose Scroll interaction
			if (_activeContainer != null) { _activeContainer.SetScrollRectEnabled(newState != DragAndDropGhostStateIdentifier.DRAGGING_GHOST); }

			//On placingstate, do some stuff
			if (newState == DragAndDropGhostStateIdentifier.PLACED_GHOST && _worldConfirmationUI != null && _levelInstanceService != null)
			{
				//Show the Gift option away from home instances, Placement only at home
				_worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.GIFT, _levelInstanceService.CurrentInstanceType != Services.Client.InstanceType.HOME);
				// GIFT and CONFIRM are never shown together. Which one appears depends only on
				// whether the current instance is HOME.
				_worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.CONFIRM, _levelInstanceService.CurrentInstanceType == Services.Client.InstanceType.HOME);

				//Only show the rotation button when an item is selected
				if (_currentSelectedItem != null)
				{
					_worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.ROTATE, true);
				}
			}
			//On exit, Cancel any pending data on our drag element
			else if (newState == DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST)
			{
				SetDraggedInventoryItem(null);
			}
		}

		protected override void OnWorldConfirmationUIButtonClicked(WorldConfirmationUIButtonIdentifier id)
		{
			if (StateSyncPending) { return; }

			switch (id)
			{
				case WorldConfirmationUIButtonIdentifier.CANCEL:
					SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
					_currentSelectedItem = null;
					break;
				case WorldConfirmationUIButtonIdentifier.GIFT:

					GiftItem();


					break;
				// Away from home CONFIRM does nothing, and the ghost stays in its current state.
				case WorldConfirmationUIButtonIdentifier.CONFIRM:
					//If we're at Home, apply our building and reset to Uninitialized
					if (_levelInstanceService.CurrentInstanceType == Services.Client.InstanceType.HOME)
					{
						PlaceItem();
						SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
						_currentSelectedItem = null;
					}
					
					break;
				case WorldConfirmationUIButtonIdentifier.ROTATE:
					_ghostRotation++;
					UpdateGhostRotation();
					break;
				case WorldConfirmationUIButtonIdentifier.UNDO:
					if(_tilePaintingController != null)
					{
						TileGenerator undoneTile = _tilePaintingController.UndoPainting();
						if (undoneTile != null)
						{
							UpdateGhostPosition(undoneTile.transform.position);
						}
					}
					
					break;
				default:
					Debug.LogError("Unhandled World Confirmation UI Button ID: " + id);
					break;
			}
		}
		#endregion // DragandDrop

		//Thie coroutine applies a tile painting and reinitializes our UI state once the application is done
		private IEnumerator ApplyTilePaintingCoroutine()
		{
			// While this is true, OnWorldConfirmationUIButtonClicked ignores every button.
			StateSyncPending = true;
			StartCoroutine(_tilePaintingController.ApplyPainting());

			// The loop runs at least one frame before it checks, so the painting coroutine gets a
			// frame before its StateSyncPending flag is first read. Setup then refreshes the
			// containers after the change.
			do
			{
				yield return null;
			}
			while (_tilePaintingController.StateSyncPending);
			Setup();
			StateSyncPending = false;
		}

		#region Gifting Flow

		//Instantiate our Gift Panel and setup out ghost item for gifting
		private void GiftItem()
		{
			if (_panelManager == null)
			{
				return;
			}

			//Send our gift item to our Gift Menu
			_ghostObject.DetachGhostVisuals();

			PlaceGiftPanel giftPanel = _panelManager.ShowPanel(PanelViewIdentifier.PLACE_GIFT, true, true) as PlaceGiftPanel;
			if (giftPanel == null)
			{
				Debug.LogError("Invalid or null gift panel.");
				return;
			}
			giftPanel.SetupGiftInfo(_ghostItemObject, _currentSelectedItem.Id, _ghostObject.transform.position);

			//don't null ourghost item, we need it instantiated in the next state for placement.
			_currentSelectedItem = null;
		}
		#endregion // Gifting Flow

		#region Animal Placement Flow

		protected override void OnGhostIndicatorDragAndDropUpdated(DragAndDropInput input)
		{
			base.OnGhostIndicatorDragAndDropUpdated(input);

			//Only shortcut this if we're dragging animals -- there's currently no method to push items back onto the Card Thing
			if (_currentSelectedItem == null || _currentSelectedItem.CategoryId != ItemCategoryIdentifier.ANIMAL)
			{
				return;
			}

			// Animals are never dropped on tiles. The ghost is hidden and the icon indicator is
			// shown instead.
			GameObjectUtils.SetGameObjectActive(_ghostObject, false);
			GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, true);

			_animalBuildingTarget = input.CurrentTarget as AnimalFarmBuilding;

			if (_dragAndDropIndicator != null)
			{
				// The indicator is white only over a building that accepts this animal. Otherwise
				// it uses the obstructed colour.
				_dragAndDropIndicator.SetSpriteColor(_animalBuildingTarget != null && _animalBuildingTarget.AnimalItemAllowed(_currentSelectedItem.ItemId) ? Color.white : _placingObstructedColor);
			}
		}

		protected override void OnGhostIndicatorDragAndDropEnded(DragAndDropInput input)
		{
			if (_currentSelectedItem == null || _currentSelectedItem.CategoryId != ItemCategoryIdentifier.ANIMAL)
			{
				base.OnGhostIndicatorDragAndDropEnded(input);
				return;
			}

			//If we're hovering over a valid building, add the animal
			if (_animalBuildingTarget != null && _animalBuildingTarget.AnimalItemAllowed(_currentSelectedItem.ItemId))
			{
				// The animal is added only if one unit was removed from the inventory.
				if (_playerDataService.RemoveItem(_currentSelectedItem.Id, 1))
				{
					_buildingActionHandler.AddAnimal(_animalBuildingTarget);
				}
			}

			// This always ends the drag, whether or not the drop landed on a building that accepts
			// the animal.
			SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
		}

		#endregion // Animal Placement Flow

		protected override bool CheckTileValidity(TileData tileData)
		{
			if (_currentSelectedItem == null)
			{
				return false;
			}

			// Bridges may go only on water tiles, and the base rules are skipped for them.
			if (_currentSelectedItem.ItemId == ItemIdentifier.BRIDGE)
			{
				return tileData.TileType == TileType.WATER;
			}

			return base.CheckTileValidity(tileData);
		}

		//Call out to our inventory singleton to remove and place an item into the world
		private void PlaceItem()
		{
			CheckForPlacementValidity(_ghostTileRef);
			if (!_validTile)
			{
				return;
			}

			//Don't apply if we have no selected item
			if (_currentSelectedItem == null)
			{
				Debug.LogError("Attempting to place null item.");
				return;
			}

			if (_playerDataService == null || _tileMapController == null || _levelInstanceService == null)
			{
				Debug.LogError("Null dependencies on Inventory Panel");
				return;
			}

			if (_ghostTileRef != null && _ghostTileRef.TileOccupied == false)
			{
				// The item is taken from the inventory first. The world only receives it when the
				// removal succeeds, so nothing is placed without stock.
				if (_playerDataService.RemoveItem(_currentSelectedItem.Id, 1))
				{
					if (_currentSelectedItem.CategoryId == ItemCategoryIdentifier.STATUE)
					{
						// Statues are stored without the item id, and only their tile and rotation
						// are kept.
						_levelInstanceService.AddStatue(_playerDataService.LanroraTag, _ghostTileRef, (CardinalRotationIdentifier)_ghostRotation);
					}
					else
					{
						_levelInstanceService.AddItem(_currentSelectedItem.Id, _playerDataService.LanroraTag, _ghostTileRef, _ghostPlacementGrid, (CardinalRotationIdentifier)_ghostRotation);
					}

					//Log our Decorate event
					if (_events == null)
					{
						Debug.LogWarning("InventoryPanel -- Unable to Log Decorate event, no access to Game Event Service");
					}
					else
					{
						_events.RecordItemDecorate(_currentSelectedItem.Id, 1);
					}
				}
			}

			// This runs whenever the tile passed the checks, even if the tile was occupied and
			// nothing was placed. The early returns above skip the refresh.
			Setup();
		}

        #region Private Variables

        /// <summary>
        /// This maps filter ids to onboarding identifiers for the tabs built in Setup.
        /// </summary>
        private static readonly Dictionary<int, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP =
            new Dictionary<int, OnboardingClickableObjectIdentifier>();

        #endregion
    }
}
