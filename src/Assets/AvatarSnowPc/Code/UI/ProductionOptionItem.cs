/*
 * Drives one card in a production options list, showing exactly one of four groups (locked, idle,
 * in production, ready to collect) based on the building's level and state data. Setup stores the
 * building, recipe, required level and callbacks, then SetupCardGroups picks the group. While the
 * building produces this recipe, the card listens to the building's progress event and rebuilds
 * itself once progress reaches 1. A speed-up asks the building action handler for an instant
 * finish, animates the bar to full and rebuilds after confirmation. Drag events are forwarded only
 * while the product is available, and a second class fills a building-and-product unlock entry
 * from config.
 */
using System;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DraroZo.Avatar
{
    public class ProductionOptionItem : AvatarMonoBehaviour, IDragAndDroppable
    {
        /// <summary>
        /// Static, so it is shared by every card; it maps a produced item id to the three
        /// onboarding ids registered at the end of Setup, and items without an entry register
        /// nothing.
        /// </summary>
        private static readonly Dictionary<ItemIdentifier, ClickableObjectProductionGroup> CLICKABLE_OBJECT_LOOKUP = new Dictionary<ItemIdentifier, ClickableObjectProductionGroup>();

        /// <summary>
        /// Bundles the onboarding identifiers for the production, speed-up and collect controls of
        /// one produced item.
        /// </summary>
        private struct ClickableObjectProductionGroup
        {
            public OnboardingClickableObjectIdentifier ProductionId;
            public OnboardingClickableObjectIdentifier SpeedupId;
            public OnboardingClickableObjectIdentifier CollectId;

            public ClickableObjectProductionGroup(OnboardingClickableObjectIdentifier productionId, OnboardingClickableObjectIdentifier speedupId, OnboardingClickableObjectIdentifier collectId)
            {
                ProductionId = productionId;
                SpeedupId = speedupId;
                CollectId = collectId;
            }
        }

        [Header("Locked Group")]
        [SerializeField] private GameObject _productLockedGroup;
        [SerializeField] private TextMeshProUGUI _productLockedNameLabel;
        [SerializeField] private Image _productLockedItemIcon;
        [SerializeField] private TextMeshProUGUI _unlockLevelLabel;
        /// <summary>
        /// Filled with the required level in SetupUnavailableGroup, so a required level of 5 reads
        /// "Unlocks at level 5".
        /// </summary>
        [SerializeField] private string _unlocksAtFormat = "Unlocks at level {0}";

        [Header("Idle Group")]
        [SerializeField] private GameObject _idleGroup;

        [SerializeField] private Button _requirementDetailsButton;

        [SerializeField] private Transform _requiredItemsParent;
        [SerializeField] private ProductionOptionRequirementItem _requiredItemPrefab;
        [SerializeField] private Color _notEnoughItemsColor = Color.red;
        /// <summary>
        /// Fixed slots that mirror the first requirements on the main page; those past the
        /// requirement count are hidden in SetupIdleGroup.
        /// </summary>
        [SerializeField] private ProductionOptionRequirementItem[] _mainPageRequiredItems;

        [SerializeField] private TextMeshProUGUI _productionTimeLabel;

        /// <summary>
        /// Toggled by the requirement details button and mirrored to the animator's "Open" bool.
        /// </summary>
        private bool _requirementDetailsOpen;

        [Header("Production Group")]
        [SerializeField] private GameObject _productionGroup;

        [SerializeField] private TextMeshProUGUI _timeRemainingLabel;
        [SerializeField] private Image _progressBar;

        [SerializeField] private Button _speedUpButton;
        [SerializeField] private TextMeshProUGUI _speedUpCostLabel;
        [SerializeField] private Animator _speedUpBarAnimator;

        /// <summary>
        /// Time to fill a whole bar during a speed-up; the actual duration is scaled by the
        /// fraction still remaining.
        /// </summary>
        [SerializeField] private float _fullBarSpeedUpTime = 1.0f;
        /// <summary>
        /// Wait after triggering SpeedUpComplete, before the routine starts waiting for the
        /// server-side confirmation flag.
        /// </summary>
        [SerializeField] private float _speedUpCompleteAnimLength = 0.1f;

        /// <summary>
        /// Filled with produced-so-far and total, for example "3/10".
        /// </summary>
        [SerializeField] private string _producedAmountLabelFormat = "{0}/{1}";

        [Header("Collection Group")]
        [SerializeField] private GameObject _collectionGroup;

        [SerializeField] private Button _collectionButton;

        [Header("Common")]
        [SerializeField] private Animator _animator;

        [SerializeField] private Image _defaultBackground;
        [SerializeField] private Image _unavailableBackground;
        [SerializeField] private Image _dragAndDropHighlight;

        [SerializeField] private TextMeshProUGUI _productNameLabel;
        [SerializeField] private TextMeshProUGUI _producedAmountLabel;
        [SerializeField] private Image _producedItemIcon;
        [SerializeField] private GameObject _productionIndicatorGroup;

        /// <summary>
        /// Used for the recipe output on the idle group; "{0:0}" prints a whole number, so an
        /// output of 3 reads "x3".
        /// </summary>
        [SerializeField] private string _productionAmountLabelFormat = "x{0:0}";

        [Header("Onboarding Object Handling")]
        [SerializeField] private OnboardingClickableObject _productionClickableObject;
        [SerializeField] private OnboardingClickableObject _speedupClickableObject;
        [SerializeField] private OnboardingClickableObject _collectionClickableObject;

        /// <summary>
        /// Set only when the building level meets the required level, and cleared again when the
        /// building is operating or completed on a different recipe; it gates drag forwarding and
        /// the background choice.
        /// </summary>
        private bool _productAvailable;

        /// <summary>
        /// Pool of requirement slots made from the prefab; they are reused by index on each rebuild
        /// and deactivated rather than destroyed when not needed.
        /// </summary>
        private List<ProductionOptionRequirementItem> _cachedRequiredItems;

        private ProductionBuilding _currentProductionBuilding;
        private ProductionConfigData _currentProductionData;

        private int _productionRequiredLevel;

        /// <summary>
        /// Kept so Setup can stop a speed-up animation that is still running.
        /// </summary>
        private Coroutine _speedUpCoroutine;

        /// <summary>
        /// True while the card shows production or when the recipe yields nothing; exposed to the
        /// drag system through BlockDragAndDrop.
        /// </summary>
        private bool _blockDragAndDrop;

        private Action _speedUpCallback;
        private Action _collectionCallback;

        /// <summary>
        /// Total output of the building's current product, cached in SetupProductionGroup for the
        /// "produced/total" label.
        /// </summary>
        private int _currentBuildingProductionAmount;

        /// <summary>
        /// When true, a speed-up costs 0 gems; it is re-read from the onboarding manager on every
        /// Setup.
        /// </summary>
        private bool _freeSpeedup;

        /// <summary>
        /// Setup assigns these with "=", which replaces any earlier handlers, so a reused card
        /// forwards to one set of callbacks only.
        /// </summary>
        public event GhostIndicatorDragEvent DragAndDropBegun;
        public event GhostIndicatorDragEvent DragAndDropEnded;
        public event GhostIndicatorDragEvent DragAndDropUpdated;

        /// <summary>
        /// This property and the three after BlockDragAndDrop return fixed values for
        /// IDragAndDroppable: no animator, a hold time of -1, world scrolling allowed and an upward
        /// drag direction.
        /// </summary>
        public Animator DragAndDropAnimator
        {
            get
            {
                return null;
            }
        }

        public float DragInputHoldTime
        {
            get
            {
                return -1f;
            }
        }

        public bool AllowWorldViewScrolling
        {
            get
            {
                return true;
            }
        }

        public virtual bool BlockDragAndDrop
        {
            get
            {
                return _blockDragAndDrop;
            }
        }

        public Vector2 DragInputDirectionality
        {
            get
            {
                return Vector2.up;
            }
        }

        /// <summary>
        /// Button actions, the highlight and any running speed-up are cleared before the
        /// early-return checks, so a card whose services are missing is left without stale actions.
        /// It also returns before touching the building if the produced item is not in config.
        /// </summary>
        public void Setup(ProductionBuilding productionBuilding, ProductionConfigData productionData, int requiredLevel, GhostIndicatorDragEvent dragAndDropBeginCallback, GhostIndicatorDragEvent dragAndDropUpdateCallback, GhostIndicatorDragEvent dragAndDropEndCallback, Action speedUpCallback, Action collectionCallback)
        {
            _speedUpButton.RemoveAllActions();
            _collectionButton.RemoveAllActions();

            _dragAndDropHighlight.SetGameObjectActive(false);

            if (_speedUpCoroutine != null)
            {
                StopCoroutine(_speedUpCoroutine);
            }

            if (_config == null || _playerDataService == null)
            {
                return;
            }

            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (_onboardingManager != null && _onboardingManager.AllowFreeSpeedup)
            {
                _freeSpeedup = true;
            }
            else
            {
                _freeSpeedup = false;
            }

            _speedUpCallback = speedUpCallback;
            _collectionCallback = collectionCallback;

            var producedItemData = _config.GetItem(productionData.ProducedItem.Id);
            if (producedItemData == null)
            {
                return;
            }

            // Unsubscribes from the previous building before replacing it, so progress from an old
            // building no longer drives this card.
            if (_currentProductionBuilding != null)
            {
                _currentProductionBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }

            _currentProductionBuilding = productionBuilding;
            _currentProductionData = productionData;
            _productionRequiredLevel = requiredLevel;

            _productLockedNameLabel.SetText(producedItemData.Name);

            _productNameLabel.SetText(producedItemData.Name);
            _producedItemIcon.SetSprite(producedItemData.IconPath);

            _productLockedItemIcon.SetSprite(producedItemData.IconPath);

            DragAndDropBegun = dragAndDropBeginCallback;
            DragAndDropUpdated = dragAndDropUpdateCallback;
            DragAndDropEnded = dragAndDropEndCallback;

            _requirementDetailsButton.RemoveAllActions();
            _requirementDetailsButton.AddAction(() =>
            {
                SetRequirementDetailsGroupOpen(!_requirementDetailsOpen);
            });

            // Groups are built before onboarding registration, using the building, recipe and
            // level stored just above.
            SetupCardGroups();

            if (CLICKABLE_OBJECT_LOOKUP.TryGetValue(producedItemData.ItemId, out ClickableObjectProductionGroup productionGroup))
            {
                if (_productionClickableObject != null)
                {
                    _productionClickableObject.RegisterObject(productionGroup.ProductionId);
                }

                if (_speedupClickableObject != null)
                {
                    _speedupClickableObject.RegisterObject(productionGroup.SpeedupId);
                }

                if (_collectionClickableObject != null)
                {
                    _collectionClickableObject.RegisterObject(productionGroup.CollectId);
                }
            }
        }

        /// <summary>
        /// Keeps the flag and the animator bool in step, so the details button always toggles from
        /// the shown state.
        /// </summary>
        private void SetRequirementDetailsGroupOpen(bool open)
        {
            _requirementDetailsOpen = open;
            AnimatorUtils.SetBool(_animator, "Open", open);
        }

        /// <summary>
        /// Compares the building's CURRENT_PRODUCTION state value with this recipe's id; callers
        /// reach it only after SetupCardGroups has checked that the building and its state data
        /// exist.
        /// </summary>
        private bool IsBuildingProducingCurrentItem()
        {
            _currentProductionBuilding.StateData.GetStateInfo(StateInfoIdentifier.CURRENT_PRODUCTION, out long currentProduction);

            return currentProduction == _currentProductionData.Id;
        }

        /// <summary>
        /// Hides every group and closes the details first, then shows exactly one; it is also
        /// called from the progress handler and the speed-up routine to rebuild the card.
        /// </summary>
        public void SetupCardGroups()
        {
            _productAvailable = false;
            SetRequirementDetailsGroupOpen(false);

            _idleGroup.SetGameObjectActive(false);
            _productLockedGroup.SetGameObjectActive(false);
            _productionGroup.SetGameObjectActive(false);
            _collectionGroup.SetGameObjectActive(false);
            _productionIndicatorGroup.SetGameObjectActive(false);

            if (_currentProductionBuilding == null || _currentProductionBuilding.StateData == null)
            {
                Debug.LogError("Production building or its state data are null when setting up a Production Options Item.");
                SetupUnavailableGroup();
                return;
            }

            _blockDragAndDrop = false;
            // For building id 2, availability uses the level of the first building of type 28;
            // otherwise it uses this building's own level. A missing source counts as locked, and
            // a required level of 3 against level 2 shows the locked group.
            if (_currentProductionBuilding.BuildingId == 2)
            {
                var allCropFields = _levelInstanceService.GetFirstBuildingOfType(28, false);
                _productAvailable = allCropFields != null ? allCropFields.Level >= _productionRequiredLevel : false;
            }
            else
            {
                _productAvailable = _currentProductionBuilding.LevelData != null ? _currentProductionBuilding.LevelData.Level >= _productionRequiredLevel : false;
            }

            if (!_productAvailable)
            {
                SetupUnavailableGroup();
                return;
            }

            // If the building is operating on this recipe, the production group is shown; if
            // completed on it, the collect group is shown. Either state on another recipe gives an
            // idle card marked unavailable, and any other state gives an available idle card.
            switch (_currentProductionBuilding.StateData.CurrentState)
            {
                case BuildingStateIdentifier.OPERATING:
                    if (IsBuildingProducingCurrentItem())
                    {
                        SetupProductionGroup();
                    }
                    else
                    {
                        _productAvailable = false;
                        SetupIdleGroup();
                    }
                    break;

                case BuildingStateIdentifier.PRODUCTION_COMPLETED:
                    if (IsBuildingProducingCurrentItem())
                    {
                        SetupCollectionGroup();
                    }
                    else
                    {
                        _productAvailable = false;
                        SetupIdleGroup();
                    }
                    break;

                default:
                    SetupIdleGroup();
                    break;
            }
        }

        private void SetupUnavailableGroup()
        {
            _productLockedGroup.SetGameObjectActive(true);
            _unlockLevelLabel.SetText(string.Format(_unlocksAtFormat, _productionRequiredLevel));
        }

        /// <summary>
        /// Fills requirement slots by index, instantiating only when the pool runs short. With 3
        /// requirements, 5 pooled slots and 2 main-page slots, pooled 0–2 and main 0–1 are set up,
        /// then the loop up to max(5, 2) hides pooled 3 and 4.
        /// </summary>
        private void SetupIdleGroup()
        {
            if (_cachedRequiredItems == null)
            {
                _cachedRequiredItems = new List<ProductionOptionRequirementItem>();
            }

            _idleGroup.SetGameObjectActive(true);

            int counter = 0;
            if (_requiredItemPrefab != null && _currentProductionData.RequiredItems != null && _currentProductionData.RequiredItems.Count > 0)
            {
                ProductionOptionRequirementItem newSlot;
                foreach (var item in _currentProductionData.RequiredItems)
                {
                    if (counter < _cachedRequiredItems.Count)
                    {
                        newSlot = _cachedRequiredItems[counter];
                    }
                    else
                    {
                        newSlot = Instantiate(_requiredItemPrefab);
                        newSlot.SetParent(_requiredItemsParent, false);

                        if (newSlot != null)
                        {
                            _cachedRequiredItems.Add(newSlot);
                        }
                    }

                    newSlot.Setup(item);

                    if (_mainPageRequiredItems.Length > counter && _mainPageRequiredItems[counter] != null)
                    {
                        _mainPageRequiredItems[counter].Setup(item);
                        _mainPageRequiredItems[counter].SetGameObjectActive(true);
                    }

                    newSlot.SetGameObjectActive(true);

                    counter++;
                }

                for (; counter < Mathf.Max(_cachedRequiredItems.Count, _mainPageRequiredItems.Length); ++counter)
                {
                    if (_cachedRequiredItems.Count > counter)
                    {
                        _cachedRequiredItems[counter].SetGameObjectActive(false);
                    }

                    if (_mainPageRequiredItems.Length > counter)
                    {
                        _mainPageRequiredItems[counter].SetGameObjectActive(false);
                    }
                }
            }

            // Dragging is blocked when the recipe's output amount is zero or less.
            _blockDragAndDrop = _currentProductionData.ProducedItem.Value <= 0;

            _producedAmountLabel.SetText(string.Format(_productionAmountLabelFormat, _currentProductionData.ProducedItem.Value));

            DateTime now = DateTime.UtcNow;

            // Adding ProductionTime seconds to now and subtracting now yields a TimeSpan of
            // ProductionTime seconds for formatting.
            _productionTimeLabel.SetText(UIUtils.GetTimeStringFromTimeSpan(now.AddSeconds(_currentProductionData.ProductionTime).Subtract(now), true));

            // An idle card reached because the building is busy on another recipe shows the
            // indicator and the unavailable background; otherwise it shows the default background.
            _productionIndicatorGroup.SetGameObjectActive(!_productAvailable);
            _unavailableBackground.SetGameObjectActive(!_productAvailable);
            _defaultBackground.SetGameObjectActive(_productAvailable);
        }

        /// <summary>
        /// Blocks dragging, subscribes to progress and calls UpdateUI at once, so the labels are
        /// correct before the first event. The gem cost is 0 when the speed-up is free and
        /// otherwise comes from the remaining time. The button is interactable only if the player
        /// holds at least that many gems, and it runs the external callback before the local
        /// animation.
        /// </summary>
        private void SetupProductionGroup()
        {
            _speedUpButton.RemoveAllActions();

            _dragAndDropHighlight.SetGameObjectActive(false);

            _blockDragAndDrop = true;

            if (_config == null || _playerDataService == null)
            {
                return;
            }

            var producedItem = _config.GetItem(_currentProductionBuilding.CurrentProductData.ProducedItemId);
            if (producedItem != null)
            {
                _producedItemIcon.SetSprite(producedItem.IconPath);
            }

            _currentBuildingProductionAmount = _currentProductionBuilding.CurrentProductData.ProducedItemAmount;

            if (_currentProductionBuilding != null)
            {
                _currentProductionBuilding.BuildingProgressUpdate += OnBuildingProgressUpdate;

                UpdateUI(_currentProductionBuilding.CurrentProgress, _currentProductionBuilding.TimeElapsed, _currentProductionBuilding.TimeRemaining);
            }

            int gemCost = _freeSpeedup ? 0 : _currentProductionBuilding.TimeRemaining.ConvertTimeToGems();

            _speedUpCostLabel.SetText(gemCost.ToString());

            _speedUpButton.SetInteractable(_playerDataService.GetItemCount(ItemIdentifier.GEMS) >= gemCost);

            _speedUpButton.AddAction(() =>
            {
                if (_speedUpCallback != null)
                {
                    _speedUpCallback();
                }

                HandleSpeedUp();
            });

            _productionGroup.SetGameObjectActive(true);
        }

        private void SetupCollectionGroup()
        {
            _dragAndDropHighlight.SetGameObjectActive(false);

            _collectionButton.RemoveAllActions();

            // The collect button invokes the stored callback directly, with no local animation.
            _collectionButton.AddAction(_collectionCallback);

            _collectionGroup.SetGameObjectActive(true);
        }

        /// <summary>
        /// At progress 1 or more it unsubscribes and rebuilds, so the card moves on to the collect
        /// or idle group.
        /// </summary>
        private void OnBuildingProgressUpdate(float productionProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            UpdateUI(productionProgress, timeElapsed, timeRemaining);

            if (productionProgress >= 1.0f)
            {
                _currentProductionBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;

                SetupCardGroups();
            }
        }

        /// <summary>
        /// The produced amount is interpolated and truncated: a total of 10 at progress 0.37 gives
        /// 3.7, shown as "3/10". The amount uses clamped progress while the bar gets the raw value,
        /// and the gem cost is recomputed from the building's TimeRemaining rather than the
        /// parameter.
        /// </summary>
        private void UpdateUI(float productionProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            _timeRemainingLabel.SetGameObjectActive(true);
            _progressBar.SetFill(productionProgress);
            _timeRemainingLabel.SetText(string.Format("{0}", UIUtils.GetTimeStringFromTimeSpan(timeRemaining, false)));

            int producedAmount = (int)Mathf.Lerp(0, _currentBuildingProductionAmount, Mathf.Clamp01(productionProgress));
            _producedAmountLabel.SetText(string.Format(_producedAmountLabelFormat, producedAmount, _currentBuildingProductionAmount));

            int gemCost = _freeSpeedup ? 0 : _currentProductionBuilding.TimeRemaining.ConvertTimeToGems();

            _speedUpButton.SetInteractable(_playerDataService.GetItemCount(ItemIdentifier.GEMS) >= gemCost);

            _speedUpCostLabel.SetText(gemCost.ToString());
        }

        public void HandleSpeedUp()
        {
            _speedUpCoroutine = StartCoroutine(SpeedUpRoutine());
        }

        /// <summary>
        /// Stops without changes if the building or action handler is missing; otherwise it
        /// unsubscribes from progress so events don't fight the animation, and clears the button so
        /// it can't be triggered twice.
        /// </summary>
        private IEnumerator SpeedUpRoutine()
        {
            if (_currentProductionBuilding == null || _buildingActionHandler == null)
            {
                yield break;
            }

            _currentProductionBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;

            _speedUpButton.RemoveAllActions();

            _timeRemainingLabel.SetGameObjectActive(false);

            float initialProgress = _currentProductionBuilding.CurrentProgress;
            float currentProgress = initialProgress;
            // Duration is scaled by the remaining fraction: with _fullBarSpeedUpTime 1 and initial
            // progress 0.25, the bar fills in 0.75 s.
            float speedUpTime = ((1.0f - initialProgress) / 1.0f) * _fullBarSpeedUpTime;
            float speedUpTimer = 0;

            bool speedUpConfirmed = false;

            // The finish request is sent before the animation starts; the callback sets the flag
            // whatever the success value.
            _buildingActionHandler.InstantFinish(_currentProductionBuilding, (successful) =>
            {
                speedUpConfirmed = true;
            });

            // Yields before each update, so the bar first moves on the next frame and the loop
            // ends once progress reaches 1.
            do
            {
                yield return null;

                speedUpTimer += Time.deltaTime;

                currentProgress = Mathf.Lerp(initialProgress, 1.0f, Mathf.Clamp01(speedUpTimer / speedUpTime));

                _progressBar.SetFill(currentProgress);

                int producedAmount = (int)Mathf.Lerp(0, _currentBuildingProductionAmount, Mathf.Clamp01(currentProgress));
                _producedAmountLabel.SetText(string.Format(_producedAmountLabelFormat, producedAmount, _currentBuildingProductionAmount));
            } while (currentProgress < 1.0f);

            if (_speedUpBarAnimator != null)
            {
                _speedUpBarAnimator.SetTrigger("SpeedUpComplete");

                yield return new WaitForSeconds(_speedUpCompleteAnimLength);
            }

            // The card is rebuilt from building state only after the handler's callback has fired,
            // even if the animation finished earlier.
            while (!speedUpConfirmed)
            {
                yield return null;
            }

            SetupCardGroups();

            _speedUpCoroutine = null;
        }

        /// <summary>
        /// The highlight shows on every drag start, but the begin event is forwarded only while the
        /// product is available.
        /// </summary>
        public void BeginDragAndDrop(DragAndDropInput input)
        {
            _dragAndDropHighlight.SetGameObjectActive(true);

            if (DragAndDropBegun != null && _productAvailable)
            {
                DragAndDropBegun(input);
            }
        }

        public void UpdateDragAndDrop(DragAndDropInput input)
        {
            if (DragAndDropUpdated != null && _productAvailable)
            {
                DragAndDropUpdated(input);
            }
        }

        public void EndDragAndDrop(DragAndDropInput input)
        {
            _dragAndDropHighlight.SetGameObjectActive(false);

            if (DragAndDropEnded != null && _productAvailable)
            {
                DragAndDropEnded(input);
            }
        }
    }
}

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Fills a building entry and a product entry with icon and name; it returns unchanged if
    /// config, either data object or the produced item is missing, and logs only the missing-config
    /// case.
    /// </summary>
    public class ProductionUnlockItem : AvatarMonoBehaviour
    {
        [SerializeField] private IconWithText _buildingInfo;
        [SerializeField] private IconWithText _productionInfo;

        public void Setup(BuildingConfigData buildingData, ProductionConfigData productionData)
        {
            if (_config == null)
            {
                Debug.LogError("ProductionUnlockItem -- Unable to access Config");
                return;
            }

            if (buildingData == null || productionData == null)
            {
                return;
            }

            var producedItem = _config.GetItem(productionData.ProducedItem.Id);
            if (producedItem == null)
            {
                return;
            }

            _buildingInfo.SetTextAndIcon(buildingData.IconPath, buildingData.Name);
            _productionInfo.SetTextAndIcon(producedItem.IconPath, producedItem.Name);
        }
    }
}
