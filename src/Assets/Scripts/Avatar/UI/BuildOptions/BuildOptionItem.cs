/*
 * Fills one building card in the build menu from a BuildingConfigData and decides whether the card
 * can be shown. Awake creates the two requirement item pools and connects the drag component to
 * _dragAndDropHandler once, so each Setup call only has to replace that handler to change what a
 * drag does. Setup reads the player's level unlocks and the current building count to choose
 * locked, available or maxed-out styling, then fills the requirement items and the build time from
 * level 1. Awake must run before Setup, because Setup uses the requirement pools that Awake
 * creates.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public partial class BuildOptionItem : AvatarMonoBehaviour
	{
		/// <summary>
		/// Maps building ids to onboarding targets; for a building missing from this table, Setup
		/// calls UnregisterObject on the card's onboarding object instead of registering it.
		/// </summary>
		private static readonly Dictionary<BuildingIdentifier, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<BuildingIdentifier, OnboardingClickableObjectIdentifier>
		{
			{
				BuildingIdentifier.HOME,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_HOME
			},
			{
				BuildingIdentifier.FARM_FIELD,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_FARM_FIELD
			},
			{
				BuildingIdentifier.BUILDER_HOUSE,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_BUILDER_HUT
			},
			{
				BuildingIdentifier.WOODSAW,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_SAWMILL
			},
			{
				BuildingIdentifier.MINE,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_STONEMINE
			},
			{
				BuildingIdentifier.FARM_HOUSE,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_FARM_HOUSE
			},
			{
				BuildingIdentifier.BLACKSMITH,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_BLACKSMITH
			},
			{
				BuildingIdentifier.LANDSCAPER,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_LANDSCAPER
			},
			{
				BuildingIdentifier.FOUNTAIN,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_FOUNTAIN
			},
			{
				BuildingIdentifier.FACTORY,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_FACTORY
			},
			{
				BuildingIdentifier.FEEDMILL,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_FEED_MILL
			},
			{
				BuildingIdentifier.CHICKEN_FARM,
				OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_CHICKEN_FARM
			}
		};

		[Header("Object References")]
		[SerializeField]
		private Animator _animator;

		[SerializeField]
		private TextMeshProUGUI _buildingNameLabel;

		[SerializeField]
		private TextMeshProUGUI _lockedBuildingNameLabel;

		[SerializeField]
		private Image _background;

		[SerializeField]
		private Image _buildingIcon;

		[SerializeField]
		private Image _buildTimeIcon;

		[SerializeField]
		private TextMeshProUGUI _buildTimeLabel;

		[SerializeField]
		private TextMeshProUGUI _buildingDescriptionLabel;

		[SerializeField]
		private Button _cardGroupSwitchButton;

		[SerializeField]
		private TextMeshProUGUI _buttonLabel;

		[SerializeField]
		private TextMeshProUGUI _buildingAmountLabel;

		[SerializeField]
		private GameObject _hideWhenLockedGroup;

		[SerializeField]
		private DragAndDroppableItem _dragAndDroppableItem;

		[SerializeField]
		private GameObject _maxedOutIndicatorGroup;

		[SerializeField]
		private OnboardingClickableObject _onboardingClickableObject;

		[SerializeField]
		private GameObject _glowGroup;

		[SerializeField]
		private Transform _requirementItemParent;

		[SerializeField]
		private ProductionOptionRequirementItem _requirementItemPrefab;

		[SerializeField]
		private TextMeshProUGUI _coinAmountLabel;

		/// <summary>
		/// Pool of compact requirement entries, reused across Setup calls; entries past the current
		/// requirement count are deactivated rather than destroyed.
		/// </summary>
		private List<ProductionOptionRequirementItem> _requirementItems;

		[Header("Requirement Details Group")]
		[SerializeField]
		private Button _requirementDetailsButton;

		[SerializeField]
		private Transform _requirementDetailsItemParent;

		[SerializeField]
		private ProductionOptionRequirementItem _requirementDetailItemPrefab;

		/// <summary>
		/// Second pool, filled in parallel with _requirementItems from the same requirement list,
		/// for the expandable details group.
		/// </summary>
		private List<ProductionOptionRequirementItem> _requirementDetailsItems;
		/// <summary>
		/// Tracks the details group state so the details button can toggle it; Setup resets it to
		/// closed.
		/// </summary>
		private bool _requirementDetailsOpen;

		/// <summary>
		/// Current drag behaviour. The Awake subscription calls through this field, so Setup can
		/// change the behaviour by replacing it without adding another subscription.
		/// </summary>
		private GhostIndicatorDragEvent _dragAndDropHandler;

		[Header("Values")]
		[SerializeField]
		private Sprite _buildingAvailableBackground;

		[SerializeField]
		private Sprite _buildingUnavailableBackground;

		[SerializeField]
		private Sprite _buttonDefaultBackground;

		[SerializeField]
		private Sprite _buttonLockedBackground;

		[SerializeField]
		private string _buttonDefaultText = "BUILD";

		[SerializeField]
		private string _buttonMaxedOutText = "MAXED OUT";

		/// <summary>
		/// Formatted with building.RequiredLevel, so level 7 gives "Unlock at level 7".
		/// </summary>
		[SerializeField]
		private string _buttonLockedText = "Unlock at level {0}";

		[SerializeField]
		private Color _lockedTint = new Color32(128, 128, 128, 128);

		[SerializeField]
		private Color _amountLabelDefaultColor = new Color32(4, 166, 167, byte.MaxValue);

		[SerializeField]
		private Color _maxAmountReachedColor = Color.white;

		[SerializeField]
		private Color _resourceLabelDefaultColor = Color.white;

		[SerializeField]
		private Color _notEnoughResourcesColor = Color.red;

		[SerializeField]
		private Color _defaultIconAndLabelColor = Color.white;

		[SerializeField]
		private Color _maxedOutIconAndLabelColor = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 90);

		private void Awake()
		{
			// Subscribed once here rather than in Setup, which can run many times on the same
			// card.
			if ((bool)_dragAndDroppableItem)
			{
				_dragAndDroppableItem.DragAndDropBegun += delegate(DragAndDropInput input)
				{
					if (_dragAndDropHandler != null)
					{
						_dragAndDropHandler(input);
					}
				};
			}
			_requirementDetailsItems = new List<ProductionOptionRequirementItem>();
			_requirementItems = new List<ProductionOptionRequirementItem>();
			// Clearing first keeps a single toggle action on the button.
			UIUtils.RemoveAllActions(_requirementDetailsButton);
			UIUtils.AddAction(_requirementDetailsButton, delegate
			{
				SetRequirementDetailsGroupOpen(!_requirementDetailsOpen);
			});
		}

		/// <summary>
		/// Returns false when there is no level data for the player's level, when a HOME or
		/// FARM_HOUSE is already built, when a FARM_FIELD has no farm house yet, or when a locked
		/// building has a negative RequiredLevel. The name, description, icon and onboarding
		/// registration are written before any of these checks.
		/// </summary>
		public bool Setup(BuildingConfigData building, Action<int, BuildOptionItem> dragAndDropCallback)
		{
			if (_onboardingClickableObject != null)
			{
				OnboardingClickableObjectIdentifier clickableId;
				if (CLICKABLE_OBJECT_LOOKUP.TryGetValue(building.BuildingId, out clickableId))
				{
					_onboardingClickableObject.RegisterObject(clickableId);
				}
				else
				{
					_onboardingClickableObject.UnregisterObject();
				}
			}
			UIUtils.SetText(_buildingNameLabel, building.Name);
			UIUtils.SetText(_buildingDescriptionLabel, building.Description);
			UIUtils.SetSprite(_buildingIcon, building.IconPath);
			SetRequirementDetailsGroupOpen(false);
			// Default handler, set before any early return: it calls
			// TransferDragAndDropStateTo(null) on the input controller. Only an unlocked card that
			// can still build more replaces it with the callback below.
			_dragAndDropHandler = delegate(DragAndDropInput input)
			{
				if (_inputController != null)
				{
					_inputController.TransferDragAndDropStateTo(null);
				}
			};
			PlayerLevelConfigData playerLevelData = _config.GetPlayerLevelData(_playerDataService.PlayerLevel);
			if (playerLevelData == null)
			{
				return false;
			}
			int buildingCount = _levelInstanceService.GetBuildingCount(building.Id);
			switch (building.BuildingId)
			{
			// These two buildings return false once any instance exists, regardless of the unlock
			// amount.
			case BuildingIdentifier.HOME:
			case BuildingIdentifier.FARM_HOUSE:
				if (buildingCount > 0)
				{
					return false;
				}
				break;
			case BuildingIdentifier.FARM_FIELD:
				// Counts farm houses by the enum's integer value, while the other count uses
				// building.Id.
				if (_levelInstanceService.GetBuildingCount((int)BuildingIdentifier.FARM_HOUSE) == 0)
				{
					return false;
				}
				break;
			}
			int amount;
			// amount is the number of this building allowed at the player's level; it is read only
			// when isUnlocked is true.
			bool isUnlocked = playerLevelData.GetUnlockAmount(UnlockCategoryIdentifier.BUILDING, building.Id, out amount);
			bool canBuildMore = true;
			if (isUnlocked)
			{
				// With 2 built and an allowance of 3, this gives "2/3" and canBuildMore is true;
				// with 3 built, it gives "3/3" along with the maxed-out text and colours.
				string amountText = $"{buildingCount}/{amount}";
				canBuildMore = buildingCount < amount;
				UIUtils.SetText(_buildingAmountLabel, amountText);
				UIUtils.SetText(_buttonLabel, canBuildMore ? _buttonDefaultText : _buttonMaxedOutText);
				UIUtils.SetSprite(_background, _buildingAvailableBackground);
				UIUtils.SetColor(_background, canBuildMore ? Color.white : _maxAmountReachedColor);
				UIUtils.SetColor(_buildingAmountLabel, canBuildMore ? _amountLabelDefaultColor : _maxAmountReachedColor);
				UIUtils.SetColor(_buildTimeLabel, canBuildMore ? _defaultIconAndLabelColor : _maxedOutIconAndLabelColor);
				UIUtils.SetColor(_buttonLabel, canBuildMore ? _defaultIconAndLabelColor : _maxedOutIconAndLabelColor);
				UIUtils.SetColor(_buildTimeIcon, canBuildMore ? _defaultIconAndLabelColor : _maxedOutIconAndLabelColor);
				GameObjectUtils.SetGameObjectActive(_maxedOutIndicatorGroup, !canBuildMore);
				UIUtils.SetInteractable(_cardGroupSwitchButton, true);
				if (canBuildMore)
				{
					// Captures building and the callback, so a drag started later reports the id
					// of the building that this Setup call received.
					_dragAndDropHandler = delegate
					{
						if (dragAndDropCallback != null)
						{
							dragAndDropCallback(building.Id, this);
						}
					};
				}
			}
			else
			{
				// A locked building with a negative RequiredLevel returns false before any locked
				// styling is applied.
				if (building.RequiredLevel < 0)
				{
					return false;
				}
				UIUtils.SetSprite(_background, _buildingUnavailableBackground);
				UIUtils.SetText(_buttonLabel, string.Format(_buttonLockedText, building.RequiredLevel));
				UIUtils.SetColor(_buttonLabel, _lockedTint);
				UIUtils.SetInteractable(_cardGroupSwitchButton, false);
				UIUtils.SetText(_lockedBuildingNameLabel, building.Name);
			}
			// Only one of the two name labels is shown: the normal one when unlocked and the
			// locked one otherwise.
			GameObjectUtils.SetGameObjectActive(_buildingNameLabel, isUnlocked);
			GameObjectUtils.SetGameObjectActive(_lockedBuildingNameLabel, !isUnlocked);
			// Requirements and build time come from level 1. If that level or its
			// CONSTRUCTION_TIME stat is missing, the existing requirement items and time label are
			// left unchanged.
			BuildingLevelConfigData level = building.GetLevel(1);
			if (level != null && level.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out float constructionTime))
			{
				SetupRequirementItems(level.RequiredItems);
				DateTime utcNow = DateTime.UtcNow;
				// Converts seconds to a TimeSpan through two DateTimes; for example, 90 gives a
				// span of 1 minute 30 seconds for GetTimeStringFromTimeSpan.
				TimeSpan timeFromTimeSpan = utcNow.AddSeconds(constructionTime).Subtract(utcNow);
				UIUtils.SetText(_buildTimeLabel, UIUtils.GetTimeStringFromTimeSpan(timeFromTimeSpan));
			}
			if (_dragAndDroppableItem != null)
			{
				// Dragging is blocked for locked or maxed-out cards, which matches the handler
				// choice made above.
				_dragAndDroppableItem.BlockDragAndDrop = (!isUnlocked || !canBuildMore);
			}
			GameObjectUtils.SetGameObjectActive(_buildingAmountLabel, isUnlocked);
			GameObjectUtils.SetGameObjectActive(_hideWhenLockedGroup, isUnlocked);
			UIUtils.SetColor(_buildingIcon, isUnlocked ? Color.white : _lockedTint);
			return true;
		}

		/// <summary>
		/// Walks the required items once, reusing pooled entries by index in both pools and
		/// creating a new one under the matching parent only when a pool is too short. An index
		/// moves forward only when that entry's Setup succeeds, so a failed entry is reused for the
		/// next item. Afterwards, every pooled entry past the used count is deactivated: with 3
		/// pooled entries and 2 successful items, entry 2 is hidden. A null list hides all entries.
		/// </summary>
		private void SetupRequirementItems(List<ItemTuple> requiredItems)
		{
			int detailsCount = 0;
			int itemsCount = 0;
			if (requiredItems != null)
			{
				int count = requiredItems.Count;
				for (int i = 0; i < count; i++)
				{
					ItemTuple data = requiredItems[i];
					ProductionOptionRequirementItem productionOptionRequirementItem;
					if (_requirementDetailsItems.Count <= detailsCount)
					{
						productionOptionRequirementItem = UnityEngine.Object.Instantiate(_requirementDetailItemPrefab);
						GameObjectUtils.SetParent(productionOptionRequirementItem, _requirementDetailsItemParent, worldPositionStays: false);
						_requirementDetailsItems.Add(productionOptionRequirementItem);
					}
					else
					{
						productionOptionRequirementItem = _requirementDetailsItems[detailsCount];
					}
					if (productionOptionRequirementItem.Setup(data))
					{
						detailsCount++;
					}
					if (_requirementItems.Count <= itemsCount)
					{
						productionOptionRequirementItem = UnityEngine.Object.Instantiate(_requirementItemPrefab);
						GameObjectUtils.SetParent(productionOptionRequirementItem, _requirementItemParent, worldPositionStays: false);
						_requirementItems.Add(productionOptionRequirementItem);
					}
					else
					{
						productionOptionRequirementItem = _requirementItems[itemsCount];
					}
					if (productionOptionRequirementItem.Setup(data))
					{
						GameObjectUtils.SetGameObjectActive(productionOptionRequirementItem, true);
						itemsCount++;
					}
				}
			}
			for (; detailsCount < _requirementDetailsItems.Count; detailsCount++)
			{
				GameObjectUtils.SetGameObjectActive(_requirementDetailsItems[detailsCount], false);
			}
			for (; itemsCount < _requirementItems.Count; itemsCount++)
			{
				GameObjectUtils.SetGameObjectActive(_requirementItems[itemsCount], false);
			}
		}

		/// <summary>
		/// Stores the flag used by the details button toggle and sets the Animator's "Open" bool to
		/// the same value.
		/// </summary>
		private void SetRequirementDetailsGroupOpen(bool open)
		{
			_requirementDetailsOpen = open;
			AnimatorUtils.SetBool(_animator, "Open", open);
		}

		public void SetGlowGroupActive(bool active)
		{
			GameObjectUtils.SetGameObjectActive(_glowGroup, active);
		}
	}
}
