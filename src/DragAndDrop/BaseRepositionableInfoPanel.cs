using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Services.Client;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Base class for all the item drag and drop related info panels (Building, item)
    /// </summary>
    public class BaseRepositionableInfoPanel : BaseObjectRepositionPanel, IInfoPanel
    {
        #region Fields
        [SerializeField]
        private TextMeshProUGUI _itemNameLabel = null;
        [SerializeField]
        private TextMeshProUGUI _itemDescriptionLabel = null;
        [SerializeField]
        private Image _itemIcon = null;
        [SerializeField]
        private Button _collectItemButton = null;

        /// <summary>
        /// Currently focused item config data.
        /// </summary>
        protected ItemConfigData _currentItem = null;
        /// <summary>
        /// The unique ID of the dragged reposition item.
        /// </summary>
        protected long _itemUniqueId = -1;
        #endregion

        #region Abstract + Virtual + Override Methods
        /// <summary>
        /// Unity Lifecycle - Awake()
        /// </summary>
        protected virtual void Awake()
        {
            UIUtils.RemoveAllActions(_collectItemButton);
            UIUtils.AddAction(_collectItemButton, CollectItem);
        }

        /// <summary>
        /// ANivasive override - Handle any panel controls.
        /// </summary>
        public override bool HandlePanelControlPressed(ClosedPanelControlIdentifier id)
        {
            if (id == ClosedPanelControlIdentifier.ITEM_COLLECT)
            {
                CollectItem();
                return false;
            }

            return true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Show Info for the provided Item ID.
        /// </summary>
        public virtual void ShowInfo(int infoId)
        {
            _itemUniqueId = -1;

            if (_config == null || _playerDataService == null || _levelInstanceService == null)
            {
                _currentItem = null;
                return;
            }

            _currentItem = _config.GetItem(infoId);

            if (_currentItem == null)
                return;

            UIUtils.SetText(_itemNameLabel, _currentItem.Name);
            UIUtils.SetText(_itemDescriptionLabel, _currentItem.Description);
            UIUtils.SetSprite(_itemIcon, _currentItem.IconPath);
            //Collect action only allowed if the item can be collected by others, or if the instance owner is the player themselves.
            bool showCollectButton = (_currentItem.CanBePickedUpByOthers || (_levelInstanceService.CurrentPermissions & PermissionsType.OWN) == PermissionsType.OWN);
            GameObjectUtils.SetGameObjectActive(_collectItemButton, showCollectButton);
        }

        /// <summary>
        /// Set the Unique Id of the Item to be shown.
        /// </summary>
        public void SetUniqueId(long uniqueId)
        {
            _itemUniqueId = uniqueId;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Set the currently visible Item state for collection.
        /// </summary>
        private void CollectItem()
        {
            if (_currentItem == null) return;

            int quantity = 1; // most things are quantity of 1

            _playerDataService.AddItem(_currentItem.Id, quantity, true);

            if (_events == null)
                Debug.LogWarning("BaseRepositionableInfoPanel -- Unable to Log Collect Gift, no access to GameEventService");
            else
                _events.RecordItemCollect(_currentItem.Id, quantity, "decoration");

            ItemStateData itemSD = _levelInstanceService.GetItem(_itemUniqueId);
            _levelInstanceService.RemoveItem(_itemUniqueId);

            if (_panelManager != null)
                _panelManager.ShowDefaultPanel();

            if (_soundEffectController != null)
                _soundEffectController.PlaySoundEffect(SoundEffectIdentifier.ITEM_COLLECTION, transform);
        }
        #endregion
    }
}
