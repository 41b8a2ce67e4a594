/*
 * Popup version of the expansion purchase. The area id arrives as the first integer popup
 * argument, and the area's config is kept in _currentAreaConfigData while the popup is open; the
 * purchase button acts on that stored data. Close clears the stored area, as does ParseArgs when
 * no id is given, so PurchaseArea then returns without doing anything.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar;

namespace DraroZo.Avatar.UI
{
	public class ExpansionAreaPopup : BasePopup
	{
		[SerializeField] private RectTransform _areaUnavailableGroup;
		[SerializeField] private RectTransform _areaAvailableGroup;
		[SerializeField] private Button _purchaseAreaButton;
		[SerializeField] private Button _cancelButton;
		[SerializeField] private Image _areaImage;
		[SerializeField] private TextMeshProUGUI _areaNameLabel;
		[SerializeField] private TextMeshProUGUI _costLabel;
		[SerializeField] private TextMeshProUGUI _levelUnlockLabel;
		[SerializeField] private string _levelUnlockLabelFormat = "Expansion available at level {0}";

		private AreaConfigData _currentAreaConfigData;


		private void Start()
		{
			UIUtils.RemoveAllActions(_purchaseAreaButton);
			UIUtils.AddAction(_purchaseAreaButton, PurchaseArea);
			UIUtils.AddAction(_cancelButton, Close);
		}

		protected override void ParseArgs(PopupArgs args)
		{
			base.ParseArgs(args);

			// Only the first integer argument is used; any others are ignored.
			if (args.IntArgs.Count > 0) {
				SetupArea(args.IntArgs[0]);
			} else {
				_currentAreaConfigData = null;
			}
		}

		private void SetupArea(int areaId)
		{
			if (_config == null) {return;}

			var areaConfigData = _config.GetAreaData(areaId);
			if (areaConfigData == null) {
				return;
			}

			_currentAreaConfigData = areaConfigData;

			UIUtils.SetText(_costLabel, areaConfigData.UnlockCost.Value.ToString());
			UIUtils.SetSprite(_areaImage, areaConfigData.IconPath);
			UIUtils.SetText(_levelUnlockLabel, string.Format(_levelUnlockLabelFormat, areaConfigData.RequiredLevel));
			UIUtils.SetText(_areaNameLabel, areaConfigData.Name);

			// A missing player data service counts as unavailable. In that case the unavailable
			// group shows just as it would for a player below the required level.
			var isAvailable = _playerDataService != null && (_playerDataService.PlayerLevel >= areaConfigData.RequiredLevel);
			_areaUnavailableGroup.SetGameObjectActive(!isAvailable);
			_areaAvailableGroup.SetGameObjectActive(isAvailable);

			// Rebinding here leaves exactly one PurchaseArea listener each time an area is shown,
			// even if an earlier request left the button cleared.
			UIUtils.RemoveAllActions(_purchaseAreaButton);
			UIUtils.AddAction(_purchaseAreaButton, PurchaseArea);
		}

		public override void Close()
		{
			base.Close();

			_currentAreaConfigData = null;
		}

		private void PurchaseArea()
		{
			if (_currentAreaConfigData == null) {
				return;
			}

			// The listener is removed while the request is pending so repeated taps cannot send
			// duplicate purchases; success closes the popup.
			UIUtils.RemoveAllActions(_purchaseAreaButton);
			_gameStateActionHandler.PurchaseArea(_currentAreaConfigData.Id, false, (bool successful) => {
				if (successful) {
					Close();
				} else {
					// Since the request failed, re-add the button action listener
					UIUtils.AddAction(_purchaseAreaButton, PurchaseArea);
				}
			});
		}
	}
}
