/*
 * Lists hat and mask decorations for a chosen statue and applies the one the player picks. Awake
 * places an empty choice with id 0 at the front of each list. ShowStatueInfo fills the entries
 * after it from the config categories, reusing item objects from earlier showings and hiding the
 * ones left over. Picking an entry calls the statue's change method. When that succeeds, it
 * refreshes the selection marker and amount label on every cached entry of that list. Both cached
 * lists keep the empty entry at index 0, which is why filling starts at index 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class StatueDecorationPanel : BasePanel
    {
        [SerializeField]
        private Transform                           _hatDecorationParent;

        [SerializeField]
        private Transform                           _maskDecorationParent;

        [SerializeField]
        private StatueDecorationItem                _statueDecorationItemPrefab;

        [SerializeField]
        private Sprite                              _emptyHatIcon;

        [SerializeField]
        private Sprite                              _emptyMaskIcon;

        //Internal
        private List<StatueDecorationItem>          _cachedHatDecorationItems;

        /// <summary>
        /// Same layout as the hat list: index 0 holds the empty entry from Awake and config entries
        /// follow.
        /// </summary>
        private List<StatueDecorationItem>          _cachedMaskDecorationItems;

        /// <summary>
        /// Target of all selections; stored even when null, in which case the selection handlers
        /// return without acting.
        /// </summary>
        private StatueItem                          _currentStatue;


        #region Monobehaviour
        private void Awake()
        {
            //Setup empty hat / mask
            if (_cachedHatDecorationItems == null)
            {
                _cachedHatDecorationItems = new List<StatueDecorationItem>();
            }
            StatueDecorationItem spawnedHatItem = SpawnDecorationItem(_hatDecorationParent);
            // Moved to the first sibling so the empty choice comes before all config entries under
            // the same parent.
            GameObjectUtils.SetSiblingIndex(spawnedHatItem, 0);
            if (spawnedHatItem != null)
            {
                // The empty entry selects id 0, the value CollectStatue in the landing panel
                // treats as nothing worn.
                spawnedHatItem.SetupEmpty(_emptyHatIcon, () => OnHatSelected(0));
                // Both branches leave the empty entry at index 0, the slot PopulateDecorationList
                // skips.
                if (_cachedHatDecorationItems.Count == 0)
                {
                    _cachedHatDecorationItems.Add(spawnedHatItem);
                }
                else
                {
                    _cachedHatDecorationItems.Insert(0, spawnedHatItem);
                }
            }

            if (_cachedMaskDecorationItems == null)
            {
                _cachedMaskDecorationItems = new List<StatueDecorationItem>();
            }
            StatueDecorationItem spawnedMaskItem = SpawnDecorationItem(_maskDecorationParent);
            GameObjectUtils.SetSiblingIndex(spawnedMaskItem, 0);
            if (spawnedMaskItem != null)
            {
                spawnedMaskItem.SetupEmpty(_emptyMaskIcon, () => OnMaskSelected(0));
                if (_cachedMaskDecorationItems.Count == 0)
                {
                    _cachedMaskDecorationItems.Add(spawnedMaskItem);
                }
                else
                {
                    _cachedMaskDecorationItems.Insert(0, spawnedMaskItem);
                }
            }
        }
        #endregion

        public void ShowStatueInfo(StatueItem statue)
        {
            _currentStatue = statue;
            if (statue == null)
            {
                return; 
            }

            if (_config == null)
            {
                return;
            }
            
            // get all headgear cosmetics
            List<ItemConfigData> hatDecorationDataList = _config.GetItemsFromCategory(ItemCategoryIdentifier.HAT);
            List<ItemConfigData> maskDecorationDataList = _config.GetItemsFromCategory(ItemCategoryIdentifier.MASK);

            // The statue's current hat and mask ids decide which entry in each list is marked
            // selected.
            PopulateDecorationList(hatDecorationDataList, ref _cachedHatDecorationItems, _hatDecorationParent, OnHatSelected, _currentStatue.CurrentHatId);
            PopulateDecorationList(maskDecorationDataList, ref _cachedMaskDecorationItems, _maskDecorationParent, OnMaskSelected, _currentStatue.CurrentMaskId);
        }

        #region Utils
        /// <summary>
        /// Takes the list by ref so a list created here is stored back into the caller's field.
        /// </summary>
        private void PopulateDecorationList(List<ItemConfigData> dataList, ref List<StatueDecorationItem> cachedItemsList, Transform decorationParent, Action<int> selectionCallback, int currentlySelectedDecorationId)
        {
            if (dataList == null || dataList.Count == 0)
            {
                return;
            }

            if (cachedItemsList == null)
            {
                cachedItemsList = new List<StatueDecorationItem>();
            }
            
            // Starts at 1 so the empty entry at index 0 is never overwritten.
            int index = 1;
            foreach (ItemConfigData decorationData in dataList)
            {
                if (decorationData == null)
                {
                    continue;
                }
                
                StatueDecorationItem item;
                // Entries from an earlier showing are reused in order before any new ones are
                // spawned.
                if (index < cachedItemsList.Count)
                {
                    item = cachedItemsList[index];
                }
                else
                {
                    item = SpawnDecorationItem(decorationParent);
                    if (item != null)
                    {
                        cachedItemsList.Add(item);
                    }
                }

                GameObjectUtils.SetGameObjectActive(item, true);
                // The index advances only when Setup succeeds, so a rejected entry's object is
                // reused by the next data entry; the foreach variable gives each callback its own
                // decorationData.
                if (item != null && item.Setup(decorationData.Id, () => selectionCallback.Invoke(decorationData.Id)))
                {
                    ++index;
                }
            }

            // Hides everything from the current index on, including a slot whose last Setup
            // failed; a cache of 5 with 2 accepted entries ends at index 3 and hides indices 3 and
            // 4.
            for (; index < cachedItemsList.Count; ++index)
            {
                GameObjectUtils.SetGameObjectActive(cachedItemsList[index], false);
            }

            // Every cached entry, the empty one included, receives the current id to update its
            // marker.
            foreach (StatueDecorationItem item in cachedItemsList)
            {
                item.ToggleSelectionIndicator(currentlySelectedDecorationId);
            }
        }

        private StatueDecorationItem SpawnDecorationItem(Transform decorationParent)
        {
            StatueDecorationItem spawnedItem = Instantiate(_statueDecorationItemPrefab);
            GameObjectUtils.SetParent(spawnedItem, decorationParent, false);

            return spawnedItem;
        }
        #endregion

        #region Events
        private void OnHatSelected(int selectedHatId)
        {
            if (_currentStatue == null)
            {
                return;
            }
            
            // Markers and amount labels are refreshed only when the statue accepts the change,
            // leaving the list untouched on failure.
            if (_currentStatue.ChangeHat(selectedHatId, true))
            {
                foreach (StatueDecorationItem item in _cachedHatDecorationItems)
                {
                    item.ToggleSelectionIndicator(selectedHatId);
                    item.UpdateAmountLabel();
                }
            }
        }

        private void OnMaskSelected(int selectedMaskId)
        {
            if (_currentStatue == null)
            {
                return;
            }
            
            // Same rule as hats: the mask list is refreshed only when the change is accepted.
            if (_currentStatue.ChangeMask(selectedMaskId, true))
            {
                foreach (StatueDecorationItem item in _cachedMaskDecorationItems)
                {
                    item.ToggleSelectionIndicator(selectedMaskId);
                    item.UpdateAmountLabel();
                }
            }
        }
        #endregion
    }
}
