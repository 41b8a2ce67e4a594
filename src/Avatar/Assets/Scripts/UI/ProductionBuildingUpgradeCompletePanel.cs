/*
 * Shows a building after an upgrade, listing the productions of its current level as options. The
 * coroutine waits for the building to leave the upgrade-complete state and then clears the
 * completing flag.
 */
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar {

	public class ProductionBuildingUpgradeCompletePanel : SupplierBuildingPanel {

		[Header("Upgrade Complete Controls")]
		[SerializeField] private Button _okButton;

		private bool _completingUpgrade;
		
		public override void SetBuildingInfo(ProductionBuilding building) {
			// Clearing the OK button's actions first keeps listeners from piling up when the panel
			// is reused for another building.
			UIUtils.RemoveAllActions(_okButton);
			base.SetBuildingInfo(building);
		}

		protected override List<BaseProductionBuildingPanel.ProductionOptionData> GetProductionOptions(ProductionBuilding building) {
			List<BaseProductionBuildingPanel.ProductionOptionData> options = new List<BaseProductionBuildingPanel.ProductionOptionData>();
			// If the building, its state or its config is null, the list comes back empty.
			if(building != null && building.StateData != null && building.ConfigData != null) {
				BuildingLevelConfigData levelData = building.ConfigData.GetLevel(building.StateData.Level);

				List<ProductionConfigData> upgradedProductions = GetProductionsForLevel(levelData);
				for(int i = 0; i < upgradedProductions.Count; i++) {
					// For example, a building at level 3 whose level data lists two productions
					// yields two options, each with RequiredLevel equal to levelData.Level.
					options.Add(new BaseProductionBuildingPanel.ProductionOptionData { ProductionConfigData = upgradedProductions[i], RequiredLevel = levelData.Level });
				}
			}

			return options;
		}

		private IEnumerator HandleCompleteBuildingUpgradeCallback(ProductionBuilding building) {
			// Yielding null rechecks once per frame. The loop also ends if the building or its
			// state becomes null.
			while(building != null && building.StateData != null && building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADE_COMPLETE)) {
				yield return null;
			}

			_completingUpgrade = false;
		}
	}

}
