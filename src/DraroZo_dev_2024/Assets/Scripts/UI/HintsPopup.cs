/*
 * A popup that fills a header, a description and an icon from a hint tuple. It can also show a
 * list of hint items built from item ids. Item views are kept in a pool that grows only when
 * needed and is reused across calls. Pooled views that are not needed are deactivated instead of
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class HintsPopup : BasePopup
    {
        [SerializeField]
        private Image _hintIcon;
        [SerializeField]
        private TextMeshProUGUI _hintHeaderLabel;
        [SerializeField]
        private TextMeshProUGUI _hintDescriptionLabel;
        [SerializeField]
        private GameObject _hintItemGroup;
        [SerializeField]
        private Transform _hintItemParent;
        [SerializeField]
        private BuildingHintItem _hintItemPrefab;

        // Hint Items pool
        private List<BuildingHintItem> _cachedHintItems;

        // ----------------------------------------------
        // Setup Methods
        // ----------------------------------------------

        public void SetupHintData(HintDataTuple hintData)
        {
            // Changing Labels and Icon
            _hintHeaderLabel.SetText(hintData.HintHeader);
            _hintDescriptionLabel.SetText(hintData.HintDescription);
            _hintIcon.SetSprite(hintData.HintIconPath);

            // Populating Hint Items
            bool showItems = hintData.HintItemIds != null && hintData.HintItemIds.Count > 0;
            // With a null or empty id list, the group is hidden and the pool is left untouched, so
            // old items stay inside the hidden group.
            _hintItemGroup.SetGameObjectActive(showItems);
            if (showItems)
            {
                // Instantiating a cache for Items
                if (_cachedHintItems == null)
                    _cachedHintItems = new List<BuildingHintItem>();

                // Reviewing Hint Item ID's to update/Instantiate Building Hint Items
                int cachedItemPosition = 0;
                BuildingHintItem hintItem;
                // cachedItemPosition moves forward only when an item's Setup succeeds, so a failed
                // slot is reused for the next id. For ids [a, b, c] where b fails, slot 0 gets a,
                // slot 1 fails on b and then gets c, and the position ends at 2. The trailing loop
                // then deactivates every slot from that position on, which also hides a slot left
                // behind by a failed last id.
                for (int i = 0; i < hintData.HintItemIds.Count; i++)
                {
                    // Pulling cached Hint item first
                    if (cachedItemPosition < _cachedHintItems.Count)
                    {
                        hintItem = _cachedHintItems[cachedItemPosition];
                    }
                    else // Then Instantiating when none is cached
                    { 
                        // A new view is created only once the pool is used up. It is added to the
                        // pool, so later calls reuse it.
                        hintItem = Instantiate(_hintItemPrefab);
                        if (hintItem != null)
                        {
                            hintItem.SetParent(_hintItemParent, false);
                            _cachedHintItems.Add(hintItem);
                        }
                    }

                    // Enabling Hint Item UI to Setup
                    hintItem.SetGameObjectActive(true);
                    if (hintItem != null && hintItem.Setup(hintData.HintItemIds[i]))
                    {
                        // Only Updating index
                        cachedItemPosition++;
                    }
                }
                
                // Free up remaining Hint Items in the cache
                for (; cachedItemPosition < _cachedHintItems.Count; cachedItemPosition++)
                    _cachedHintItems[cachedItemPosition].SetGameObjectActive(false);
            }
        }
    }
}
