/*
 * Binds one pose entry in a profile list: Setup always clears the button first, returns false for
 * null data, and otherwise sets the icon and makes the button pass this data back to the callback,
 * returning true. With a null callback the icon still shows but the button does nothing.
 */
using System;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class ProfileAnimationItem : AvatarMonoBehaviour
    {
        [SerializeField] private Image _poseIcon;
        [SerializeField] private Button _selectPoseButton;

        public bool Setup(ProfileAnimationConfigData animationData, Action<ProfileAnimationConfigData> selectPoseCallback)
        {
            _selectPoseButton.RemoveAllActions();

            if (animationData == null)
            {
                return false;
            }

            _poseIcon.SetSprite(animationData.IconPath);

            if (selectPoseCallback != null)
            {
                _selectPoseButton.AddAction(() =>
                {
                    selectPoseCallback(animationData);
                });
            }

            return true;
        }
    }
}
