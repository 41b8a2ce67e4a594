#define UNITY_STANDALONE // built here as a standalone player, so the guard below holds as on every platform the game ships to
#if UNITY_EDITOR || UNITY_STANDALONE || UNITY_IOS || UNITY_ANDROID
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    using UI;
    using Network;

    public class GlobalChatroomPanel : ChatroomPanel
    {
        // ----------------------------------------------
        // Serialized Fields
        // ----------------------------------------------

        [Header("Chat advertisements")]

        [SerializeField]
        protected Button _openAdvertsButton;
        [SerializeField]
        protected ChatAdvertsContainer _advertsContainer;

        // ----------------------------------------------
        // Private and Protected Members
        // ----------------------------------------------

        private SaleSlotStateData _currentlyAdvertisedSlot;

        // ----------------------------------------------
        // Mono Methods
        // ----------------------------------------------

        public override void Setup()
        {
            base.Setup();

            // Subscribing to Chat service
            if (_chatService != null)
            {
                _chatService.SubscribeToGlobalChannel(OnChatMessageReceived, OnMessageSent, OnMessageHistoryReceived, OnChannelStatusChanged);

                SyncHistory();
            }
        }

        // ----------------------------------------------
        // Buttons Methods
        // ----------------------------------------------

        protected override void SetupButtons()
        {
            base.SetupButtons();

            _openAdvertsButton.RemoveAllActions();
            _openAdvertsButton.AddAction(() =>
            {
                ChangeContent(ChatContentIdentifier.ADVERTS);

                // Ensuring no item is pending to be posted
                _pendingChatItem.gameObject.SetGameObjectActive(false);
                _currentlyAdvertisedSlot = null;
                UpdateChatAdvertPanel(true);
            });
        }

        protected override void UpdateContent(ChatContentIdentifier currentContentId, ChatContentIdentifier previousContentId)
        {
            base.UpdateContent(currentContentId, previousContentId);

            // If the advertisement content is being set
            if (currentContentId == ChatContentIdentifier.ADVERTS)
            {
                if (previousContentId == ChatContentIdentifier.ADVERTS)
                    ChangeContent(ChatContentIdentifier.NONE);
                else
                {
                    _advertsContainer.gameObject.SetGameObjectActive(true);

                    // Setting Content to the start of the Scroll
                    if (_advertsContainer != null) ((RectTransform)_advertsContainer.transform).anchoredPosition = Vector2.zero;
                }
            }
            else // Turning off the content
            {
                _advertsContainer.gameObject.SetGameObjectActive(false);
            }
        }

        public void UpdateChatAdvertPanel(bool showOwnAdverts, PlayerProfile ownerProfile = null, ChatAdvertPayloadData advertData = null)
        {
            if (_advertsContainer == null) return;

            // Configuring scroll position
            RectTransform scrollRect = _advertsContainer.transform as RectTransform;
            if (scrollRect == null) return;
            // Setting Content to the start of the Scroll
            scrollRect.anchoredPosition = Vector2.zero;

            // Based on own profile
            if (showOwnAdverts)
                _advertsContainer.ShowOwnAdvertsSection(OnPostChatAdvertCallback);
            else // Showing another player's profile
                _advertsContainer.ShowOtherAdvertsSection(ownerProfile, advertData);
        }

        protected void OnPostChatAdvertCallback(SaleSlotStateData saleSlotData)
        {
            if (_playerDataService == null) return;

            // Cannot Post advert if Pending Item is null
            if (_pendingChatItem == null) return;

            _pendingChatItem.gameObject.SetGameObjectActive(true);
            _pendingChatItem.Setup(saleSlotData.ItemId, saleSlotData.ItemAmount, ResetCurrentlyAdvertisedSlot);
            _currentlyAdvertisedSlot = saleSlotData;

            // Moving Scroll to the bottom
            ScrollChatToBottom();
        }

        private void ResetCurrentlyAdvertisedSlot()
        {
            _currentlyAdvertisedSlot = null;
        }

        // ----------------------------------------------
        // Server Communication Methods
        // ----------------------------------------------

        protected override void SendMessageToChannel(ChatMessageData messageData)
        {
            if (_chatService == null || _playerDataService == null)
                return;

            // Checking if chat message is accompanied by an advert
            if (_currentlyAdvertisedSlot != null)
            {
                // Gem requirements
                const int POSTER_GEM_COST = 5;

                // If cannot afford, then do not post chat advert
                if (!_playerDataService.RemoveItem(ItemIdentifier.GEMS, POSTER_GEM_COST))
                    return;

                // Storing the time stamp
                _playerDataService.LastSlotAdvertiseTimeStamp = DateTime.UtcNow;

                // Setting slot state as advertised
                _currentlyAdvertisedSlot.IsAdvertised = true;

                // Updating chat advert panel
                UpdateChatAdvertPanel(true);

                // Recording Game Event
                if (_events == null)
                    Debug.LogWarning("Unable to Log Post Chat Ad event -- No access to GameEvent service");
                else
                {
                    List<KeyValueTuple> additionalData = new List<KeyValueTuple>
                    {
                        new KeyValueTuple { Key = (int)ItemIdentifier.GEMS, Value = POSTER_GEM_COST },
                    };
                    _events.RecordVirtualTransaction(TransactionSource.CHAT_ADVERTS, TransactionTarget.FLEA_MARKET_POST_AD, null, additionalData);
                }
            }

            // Cleaning up advert reference
            _currentlyAdvertisedSlot = null;

            // Hiding pending chat item
            _pendingChatItem.gameObject.SetGameObjectActive(false);

            // Proceeding to send message
            _chatService.SendGlobalMessage(messageData);
            // Adding the message to the UI
            base.SendMessageToChannel(messageData);
        }

        protected override void SyncHistory()
        {
            if (_chatService == null)
                return;

            // Retrieving messages from Chat Service
            List<ChatMessageData> retrievedMessages = _chatService.GetGlobalMessages();

            // If the message query was succesful
            if (retrievedMessages != null && retrievedMessages.Count > 0)
                OnMessageHistoryReceived(retrievedMessages);
            else // Otherwise, request message query to Chat Service
                _chatService.RequestGlobalMessageHistory();
        }

        // ----------------------------------------------
        // Chat Methods
        // ----------------------------------------------

        protected override void OnChatBubblePressed(BaseBubbleContentItem contentItem, ChatMessageData messageData, ChatMessagePayloadData payloadData)
        {
            // Not trying to Open the Advert from the Player himself
            if (messageData == null || !gameObject.activeSelf) return;
            if (payloadData.SenderProfile.Equals(_playerDataService.Profile)) return;

            // Clearing whatever is on the advert content
            ChangeContent(ChatContentIdentifier.NONE);

            // Want to show advert
            ChangeContent(ChatContentIdentifier.ADVERTS);
            var advertData = payloadData as ChatAdvertPayloadData;
            if (_advertsContainer != null && advertData != null)
                UpdateChatAdvertPanel(false, advertData.SenderProfile, advertData);
        }

        // ----------------------------------------------
        // Payload Methods
        // ----------------------------------------------

        protected override void AddMessagePayload(ref ChatMessageData messageData)
        {
            messageData.PayloadType = 3;

            // If there is no item being sold, then treat data as a regular text chat message
            if (_currentlyAdvertisedSlot == null || _playerDataService == null)
            {
                base.AddMessagePayload(ref messageData);
                return;
            }

            // Adding an advert paylaod
            messageData.Payload = SerializePayload(new ChatAdvertPayloadData
            {
                SenderProfile = _playerDataService.Profile,
                Message = ParseMessage(),
                AdvertStatus = ChatAdvertStatusIdentifier.NOT_SOLD,
                ItemId = _currentlyAdvertisedSlot.ItemId,
                ItemAmount = _currentlyAdvertisedSlot.ItemAmount,
                Price = _currentlyAdvertisedSlot.Price,
            });
        }
    }
}
#endif
