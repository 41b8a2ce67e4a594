/*
 * Runs a one-to-one chat with a single target player and lets the local player attach inventory
 * items to a message as a gift. SwitchChannel moves between targets: it unsubscribes from the old
 * private channel, stores that target's bubbles in a per-target cache, restores or creates bubbles
 * for the new target, subscribes, and then loads history. A gift is staged by taking items out of
 * the inventory one at a time while the player picks them. AddMessagePayload wraps the staged
 * items into the outgoing message, and SendMessageToChannel clears them once sent. A recipient who
 * presses an unopened gift bubble receives the items, and the opened state is sent back to the
 * channel.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar {

	public class PrivateChatroomPanel : ChatroomPanel {

		/// <summary>
		/// A static slot that other code can set to name a chat target; nothing in this class reads
		/// it.
		/// </summary>
		public static string PrivateChatTarget = null;

		[Header("Chat Gifting")]
		[SerializeField] protected Button _openGiftButton;
		[SerializeField] private InventoryContainer _giftInventory;

		protected PlayerProfile _privateMessageTarget;

		protected ChatMessageData _lastPrivateMessage;
		/// <summary>
		/// Keyed by target profile, so each conversation's bubbles can be hidden and shown again
		/// without being rebuilt; lookups depend on PlayerProfile's own equality.
		/// </summary>
		protected Dictionary<PlayerProfile,Dictionary<string,ChatBubbleItem>> _cachedBubbles;

		/// <summary>
		/// Zero means no gift is staged; the amount is how many of that item have already been
		/// taken out of the inventory.
		/// </summary>
		private int _currentGiftId;
		private int _currentGiftAmount;

		protected override void SetupButtons() {
			base.SetupButtons();

			UIUtils.RemoveAllActions(_openGiftButton);
			// Leaves the staged id at zero and hides the pending item, so the gift picker opens
			// with nothing shown as attached.
			UIUtils.AddAction(_openGiftButton, () => {
				ChangeContent(ChatContentIdentifier.GIFT);
				GameObjectUtils.SetGameObjectActive(_pendingChatItem, false);
				_currentGiftId = 0;
				if(_giftInventory != null) {
					_giftInventory.Setup(null, OnGiftInventoryItemPressed, null);
                }
			});
		}

		private void OnDisable() {
			RemoveNotifications();
		}

		public void SwitchChannel(PlayerProfile privateMessageTarget) {
			if(_chatService == null) {
				return;
			}

			if(_cachedBubbles == null) {
				_cachedBubbles = new Dictionary<PlayerProfile, Dictionary<string, ChatBubbleItem>>();
			}

			// The outgoing conversation's bubble dictionary is stored before _chatBubbles is
			// replaced below; the reverse order would lose it.
			if(_privateMessageTarget != null) {
				// unsubscribe from current private chat
				_chatService.UnsubscribeFromPrivateChannel(_privateMessageTarget, OnChatMessageReceived, OnMessageSent, OnMessageHistoryReceived, OnChannelStatusChanged);

				// cache the bubbles
				if(_cachedBubbles.ContainsKey(_privateMessageTarget)) {
					_cachedBubbles[_privateMessageTarget] = _chatBubbles;
				} else {
					_cachedBubbles.Add(_privateMessageTarget, _chatBubbles);
				}
			}
			
			// reset the indicator
			if(_channelConnectionIndicator != null) {
				_channelConnectionIndicator.UpdateIndicator(false);
			}

			// make sure bubbles aren't null
			if(_chatBubbles == null) {
				_chatBubbles = new Dictionary<string, ChatBubbleItem>();
			}

			// and disable
			if(_chatBubbles.Count > 0) {
				// These are still the outgoing target's bubbles, so hiding them here clears the
				// view before the new set is shown.
				foreach(ChatBubbleItem bubble in _chatBubbles.Values) {
					GameObjectUtils.SetGameObjectActive(bubble, false);
				}
			}

			// set targeted private message recipient
			_privateMessageTarget = privateMessageTarget;

			// remove its notifications
			RemoveNotifications();

			// still bubbles in cache, need to show
			if(_cachedBubbles.ContainsKey(_privateMessageTarget)) {
				// Reuses the stored dictionary object itself, so bubbles added while this target
				// is active also end up in the cache.
				_chatBubbles = _cachedBubbles[_privateMessageTarget];
				foreach(ChatBubbleItem bubble in _chatBubbles.Values) {
					GameObjectUtils.SetGameObjectActive(bubble, true);
				}
			} else {
				_chatBubbles = new Dictionary<string, ChatBubbleItem>();
			}
			
			// subscribe to chat channel
			_chatService.SubscribeToPrivateChannel(_privateMessageTarget, OnChatMessageReceived, OnMessageSent, OnMessageHistoryReceived, OnChannelStatusChanged);

			// get any cached messages from chat service
			SyncHistory();
		}

		protected override void SyncHistory() {
			if(_chatService != null && _privateMessageTarget != null) {
				// Messages the service already holds are replayed at once; only an empty or null
				// list leads to a request to the server.
				List<ChatMessageData> cachedMessages = _chatService.GetPrivateMessages(_privateMessageTarget);
				if(cachedMessages != null && cachedMessages.Count > 0) {
					OnMessageHistoryReceived(cachedMessages);
				} else {
					_chatService.RequestPrivateMessageHistory(_privateMessageTarget);
				}
			}
		}
		
		protected override void UpdateContent(ChatContentIdentifier currentContentId, ChatContentIdentifier previousContentId) {
			base.UpdateContent(currentContentId, previousContentId);
			if(currentContentId == ChatContentIdentifier.GIFT) {
				// Pressing gift while the gift content is already showing acts as a toggle and
				// closes it to NONE.
				if(previousContentId == ChatContentIdentifier.GIFT) {
					ChangeContent(ChatContentIdentifier.NONE);
				} else {
					GameObjectUtils.SetGameObjectActive(_giftInventory, true);
					if(_giftInventory != null) {
						// Resets the panel's anchored position each time it opens.
						_giftInventory.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
					}
				}
			} else {
				GameObjectUtils.SetGameObjectActive(_giftInventory, false);
			}
		}

		private void OnGiftInventoryItemPressed(int itemId) {
			if(_pendingChatItem == null || _playerDataService == null) {
				return;
			}

			GameObjectUtils.SetGameObjectActive(_pendingChatItem, true);

			// if the player is selecting a different item, return the previous selection
			if(_currentGiftId != itemId) {
				if(_currentGiftId != 0) {
					_playerDataService.AddItem(_currentGiftId, _currentGiftAmount, true);
				}

				// The new item and count are staged only when the inventory removal succeeds.
				if(_playerDataService.RemoveItem(itemId, 1)) {
					_pendingChatItem.Setup(itemId, 1, ResetCurrentGift);
					_currentGiftAmount = 1;
					_currentGiftId = itemId;
                }

				ScrollChatToBottom();
            } else {
				if(_playerDataService.RemoveItem(itemId, 1)) {
					// Passes 1 to the pending item while the staged count goes up by one, so both
					// track the same extra unit.
					_pendingChatItem.UpdateContent(1);
					_currentGiftAmount++;
				}
            }
		}

		/// <summary>
		/// Called back by the pending item. It puts the whole staged amount back into the inventory
		/// before clearing it.
		/// </summary>
		private void ResetCurrentGift() {
			if(_currentGiftId != 0) {
				_playerDataService.AddItem(_currentGiftId, _currentGiftAmount, true);
			}
			_currentGiftId = 0;
			_currentGiftAmount = 0;
        }

		/// <summary>
		/// Clears WHISPER_RECEIVED notifications from the current target, matched by its
		/// LanroraTag; it runs on disable and after each channel switch.
		/// </summary>
		private void RemoveNotifications() {
			if(_privateMessageTarget == null) {
				return;
			}

			if(_notificationService == null) {
				Debug.LogWarning("PrivateChatroomPanel -- Unable to access Notification Service");
				return;
            } else {
				List<DraroZo.Services.NotificationDataTuple> received = _notificationService.GetReceivedNotifications(DraroZo.Services.NotificationCategory.INTERNAL);
				foreach(DraroZo.Services.NotificationDataTuple notification in received) {
					if(notification.SenderId == _privateMessageTarget.LanroraTag && notification.ContentId == DraroZo.Services.NotificationContentIdentifier.WHISPER_RECEIVED) {
						_notificationService.RemoveNotification(notification.UniqueId);
					}
				}
			}
		}

		protected override void OnChatBubblePressed(BaseBubbleContentItem contentItem, ChatMessageData messageData, ChatMessagePayloadData payloadData) {
			ChatGiftPayloadData gift = payloadData as ChatGiftPayloadData;
			// Only an unopened gift addressed to the local player's profile can be opened; all
			// other bubbles are ignored.
			if(gift == null || gift.HasBeenOpened || !gift.RecipientsProfile.Equals(_playerDataService.Profile)) {
				return;
			}

			GiftBubbleContentItem giftBubble = contentItem as GiftBubbleContentItem;
			if(giftBubble == null) {
				return;
			}

			giftBubble.OpenGift();
			_playerDataService.AddItem(gift.Gift.Id, gift.Gift.Value, true);
			gift.HasBeenOpened = true;
			// Writes the opened flag back into the message and sends it again, so the opened state
			// reaches the channel as well as this client.
			messageData.Payload = SerializePayload(gift);

			if(_chatService != null) {
				base.SendMessageToChannel(messageData);
				_chatService.SendPrivateMessage(messageData, _privateMessageTarget);
			}
		}

		protected override void AddMessagePayload(ref ChatMessageData messageData) {
			// The gift payload type is set before the branch, so the base payload builder also
			// runs with it already in place.
			messageData.PayloadType = (int)ChatPayloadType.GIFT;

			if(_playerDataService == null || _privateMessageTarget == null || _currentGiftId == 0) {
				base.AddMessagePayload(ref messageData);
			} else {
				messageData.Payload = SerializePayload(new ChatGiftPayloadData {
					SenderProfile = _playerDataService.Profile,
					Message = ParseMessage(),
					RecipientsProfile = _privateMessageTarget,
					Gift = new ItemTuple { Id = _currentGiftId, Value = _currentGiftAmount },
					HasBeenOpened = false
				});
			}
		}

		protected override void SendMessageToChannel(ChatMessageData messageData) {
			if(_chatService != null) {
				base.SendMessageToChannel(messageData);
				_chatService.SendPrivateMessage(messageData, _privateMessageTarget);
				GameObjectUtils.SetGameObjectActive(_pendingChatItem, false);

				// Logs "friend" when the target is in the friends list and "player" otherwise.
				if(_currentGiftId != 0) {
					if(_events == null || _privateMessageTarget == null) {
						Debug.LogWarning("PrivateChatroomPanel -- Unable to Log Item Gifting, no access to Game Event Service or Private Message Target");
					} else {
						_events.RecordItemGifting(_currentGiftId, _currentGiftAmount, "chat", _friendsService != null && _friendsService.GetFriend(_privateMessageTarget.LanroraTag) != null ? "friend" : "player");
					}
				}
				// Clears the staged gift without refunding it, because the items have now gone out
				// with the message.
				_currentGiftId = 0;
				_currentGiftAmount = 0;
			}
		}
	}

}
