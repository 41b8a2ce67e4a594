using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Represents a container class used to show an item that has recently been unlocked
    /// </summary>
    public abstract class BaseUnlockItem : AvatarMonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] protected Image _icon;
        [SerializeField] protected TextMeshProUGUI _amountLabel;
        [SerializeField] protected TextMeshProUGUI _nameLabel;

        #endregion

        #region Public Methods

        public abstract void Setup(int upgradeId, int amount, bool isNew);

        #endregion
    }
}
