/*
 * Fills an NPC comment dialog from config: the chat message for an entry id, and the NPC's name
 * and large avatar icon for a character id, then sets the content's scale to zero.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using DraroZo.Avatar.Utils;
using TMPro;

namespace DraroZo.Avatar
{
    public class NPCCommentDialog : AvatarMonoBehaviour {
		[SerializeField]
		private RectTransform _contentParent = null;
		[SerializeField]
		private Image _NPCImage = null;
		[SerializeField]
		private TextMeshProUGUI _NPCName = null;
		[SerializeField]
		private TextMeshProUGUI _message = null;
        
		public void Setup(CharacterIdentifier npcId,int npcChatEntryId) {
			// Changes nothing when config is missing or the entry id is zero or negative.
			if (_config == null || npcChatEntryId <= 0) { return; }

			// get our NPC chat source
            NPCChatConfigData chatConfig = _config.GetNPCChatEntry(npcChatEntryId);
            if (chatConfig != null)
            {
                _message.SetText(chatConfig.Message);

            }

			NPCConfigData npc = _config.GetNPC (npcId);
			// An unknown NPC keeps the message set above but skips the portrait, the name and the
			// scale change.
			if (npc == null) {
				return;
			}
			AvatarTuple avatarData = _config.GetAvatarForCharacter (npcId);
			if (avatarData != null) {
				_NPCImage.SetSprite (avatarData.LargeAvatarIconPath);
			}

			_NPCName.SetText (npc.Name);
			if (_contentParent != null) {
				// A zero scale draws the content at no visible size.
				_contentParent.localScale = Vector3.zero;
			}
        } 
    }
}
