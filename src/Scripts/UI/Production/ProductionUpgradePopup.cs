/*
 * Extends the building upgrade popup for production buildings by showing what the next level's
 * production option changes. Setup reads that option from the next level's stats, then
 * GetPreviousProduction searches the levels up to the current one for an option that makes the
 * same item. When there is no earlier option, the popup presents the item as new. Otherwise it
 * shows the current amount and time together with the differences the upgrade brings.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class ProductionUpgradePopup : BaseUpgradeBuildingPopup
	{
#region Fields
		[SerializeField]
		[Header("New Item")]
		private GameObject _newItemGroup = null;

		[SerializeField]
		private Image _newItemIcon = null;

		[SerializeField]
		private TextMeshProUGUI _newItemNameLabel = null;

		[SerializeField]
		[Header("Produced Amount")]
		private GameObject _producedAmountGroup = null;

		[SerializeField]
		private TextMeshProUGUI _currentProducedAmountLabel = null;

		[SerializeField]
		private TextMeshProUGUI _amountIncreaseLabel = null;

		[SerializeField]
		private TextMeshProUGUI _currentProductionTimeLabel = null;

		[SerializeField]
		private TextMeshProUGUI _productionTimeIncreaseLabel = null;

		[SerializeField]
		private string _amountIncreaseFormat = "+{0}";

		[SerializeField]
		private string _productionTimeIncreaseFormat = "+{0}";
#endregion // Fields

#region Base Upgrade Building Popup
		protected override bool Setup(PopupArgs args)
		{
			if (!base.Setup(args))
			{
				return false;
			}

			float productionIndex;
			// The production option is stored as a float stat and cast to an int index for the
			// config lookup.
			if (!_nextLevelData.GetStat(BuildingStatIdentifier.PRODUCTION_TYPE, out productionIndex))
			{
				return false;
			}

			ProductionConfigData productionData = _config.GetProductionData((int)productionIndex);
			if (productionData == null)
			{
				return false;
			}

			// Null means no level up to the current one produces this item.
			ProductionConfigData previousProductionData = GetPreviousProduction(productionData, _buildingConfigData, _currentLevelData.Level);
			if (previousProductionData == null)
			{
				ItemConfigData itemConfig = _config.GetItem(productionData.ProducedItem.Id);
				if (itemConfig == null)
				{
					return false;
				}

				UIUtils.SetSprite(_newItemIcon, itemConfig.IconPath);
				UIUtils.SetText(_newItemNameLabel, itemConfig.Name);
			}
			else
			{
				UIUtils.SetText(_currentProducedAmountLabel, previousProductionData.ProducedItem.Value.ToString());
				// The increase is the next amount minus the previous one: 4 now and 6 next shows
				// +2 with the default format.
				UIUtils.SetText(_amountIncreaseLabel, string.Format(_amountIncreaseFormat, productionData.ProducedItem.Value - previousProductionData.ProducedItem.Value));

				// Production times are whole seconds. For example, 60 now and 90 next gives a
				// current time of 60 seconds and an increase of 30 seconds.
				TimeSpan currentProductionTime = new TimeSpan(0, 0, (int)previousProductionData.ProductionTime);

				UIUtils.SetText(_currentProductionTimeLabel, UIUtils.GetTimeStringFromTimeSpan(currentProductionTime, true));
				UIUtils.SetText(_productionTimeIncreaseLabel, string.Format(_productionTimeIncreaseFormat, UIUtils.GetTimeStringFromTimeSpan(new TimeSpan(0, 0, (int)productionData.ProductionTime) - currentProductionTime, true)));
			}

			// Exactly one group is shown, the new-item group or the amount group, and only when
			// setup gets this far.
			_newItemGroup.SetGameObjectActive(previousProductionData == null);
			_producedAmountGroup.SetGameObjectActive(previousProductionData != null);

			return true;
		}
#endregion // Base Upgrade Building Popup

		/// <summary>
		/// Walks levels 1 through the current level and every production option each level lists. A
		/// later match overwrites an earlier one, so the last matching option on the highest level
		/// wins. Levels that lack the stat or have an empty list are skipped, and so are options
		/// with no config.
		/// </summary>
		private ProductionConfigData GetPreviousProduction(ProductionConfigData productionConfigData, BuildingConfigData buildingData, int currentBuildingLevel)
		{
			ProductionConfigData previousProduction = null;
			ProductionConfigData production = null;

			for (int level = 1; level <= currentBuildingLevel; ++level)
			{
				BuildingLevelConfigData buildingLevel = buildingData.GetLevel(level);
				List<float> productionOptions;
				if (buildingLevel == null || !buildingLevel.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out productionOptions) || productionOptions.Count == 0)
				{
					continue;
				}

				foreach (float productionOption in productionOptions)
				{
					production = _config.GetProductionData((int)productionOption);
					if (production == null)
					{
						continue;
					}

					if (production.ProducedItem.Id == productionConfigData.ProducedItem.Id)
					{
						previousProduction = production;
					}
				}
			}

			return previousProduction;
		}
	}
}
