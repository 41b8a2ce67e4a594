/*
 * Shows how many quest slots a quest giver building has now and how many the upgrade adds, and
 * fails setup when either level lacks the slot stat; 3 slots now and 5 next shows 3 and +2.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
	public class QuestGiverBuildingUpgradePopup : BaseUpgradeBuildingPopup
	{
		[SerializeField]
		private TextMeshProUGUI _currentSlotAmountLabel = null;

		[SerializeField]
		private TextMeshProUGUI _slotAmountIncreaseLabel = null;

		[SerializeField]
		private string _slotAmountIncreaseFormat = "+{0}";

		protected override bool Setup(PopupArgs args)
		{
			if (!base.Setup(args))
			{
				return false;
			}

			float currentSlotAmount;
			if (!_currentLevelData.GetStat(BuildingStatIdentifier.QUEST_SLOT_AMOUNT, out currentSlotAmount))
			{
				return false;
			}

			float newSlotAmount;
			if (!_nextLevelData.GetStat(BuildingStatIdentifier.QUEST_SLOT_AMOUNT, out newSlotAmount))
			{
				return false;
			}

			UIUtils.SetText(_currentSlotAmountLabel, string.Format("{0}", currentSlotAmount));
			UIUtils.SetText(_slotAmountIncreaseLabel, string.Format(_slotAmountIncreaseFormat, newSlotAmount - currentSlotAmount));

			return true;
		}
	}
}
