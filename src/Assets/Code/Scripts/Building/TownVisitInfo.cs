/*
 * Fills a label and icon that say whose town is being visited, chosen once in Awake from the
 * current instance type. In the home instance, or with no instance service, the object is hidden.
 * NPC and common-area instances each use their own fixed text and sprite. Any other type puts the
 * owner profile's name into the format string and, when config is available, uses the small avatar
 * icon looked up by the owner's avatar id. With no owner profile the object is hidden as well.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class TownVisitInfo : AvatarMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _townNameLabel;
        [SerializeField]
        Image _townOwnerIcon;

        [SerializeField]
        Sprite _sarahTownSprite;
        [SerializeField]
        Sprite _commonAreaSprite;

        [SerializeField]
        string _playerTownNameTextFormat = "Visiting {0}'s Town";
        [SerializeField]
        string _sarahTownNameTextFormat = "Visiting Sarah's Town";
        [SerializeField]
        string _commonAreaTextFormat = "Visiting Common Area";

        void Awake()
        {
            if(_levelInstanceService == null || _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
            {
                GameObjectUtils.SetGameObjectActive(this.gameObject, false);
                return;
            }

            if(_levelInstanceService.CurrentInstanceType == InstanceType.NPC)
            {
                UIUtils.SetText(_townNameLabel, _sarahTownNameTextFormat);
                UIUtils.SetSprite(_townOwnerIcon, _sarahTownSprite);
            }
            else if(_levelInstanceService.CurrentInstanceType == InstanceType.COMMON)
            {
                UIUtils.SetText(_townNameLabel, _commonAreaTextFormat);
                UIUtils.SetSprite(_townOwnerIcon, _commonAreaSprite);
            }
            else if(_levelInstanceService.OwnerProfile != null)
            {	
                // For example, an owner whose Name is Builder1 turns the default format into
                // "Visiting Builder1's Town".
                UIUtils.SetText(_townNameLabel, string.Format(_playerTownNameTextFormat, _levelInstanceService.OwnerProfile.Name));
				
				if(_config != null)
				{
					AvatarTuple playerAvatarData = _config.GetPlayerAvatarData(_levelInstanceService.OwnerProfile.AvatarId);
					if(playerAvatarData != null)
					{
                    	UIUtils.SetSprite(_townOwnerIcon, playerAvatarData.SmallAvatarIconPath);
					}
				}
            }
			else
			{
				GameObjectUtils.SetGameObjectActive(this.gameObject, false);
			}
        }   
    }
}
