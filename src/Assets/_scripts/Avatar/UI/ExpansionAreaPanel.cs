/*
 * Panel describing an expansion area: its name and icon, then either a level-requirement message
 * or the unlock cost with a purchase button, depending on whether the player's level reaches the
 * area's required level. The cancel button is bound once in Awake and returns to the default
 * panel. The purchase button is rebound on every SetupAreaInfo and stays cleared while a purchase
 * request is pending.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar;

namespace DraroZo.Avatar.UI
{
	public class ExpansionAreaPanel : BasePanel
	{
		[SerializeField] private TextMeshProUGUI _areaNameLabel;
		[SerializeField] private Image _areaIcon;

		[Header("Purchase Unavailable")]
		[SerializeField] private GameObject _purchaseUnavailableGroup;
		[SerializeField] private TextMeshProUGUI _purchaseUnavailableLabel;
		[SerializeField] private string _purchaseUnavailableTextFormat = "Expansion available at level {0}";

		[Header("Purchase Available")]
		[Space]
		[SerializeField] private GameObject _purchaseAvailabledGroup;
		[SerializeField] private TextMeshProUGUI _costLabel;
		[SerializeField] private Image _costIcon;
		[SerializeField] private Button _cancelButton;
		[SerializeField] private Button _purchaseButton;


		private void Awake()
		{
			UIUtils.RemoveAllActions(_cancelButton);
			UIUtils.AddAction(_cancelButton, ShowDefaultPanel);
		}

		public void SetupAreaInfo(int areaId)
		{
			if (_config == null || _playerDataService == null) {
				Debug.LogError("ExpansionAreaPanel -- No access to PDS or config");
				return;
			}

			var areaData = _config.GetAreaData(areaId);
			if (areaData == null) {
				return;
			}

			UIUtils.SetText(_areaNameLabel, areaData.Name);
			UIUtils.SetSprite(_areaIcon, areaData.IconPath);

			// The comparison is inclusive. At level 5 with required level 5 the purchase group
			// shows. At level 4 the label instead reads "Expansion available at level 5".
			var playerLevelSatisfied = _playerDataService.PlayerLevel >= areaData.RequiredLevel;
			UIUtils.RemoveAllActions(_purchaseButton);
			_purchaseAvailabledGroup.SetGameObjectActive(playerLevelSatisfied);
			_purchaseUnavailableGroup.SetGameObjectActive(!playerLevelSatisfied);

			if (playerLevelSatisfied) {
				// The cost label is set before the item lookup. If no item matches the cost Id,
				// the label is filled but the icon is unchanged and no purchase action is bound.
				UIUtils.SetText(_costLabel, areaData.UnlockCost.Value.ToString());
				var itemData = _config.GetItem(areaData.UnlockCost.Id);
				if (itemData == null) {
					return;
				}
				UIUtils.SetSprite(_costIcon, itemData.IconPath);

				UIUtils.AddAction(_purchaseButton, () => PurchaseArea(areaData));
			} else {
				UIUtils.SetText(_purchaseUnavailableLabel, string.Format(_purchaseUnavailableTextFormat, areaData.RequiredLevel));
			}
		}

		private void PurchaseArea(AreaConfigData areaData)
		{
			if (_gameStateActionHandler == null) {
				Debug.LogError("Unable to Purchase Area -- No access to GamestateActionHandler");
				return;
			}

			// Clearing the listener before the asynchronous request stops a second tap from
			// starting a second purchase while the first is pending.
			UIUtils.RemoveAllActions(_purchaseButton);
			_gameStateActionHandler.PurchaseArea(areaData.Id, false, (bool successful) => {
				if (successful) {
					ShowDefaultPanel();
				} else {
					// Since the request failed, re-add the button action listener
					UIUtils.AddAction(_purchaseButton, () => PurchaseArea(areaData));
				}
			});
		}

		private void ShowDefaultPanel()
		{
			_panelManager.ShowDefaultPanel(false, true);
		}
	}
}
