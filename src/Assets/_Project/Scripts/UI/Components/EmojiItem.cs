/*
 * An emoji grid cell that shows a locked or unlocked icon from player data. Its button sends the
 * emoji to a callback, and the button is interactable only when the emoji is unlocked.
 */
using System;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class EmojiItem : AvatarMonoBehaviour
	{
		[SerializeField]
		private Button _sendEmojiButton = null;

		[SerializeField]
		private Image _emojiLockedIcon = null;
		[SerializeField]
		private Image _emojiIcon = null;

		public bool Setup(EmojiConfigData emojiData, Action<EmojiConfigData, bool> sendEmojiCallback)
		{
			// Cleared before the null checks, so a failed setup leaves no stale callback on a
			// reused cell.
			_sendEmojiButton.RemoveAllActions();

			if (emojiData == null || _playerDataService == null)
			{
				return false;
			}

			// The unlock state is read once here. The callback below passes this captured value,
			// not a fresh lookup at click time.
			bool emojiUnlocked = _playerDataService.IsEmojiUnlocked(emojiData.Id);
			_emojiLockedIcon.SetGameObjectActive(!emojiUnlocked);
			_emojiIcon.SetGameObjectActive(emojiUnlocked);

			_emojiIcon.SetSprite(emojiData.IconPath);
			_sendEmojiButton.SetInteractable(emojiUnlocked);

			if (sendEmojiCallback != null)
			{
				_sendEmojiButton.AddAction(() => { sendEmojiCallback(emojiData, emojiUnlocked); });
			}

			return true;
		}
	}
}
