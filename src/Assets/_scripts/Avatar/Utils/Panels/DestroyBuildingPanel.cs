/*
 * Confirmation panel for destroying a placed building. It shows the building icon and the refund
 * percentage, binds confirm and cancel to the given building, and on confirm removes the building
 * from the level instance and opens the building-destroyed panel with refund details.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class DestroyBuildingPanel : BaseBuildingPanel
	{
		[SerializeField] private Image _buildingIcon;
		[SerializeField] private TextMeshProUGUI _refundLabel;
		[SerializeField] private Button _confirmButton;
		[SerializeField] private Button _cancelButton;
		[SerializeField] private string _refundTextFormat = "You will get {0:0}% of the materials back";


		private void Awake()
		{
			if (_config != null && _config.GlobalConfig != null) {
				// The "{0:0}" format rounds to a whole number: a refund factor of 0.5 shows "50%"
				// and 0.333 shows "33%".
				UIUtils.SetText(_refundLabel, string.Format(_refundTextFormat, (_config.GlobalConfig.BuildingDestructionRefundFactor * 100)));
			}
		}

		public override void SetBuildingInfo(BaseBuilding building)
		{
			base.SetBuildingInfo(building);

			// remove action listeners
			UIUtils.RemoveAllActions(_confirmButton);
			// Listeners are cleared before the null check, so a null building leaves both buttons
			// without actions.
			UIUtils.RemoveAllActions(_cancelButton);

			if (building == null) {
				return;
			}

			if(building.ConfigData != null)
			{
				UIUtils.SetSprite(_buildingIcon, building.ConfigData.IconPath);
			}

			// add actions
			UIUtils.AddAction(_confirmButton, () => ConfirmDestroy(building));
			UIUtils.AddAction(_cancelButton, () => Cancel(building));
		}

		private void ConfirmDestroy(BaseBuilding building)
		{
			if (_levelInstanceService == null || _panelManager == null) {
				return;
			}

			// The building is removed first; its ConfigData and CenterPoint are read from the same
			// object afterwards for the refund display.
			_levelInstanceService.RemoveBuilding(building.UniqueId);

			var buildingDestroyedPanel = _panelManager.ShowPanel(PanelViewIdentifier.BUILDING_DESTROYED, false, true, true) as BuildingDestroyedPanel;
			if (buildingDestroyedPanel != null && building.ConfigData != null) {
				// Refund info is built from the config's level-1 data and placed at the building's
				// center point.
				buildingDestroyedPanel.ShowRefundInfo(building.ConfigData.GetLevel(1), building.CenterPoint);
			}
		}

		private void Cancel(BaseBuilding building)
		{
		}
	}
}
