/*
 * Fills a tooltip for a producible item, showing either a locked view with the level needed or an
 * unlocked view with the name, production time, amount produced and each required item. Required
 * items appear as rows from a pool kept across calls, and each row is colored by whether the
 * player's current count covers the amount. Setup returns before triggering the Open animation if
 * the player data service or the row prefab is missing.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class ProducedItemTooltip : AvatarMonoBehaviour
    {
        #region Private Member Variables

        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(ProducedItemTooltip));
        [SerializeField]
        private Animator _animator;
        [Header("Locked Group")]
        [SerializeField]
        private GameObject _lockedGroup;
        [SerializeField]
        private TextMeshProUGUI _unlockLevelLabel;
        [SerializeField]
        [Header("Unlocked Group")]
        private GameObject _unlockedGroup;
        [SerializeField]
        private TextMeshProUGUI _producedItemNameLabel;
        [SerializeField]
        private IconWithText _requiredItemPrefab;
        [SerializeField]
        private Transform _requiredItemParent;
        [SerializeField]
        private TextMeshProUGUI _productionTimeLabel;
        [SerializeField]
        private TextMeshProUGUI _producedAmountLabel;
        /// <summary>
        /// Rows created so far, reused by index on later calls; rows beyond the current list are
        /// hidden rather than destroyed.
        /// </summary>
        private List<IconWithText> _cachedRequiredItems;

        /// <summary>
        /// Amount text color when the player has fewer items than required; _enoughItemsColor is
        /// used otherwise.
        /// </summary>
        [SerializeField]
        private Color _notEnoughItemsColor = Color.red;
        [SerializeField]
        private Color _enoughItemsColor = new Color32(95, 49, 34, 255);
        [SerializeField]
        private string _requiredAmountFormat = "{0}/{1}";
        [SerializeField]
        private string _producedAmountFormat = "x{0}";

        #endregion


        #region Public Functions

        public void Setup(SyncedProductData productData)
        {
            if(_playerDataService == null)
            {
                _logger.Error("Unable to access PDS");
                return;
            }

            if(_requiredItemPrefab == null)
            {
                _logger.Error("Required Item Prefab is null");
                return;
            }

            AnimatorUtils.SetTrigger(_animator, "Open");
            _animator.UpdateAnimator(0f);

            // The two groups are mutually exclusive, but every label below is filled in either
            // case.
            GameObjectUtils.SetGameObjectActive(_lockedGroup, !productData.Unlocked);
            GameObjectUtils.SetGameObjectActive(_unlockedGroup, productData.Unlocked);

            _unlockLevelLabel.SetText(productData.RequiredLevel.ToString());
            _producedItemNameLabel.SetText(productData.ProducedItemName);
            // ProductionTime is truncated to whole seconds: 90.7 becomes 90, a span of 1 minute 30
            // seconds.
            _productionTimeLabel.SetText(new System.TimeSpan(0, 0, (int)productData.ProductionTime).GetTimeStringFromTimeSpan(true));
            _producedAmountLabel.SetText(string.Format(_producedAmountFormat, productData.ProducedItemAmount));

            if(_cachedRequiredItems == null)
            {
                _cachedRequiredItems = new List<IconWithText>();
            }

            int cachedRequiredItemsIndex = 0;
            // RequiredItemIds, RequiredItemAmounts and RequiredItemIconPaths are read at the same
            // index, so they act as parallel arrays, with the ids' length setting the row count.
            for(int i = 0; i < productData.RequiredItemIds.Length; i++)
            {
                IconWithText instance;
                if(cachedRequiredItemsIndex < _cachedRequiredItems.Count)
                {
                    instance = _cachedRequiredItems[cachedRequiredItemsIndex];
                }
                else
                {
                    instance = Instantiate(_requiredItemPrefab);
                    if(instance != null)
                    {
                        _cachedRequiredItems.Add(instance);
                        instance.SetParent(_requiredItemParent, false);
                    }
                }

                instance.SetGameObjectActive(true);

                int currentItems = _playerDataService.GetItemCount(productData.RequiredItemIds[i]);

                // Owning 3 of a required 5 shows "3/5" in the not-enough color; owning 5 or more
                // uses the enough color.
                bool enoughItems = currentItems >= productData.RequiredItemAmounts[i];
                instance.SetTextAndIcon(productData.RequiredItemIconPaths[i],
                                        string.Format(_requiredAmountFormat, currentItems, productData.RequiredItemAmounts[i])
                                                .GetColoredText(enoughItems ? _enoughItemsColor : _notEnoughItemsColor));

                if(instance != null)
                {
                    cachedRequiredItemsIndex++;
                }
            }

            // Hides pooled rows left over from a previous call that had more required items.
            for(; cachedRequiredItemsIndex < _cachedRequiredItems.Count; cachedRequiredItemsIndex++)
            {
                _cachedRequiredItems[cachedRequiredItemsIndex].SetGameObjectActive(false);
            }
        }

        #endregion
    }
}
