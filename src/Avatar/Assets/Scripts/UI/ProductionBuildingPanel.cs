/*
 * Extends the base production panel with a production tab holding one option item. After the base
 * tab setup it configures that item from the first production option of the building. When
 * products are collected, it refreshes the item's card groups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar {

	public class ProductionBuildingPanel : BaseProductionBuildingPanel {

		[Header("Production Tab")]
		[SerializeField] protected ProductionOptionItem _productionOptionItem;

		public override void SetBuildingInfo(ProductionBuilding building) {
			base.SetBuildingInfo(building);
		}

		protected override void HandleTabSetup(BuildingConfigData buildingConfig) {
			base.HandleTabSetup(buildingConfig);
			SetupProductionTab();
		}

		private void SetupProductionTab() {
			if(_productionOptionItem == null) {
				Debug.LogError("Null production option item on Production Building Panel");
				return;
			}

			// GetProductionOptions is overridable, so a subclass decides which options are listed.
			// Only the first option is shown, with SpeedUp and CollectProducts passed as its
			// callbacks. An empty list logs an error and leaves the item unconfigured.
			List<BaseProductionBuildingPanel.ProductionOptionData> productionOptions = GetProductionOptions(bar);
			if(productionOptions.Count > 0) {
				_productionOptionItem.Setup(bar, productionOptions[0].ProductionConfigData, productionOptions[0].RequiredLevel,
					null, null, null, SpeedUp, CollectProducts);
			} else {
				Debug.LogError("Null production options on production building: " + bar.ConfigData.BuildingId);
			}
		}

		protected override void OnProductsCollected() {
			if(_productionOptionItem != null) {
				_productionOptionItem.SetupCardGroups();
			}
		}
	}

}
