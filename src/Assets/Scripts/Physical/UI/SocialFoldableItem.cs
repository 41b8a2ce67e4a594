/*
 * Turns the foldable item into a social panel holding emoji sending and a chat input bar. Opening
 * the fold shows the content and focuses the chat input; closing deselects the input and hides the
 * content. The fold closes on the close button, when the keyboard reports done, and on every
 * PanelManager panel change. The whole item hides while a listed blocking panel is shown, and
 * keyboard height changes move the content to that height.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using NShapeUI.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class SocialFoldableItem : BaseFoldableItem
    {
        [SerializeField, Header("Emoji")]
        private GameObject _emojiGroup;

        [SerializeField]
        private EmojiContainer _emojiContainer;

        [SerializeField]
        private Button _closePopupButton;

        [Header("Chat")]
        [SerializeField]
        private GameObject _chatGroup;

        [SerializeField]
        private ChatInputBar _chatInputBar;

        [SerializeField, Header("Visibility Control")]
        private List<PanelViewIdentifier> _visibilityBlockingPanels;

        protected override void Start()
        {
            // base.Start already calls this class's SetOpen with the default state, but the
            // content is hidden again at the end of Start either way.
            base.Start();

            if (_emojiContainer != null)
            {
                // Emoji taps go to SendEmoji, which ignores locked emojis and sends unlocked ones
                // as town chat messages by id.
                _emojiContainer.Setup(true, SendEmoji);
            }

            _closePopupButton.RemoveAllActions();
            _closePopupButton.AddAction(() => { SetOpen(false); });

            PanelManager.PanelChanged += OnPanelChanged;

            if (_nativeService != null)
            {
                _nativeService.KeyboardHeightChanged += OnKeyboardHeightChanged;
            }
            else
            {
                Debug.LogError("Native Service is null when initializing SocialFoldableItem.");
            }

            if (_chatInputBar != null && _chatInputBar.InputField != null)
            {
                _chatInputBar.InputField.KeyboardDone += OnKeyboardDone;
            }

            _contentParent.SetGameObjectActive(false);
        }

        protected override void OnDestroy()
        {
            PanelManager.PanelChanged -= OnPanelChanged;
            if (_nativeService != null)
            {
                _nativeService.KeyboardHeightChanged -= OnKeyboardHeightChanged;
            }
        }

        protected override void SetOpen(bool isOpen)
        {
            base.SetOpen(isOpen);

            // While the feature is locked, base.SetOpen has already shown the unlock panel, so the
            // content and chat bar are left untouched.
            if (!_featureAvailable)
            {
                return;
            }

            if (_chatInputBar != null)
            {
                if (!isOpen)
                {
                    // On closing, the bar is deselected before the content is hidden. On opening,
                    // the content is shown before the bar is selected.
                    _chatInputBar.DeselectInputBar(true);

                    _contentParent.SetGameObjectActive(isOpen);
                }
                else
                {
                    _contentParent.SetGameObjectActive(isOpen);
                    _chatInputBar.SelectInputBar();
                }
            }
        }

        private void SendEmoji(EmojiConfigData emojiData, bool emojiUnlocked)
        {
            if (!emojiUnlocked)
            {
                return;
            }

            if (emojiData == null)
            {
                Debug.LogError("IdlePanel -- Trying to send an Emoji with null data");
                return;
            }

            if (_chatService == null)
            {
                Debug.LogError("IdlePanel -- Unable to access Chat Service");
                return;
            }

            _chatService.SendTownChatMessage(emojiData.Id);
        }

        private void OnKeyboardDone()
        {
            SetOpen(false);
        }

        private void OnKeyboardHeightChanged(float height)
        {
            if (_contentParent != null)
            {
                // The reported keyboard height is used directly as the content's world-space y
                // position.
                _contentParent.transform.position = new Vector3(_contentParent.transform.position.x, height, _contentParent.transform.position.z);
            }
        }

        private void OnPanelChanged(PanelViewIdentifier panelId)
        {
            // Any panel change closes the fold. The item is then hidden if the new panel is in
            // _visibilityBlockingPanels and shown otherwise.
            SetOpen(false);

            gameObject.SetGameObjectActive(!_visibilityBlockingPanels.Contains(panelId));
        }
    }
}
