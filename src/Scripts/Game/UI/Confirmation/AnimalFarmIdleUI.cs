/*
 * Idle panel for an animal farm that adds a draggable animal option to the production idle UI.
 * OnOpen checks the farm, its accepted animal's item data, the item widget and player data. It
 * then rebinds the drag-begin handler and the tooltip callbacks to the current farm and subscribes
 * to the farm's animal count event, which OnClose removes. Drag update and drag end handlers are
 * wired once in Awake. Dropping the animal on the building or on the target slot asks the building
 * action handler to add an animal, and the amount label is refreshed whenever the farm reports a
 * change.
 */
using System;
using DraroZo.Avatar.Buildings;
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar.UI {
    public class AnimalFarmIdleUI : ProductionBuildingIdleUI {
        private static LanroraLogger _logger = new LanroraLogger(typeof(AnimalFarmIdleUI));

        private Action _animalTooltipHandler;
        /// <summary>
        /// Kept so the per-open lambda, which captures that open's icon path, can be unsubscribed
        /// on the next open or on destroy; a newly built lambda could not be removed.
        /// </summary>
        private GhostIndicatorDragEvent _animalDragAndDropBeganHandler;

        [SerializeField]
        private TMPro.TextMeshProUGUI _animalAmountLabel = null;
        [SerializeField]
        private FloatingProductOptionItem _animalItem = null;
        [SerializeField]
        private AnimalAmountTooltip _animalTooltip = null;
        [SerializeField]
        private string _animalAmountFormat = "{0}/{1}";

        #region Lifecycle

        /// <summary>
        /// The update and end handlers do not depend on the opened farm, so they are subscribed
        /// once here, unlike the begin handler, which is rebound on every open.
        /// </summary>
        private void Awake() {
            if (_animalItem != null) {
                _animalItem.DragAndDropUpdated += OnAnimalDragAndDropUpdated;
                _animalItem.DragAndDropEnded += OnAnimalDragAndDropEnded;
            }
        }

        protected override void OnDestroy() {
            if (_animalItem != null) {
                _animalItem.DragAndDropUpdated -= OnAnimalDragAndDropUpdated;
                _animalItem.DragAndDropEnded -= OnAnimalDragAndDropEnded;
                if (_animalDragAndDropBeganHandler != null) {
                    _animalItem.DragAndDropBegun -= _animalDragAndDropBeganHandler;
                }
            }
        }

        protected override bool OnOpen(BaseBuilding building) {
            // Reset first so a failed open does not keep a tooltip handler built for the previous
            // farm.
            _animalTooltipHandler = null;

            if (!base.OnOpen(building)) {
                return false;
            }

            var animalFarm = building as AnimalFarmBuilding;
            if (animalFarm == null) {
                _logger.Error("Attempted to Show Animal Farm Idle UI for non-Animal Farm building");
                return false;
            }

            var animalData = _config.GetItem(animalFarm.AcceptedAnimalItem);
            if (animalData == null) {
                _logger.Error("No Animal Data available");
                return false;
            }

            if (_animalItem == null) {
                _logger.Error("Animal Item is MIA");
                return false;
            }

            if (_playerDataService == null) {
                _logger.Error("Unable to access Player Data");
                return false;
            }

            // Removes the previous open's begin handler so that repeated opens do not stack
            // subscriptions.
            if (_animalDragAndDropBeganHandler != null) {
                _animalItem.DragAndDropBegun -= _animalDragAndDropBeganHandler;
            }

            _animalDragAndDropBeganHandler = (input) => {
                OnAnimalDragAndDropBegan(input, animalData.IconPath);
            };
            _animalItem.DragAndDropBegun += _animalDragAndDropBeganHandler;

            _animalTooltipHandler = () => {
                if (_animalTooltip != null) {
                    _animalTooltip.transform.position = _animalItem.transform.position;
                    _animalTooltip.gameObject.SetGameObjectActive(true);
                    // The last argument is true when the farm has no room left, for example
                    // RemainingAnimalCapacity 0.
                    _animalTooltip.Setup(animalData.Name, _playerDataService.GetItemCount(animalFarm.AcceptedAnimalItem), animalFarm.RemainingAnimalCapacity < 1);
                }
            };
            // The item is unlocked only while capacity remains; the two lambdas show the tooltip
            // at the item's position and hide it again.
            _animalItem.Setup(animalData.ItemId, animalData.IconPath, animalFarm.RemainingAnimalCapacity > 0, 
                              true, _animalTooltipHandler, () => _animalTooltip.gameObject.SetGameObjectActive(false));

            UpdateAnimalAmountLabel(animalFarm.AnimalAmount);
            // Subscribed only after every early return, so only a fully opened panel listens;
            // OnClose unsubscribes through _currentBuilding.
            animalFarm.EventAnimalAmountUpdated += OnAnimalAmountUpdated;
            _animalTooltip.gameObject.SetGameObjectActive(false);
            
            return true;
        }

        protected override void OnClose() {
            var animalFarm = _currentBuilding as AnimalFarmBuilding;
            if (animalFarm != null) {
                animalFarm.EventAnimalAmountUpdated -= OnAnimalAmountUpdated;
            }
            base.OnClose();
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// With the default format, 3 animals in a farm of capacity 5 give "3/5". Does nothing if
        /// the current building is not an animal farm.
        /// </summary>
        private void UpdateAnimalAmountLabel(int animalAmount) {
            var animalFarm = _currentBuilding as AnimalFarmBuilding;
            if (animalFarm == null) {
                return;
            }
            _animalAmountLabel.SetText(string.Format(_animalAmountFormat, animalAmount, animalFarm.AnimalCapacity));
        }

        /// <summary>
        /// Runs on the farm's count event. It rebuilds the product list, refreshes the label, and
        /// locks the animal item once remaining capacity reaches 0.
        /// </summary>
        private void OnAnimalAmountUpdated(int updatedAnimalAmount, int remainingCapacity) {
            SetupProductList();
            UpdateAnimalAmountLabel(updatedAnimalAmount);
            if (_animalItem != null) {
                _animalItem.UpdateUnlockedStatus(remainingCapacity > 0);
            }
        }

        #endregion

        #region Event Handling

        private void OnAnimalDragAndDropBegan(DragAndDropInput input, string animalIconPath) {
            if (_dragAndDropIndicator == null) {
                _logger.Error("Drag and Drop Indicator is missing");
                return;
            }

            var animalFarm = _currentBuilding as AnimalFarmBuilding;
            // No indicator setup happens for a full farm or when the current building is not an
            // animal farm.
            if (animalFarm == null || animalFarm.RemainingAnimalCapacity < 1) {
                return;
            }

            _dragAndDropIndicator.Setup(animalIconPath);
            _dragAndDropIndicator.UpdatePosition(input.CurrentPosition);
            // Hides the target slot and tooltip while dragging; the drag end handler shows the
            // slot again.
            _targetSlot.gameObject.SetGameObjectActive(false);
            _animalTooltip.gameObject.SetGameObjectActive(false);
        }

        private void OnAnimalDragAndDropUpdated(DragAndDropInput input) {
            if (_dragAndDropIndicator == null) {
                return;
            }
            _dragAndDropIndicator.gameObject.SetGameObjectActive(true);
            _dragAndDropIndicator.UpdatePosition(input.CurrentPosition);
        }

        private void OnAnimalDragAndDropEnded(DragAndDropInput input) {
            if (_dragAndDropIndicator == null) {
                return;
            }

            // The drop counts only when it is released over the current building, compared as a
            // drag target, or over the target slot.
            var activateAnimalMode = _currentBuilding != null 
                                     && (input.CurrentTarget == _currentBuilding as IDragAndDropTarget
                                         || (_targetSlot != null && input.CurrentTarget == _targetSlot));
            if (activateAnimalMode) {
                if (_buildingActionHandler == null) {
                    _logger.Error("Cannot add animal, no access to Building Action Handler");
                    return;
                }
                _buildingActionHandler.AddAnimal(_currentBuilding as AnimalFarmBuilding, null);
            }

            // Restores the slot and hides the indicator after the drop, whether or not an animal
            // was added.
            _targetSlot.gameObject.SetGameObjectActive(true);
            _dragAndDropIndicator.gameObject.SetGameObjectActive(false);
        }

        #endregion
    }
}
