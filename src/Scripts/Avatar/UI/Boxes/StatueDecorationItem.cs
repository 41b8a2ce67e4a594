/*
 * Shows one decoration choice: its icon, the player's owned count coloured by whether any are
 * owned, a select button and a selected marker. Setup binds an item by id, SetupEmpty shows a
 * plain icon with no count, and the other methods refresh from the stored id.
 */
using DraroZo.Avatar.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class StatueDecorationItem : AvatarMonoBehaviour
	{
		[SerializeField]
		private Image _itemIcon;

		[SerializeField]
		private TextMeshProUGUI _amountLabel;

		[SerializeField]
		private Button _selectDecorationButton;

		[SerializeField]
		private GameObject _selectedIndicator;

		private int _currentDecorationItemId;

		[SerializeField]
		private Color _notEnoughItemsColor = Color.red;

		[SerializeField]
		private Color _enoughItemsColor = Color.white;

		public bool Setup(int decorationId, Action onDecorationSelectedCallback)
		{
			// Listeners are cleared before the checks, so a failed Setup leaves the button with no
			// action.
			UIUtils.RemoveAllActions(_selectDecorationButton);
			// Returns false when either inherited service is missing or the id has no item config.
			if (_config == null || _playerDataService == null)
			{
				return false;
			}
			ItemConfigData item = _config.GetItem(decorationId);
			if (item == null)
			{
				return false;
			}
			_currentDecorationItemId = decorationId;
			UpdateAmountLabel();
			UIUtils.SetSprite(_itemIcon, item.IconPath);
			UIUtils.AddAction(_selectDecorationButton, onDecorationSelectedCallback);
			GameObjectUtils.SetGameObjectActive(_amountLabel, true);
			return true;
		}

		public void ToggleSelectionIndicator(int currentlySelectedDecorationId)
		{
			GameObjectUtils.SetGameObjectActive(_selectedIndicator, currentlySelectedDecorationId == _currentDecorationItemId);
		}

		public void SetupEmpty(Sprite icon, Action onDecorationSelectedCallback)
		{
			UIUtils.RemoveAllActions(_selectDecorationButton);
			UIUtils.AddAction(_selectDecorationButton, onDecorationSelectedCallback);
			GameObjectUtils.SetGameObjectActive(_amountLabel, false);
			UIUtils.SetSprite(_itemIcon, icon);
		}

		public void UpdateAmountLabel()
		{
			// An id of zero means no item is bound. A count of 0 or less uses the not-enough
			// colour: 0 shows red by default, 3 shows white.
			if (_currentDecorationItemId != 0)
			{
				int itemCount = _playerDataService.GetItemCount(_currentDecorationItemId);
				Color color = ((itemCount <= 0) ? _notEnoughItemsColor : _enoughItemsColor);
				UIUtils.SetText(_amountLabel, UIUtils.GetColoredText(itemCount.ToString(), color));
			}
		}
	}
}
