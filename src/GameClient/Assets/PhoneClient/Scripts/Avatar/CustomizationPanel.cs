namespace DraroZo.Avatar
{
    using System.Collections.Generic;
    using DraroZo.Avatar.Utils;
    using UnityEngine;

    /// <summary>
    /// Concrete implementation of the building panel. Displays the customization options available to the player.
    /// </summary>
    public class CustomizationPanel : BaseBuildingPanel 
    {
        #pragma warning disable 414, 649
        [SerializeField]
        private CustomizationItem         _customizationItemPrefab = null;

        [SerializeField]
        private Transform                 _customizationItemParent = null;

        //keeps track of the instantiated customizations. We need to keep these alive since they are dependent on popup states.
        private List<CustomizationItem>   _cachedCustomizationItems;
        #pragma warning restore 414, 649


        /***********************************************************************
        *                               INHERITED METHODS
        ***********************************************************************/
        /// <summary>
        /// Display the choices available to the player.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            if(_config == null || _playerDataService == null)
            {
                return;
            }

            if(_cachedCustomizationItems == null)
            {
                _cachedCustomizationItems = new List<CustomizationItem>();
            }

            List<CustomizationData> allCustomizations = _config.GetAllCustomizations();
            allCustomizations.Sort();

            int numActiveCustomizations = 0;
            CustomizationItem itemRef = null;
            foreach (CustomizationData data in allCustomizations)
            {
                if(numActiveCustomizations < _cachedCustomizationItems.Count)
                {
                    itemRef = _cachedCustomizationItems[numActiveCustomizations];
                }
                else //we don't have enough presistent instances instantiated, spawn a new instance.
                {
                    itemRef = Instantiate(_customizationItemPrefab);
                    itemRef.SetParent(_customizationItemParent, false);
                    if (itemRef != null)
                    {
                        _cachedCustomizationItems.Add(itemRef);
                    }
                    
                }
                GameObjectUtils.SetGameObjectActive(itemRef, true);
                if (itemRef != null && itemRef.Setup(data, SelectCustomization))
                {
                    //only increment the amount of active items if setup of the customization was successful.
                    ++numActiveCustomizations;
                }
                
            }

            //disable all remaining cached panel items.
            for(; numActiveCustomizations<_cachedCustomizationItems.Count; ++numActiveCustomizations)
            {
                GameObjectUtils.SetGameObjectActive(_cachedCustomizationItems[numActiveCustomizations], false);
            }

            UpdateSelectionIndicators(_playerDataService.CustomizationId);
        }
        /***********************************************************************
        *                               OTHER METHODS
        ***********************************************************************/
        /// <summary>
        /// When a customization is chosen, update the player data to reflect the users choice.
        /// </summary>
        /// <param name="customizationData"></param>
        private void SelectCustomization(CustomizationData customizationData)
        {
            if (customizationData == null ||
                _playerDataService == null)
            {
                return;
            }

            _playerDataService.ChangeCustomization(customizationData.CustomizationId);
            UpdateSelectionIndicators(customizationData.CustomizationId);
        }

        /// <summary>
        /// Toggles the selection indicators of all customization options based on the currently selected option.
        /// </summary>
        /// <param name="currentCustomizationId"></param>
        private void UpdateSelectionIndicators(int currentCustomizationId)
        {
            if (_cachedCustomizationItems == null ||
                _cachedCustomizationItems.Count == 0)
            {
                return;
            }

            foreach (CustomizationItem item in _cachedCustomizationItems)
            {
                item.ToggleSelectionIndicator(currentCustomizationId);
            }
        }
    }
}
