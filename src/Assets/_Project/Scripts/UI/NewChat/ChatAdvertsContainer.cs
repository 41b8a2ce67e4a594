/*
 * Switches a chat advert panel between two sections: one listing the player's own sale slots with
 * a daily usage label, and one showing a single advert from another player. ShowOwnAdvertsSection
 * reads sale slots from the level instance service, fills pooled item views (creating more when
 * needed) and hides any that are left over. ShowOtherAdvertsSection fills one item. Each show
 * method hides the other section, so only one is visible at a time.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class ChatAdvertsContainer : AvatarMonoBehaviour
	{
		[SerializeField]
		[Header("Own adverts")]
		private RectTransform _chatAdvertOwnSection;

		[SerializeField]
		private ChatAdvertOwnItem _chatAdvertOwnItemPrefab;

		[SerializeField]
		private RectTransform _chatAdvertOwnItemParent;

		[SerializeField]
		private TextMeshProUGUI _dailyAdUsageLabel;

		[SerializeField]
		private RectTransform _advertisingLockedGroup;

		[SerializeField]
		[Header("Other player adverts")]
		private RectTransform _chatAdvertOtherSection;

		[SerializeField]
		private ChatAdvertOtherItem _chatAdvertOtherItem;

		/// <summary>
		/// Pool of own-advert items, created on demand and kept across calls so later calls reuse
		/// them instead of instantiating new ones.
		/// </summary>
		private List<ChatAdvertOwnItem> _cachedOwnAdvertItems;

		[Header("Label formatting templates")]
		[SerializeField]
		private string _dailyAdUsageTextFormat = "{0}/1 daily ad used";

		public void ShowOwnAdvertsSection(Action<SaleSlotStateData> advertiseCallback)
		{
			if (_levelInstanceService == null)
			{
				Debug.LogError("No Home Instance available");
				return;
			}

			var saleSlotsData = _levelInstanceService.GetAllSaleSlots(true);
			if (saleSlotsData != null && saleSlotsData.Count > 0)
			{
				bool freeCampaignAvailable = IsFreeAdvertAvailable();
				UIUtils.SetText(_dailyAdUsageLabel, string.Format(_dailyAdUsageTextFormat, freeCampaignAvailable ? "0" : "1"));

				if (_cachedOwnAdvertItems == null)
				{
					_cachedOwnAdvertItems = new List<ChatAdvertOwnItem>();
				}

				// Counts the items filled so far; after the loop it marks where the unused pooled
				// items begin.
				int listIndex = 0;
				for (int i = 0; i < saleSlotsData.Count; i++)
				{
					ChatAdvertOwnItem cachedItem;
					if (listIndex < _cachedOwnAdvertItems.Count)
					{
						cachedItem = _cachedOwnAdvertItems[listIndex];
					}
					else
					{
						cachedItem = Instantiate(_chatAdvertOwnItemPrefab);
						if (cachedItem != null)
						{
							cachedItem.SetParent(_chatAdvertOwnItemParent, false);
							_cachedOwnAdvertItems.Add(cachedItem);
						}
					}

					cachedItem.SetGameObjectActive(true);
					if (cachedItem != null)
					{
						cachedItem.Setup(saleSlotsData[i], freeCampaignAvailable, advertiseCallback);
						listIndex++;
					}
				}

				// Hides the leftover pooled items. For example, 5 pooled items and 3 slots leave
				// items 3 and 4 inactive.
				for (; listIndex < _cachedOwnAdvertItems.Count; listIndex++)
				{
					_cachedOwnAdvertItems[listIndex].SetGameObjectActive(false);
				}
			}

			// With no sale slots, the usage label is hidden and the locked group is shown, but the
			// own section still opens.
			_dailyAdUsageLabel.SetGameObjectActive(saleSlotsData != null && saleSlotsData.Count > 0);
			_advertisingLockedGroup.SetGameObjectActive(saleSlotsData == null || saleSlotsData.Count == 0);
			_chatAdvertOwnSection.SetGameObjectActive(true);
			_chatAdvertOtherSection.SetGameObjectActive(false);
		}

		public void ShowOtherAdvertsSection(PlayerProfile ownerProfile, ChatAdvertPayloadData advertData)
		{
			if (_chatAdvertOtherItem != null)
			{
				_chatAdvertOtherItem.Setup(ownerProfile, advertData);
			}

			_chatAdvertOwnSection.SetGameObjectActive(false);
			_chatAdvertOtherSection.SetGameObjectActive(true);
		}

		private bool IsFreeAdvertAvailable()
		{
			// Returns false when the player data service, the config or the global config is
			// missing, and true otherwise.
			if (_playerDataService == null || _config == null || _config.GlobalConfig == null)
			{
				return false;
			}

			return true;
		}
	}
}
