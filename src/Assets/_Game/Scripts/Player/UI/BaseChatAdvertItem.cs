/*
 * Base for chat advert rows that show another player's item offer. Setup stores the owner profile
 * and the advert payload, then SetupItemDisplay fills in the name, icon, amount and price from the
 * item's config. Derived classes can override either step, and the stored properties stay readable
 * by callers after setup.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Represents code behavior for 'other' Chat Advert Items.
    /// </summary>
    public abstract class BaseChatAdvertItem : AvatarMonoBehaviour
    {
        #region Serialized Fields
        
        [Header("Item details")]
        [SerializeField] protected TextMeshProUGUI _itemNameLabel;
        [SerializeField] protected Image _itemIcon;
        [SerializeField] protected TextMeshProUGUI _itemAmountLabel;
        [SerializeField] protected TextMeshProUGUI _itemPriceLabel;
        [SerializeField] protected RectTransform _soldIndicatorGroup;

        [Header("Label formatting templates")]
        [SerializeField] private string _itemAmountTextFormat = "x{0}";

        #endregion

        #region Properties

        public PlayerProfile OwnerProfile { get; protected set; }
        public ChatAdvertPayloadData AdvertData { get; protected set; }
        public ItemConfigData ItemConfigData { get; protected set; }

        #endregion
        
        #region Public Methods

        public virtual bool Setup(PlayerProfile ownerProfile, ChatAdvertPayloadData advertData)
        {
            // A null advert is allowed here. It is stored, and only the display step is skipped.
            if (ownerProfile == null || _config == null)
            {
                Debug.LogError("ChatAdvertOtherItem couldn't set up properly.");
                return false;
            }

            OwnerProfile = ownerProfile;
            AdvertData = advertData;
            SetupItemDisplay();
            return true;
        }

        #endregion

        #region Protected Methods

        protected virtual void SetupItemDisplay()
        {
            // Returns without changes when the data is missing or the item id is unknown, so the
            // labels keep their previous values.
            if (AdvertData == null)
            {
                return;
            }

            ItemConfigData item = _config.GetItem(AdvertData.ItemId);
            if (item == null)
            {
                return;
            }

            UIUtils.SetText(_itemNameLabel, item.Name);
            _itemIcon.SetSprite(item.IconPath);
            UIUtils.SetText(_itemAmountLabel, string.Format(_itemAmountTextFormat, AdvertData.ItemAmount.ToString()));
            UIUtils.SetText(_itemPriceLabel, AdvertData.Price.ToString());
        }

        #endregion
    }
}
