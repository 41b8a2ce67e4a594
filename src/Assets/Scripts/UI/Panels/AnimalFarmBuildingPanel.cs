/*
 * Extends the supplier building panel for animal farms. It adds an indicator of occupied animal
 * slots against capacity, showing the accepted animal's icon, and a group that is visible only
 * when the farm holds no animals. It also shows that animal on the upgrade tab. SetBuildingInfo
 * resolves the farm and its accepted animal item before the base setup runs, and the tab overrides
 * read that cached item. Production options are gathered from every building level, scaled by the
 * current animal count and reduced to one entry per produced item.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class AnimalFarmBuildingPanel : SupplierBuildingPanel
    {
        [SerializeField]
        [Header("Animal Farm")]
        private RectTransform _noAnimalsGroup;
        [SerializeField]
        private Image _animalSlotsIndicatorImage;
        [SerializeField]
        private TextMeshProUGUI _animalSlotsIndicatorLabel;
        /// <summary>
        /// Composite format that receives the animal amount and then the capacity; with 2 animals
        /// and capacity 5 the default gives "2/5".
        /// </summary>
        [SerializeField]
        private string _animalSlotsTextFormat = "{0}/{1}";

        /// <summary>
        /// Looked up in SetBuildingInfo; when it is null, both tab overrides log an error and stop
        /// once their base work is done.
        /// </summary>
        private ItemConfigData _animalFarmRequiredItemConfig;

        private AnimalFarmBuilding _animalFarmBuildingReference;
        /// <summary>
        /// Lazily casts _currentBuilding to an animal farm and caches the result. A failed cast
        /// stays null and is retried on each read, so the cache must be cleared whenever
        /// _currentBuilding changes.
        /// </summary>
        private AnimalFarmBuilding _currentProductionBuilding
        {
            get
            {
                if (_animalFarmBuildingReference == null)
                {
                    _animalFarmBuildingReference = _currentBuilding as AnimalFarmBuilding;
                }
                return _animalFarmBuildingReference;
            }
        }

        public override void SetBuildingInfo(ProductionBuilding building)
        {
            // Clears the cached cast so the property derives it from the new building; a building
            // that is not an animal farm then logs an error and skips the base setup.
            _animalFarmBuildingReference = null;
            _currentBuilding = building;

            if (_currentProductionBuilding == null)
            {
                Debug.LogError("Invalid animal farm building in AnimalFarmBuildingPanel.");
                return;
            }

            // Resolved before the base call so that the tab overrides find this building's animal
            // item if the base setup reaches them.
            _animalFarmRequiredItemConfig = _config.GetItem(_currentProductionBuilding.AcceptedAnimalItem);

            base.SetBuildingInfo(building);
        }

        protected override void SetupProductionTab(BuildingConfigData buildingConfig)
        {
            base.SetupProductionTab(buildingConfig);
            if(_animalFarmRequiredItemConfig == null)
            {
                Debug.LogError("Invalid animal farm item in AnimalFarmBuildingPanel.");
                return;
            }

            _animalSlotsIndicatorImage.SetSprite(_animalFarmRequiredItemConfig.IconPath);
            _animalSlotsIndicatorLabel.SetText(string.Format(_animalSlotsTextFormat, _currentProductionBuilding.AnimalAmount, _currentProductionBuilding.AnimalCapacity));

            _noAnimalsGroup.SetGameObjectActive(_currentProductionBuilding.AnimalAmount == 0);
        }

        protected override void SetupUpgradeTab(BuildingConfigData buildingConfig)
        {
            base.SetupUpgradeTab(buildingConfig);
            if (_animalFarmRequiredItemConfig == null)
            {
                Debug.LogError("Invalid animal farm item in AnimalFarmBuildingPanel.");
                return;
            }

            _upgradeUnlockIcon.SetSprite(_animalFarmRequiredItemConfig.IconPath);
            _upgradeUnlockLabel.SetText(_animalFarmRequiredItemConfig.Name);
        }

        /// <summary>
        /// Builds the productions that a level lists under PRODUCTION_TYPE, truncating each stat
        /// value to an int production id. Each produced amount is multiplied by
        /// productionMultiplier: a base amount of 2 with 3 animals becomes 6, and zero animals
        /// gives 0. A level without that stat yields an empty list.
        /// </summary>
        protected List<ProductionConfigData> GetProductionsForLevel(BuildingLevelConfigData buildingLevel, int productionMultiplier)
        {
            List<float> productionTypes;
            List<ProductionConfigData> productions = new List<ProductionConfigData>();
            if (buildingLevel.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out productionTypes))
            {
                for (int i = 0; i < productionTypes.Count; i++)
                {
                    ProductionConfigData production = new ProductionConfigData(_config.GetProductionData((int)productionTypes[i]));
                    production.ProducedItem.Value *= productionMultiplier;
                    if (production != null)
                    {
                        productions.Add(production);
                    }
                }
            }
            return productions;
        }

        /// <summary>
        /// Merges the productions of all levels into one option per produced item id, each tagged
        /// with the level it came from. Amounts are scaled by the farm's current animal count.
        /// Anything other than an animal farm gets an empty list.
        /// </summary>
        protected override List<ProductionOptionData> GetProductionOptions(ProductionBuilding building)
        {
            AnimalFarmBuilding afb = building as AnimalFarmBuilding;
            if (afb == null)
            {
                return new List<ProductionOptionData>();
            }

            BuildingConfigData buildingConfig = building.ConfigData;
            Dictionary<int, ProductionOptionData> productionOptionMap = new Dictionary<int, ProductionOptionData>();
            List<ProductionConfigData> productionsToAdd;
            ProductionOptionData productionToInsert;
            foreach (BuildingLevelConfigData level in buildingConfig.BuildingLevels)
            {
                productionsToAdd = GetProductionsForLevel(level, afb.AnimalAmount);
                if (productionsToAdd.Count == 0)
                {
                    continue;
                }

                for (int i = 0; i < productionsToAdd.Count; i++)
                {
                    productionToInsert = new ProductionOptionData()
                            {
                                ProductionConfigData = productionsToAdd[i],
                                RequiredLevel = level.Level
                            };
                    // When an item appears at several levels, the entry with the higher level
                    // replaces the stored one, and ties go to the later level. An item at levels 1
                    // and 3 keeps RequiredLevel 3 whatever the iteration order.
                    if (productionOptionMap.ContainsKey(productionsToAdd[i].ProducedItem.Id))
                    {
                        if (productionOptionMap[productionsToAdd[i].ProducedItem.Id].RequiredLevel <= level.Level)
                        {
                            productionOptionMap[productionsToAdd[i].ProducedItem.Id] = productionToInsert;
                        }
                    }
                    else
                    {
                        productionOptionMap.Add(productionsToAdd[i].ProducedItem.Id, productionToInsert);
                    }
                }
            }

            return new List<ProductionOptionData>(productionOptionMap.Values);
        }
    }
}
