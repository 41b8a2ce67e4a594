/*
 * A floating indicator that shows an item's icon and a label comparing the required amount with
 * how many the player owns. The owned count is read from player data each time the label is
 * refreshed.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
	public class DragAndDropFloatingItemCount : DragAndDropFloatingIndicator
	{
		[SerializeField]
		private TextMeshProUGUI _itemAmountLabel = null;

		[SerializeField]
		private string _itemAmountFormat = "{0}/{1}";

		private ItemIdentifier _requiredItem;
		private int _requiredAmount;
		public void Setup(ItemIdentifier item, int amount)
		{
			// Stored before the config lookup, so UpdateRequiredAmount queries the right item even
			// when setup stops early for an item missing from config.
			_requiredItem = item;

			ItemConfigData itemConfigData = _config.GetItem(item);
			if (itemConfigData == null)
			{
				return;
			}

			Setup(itemConfigData.IconPath);
			UpdateRequiredAmount(amount);
		}

		public void UpdateRequiredAmount(int amount)
		{
			_requiredAmount = amount;
			// Required comes first, owned second: with the default "{0}/{1}", requiring 3 while
			// owning 5 shows "3/5".
			_itemAmountLabel.SetText(string.Format(_itemAmountFormat, _requiredAmount, _playerDataService.GetItemCount(_requiredItem)));
		}
	}
}
