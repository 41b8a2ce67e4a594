/*
 * A cost line that shows an item icon and an owned/required label. The label is colored by whether
 * the player owns enough of the item.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class CostInfoItem : IconWithText
	{
		[SerializeField]
		private string _requiredItemsLabelFormat = "{0}/{1}";

		public void SetCostInfo(ItemTuple costData, Color enoughItemsColor, Color notEnoughItemsColor)
		{
			// Without config or player data, the previous icon and label are left as they were.
			if (_config == null || _playerDataService == null)
			{
				return;
			}

			ItemConfigData itemConfigData = _config.GetItem(costData.Id);
			if (itemConfigData == null)
			{
				return;
			}

			int playerItemCount = _playerDataService.GetItemCount(costData.Id);
			// Literal "\n" sequences in the serialized format become real line breaks. Owned comes
			// first: owning 2 of a required 5 shows "2/5" in notEnoughItemsColor.
			string labelText = string.Format(_requiredItemsLabelFormat.Replace("\\n", "\n"), playerItemCount, costData.Value);
			labelText = UIUtils.GetColoredText(labelText, playerItemCount >= costData.Value ? enoughItemsColor : notEnoughItemsColor);
			SetData(itemConfigData.IconPath, labelText);
		}
	}
}
