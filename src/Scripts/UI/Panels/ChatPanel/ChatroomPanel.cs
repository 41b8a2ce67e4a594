/*
 * Base chat panel that manages a bottom content area, either the keyboard or the emoji picker,
 * under the input bar, and turns typed text into message bubbles. ChangeContent records which
 * content is active and looks up its height in _chatContentInfo. Each Update then eases the layout
 * element's height toward that target and moves and resizes the viewport to match. Keyboard
 * heights from the native service are converted to canvas units and stored as the KEYBOARD entry.
 * Sending runs CreateChatMessage, then AddMessagePayload (emoji keyword swap and JSON), then
 * SendMessageToChannel. Derived panels supply history sync and bubble presses and feed received
 * messages in through the protected handlers.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;
using Newtonsoft.Json;

using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	public abstract partial class ChatroomPanel : AvatarMonoBehaviour
	{
		/// <summary>
		/// verticalNormalizedPosition is 0 at the bottom, so a value within 5% of it counts as
		/// scrolled to the bottom.
		/// </summary>
		private const float SCROLL_TO_BOTTOM_THRESHOLD = 0.05f;

		[Header("Bottom content")]
		[SerializeField]
		private List<ChatContentInfo> _chatContentInfo = new List<ChatContentInfo>();
		
		[SerializeField] 
		private float _contentTransitionDuration = 0.1f;
		
		[SerializeField]
		private float _defaultContentHeight = 432f;
		
		[SerializeField]
		protected float _keyboardCloseThreshold = 50f;

		[SerializeField] 
		private bool _showRemotePlayerInfo;

		[SerializeField]
		protected PendingChatItem _pendingChatItem;

		[Header("Connection Indicator")] 
		[SerializeField]
		protected RealTimeChatConnectionIndicator _channelConnectionIndicator;

		[Header("Message bubbles")]
		[SerializeField]
		protected RectTransform _messageBubbleParent;
		[SerializeField]
		private ChatBubbleItem _localChatBubbleItemPrefab;
		[SerializeField]
		private ChatBubbleItem _remoteChatBubbleItemPrefab;

		[Header("Scroll rects, viewports and contexts")]
		[SerializeField]
		protected AvatarScrollRect _chatScrollRect;
		[SerializeField]
		protected RectTransform _viewPortRect;
		[SerializeField]
		private RectTransform _tabContainerRect;

		[Header("Chat Input bar")]
		[SerializeField]
		protected RectTransform _chatInputBarRect;
		[SerializeField]
        protected AvatarInputFieldTMPro _inputField;
		[SerializeField]
		protected Button _sendMessageButton;
		[SerializeField]
		protected LayoutElement _bottomContentGroup;

		[Header("Emojis")]
		[SerializeField]
		protected Button _emojiButton;
		[SerializeField]
		protected EmojiContainer _emojiContainer;

		/// <summary>
		/// Keyed by MessageId. Only bubbles whose Setup returned true are stored here.
		/// </summary>
		protected Dictionary<string,ChatBubbleItem> _chatBubbles;
		protected List<EmojiConfigData> _allEmojis;
		
		private ChatContentIdentifier _currentContentIdentifier;
		private ChatContentInfo _currentContentInfo;
		private CanvasScaler _canvasScaler;
		private Vector2 _chatInputBarOriginalPosition;
		/// <summary>
		/// Viewport position and size captured in Awake. UpdateViewport always computes its targets
		/// as offsets from these, never from the current values.
		/// </summary>
		private Vector2 _viewPortOriginalPosition;
		private Vector2 _viewPortOriginalSize;
		private Vector2 _chatContentOriginalPosition;

		protected virtual void Awake()
		{
			_currentContentIdentifier = ChatContentIdentifier.NONE;
			_currentContentInfo = null;
			// Must run before any Update moves the viewport, or the animated state would be stored
			// as the original.
			StoreOriginalPositions();
			var currentKeyboardHeight = 0f;
			if (_nativeService == null)
			{
				Debug.LogError("ChatroomPanel -- Unable to access native service");
			}
			else
			{
				currentKeyboardHeight = _nativeService.KeyboardHeight;
				_nativeService.KeyboardHeightChanged += OnKeyboardHeightChanged;
			}

			// Runs even without the native service, so a KEYBOARD entry (height 0) always exists.
			OnKeyboardHeightChanged(currentKeyboardHeight);
		}

		private void OnEnable()
		{
			if (_inputField != null)
			{
				_inputField.KeyboardOpened += OnKeyboardOpened;
			}

			if (_chatScrollRect != null)
			{
				_chatScrollRect.PointerUp += OnPointerUp;
			}
			
			GameObjectUtils.SetGameObjectActive(_pendingChatItem, false);
			
			// Resetting to NONE closes the keyboard if it was the last content and hides the emoji
			// container.
			ChangeContent(ChatContentIdentifier.NONE);

			if (_bottomContentGroup != null)
			{
				// Snaps the area shut instead of easing it, so the panel reopens collapsed.
				_bottomContentGroup.minHeight = _bottomContentGroup.preferredHeight = 0f;
			}

			ScrollChatToBottom();
		}	
		
		private void Update()
		{
			if (_messageBubbleParent == null || _chatInputBarRect == null || _viewPortRect == null || _bottomContentGroup == null)
			{
				Debug.LogError($"ChatroomPanel -- Unable to reposition content, missing reference(s)");
				return;
			}
			
			// Speed in units per second. It is multiplied by deltaTime in both update methods.
			var contentAdjustmentSpeed = _defaultContentHeight / _contentTransitionDuration;
			UpdateContentGroup(contentAdjustmentSpeed);
			UpdateViewport(contentAdjustmentSpeed);
		}
		
		private void OnDisable()
		{
			if (_inputField != null)
			{
				_inputField.KeyboardOpened -= OnKeyboardOpened;
			}

			if (_chatScrollRect != null)
			{
				_chatScrollRect.PointerUp -= OnPointerUp;
			}
		}

		protected virtual void OnDestroy()
		{
			if (_nativeService != null)
			{
				_nativeService.KeyboardHeightChanged -= OnKeyboardHeightChanged;
			}
		}
		
		public virtual void Setup()
		{
			SetupBottomContent();
			SetupButtons();

			if (_config != null)
			{
				_allEmojis = _config.GetAllEmojis();
			}
		}

		protected void StoreOriginalPositions()
		{
			if (_chatInputBarRect != null)
			{
				_chatInputBarOriginalPosition = _chatInputBarRect.anchoredPosition;
			}

			if (_viewPortRect != null)
			{
				_viewPortOriginalPosition = _viewPortRect.anchoredPosition;
				_viewPortOriginalSize = _viewPortRect.sizeDelta;
			}

			if (_messageBubbleParent != null)
			{
				_chatContentOriginalPosition = _messageBubbleParent.anchoredPosition;
			}
		}

		protected virtual void SetupButtons()
		{
			// Clearing first keeps repeated Setup calls from stacking duplicate handlers.
			_sendMessageButton.RemoveAllActions();
			_sendMessageButton.AddAction(TrySendMessage);
			
			_emojiButton.RemoveAllActions();
			// Acts as a toggle: UpdateContent switches back to NONE when EMOJI is chosen twice in
			// a row.
			_emojiButton.AddAction(() => ChangeContent(ChatContentIdentifier.EMOJI));
		}

		protected virtual void SetupBottomContent()
		{
			if (_emojiContainer != null)
			{
				_emojiContainer.Setup(false, AddEmoji);
			}
			
			GameObjectUtils.SetSiblingIndex(_chatInputBarRect, 0);
			// Both are moved to index 0 in turn, so the pending item ends up first and the input
			// bar second.
			_pendingChatItem.SetSiblingIndex(0);
		}
		
		protected void ScrollChatToBottom()
		{
			// Force canvas to update after any mid-frame changes that would be visually appreciated
			Canvas.ForceUpdateCanvases();

			if (_chatScrollRect != null)
			{
				// (0,0) is the bottom-left of the scroll content.
				_chatScrollRect.normalizedPosition = Vector2.zero;
			}
			else
			{
				Debug.LogError("Null ref: Couldn't scroll the chat panel to the bottom");
			}
		}

		private void UpdateContentGroup(float contentAdjustmentSpeed)
		{
			// NONE keeps the target at zero, so the area collapses.
			var targetContentHeight = 0f;
			if (_currentContentIdentifier != ChatContentIdentifier.NONE)
			{
				if (_currentContentInfo == null)
				{
					Debug.LogWarning($"Current Content ID is {_currentContentIdentifier} but no content info available, using default height");
					targetContentHeight = _defaultContentHeight;
				}
				else
				{
					targetContentHeight = _currentContentInfo.ContentHeight;	
				}
			}

			// Moves at most speed × deltaTime per frame, for example 4320 × 0.016 ≈ 69 units.
			// Larger gaps take several frames.
			var newPreferredHeight = Mathf.MoveTowards(_bottomContentGroup.preferredHeight, targetContentHeight, 
				contentAdjustmentSpeed * Time.deltaTime);
			// Min and preferred height are kept equal so the layout cannot shrink the area below
			// the animated value.
			_bottomContentGroup.preferredHeight = _bottomContentGroup.minHeight = newPreferredHeight;
		}
		
		private void UpdateViewport(float contentAdjustmentSpeed)
		{
			var contentHeight = _bottomContentGroup.preferredHeight;

			var originalPosition = _viewPortOriginalPosition;
			var originalSize = _viewPortOriginalSize;
			
			// A visible pending item adds its own height to the offset the viewport is moved by.
			var pendingItemHeight = _pendingChatItem != null && _pendingChatItem.gameObject.activeSelf ? 
				((RectTransform)_pendingChatItem.transform).sizeDelta.y : 0f;
			contentHeight += pendingItemHeight;
			
			var sizeAndPositionOffset = new Vector2(0f, contentHeight);
			// The viewport is raised and shortened only once messages, bottom content, input bar
			// and pending item fill it. For example, an offset of 300 raises y by 300 and cuts the
			// height by 300. Otherwise it eases back to its original rect.
			if (_messageBubbleParent.sizeDelta.y + contentHeight + _chatInputBarRect.sizeDelta.y + pendingItemHeight >= _viewPortRect.sizeDelta.y)
			{
				originalPosition += sizeAndPositionOffset;
				originalSize -= sizeAndPositionOffset;
			}
			
			// Store the normalized ratio so that we can set it afterwards
			var normalizedScrollVector = _chatScrollRect.normalizedPosition;
			
			_viewPortRect.anchoredPosition = Vector2.MoveTowards(_viewPortRect.anchoredPosition, originalPosition, contentAdjustmentSpeed * Time.deltaTime);
			_viewPortRect.sizeDelta = Vector2.MoveTowards(_viewPortRect.sizeDelta, originalSize, contentAdjustmentSpeed * Time.deltaTime);

			// Keep the ratio independent of the anchoring height
			_chatScrollRect.normalizedPosition = normalizedScrollVector;
		}

		public void ChangeContent(ChatContentIdentifier contentId)
		{
			var lastContent = _currentContentIdentifier;
			_currentContentIdentifier = contentId;
			// Find returns null when no entry matches. For anything but NONE, UpdateContentGroup
			// then falls back to the default height.
			_currentContentInfo = _chatContentInfo.Find(info => info.ContentId == contentId);
			UpdateContent(_currentContentIdentifier, lastContent);
		}
		
		protected virtual void UpdateContent(ChatContentIdentifier currentContentId, ChatContentIdentifier previousContentId)
		{
			// Leaving KEYBOARD for any other content closes the on-screen keyboard.
			if (previousContentId == ChatContentIdentifier.KEYBOARD && currentContentId != ChatContentIdentifier.KEYBOARD && _inputField != null)
			{
				_inputField.CloseKeyboard();
			}

			if (currentContentId == ChatContentIdentifier.EMOJI)
			{
				if (previousContentId == ChatContentIdentifier.EMOJI)
				{
					// The recursive call runs UpdateContent again with EMOJI as the previous
					// content and NONE as the current one, which takes the else branch and hides
					// the container.
					ChangeContent(ChatContentIdentifier.NONE);
				}
				else
				{
					GameObjectUtils.SetGameObjectActive(_emojiContainer, true);
					if (_emojiContainer != null)
					{
						((RectTransform)_emojiContainer.transform).anchoredPosition = Vector2.zero;
					}
				}
			}
			else
			{
				GameObjectUtils.SetGameObjectActive(_emojiContainer, false);
			}
		}
		
		private void OnPointerUp(Vector2 pointerDelta)
		{
			// Squared lengths avoid a square root. With a threshold of 50, a delta of (30,40) has
			// length exactly 50 and still counts as a tap.
			if (Vector2.SqrMagnitude(pointerDelta) <= _keyboardCloseThreshold * _keyboardCloseThreshold)
			{
				ChangeContent(ChatContentIdentifier.NONE);
			}
		}

		private void OnKeyboardOpened()
		{
			ChangeContent(ChatContentIdentifier.KEYBOARD);
		}

		private void OnKeyboardHeightChanged(float currentKeyboardHeight)
		{
			// A height of zero (keyboard closed) is stored unchanged, without conversion.
			if (currentKeyboardHeight > 0f)
			{
				if (_canvasScaler == null)
				{
					// Looked up by scene object name only once, then cached.
					_canvasScaler = GameObjectUtils.GetComponentFromSceneObject<CanvasScaler>("MainCanvas");
					Debug.LogError("Found scaler? " + (_canvasScaler != null));
				}

				// Screen pixels become canvas units through the scaler. The tab container height
				// is then subtracted; for example, 600 canvas units with a 100-unit tab bar gives
				// 500.
				currentKeyboardHeight = CoordUtils
					.ScreenToCanvasSpace(_canvasScaler, new Vector2(0f, currentKeyboardHeight)).y;
				if (_tabContainerRect == null)
				{
					Debug.LogWarning($"ChatroomPanel -- Setting keyboard height without info about tab container rect, weird offset issues might occur");
				}
				else
				{
					currentKeyboardHeight -= _tabContainerRect.sizeDelta.y;
				}
			}
			
			var keyboardInfo = _chatContentInfo.Find(info => info.ContentId == ChatContentIdentifier.KEYBOARD);
			if (keyboardInfo == null)
			{
				// The first call creates the KEYBOARD entry, which later calls update in place.
				_chatContentInfo.Add(new ChatContentInfo{ContentId = ChatContentIdentifier.KEYBOARD, ContentHeight = currentKeyboardHeight});
			}
			else
			{
				keyboardInfo.ContentHeight = currentKeyboardHeight;
			}

			// When the keyboard is the active content, its height is updated too, so the next
			// Update eases toward the new value.
			if (_currentContentInfo != null && _currentContentInfo.ContentId == ChatContentIdentifier.KEYBOARD)
			{
				_currentContentInfo.ContentHeight = currentKeyboardHeight;
			}
		}
		
		protected void AddEmoji(EmojiConfigData emojiData, bool emojiUnlocked)
		{
			// Locked emojis and missing input do nothing.
			if (emojiData == null || !emojiUnlocked || _inputField == null)
			{
				return;
			}
			
			// The emoji id is appended at the end of the text, not at the caret.
			_inputField.text += emojiData.EmojiId;
		}
		
		private void TrySendMessage()
		{
			var messageData = CreateChatMessage();
			AddMessagePayload(ref messageData);
			
			// An empty input after emoji parsing sends nothing and leaves the field as it is.
			if (String.IsNullOrEmpty(messageData.Payload))
			{
				return;
			}
			
			SendMessageToChannel(messageData);
			if (_inputField != null)
			{
				// The field is cleared only after a message has been sent.
				_inputField.text = string.Empty;
			}
		}

		private ChatMessageData CreateChatMessage()
		{
			if (_playerDataService == null)
			{
				return null;
			}
			
			var messageData = new ChatMessageData
			{
				PlayerProfile = _playerDataService.Profile
			};

			return messageData;
		}

		protected virtual void AddMessagePayload(ref ChatMessageData messageData)
		{
			messageData.PayloadType = (int) ChatPayloadType.MESSAGE;

			var message = ParseMessage();
			if (String.IsNullOrEmpty(message))
			{
				// A null payload tells TrySendMessage to abort the send.
				messageData.Payload = null;
			}
			else
			{
				messageData.Payload = SerializePayload(new ChatMessagePayloadData
				{
					SenderProfile = _playerDataService.Profile,
					Message = message
				});
			}
		}
		
		protected string ParseMessage()
		{
			var message = _inputField != null ? _inputField.text : string.Empty;
			ParseEmojis(ref message);

			return message;
		}
		
		/// <summary>
		/// Replaces every occurrence of each keyword with its emoji id, going through emojis in
		/// list order, so text added by one replacement can match a later keyword. Entries not
		/// flagged for chat, or lacking an id or keywords, are skipped.
		/// </summary>
		private void ParseEmojis(ref string text)
		{
			if (_allEmojis == null || string.IsNullOrEmpty(text))
			{
				return;
			}
			
			foreach (var emojiData in _allEmojis)
			{
				if (!emojiData.AvailalbleInChat)
				{
					continue;
				}
				
				if (string.IsNullOrEmpty(emojiData.EmojiId) || emojiData.Keywords == null || emojiData.Keywords.Count == 0)
				{
					continue;
				}

				foreach (var keyword in emojiData.Keywords)
				{
					if (text.Contains(keyword))
					{
						text = text.Replace(keyword, emojiData.EmojiId);
					}
				}
			}
		}

		protected virtual void SendMessageToChannel(ChatMessageData messageData)
		{
			// By default the panel only shows the local message at once as a pending bubble;
			// derived panels override this to send it.
			SetupChatBubble(messageData, true);
			ScrollChatToBottom();
		}
		
		protected string SerializePayload(ChatMessagePayloadData payloadData)
		{
			return JsonConvert.SerializeObject(payloadData);
		}
		
		private void ShowChatMessage(ChatMessageData message)
		{
			// Deleted messages create or update no bubble, but one already shown for that id stays
			// as it is.
			if (message.Deleted)
			{
				return;
			}

			SetupChatBubble(message, false);
		}

		private void SetupChatBubble(ChatMessageData messageData, bool pending)
		{
			if (messageData.PlayerProfile == null || _playerDataService == null)
			{
				return;
			}
			
			if (_chatBubbles == null)
			{
				_chatBubbles = new Dictionary<string, ChatBubbleItem>();
			}

			if (!_chatBubbles.ContainsKey(messageData.MessageId))
			{
				// The local or remote prefab is chosen by comparing the message's profile with the
				// local player's profile.
				var bubbleItemPrefab =
					(messageData.PlayerProfile.Equals(_playerDataService.Profile))
					? _localChatBubbleItemPrefab
					: _remoteChatBubbleItemPrefab;
				
				
				var chatBubble = UnityEngine.Object.Instantiate(bubbleItemPrefab);
				if (chatBubble != null)
				{
					chatBubble.SetParent(_messageBubbleParent, false);
					var showBubble = chatBubble.Setup(messageData, _showRemotePlayerInfo, pending, OnChatBubblePressed);
					// The return value of Setup decides visibility. A rejected bubble stays
					// instantiated but inactive and is not stored, so a later message with the
					// same id creates a new instance.
					if (showBubble)
					{
						_chatBubbles.Add(messageData.MessageId, chatBubble);
					}
					
					GameObjectUtils.SetGameObjectActive(chatBubble, showBubble);
				}
			}
			else
			{
				// An existing bubble is set up again, for example when a pending local message is
				// confirmed, and its visibility follows the new result.
				GameObjectUtils.SetGameObjectActive(_chatBubbles[messageData.MessageId],
					_chatBubbles[messageData.MessageId].Setup(messageData, _showRemotePlayerInfo, pending, OnChatBubblePressed));
			}
		}

		protected void OnChatMessageReceived(ChatMessageData message)
		{
			var scrollAtBottom = false;
			if (_chatScrollRect != null)
			{
				// Checked before the bubble is added, since the new content would change the
				// normalized position.
				scrollAtBottom = _chatScrollRect.verticalNormalizedPosition <= SCROLL_TO_BOTTOM_THRESHOLD;
			}
			
			ShowChatMessage(message);

			if (scrollAtBottom)
			{
				ScrollChatToBottom();
			}
		}
		
		protected virtual void OnMessageSent(string response)
		{
		}
		
		protected void OnMessageHistoryReceived(List<ChatMessageData> messages)
		{
			// A failure is logged, not rethrown. Messages after the failing one are not shown and
			// the final scroll is skipped.
			try
			{
				for (var index = 0; index < messages.Count; index++)
				{
					ShowChatMessage(messages[index]);
				}

				if (GameConfig.DebugAllFlag)
				{
					Debug.Log($"Sync History done: {messages.Count} messages processed");
				}

				ScrollChatToBottom();
			}
			catch (Exception e)
			{
				Debug.LogError("SyncHistory error:" + e.Message);
			}
		}

		protected void OnChannelStatusChanged(string channelName, bool isInitialized, bool hasChannelConnection, bool hasPresence)
		{
			if (_channelConnectionIndicator != null)
			{
				// Only the connection flag reaches the indicator. The other status arguments are
				// ignored here.
				_channelConnectionIndicator.UpdateIndicator(hasChannelConnection);
			}
		}

		protected abstract void SyncHistory();

		/// <summary>
		/// Used by derived ChatPanels to execute specific behaviour for the custom chat bubbles 
		/// </summary>
		protected abstract void OnChatBubblePressed(BaseBubbleContentItem contentItem, ChatMessageData messageData, ChatMessagePayloadData payloadData);
	}
}
