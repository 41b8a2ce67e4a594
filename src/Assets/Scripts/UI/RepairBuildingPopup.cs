/*
 * Fills a popup for repairing a broken building, which is passed as the first object argument.
 * Setup lists each required item with its icon and amount, reusing pooled entries and hiding
 * unused ones. It wires the repair button to the building action handler, which closes the popup
 * on success. Finally it shows one of three groups: feature locked with the required level, repair
 * available, or repair unavailable by onboarding stage. It returns false for bad arguments or
 * missing references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
	public class RepairBuildingPopup : BaseBuildingPopup
	{
		[SerializeField]
		private IconWithText _requiredItemPrefab = null;

		[SerializeField]
		private Transform _requiredItemParent = null;

		[SerializeField]
		private Button _repairButton = null;

		[SerializeField]
		private GameObject _repairAvailableGroup = null;

		[SerializeField]
		private GameObject _repairUnavailableGroup = null;

		[SerializeField]
		private GameObject _featureLockedGroup = null;

		[SerializeField]
		private TextMeshProUGUI _featureLockedLabel = null;

		[SerializeField]
		private string _featureLockedLabelFormat = "Unlocked at level {0}";

		/// <summary>
		/// A pool that only grows; entries beyond the current item count are hidden rather than
		/// destroyed.
		/// </summary>
		private List<IconWithText> _cachedRequiredItems = null;

		private static readonly LanroraLogger _logger = 
			new LanroraLogger(typeof(RepairBuildingPopup));

		protected override bool Setup(PopupArgs args)
		{
			// Cleared first so that even an early false return leaves no action from a previous
			// building.
			UIUtils.RemoveAllActions(_repairButton);

			if (args.ObjectArgs.Count == 0)
			{
				_logger.Error("Invalid Popup args");
				return false;
			}

			// The as cast yields null for any other argument type, which is caught below.
			BrokenBuilding buildingToRepair = args.ObjectArgs[0] as BrokenBuilding;
			if (buildingToRepair == null)
			{
				_logger.Error("Invalid Building reference");
				return false;
			}

			if (buildingToRepair.RequiredRepairItems == null)
			{
				_logger.Error("Unable to access Repair Cost Info");
				return false;
			}

			if (_cachedRequiredItems == null)
			{
				_cachedRequiredItems = new List<IconWithText>();
			}

			if (_requiredItemPrefab == null || _requiredItemParent == null)
			{
				_logger.Error("Missing references to required item prefab/parent");
				return false;
			}

			// Counts filled entries; it lags currItem when items are skipped for missing config
			// data.
			int currentRequiredItemIndex = 0;
			for (int currItem = 0; currItem < buildingToRepair.RequiredRepairItems.Count; ++currItem)
			{
				ItemConfigData configData =
					_config.GetItem(buildingToRepair.RequiredRepairItems[currItem].Id);

				// Items unknown to the config take no pool slot.
				if (configData == null)
				{
					continue;
				}

				IconWithText requiredItemEntry;
				if (currentRequiredItemIndex < _cachedRequiredItems.Count)
				{
					requiredItemEntry = _cachedRequiredItems[currentRequiredItemIndex];
				}
				else
				{
					requiredItemEntry = GameObject.Instantiate(_requiredItemPrefab);
					if (requiredItemEntry != null)
					{
						requiredItemEntry.SetParent(_requiredItemParent, false);
						_cachedRequiredItems.Add(requiredItemEntry);
					}
				}
				requiredItemEntry.SetGameObjectActive(true);
				requiredItemEntry.SetTextAndIcon(
					configData.IconPath, 
					buildingToRepair.RequiredRepairItems[currItem].Value.ToString());

				currentRequiredItemIndex++;
			}

			// Example: with 5 pooled entries and 3 items shown, entries 3 and 4 are hidden.
			for (; currentRequiredItemIndex < _cachedRequiredItems.Count; currentRequiredItemIndex++)
			{
				_cachedRequiredItems[currentRequiredItemIndex].SetGameObjectActive(false);
			}

			// Repair action
			UIUtils.AddAction(_repairButton, () => {
				// The lambda captures buildingToRepair, so the button repairs the building from
				// the latest Setup.
				if (_buildingActionHandler != null)
				{
					_buildingActionHandler.RepairBuilding(
						buildingToRepair, 
						(bool succesful) => {
							// On failure the popup stays open.
							if (succesful)
							{
								_buildingUIManager.CloseCurrentPopup();
							}
					});
				}
			});

			// The lock check is skipped when either service is missing or the building has no
			// unlock id, falling through to the onboarding check.
			if (_featureManager != null && _playerDataService != null)
			{
				if (buildingToRepair.FeatureUnlockId != FeatureUnlockIdentifier.NONE)
				{
					bool isLocked =
						!_featureManager.IsFeatureUnlocked(
							buildingToRepair.FeatureUnlockId,
							_playerDataService.PlayerLevel);

					if (isLocked)
					{
						_repairAvailableGroup.SetGameObjectActive(false);
						_repairUnavailableGroup.SetGameObjectActive(false);
						_featureLockedGroup.SetGameObjectActive(true);
						_featureLockedLabel.SetText(
							string.Format(
								_featureLockedLabelFormat,
								_featureManager.GetRequiredLevel(buildingToRepair.FeatureUnlockId)));
						// Returns early so only the locked group is shown and the repair action
						// stays wired but hidden.
						return true;
					}
				}
			}

			// Without an onboarding manager, repair is shown as unavailable.
			bool isRepairAvailable = (_onboardingManager != null) && 
				_onboardingManager.IsQuestStageValid(buildingToRepair.RepairUnlockOnboardingRequirement);

			_repairAvailableGroup.SetGameObjectActive(isRepairAvailable);
			_repairUnavailableGroup.SetGameObjectActive(!isRepairAvailable);
			_featureLockedGroup.SetGameObjectActive(false);

			return true;
		}
	}
}
