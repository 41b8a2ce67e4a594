/*
 * Shows the production options of an idle production building and lets the player drag one onto a
 * slot that floats over the building to start producing it. OnOpen checks its references, creates
 * the target slot once and calls SetupProductList. SetupProductList reuses pooled option items,
 * rewires their drag callbacks and arranges the scroll list. The three drag handlers share the
 * floating indicator, the target slot and the scroll state: Began lifts the icon and makes the
 * slot hittable, Updated moves the indicator, and Ended either asks the action handler to start
 * production or puts the item back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using DraroZo.Avatar.Communication;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
	public class ProductionBuildingIdleUI : BaseBuildingUI
	{
#region Constants
		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(ProductionBuildingIdleUI));
#endregion // Constants

#region Fields
		[SerializeField]
		private CurvedScrollRect _scrollRect = null;

		[SerializeField]
		private ScrollRectLooper _scrollRectLooper = null;

		[SerializeField]
		protected DragAndDropFloatingIndicator _dragAndDropIndicator = null;

		[SerializeField]
		private DragAndDropTargetSlot _targetSlotPrefab = null;

		/// <summary>
		/// Option count from which the list scrolls, uses the even-count offset, is rotated so the
		/// first option sits in the middle, and has its looper set up; with the default of 3, two
		/// options stay static.
		/// </summary>
		[SerializeField]
		private int _maxVisibleItemAmount = 3;

		[SerializeField]
		private FloatingProductOptionItem _productOptionPrefab = null;

		[SerializeField]
		private Transform _productOptionParent = null;

		/// <summary>
		/// Horizontal start of the scroll content when a scrolling list has an even number of
		/// options; every other case uses _oddItemOffset. With the default threshold of 3, four
		/// options start at -50, while two or five options start at 0.
		/// </summary>
		[SerializeField]
		private float _evenItemOffset = -50;

		[SerializeField]
		private float _oddItemOffset = 0;

		[SerializeField]
		private ProducedItemTooltip _tooltip = null;

		/// <summary>
		/// Created on the first open that passes the checks, under the floating UI manager, and
		/// kept for later opens; it accepts raycasts only while a drag is in progress.
		/// </summary>
		protected DragAndDropTargetSlot _targetSlot = null;

		/// <summary>
		/// Whether the list has enough options to scroll; drag end and the delayed coroutine set
		/// the scroll rect's horizontal flag from it.
		/// </summary>
		private bool _allowScrolling = false;

		/// <summary>
		/// Pool of option items reused by every setup; items beyond the current option count are
		/// deactivated, not destroyed.
		/// </summary>
		private List<FloatingProductOptionItem> _cachedProductOptions = null;
		/// <summary>
		/// Each item's delegates are kept exactly as subscribed, so the next setup can remove these
		/// same instances, because a lambda can only be unsubscribed with the same delegate object.
		/// </summary>
		private Dictionary<FloatingProductOptionItem, GhostIndicatorDragEvent> _dragAndDropBeganListenerLookup;
		private Dictionary<FloatingProductOptionItem, GhostIndicatorDragEvent> _dragAndDropUpdatedListenerLookup;
		private Dictionary<FloatingProductOptionItem, GhostIndicatorDragEvent> _dragAndDropEndedListenerLookup;
#endregion // Fields

#region Unity Methods
		/// <summary>
		/// Runs after the frame's updates, so the slot follows the building's screen position as
		/// the camera moves; it is skipped while any link from building to camera is missing.
		/// </summary>
		void LateUpdate()
		{
			ProductionBuilding building = _currentBuilding as ProductionBuilding;
			if (_targetSlot != null && building != null && building.ProductionTargetSlotParent != null && _cameraManager != null && _cameraManager.Camera != null)
			{
				_targetSlot.SetVisualsPosition(_cameraManager.Camera.WorldToScreenPoint(building.ProductionTargetSlotParent.position));
			}
		}
#endregion // Unity Methods

#region Base Building UI
		protected override bool OnOpen(BaseBuilding building)
		{
			if (!base.OnOpen(building))
			{
				return false;
			}

			ProductionBuilding productionBuilding = building as ProductionBuilding;
			if (productionBuilding == null)
			{
				_logger.ErrorFormat("Tried to open Production Building Idle UI for Building {0} (UID {1}) but it's not a Production Building", building.BuildingId, building.UniqueId);
				return false;
			}

			if (_productOptionPrefab == null)
			{
				_logger.Error("Product Option prefab is null, bailing out");
				return false;
			}

			if (_productOptionParent == null)
			{
				_logger.Error("Product Option parent is null, bailing out");
				return false;
			}

			if (_floatingUIManager == null)
			{
				_logger.Error("Unable to access Floating UI Manager");
				return false;
			}

			// The slot is created once and starts without raycasts, so it catches no taps until a
			// drag begins.
			if (_targetSlot == null && _targetSlotPrefab != null)
			{
				_targetSlot = Instantiate(_targetSlotPrefab);
				_targetSlot.SetParent(_floatingUIManager.transform, false);
				if (_targetSlot != null)
				{
					_targetSlot.SetRaycastTargetState(false);
				}
			}

			SetupProductList();

			// The indicator and tooltip start hidden on every open; the indicator is shown by drag
			// updates.
			_dragAndDropIndicator.SetGameObjectActive(false);
			_targetSlot.SetGameObjectActive(true);
			_tooltip.SetGameObjectActive(false);

			return true;
		}

		protected override void OnClose()
		{
			base.OnClose();

			// Releases the full-screen click block in case a production request started by a drop
			// is still pending when the UI closes.
			if (_clickBlockerController != null)
			{
				_clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);
			}

			_targetSlot.SetGameObjectActive(false);
			_tooltip.SetGameObjectActive(false);
			_dragAndDropIndicator.SetGameObjectActive(false);
		}
#endregion // Base Building UI

#region Production List
		/// <summary>
		/// Listeners from the previous run are removed first, so reopening never stacks handlers on
		/// pooled items; each option is then bound to an item, and the scroll offset, sibling
		/// order, scroll state and looper are set from the number of items bound.
		/// </summary>
		protected void SetupProductList()
		{
			ProductionBuilding building = _currentBuilding as ProductionBuilding;
			if (building == null)
			{
				return;
			}

			if (_cachedProductOptions == null)
			{
				_cachedProductOptions = new List<FloatingProductOptionItem>();
			}

			if (_dragAndDropBeganListenerLookup == null)
			{
				_dragAndDropBeganListenerLookup = new Dictionary<FloatingProductOptionItem, GhostIndicatorDragEvent>();
			}
			else
			{
				foreach (KeyValuePair<FloatingProductOptionItem, GhostIndicatorDragEvent> kvp in _dragAndDropBeganListenerLookup)
				{
					kvp.Key.DragAndDropBegun -= kvp.Value;
				}
				_dragAndDropBeganListenerLookup.Clear();
			}

			if (_dragAndDropUpdatedListenerLookup == null)
			{
				_dragAndDropUpdatedListenerLookup = new Dictionary<FloatingProductOptionItem, GhostIndicatorDragEvent>();
			}
			else
			{
				foreach (KeyValuePair<FloatingProductOptionItem, GhostIndicatorDragEvent> kvp in _dragAndDropUpdatedListenerLookup)
				{
					kvp.Key.DragAndDropUpdated -= kvp.Value;
				}
				_dragAndDropUpdatedListenerLookup.Clear();
			}

			if (_dragAndDropEndedListenerLookup == null)
			{
				_dragAndDropEndedListenerLookup = new Dictionary<FloatingProductOptionItem, GhostIndicatorDragEvent>();
			}
			else
			{
				foreach (KeyValuePair<FloatingProductOptionItem, GhostIndicatorDragEvent> kvp in _dragAndDropEndedListenerLookup)
				{
					kvp.Key.DragAndDropEnded -= kvp.Value;
				}
				_dragAndDropEndedListenerLookup.Clear();
			}

			// Moving each cached item to index 0, from last to first, restores pool order: for A,
			// B, C the moves give C, then B C, then A B C, undoing the rotation from an earlier
			// setup.
			for (int i = _cachedProductOptions.Count - 1; i >= 0; i--)
			{
				_cachedProductOptions[i].SetSiblingIndex(0);
			}

			// processedIndex counts the items actually bound, while index walks the building's
			// options; the two differ only when instantiating an item fails.
			int processedIndex = 0;
			int index = 0;
			while (index < building.ProductionOptions.Count)
			{
				FloatingProductOptionItem currentItem;
				SyncedProductData currentData = building.ProductionOptions[index];
				// Reuses a pooled item while the pool has enough of them; otherwise it
				// instantiates a new one and adds it to the pool under the option parent.
				if (processedIndex < _cachedProductOptions.Count)
				{
					currentItem = _cachedProductOptions[index];
				}
				else
				{
					currentItem = Instantiate(_productOptionPrefab);
					if (currentItem != null)
					{
						_cachedProductOptions.Add(currentItem);
						currentItem.SetParent(_productOptionParent, false);
					}
				}

				if (currentItem != null)
				{
					// currentItem and currentData are declared inside the loop, so each closure
					// captures its own option's item and data.
					GhostIndicatorDragEvent dragAndDropBeganFunc = null;
					GhostIndicatorDragEvent dragAndDropUpdatedFunc = null;
					GhostIndicatorDragEvent dragAndDropEndedFunc = null;

					dragAndDropBeganFunc = (input) => { OnDragAndDropBegan(input, currentItem, currentData); };
					dragAndDropUpdatedFunc = (input) => { OnDragAndDropUpdated(input, currentItem, currentData); };
					dragAndDropEndedFunc = (input) => { OnDragAndDropEnded(input, currentItem, currentData); };

					currentItem.DragAndDropBegun += dragAndDropBeganFunc;
					currentItem.DragAndDropUpdated += dragAndDropUpdatedFunc;
					currentItem.DragAndDropEnded += dragAndDropEndedFunc;
					_dragAndDropBeganListenerLookup[currentItem] = dragAndDropBeganFunc;
					_dragAndDropUpdatedListenerLookup[currentItem] = dragAndDropUpdatedFunc;
					_dragAndDropEndedListenerLookup[currentItem] = dragAndDropEndedFunc;

					// Affordability is worked out once per setup from the player's item counts at
					// that moment.
					currentItem.Setup((ItemIdentifier)currentData.ProducedItemId,
										  currentData.ProducedItemIconPath,
										  currentData.Unlocked,
										  HasEnoughResources(currentData.RequiredItemIds, currentData.RequiredItemAmounts),
										  () => { OpenTooltip(currentItem, currentData); },
										  CloseTooltip);
					currentItem.SetGameObjectActive(true);

					++processedIndex;
				}

				++index;
			}

			_allowScrolling = processedIndex >= _maxVisibleItemAmount;

			if (_scrollRect != null && _scrollRect.content != null)
			{
				_scrollRect.content.anchoredPosition = new Vector2((processedIndex % 2 == 0 && _allowScrolling) ?
																		_evenItemOffset : _oddItemOffset,
																	_scrollRect.content.anchoredPosition.y);
			}

			// Forces the canvases to update so the new items and the content offset are applied
			// before their sibling order changes below.
			Canvas.ForceUpdateCanvases();

			if (processedIndex >= _maxVisibleItemAmount)
			{
				// Item i targets sibling index (middle + i) % count. With five items A to E the
				// middle is 2, so A goes to 2 and D and E wrap to 0 and 1; the moves end as D E A
				// B C, with the first option centred.
				int middleIndex = processedIndex / 2;
				for (int i = 0; i < processedIndex; ++i)
				{
					_cachedProductOptions[i].SetSiblingIndex((middleIndex + i) % processedIndex);
				}
			}

			if (_scrollRect != null)
			{
				// Horizontal scrolling is switched on now and set to its final value by the
				// coroutine once layout has settled.
				_scrollRect.horizontal = true;
				StartCoroutine(SetScrollabilityDelayed());
			}

			// Deactivates pool items left over from an earlier, longer list.
			while (processedIndex < _cachedProductOptions.Count)
			{
				_cachedProductOptions[processedIndex].SetGameObjectActive(false);
				++processedIndex;
			}

			if (_scrollRectLooper != null && processedIndex >= _maxVisibleItemAmount)
			{
				_scrollRectLooper.Setup();
			}
		}

		/// <summary>
		/// Closes any open building popup, then shows the tooltip filled with this option's data at
		/// the item's position.
		/// </summary>
		private void OpenTooltip(FloatingProductOptionItem productOption, SyncedProductData productData)
		{
			if (_tooltip != null)
			{
				_tooltip.Setup(productData);

				if (_buildingUIManager != null)
				{
					_buildingUIManager.CloseCurrentPopup();
				}

				_tooltip.SetGameObjectActive(true);
				_tooltip.transform.position = productOption.transform.position;
			}
		}

		private void CloseTooltip()
		{
			_tooltip.SetGameObjectActive(false);
		}
#endregion // Production List

#region Drag and Drop
		private void OnDragAndDropBegan(DragAndDropInput input,
											FloatingProductOptionItem productItem,
											SyncedProductData productData)
		{
			if (_dragAndDropIndicator == null)
			{
				_logger.Error("Drag and Drop Indicator is missing");
				return;
			}

			// Locked options neither lift their icon nor make the slot hittable.
			if (!productData.Unlocked)
			{
				return;
			}

			// Scrolling is turned off so the drag moves the indicator instead of the list.
			if (_scrollRect != null)
			{
				_scrollRect.horizontal = false;
			}

			// The item's icon is hidden so the indicator looks like the icon lifted out of the
			// list.
			productItem.ToggleIcon(false);
			_dragAndDropIndicator.Setup(productData.ProducedItemIconPath);
			_dragAndDropIndicator.UpdatePosition(input.CurrentPosition);
			_tooltip.SetGameObjectActive(false);

			// The slot now accepts raycasts, so the input can report it as the drag's current
			// target.
			if (_targetSlot != null)
			{
				_targetSlot.SetRaycastTargetState(true);
			}
		}

		private void OnDragAndDropUpdated(DragAndDropInput input,
											FloatingProductOptionItem productItem,
											SyncedProductData productData)
		{
			if (_dragAndDropIndicator == null)
			{
				return;
			}

			// The indicator becomes visible on drag updates, not when the drag begins.
			_dragAndDropIndicator.SetGameObjectActive(true);

			bool isOverTargetSlot = _targetSlot != null && input.CurrentTarget == _targetSlot;
			// Over the slot the indicator snaps to the slot's centre; anywhere else it follows the
			// pointer.
			if (isOverTargetSlot)
			{
				_dragAndDropIndicator.UpdatePosition(_targetSlot.VisualsCenter);
			}
			else
			{
				_dragAndDropIndicator.UpdatePosition(input.CurrentPosition);
			}
		}

		private void OnDragAndDropEnded(DragAndDropInput input,
											FloatingProductOptionItem productItem,
											SyncedProductData productData)
		{
			// The slot stops catching raycasts first, even when the indicator is missing.
			if (_targetSlot != null)
			{
				_targetSlot.SetRaycastTargetState(false);
			}

			if (_dragAndDropIndicator == null)
			{
				return;
			}

			if (_scrollRect != null)
			{
				// Scrolling comes back only if the list has enough options to scroll.
				_scrollRect.horizontal = _allowScrolling;
			}

			bool isDroppingOnTargetSlot = _targetSlot != null && input.CurrentTarget == _targetSlot;

			if (isDroppingOnTargetSlot)
			{
				if (_buildingActionHandler == null)
				{
					_logger.Error("Cannot start production, no access to Building Action Handler");
					return;
				}

				// Blocks every tap while the production request is pending; the callback lifts the
				// block whatever the result.
				if (_clickBlockerController != null)
				{
					_clickBlockerController.RegisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN, null);
				}

				_buildingActionHandler.StartProduction(_currentBuilding as ProductionBuilding,
				                                       productData.ProductionId,
				                                       false,
				                                       (bool successful) => 
				                                       {
				                                       	   if (_clickBlockerController != null)
				                                       	   {
				                                       	   		_clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);
				                                       	   }
				                                       	   // On failure the item's icon reappears and the
				                                       	   // indicator hides; on success both are left as they
				                                       	   // are.
				                                       	   if (!successful && productItem != null)
				                                       	   {
						                                       productItem.ToggleIcon(true);
						                                       _dragAndDropIndicator.SetGameObjectActive(false);
				                                       	   }
				                                       });
			}
			else
			{
				// Dropped anywhere else, so the lifted icon goes back into the list.
				productItem.ToggleIcon(true);
				_dragAndDropIndicator.SetGameObjectActive(false);
			}
		}
#endregion // Drag and Drop

		/// <summary>
		/// True only when the player holds at least the required count of every listed item. A
		/// missing service, null arrays or arrays of different lengths give false, and empty arrays
		/// give true.
		/// </summary>
		private bool HasEnoughResources(int[] itemIds, int[] itemAmounts)
		{
			if (_playerDataService == null)
			{
				return false;
			}

			if (itemIds == null || itemAmounts == null || itemIds.Length != itemAmounts.Length)
			{
				return false;
			}

			for (int i = 0; i < itemIds.Length; ++i)
			{
				if (_playerDataService.GetItemCount(itemIds[i]) < itemAmounts[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Waits one frame and then for the end of that frame, so layout has been rebuilt before
		/// the final scroll state is applied and the scroll rect is set up.
		/// </summary>
		private IEnumerator SetScrollabilityDelayed()
		{
			yield return null;
			yield return new WaitForEndOfFrame();
			if (_scrollRect != null)
			{
				_scrollRect.horizontal = _allowScrolling;
				_scrollRect.Setup();
			}
		}
	}
}
