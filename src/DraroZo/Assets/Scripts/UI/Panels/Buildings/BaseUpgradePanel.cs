/*
 * Keeps a pool of unlock item instances under _upgradeItemParent and lets subclasses fill them one
 * at a time through ProcessUpgradeItem. SetupUpgradeItems reuses cached instances before it
 * creates new ones and hides any that are left over. Repeated calls therefore never grow the pool
 * beyond the largest amount requested.
 */
using System.Collections.Generic;
using DraroZo.Avatar.MapElements.Buildings;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
    public abstract class BaseUpgradePanel : BaseBuildingPanel
    {
        [SerializeField] private Transform _upgradeItemParent;
        [SerializeField] private BaseUnlockItem _upgradeItemPrefab;

        protected BaseBuilding _building;        
        protected List<BaseUnlockItem> _cachedUpgradeItems;

        protected abstract bool ProcessUpgradeItem(BaseUnlockItem upgradeItem, int currentIndex);

        public virtual void SetupUpgradePanel(BaseBuilding building)
        {
            // The building info is applied before _building is stored.
            SetBuildingInfo(building);
            
            _building = building;
        }

        protected void SetupUpgradeItems(int amount)
        {
            if (_cachedUpgradeItems == null)
            {
                _cachedUpgradeItems = new List<BaseUnlockItem>();
            }

            BaseUnlockItem upgradeItem;
            int itemCount = 0;
            for (int i = 0; i < amount; i++)
            {
                if (itemCount < _cachedUpgradeItems.Count)
                {
                    upgradeItem = _cachedUpgradeItems[itemCount];
                }
                else
                {
                    upgradeItem = Instantiate(_upgradeItemPrefab);
                    if (upgradeItem != null)
                    {
                        upgradeItem.SetParent(_upgradeItemParent, false);
                        _cachedUpgradeItems.Add(upgradeItem);
                    }
                }

                upgradeItem.SetGameObjectActive(true);

                // A rejected item does not advance itemCount, so the next pass retries its slot.
                // Example: amount 3 with only the second item rejected fills slots 0 and 1, and
                // the trailing loop hides slot 2 onward.
                if (ProcessUpgradeItem(upgradeItem, itemCount))
                {
                    itemCount++;
                }
            }

            // Hides every cached item past the last accepted one.
            for (; itemCount < _cachedUpgradeItems.Count; itemCount++)
            {
                _cachedUpgradeItems[itemCount].SetGameObjectActive(false);
            }
        }
    }
}
