/*
 * Adapts the chatroom panel to a bot conversation. It listens to the chat service's static
 * BotMessageReceived event, replays the service's stored bot messages on Setup, and sends through
 * SendBotMessage, echoing each sent message locally.
 */
using DraroZo.Services.Client;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class BotChatroomPanel : ChatroomPanel
    {
        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake and removed in OnDestroy, so bot messages reach the panel for
            // its whole lifetime, not only while it is open.
            ChatService.BotMessageReceived += OnChatMessageReceived;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ChatService.BotMessageReceived -= OnChatMessageReceived;
        }

        public override void Setup()
        {
            base.Setup();
            SyncHistory();
        }

        protected override void SyncHistory()
        {
            if (_chatService != null)
            {
                List<ChatMessageData> chatHistory = _chatService.BotChatMessages;
                // A null or empty history is skipped, so OnMessageHistoryReceived never gets an
                // empty list from here.
                if (chatHistory != null && chatHistory.Count > 0)
                {
                    OnMessageHistoryReceived(chatHistory);
                }
            }
        }

        protected override void SendMessageToChannel(ChatMessageData messageData)
        {
            if (_chatService != null)
            {
                // The base send runs before the bot send. Nothing is sent or echoed when no chat
                // service is available.
                base.SendMessageToChannel(messageData);
                _chatService.SendBotMessage(messageData);
                OnChatMessageReceived(messageData); // Show the sent message as a local bubble
            }
        }

        /// <summary>
        /// Left empty, so pressing a bubble in the bot chat has no effect.
        /// </summary>
        protected override void OnChatBubblePressed(BaseBubbleContentItem contentItem, ChatMessageData messageData, ChatMessagePayloadData payloadData)
        {
        }
    }
}
