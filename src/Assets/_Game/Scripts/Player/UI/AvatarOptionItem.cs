/*
 * One selectable avatar tile. Setup binds the avatar data and a click callback, and
 * ToggleSelectionIndicator marks the tile when its avatar id matches the current one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Container class to represent a selectable avatar in the AvatarManagementPanel
    /// </summary>
    public class AvatarOptionItem : AvatarMonoBehaviour
    {

        #region SerializedFields

        [SerializeField] private Image _avatarIcon;
        [SerializeField] private Button _selectAvatarButton;
        [SerializeField] private GameObject _avatarSelectedIndicator;

        #endregion

        #region Private Fields

        private AvatarTuple _avatarData;

        #endregion

        #region Public Methods
        public bool Setup(AvatarTuple avatarData, Action<AvatarTuple> selectAvatarCallback)
        {
            // Old listeners are removed first, so a reused tile never fires the previous avatar's
            // callback, even when Setup then returns false for null data.
            UIUtils.RemoveAllActions(_selectAvatarButton);
            _avatarData = avatarData;
            if (_avatarData == null)
            {
                return false;
            }
            _avatarIcon.SetSprite(_avatarData.SmallAvatarIconPath);
            if (selectAvatarCallback != null)
            {
                // The lambda captures the avatarData argument, so the callback receives the tuple
                // this tile was set up with.
                UIUtils.AddAction(_selectAvatarButton, () => selectAvatarCallback(avatarData));
            }
            return true;
        }

        public void ToggleSelectionIndicator(int currentAvatarId)
        {
            // A tile that failed Setup keeps its indicator in whatever state it had.
            if (_avatarData == null)
            {
                return;
            }
            _avatarSelectedIndicator.SetGameObjectActive(_avatarData.AvatarId == currentAvatarId);
        }

        #endregion

    }
}
