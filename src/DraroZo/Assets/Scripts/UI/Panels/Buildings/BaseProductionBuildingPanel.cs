/*
 * Shared logic for panels of buildings that produce items. It fills the upgrade tab with what the
 * next level unlocks, builds the list of production options across all levels, and drives product
 * collection and gem speed-ups for the building held in bar. SetBuildingInfo has to run first so
 * that bar is set, because CollectProducts, SpeedUp and the collection coroutine all read it. The
 * upgrade tab compares the next level's production with earlier levels to choose between showing a
 * newly unlocked item and showing a changed production rate. Subclasses supply
 * OnProductsCollected, which runs after the building leaves its completed-production state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.MapElements.Buildings;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public abstract class BaseProductionBuildingPanel : BaseUpgradeableBuildingPanel
    {
        // Unlocks
        [Header("Production Unlocks")]
        [SerializeField] private GameObject _newItemGroup;
        [SerializeField] protected Image _upgradeUnlockIcon;
        [SerializeField] protected TextMeshProUGUI _upgradeUnlockLabel;

        /// <summary>
        /// Shown instead when an earlier level already produced the item; the labels below compare
        /// the old and new amount and time.
        /// </summary>
        [SerializeField] private GameObject _itemRateGroup;
        [SerializeField] private Image _rateUpgradeUnlockIcon;
        [SerializeField] private TextMeshProUGUI _rateUpgradeCurrentAmountLabel;
        [SerializeField] private TextMeshProUGUI _rateUpgradeNewAmountLabel;
        [SerializeField] private TextMeshProUGUI _rateUpgradeCurrentTimeLabel;
        [SerializeField] private TextMeshProUGUI _rateUpgradeNewTimeLabel;

        // Production
        [Header("Production")]
        [SerializeField] protected int _productionTabIndex;
        /// <summary>
        /// Production building shown by this panel; SetBuildingInfo sets it, and collection and
        /// speed-up read it.
        /// </summary>
        protected ProductionBuilding bar;

        /// <summary>
        /// Called by HandleCollectProductsCallback once collection has finished.
        /// </summary>
        protected abstract void OnProductsCollected();

        protected override void SetupUpgradeTab(BuildingConfigData buildingConfig)
        {
            base.SetupUpgradeTab(buildingConfig);

            // Without next-level config there is nothing to preview, so the production unlock
            // groups are left unchanged.
            if (_nextBuildingLevelConfigData == null)
            {
                return;
            }

            List<float> tempConfigData;
            // Only the first PRODUCTION_TYPE entry of the next level is previewed; its float value
            // is cast to an int production id.
            _nextBuildingLevelConfigData.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out tempConfigData);

            if (tempConfigData.Count > 0)
            {
                ProductionConfigData productionConfigData = _config.GetProductionData((int)tempConfigData[0]);

                if (productionConfigData != null)
                {
                    // Searches levels 1 up to the current level (next level minus one) for a
                    // production of the same item.
                    ProductionConfigData prevProduction =
                        GetPreviousProduction(productionConfigData, buildingConfig, _nextBuildingLevelConfigData.Level - 1);
                    ItemConfigData itemData = _config.GetItem(productionConfigData.ProducedItem.Id);

                    if (itemData != null)
                    {
                        // Example: next level 3 makes the item at 8 per 45 s and level 1 made it
                        // at 5 per 60 s. prevProduction is then the level 1 data, so the rate
                        // group shows 5 against 8 and 60 s against 45 s. With no earlier match,
                        // the icon and name go to the new-item group instead.
                        if (prevProduction == null)
                        {
                            UIUtils.SetSprite(_upgradeUnlockIcon, itemData.IconPath);
                            UIUtils.SetText(_upgradeUnlockLabel, itemData.Name);
                        }
                        else
                        {
                            UIUtils.SetSprite(_rateUpgradeUnlockIcon, itemData.IconPath);
                            UIUtils.SetText(_rateUpgradeCurrentAmountLabel, prevProduction.ProducedItem.Value.ToString());
                            // ProductionTime is cast to whole seconds, so any fraction is dropped.
                            UIUtils.SetText(_rateUpgradeCurrentTimeLabel, 
                                UIUtils.GetTimeStringFromTimeSpan(new TimeSpan(0, 0, (int)prevProduction.ProductionTime), false));
                            UIUtils.SetText(_rateUpgradeNewAmountLabel, productionConfigData.ProducedItem.Value.ToString());
                            UIUtils.SetText(_rateUpgradeNewTimeLabel, 
                                UIUtils.GetTimeStringFromTimeSpan(new TimeSpan(0, 0, (int)productionConfigData.ProductionTime), false));
                        }
                        
                        // Once item data is found, exactly one of the two groups ends up active.
                        GameObjectUtils.SetGameObjectActive(_newItemGroup, prevProduction == null);
                        GameObjectUtils.SetGameObjectActive(_itemRateGroup, prevProduction != null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the matching production from the highest level in 1..currentBuildingLevel,
        /// because later matches overwrite earlier ones. It returns null when no level matches or
        /// when currentBuildingLevel is below 1.
        /// </summary>
        private ProductionConfigData GetPreviousProduction(ProductionConfigData productionConfigData,
            BuildingConfigData buildingData, int currentBuildingLevel)
        {
            ProductionConfigData prevProduction = null;
            ProductionConfigData currentProdConfig = null;
            BuildingLevelConfigData currentLevelData;
            List<float> tempConfigData;
            for (int i = 1; i <= currentBuildingLevel; i++)
            {
                currentLevelData = buildingData.GetLevel(i);

                // Missing levels, levels without PRODUCTION_TYPE stats and empty stat lists are
                // skipped.
                if (currentLevelData == null || !currentLevelData.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out tempConfigData) ||
                    tempConfigData.Count == 0)
                {
                    continue;
                }

                foreach (float buildingStat in tempConfigData)
                {
                    currentProdConfig = _config.GetProductionData((int)buildingStat);
                    if (currentProdConfig == null)
                    {
                        continue;
                    }
                    if (currentProdConfig.ProducedItem.Id == productionConfigData.ProducedItem.Id)
                    {
                        prevProduction = currentProdConfig;
                    }
                }
            }

            return prevProduction;
        }

        /// <summary>
        /// Resolves every PRODUCTION_TYPE id of one level to its config and drops ids that have no
        /// config. The result is an empty list when the level has no such stat.
        /// </summary>
        protected virtual List<ProductionConfigData> GetProductionsForLevel(BuildingLevelConfigData buildingLevel)
        {
            var productions = new List<ProductionConfigData>();

            List<float> tempConfigData;
            if (buildingLevel.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out tempConfigData))
            {
                ProductionConfigData productionData;
                for (int i = 0; i < tempConfigData.Count; i++)
                {
                    productionData = _config.GetProductionData((int)tempConfigData[i]);
                    if (productionData != null)
                    {
                        productions.Add(productionData);
                    }
                }
            }

            return productions;
        }

        /// <summary>
        /// Builds one option per produced item id across all configured levels.
        /// </summary>
        protected virtual List<ProductionOptionData> GetProductionOptions(ProductionBuilding building)
        {
            BuildingConfigData buildingData = building.ConfigData;
            
            var productionOptions = new Dictionary<int, ProductionOptionData>();

            // Without state data the building level is unknown, so an empty list is returned.
            if (building.StateData == null)
            {
                Debug.LogErrorFormat("Unable to Get Production Options, building's state data is null", building);

                return new List<ProductionOptionData>();
            }

            int buildingLevel = building.StateData.Level;

            List<ProductionConfigData> productionDataList;
            foreach (BuildingLevelConfigData levelData in buildingData.BuildingLevels)
            {
                productionDataList = GetProductionsForLevel(levelData);
                if (productionDataList.Count == 0)
                {
                    continue;
                }

                for (int i = 0; i < productionDataList.Count; i++)
                {
                    var prodOptionData = new ProductionOptionData
                    {
                        ProductionConfigData = productionDataList[i],
                        RequiredLevel = levelData.Level
                    };

                    // The first config seen for an item is always stored, even above the
                    // building's level, so unreached items still appear with their RequiredLevel.
                    // A later entry replaces it only when the building has reached that entry's
                    // level. Example: with productions at levels 1, 3 and 5, a building at level 4
                    // and the levels iterated in that order, the level 3 entry is kept.
                    if (productionOptions.ContainsKey(productionDataList[i].ProducedItem.Id))
                    {
                        var storedProdOptionData = productionOptions[productionDataList[i].ProducedItem.Id];

                        if (storedProdOptionData.RequiredLevel <= levelData.Level && buildingLevel >= levelData.Level)
                        {
                            productionOptions[productionDataList[i].ProducedItem.Id] = prodOptionData;
                        }
                    }
                    else
                    {
                        productionOptions.Add(productionDataList[i].ProducedItem.Id, prodOptionData);
                    }
                }
            }

            // The order of the result follows the dictionary's values and is not sorted by level.
            return new List<ProductionOptionData>(productionOptions.Values);
        }

        /// <summary>
        /// Does nothing unless both bar and the input controller are set.
        /// </summary>
        protected void CollectProducts()
        {
            if (bar == null || _inputController == null)
            {
                return;
            }

            // Interacting with a building whose production is completed collects its products on the server
            _inputController.HandleInteraction(bar);
            StartCoroutine(HandleCollectProductsCallback());
        }

        private IEnumerator HandleCollectProductsCallback()
        {
            // Polls once per frame until the completed state clears. It also stops if bar or its
            // state becomes null, and OnProductsCollected runs in either case.
            while (bar != null && bar.StateData != null && bar.StateData.IsStateActive(BuildingStateIdentifier.PRODUCTION_COMPLETED))
            {
                yield return null;
            }

            OnProductsCollected();
        }

        protected virtual void SpeedUp()
        {
            // The gem cost comes from the remaining production time through GemUtils. The event is
            // logged only when the gems were actually removed.
            TimeSpan timeDifference = bar.TimeRemaining;
            int gemsRequired = GemUtils.ConvertTimeToGems(timeDifference);
            if (_playerDataService.RemoveItem(ItemIdentifier.GEMS, gemsRequired))
            {
                // When the event service is missing, the gems stay spent but no transaction is
                // recorded.
                if (_events == null)
                {
                    Debug.LogError("Unable to Log Speedup event -- No access to GameEventService");
                    return;
                }

                var virtualSpent = new List<KeyValueTuple>
                {
                    new KeyValueTuple{ Key = (int)ItemIdentifier.GEMS, Value = gemsRequired }
                };

                List<KeyValueTuple> virtualGained = null;

                ProductionBuilding building = bar;
                if (building == null)
                {
                    Debug.LogWarning("Unable to access production data -- Received Products will not be correctly logged");
                }
                else
                {
                    // The gained entry is the building's current product id and amount.
                    virtualGained = new List<KeyValueTuple>
                    {
                        new KeyValueTuple{ Key = building.CurrentProductData.ProducedItemId, Value = building.CurrentProductData.ProducedItemAmount }
                    };
                }

                // Records gems spent and, when the building was available, the products gained,
                // under SPEED_UP.
                _events.RecordVirtualTransaction(TransactionSource.SPEED_UP, TransactionTarget.PRODUCTION, virtualGained, virtualSpent);
            }
        }

        public virtual void SetBuildingInfo(ProductionBuilding building)
        {
            // bar is set before the base call, so it already holds the building while the base
            // setup runs.
            bar = building;
            base.SetBuildingInfo(building);
        }

        /// <summary>
        /// The info and upgrade ids select their own tabs, and any other id opens the production
        /// tab. It returns true even when there is no tab container.
        /// </summary>
        public override bool HandlePanelControlPressed(ClosedPanelControlIdentifier id)
        {
            if (TabContainer != null)
            {
                switch (id)
                {
                    case ClosedPanelControlIdentifier.BUILDING_INFO_TAB:
                        TabContainer.ChangeTab(_infoTabIndex);
                        break;
                    case ClosedPanelControlIdentifier.BUILDING_UPGRADE_TAB:
                        TabContainer.ChangeTab(_upgradeTabIndex);
                        break;
                    default:
                        TabContainer.ChangeTab(_productionTabIndex);
                        break;
                }
            }

            return true;
        }

        #region Data Structs
        /// <summary>
        /// RequiredLevel is the building level whose config lists this production.
        /// </summary>
        protected struct ProductionOptionData
        {
            public ProductionConfigData ProductionConfigData;
            public int RequiredLevel;
        }

        #endregion
    }
}
