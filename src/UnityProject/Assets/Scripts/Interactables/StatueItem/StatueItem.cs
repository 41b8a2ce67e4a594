using System.Collections.Generic;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Statue Item.
	/// </summary>
	public class StatueItem : BaseItem
	{
        /// <summary>
        /// The parent we place the hats in.
        /// </summary>
        [SerializeField] private Transform _hatParent;
        
        /// <summary>
        /// The parent we place the masks in.
        /// </summary>
        [SerializeField] private Transform _maskParent;

        /// <summary>
        /// The current hat.
        /// </summary>
        private GameObject _currentHatObject;

        /// <summary>
        /// The current mask.
        /// </summary>
        private GameObject _currentMaskObject;

        /// <summary>
        /// Decoration look up.
        /// </summary>
        private Dictionary<int, GameObject> _decorationLookup;
        
        /// <summary>
        /// Current Hat Id.
        /// </summary>
        public int CurrentHatId
        {
	        get
	        {
		        return _statueStateData != null ? 
			        _statueStateData.CurrentHatId : -1;
	        }
	        set
	        {
		        if (_statueStateData != null)
		        {
			        _statueStateData.CurrentHatId = value;
		        }
	        }
        }

        /// <summary>
        /// Current Mask Id.
        /// </summary>
        public int CurrentMaskId
        {
	        get
	        {
		        return _statueStateData != null ? 
			        _statueStateData.CurrentMaskId : -1;
	        }
	        set
	        {
		        if (_statueStateData != null)
		        {
			        _statueStateData.CurrentMaskId = value;
		        }
	        }
        }
        
        /// <summary>
        /// Gets the Statue State Data.
        /// </summary>
        private StatueStateData _statueStateData
        {
            get { return _itemStateData as StatueStateData; }
        }
        
		/// <summary>
		/// Setups this item.
		/// </summary>
		/// <param name="itemStateData">The item state data.</param>
		protected override void Setup(ItemStateData itemStateData)
		{
            base.Setup(itemStateData);

            // If the state data is null abort.
            if (_statueStateData == null)
            {
	            return;
            }
            
            // Disable objects.
            _currentHatObject.SetGameObjectActive(false);
            _currentMaskObject.SetGameObjectActive(false);
            
            // Spawn and place hat.
            _currentHatObject = SpawnDecoration(_hatParent, CurrentHatId, false);

            // Spawn and place mask.
            _currentMaskObject = SpawnDecoration(_maskParent, CurrentMaskId, false);
        }
        
        /// <summary>
        /// Gets the state data for the plot.
        /// </summary>
        /// <returns>The state data.</returns>
        protected override ItemStateData GetStateData()
        {
	        if (_levelInstanceService != null)
	        {
		        Debug.LogFormat("StatueItem -- Getting State Data for Client with UID {0}", _uniqueId);

		        return _levelInstanceService.GetStatue(_uniqueId, false);
	        }
            
	        Debug.LogError("StatueItem -- Unable to Access LIS");
	        return null;
        }
        
		/// <summary>
		/// Handles the interaction locally for this item for the target.
		/// </summary>
		/// <param name="permissions">The permissions.</param>
		protected override void HandleTargetHandleInteract(PermissionsType permissions)
        {
            base.HandleTargetHandleInteract(permissions);
            
            // If the panel manager is null abort.
            if (_panelManager == null)
            {
	            return;
            }
            
            // If we own the plot show the plot panel.
            if ((permissions & PermissionsType.OWN) == PermissionsType.OWN)
            {
                StatueLandingPanel statueLandingPanel = _panelManager.ShowPanel(PanelViewIdentifier.STATUE_LANDING, false, false, true) as StatueLandingPanel;
                
                if (statueLandingPanel != null)
	            {
		            statueLandingPanel.ShowStatueInfo(this);
	            }
            }
            else
            {
	            // Show the item info.
	            ItemInfoPanel itemInfoPanel = _panelManager.ShowInfoPanel(PanelViewIdentifier.ITEM_INFO, _itemStateData.ItemId, false, false) as ItemInfoPanel;
	            if (itemInfoPanel != null)
	            {
		            itemInfoPanel.SetUniqueId(_itemStateData.UniqueId);
	            }
            }
        }

        /// <summary>
        /// Updates the statue with transform information and database ids for decorations.
        /// </summary>
        /// <param name="xCoord">The x coordinate.</param>
        /// <param name="yCoord">The y coordinate.</param>
        /// <param name="xCoords">The x coords.</param>
        /// <param name="yCoords">The y coords.</param>
        /// <param name="position">The position.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="hatId">The hat identifier.</param>
        /// <param name="maskId">The mask identifier.</param>
        public void UpdateStatue(int xCoord, int yCoord, int[] xCoords, int[] yCoords, Vector3 position, int rotation, int hatId, int maskId)
        {
            if (isServer == false)
            {
                Debug.LogError("StatueItem -- UpdateStatue called on Client");
                return;
            }

            RpcUpdateStatue(xCoord, yCoord, xCoords, yCoords, position, rotation, hatId, maskId);
            HandleUpdateStatue(xCoord, yCoord, xCoords, yCoords, position, rotation, hatId, maskId);
        }

        /// <summary>
        /// Rpcs the update statue.
        /// </summary>
        /// <param name="xCoord">The x coordinate.</param>
        /// <param name="yCoord">The y coordinate.</param>
        /// <param name="xCoords">The x coords.</param>
        /// <param name="yCoords">The y coords.</param>
        /// <param name="position">The position.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="hatId">The hat identifier.</param>
        /// <param name="maskId">The mask identifier.</param>
        [ClientRpc]
        private void RpcUpdateStatue(int xCoord, int yCoord, int[] xCoords, int[] yCoords, Vector3 position, int rotation, int hatId, int maskId)
        {
            HandleUpdateStatue(xCoord, yCoord, xCoords, yCoords, position, rotation, hatId, maskId);
        }
        
        /// <summary>
        /// Handles the update statue.
        /// </summary>
        /// <param name="xCoord">The x coordinate.</param>
        /// <param name="yCoord">The y coordinate.</param>
        /// <param name="xCoords">The x coords.</param>
        /// <param name="yCoords">The y coords.</param>
        /// <param name="position">The position.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="hatId">The hat identifier.</param>
        /// <param name="maskId">The mask identifier.</param>
        private void HandleUpdateStatue(int xCoord, int yCoord, int[] xCoords, int[] yCoords, Vector3 position, int rotation, int hatId, int maskId)
        {
            HandleUpdateItem(xCoord, yCoord, xCoords, yCoords, position, rotation);
            
            // Disable objects.
            _currentHatObject.SetGameObjectActive(false);
            _currentMaskObject.SetGameObjectActive(false);

            // update state of hat & mask
            CurrentHatId = hatId;
            CurrentMaskId = maskId;

            // Spawn and place hat.
            _currentHatObject = SpawnDecoration(_hatParent, CurrentHatId, false);
            
            // Spawn and place mask.
            _currentMaskObject = SpawnDecoration(_maskParent, CurrentMaskId, false);
        }

        /// <summary>
        /// Changes the Hat Decoration.
        /// </summary>
        public bool ChangeHat(int hatItemId, bool updateStatueData = true)
        {
            if (hatItemId == CurrentHatId || _playerDataService == null || (hatItemId != 0 && _playerDataService.GetItemCount(hatItemId) < 1))
            {
                return false;
            }

            _currentHatObject.SetGameObjectActive(false);
            _currentHatObject = SpawnDecoration(_hatParent, hatItemId, true);

            // refund the exisiting item assuming it's not nothing
            if (CurrentHatId != 0)
            {
                _playerDataService.AddItem(CurrentHatId, 1, true);
            }

            CurrentHatId = hatItemId;

            // if there is UI to update also update the server
            if (updateStatueData)
            {
                UpdateStatueData();
            }

            return true;
        }

        /// <summary>
        /// Changes the Mask Decoration.
        /// </summary>
        public bool ChangeMask(int maskItemId, bool updateStatueData = true)
        {
            if (maskItemId == CurrentMaskId || _playerDataService == null || (maskItemId != 0 && _playerDataService.GetItemCount(maskItemId) < 1))
            {
                return false;
            }

            _currentMaskObject.SetGameObjectActive(false);
            _currentMaskObject = SpawnDecoration(_maskParent, maskItemId, true);

            // refund the exisiting item assuming it's not nothing
            if (CurrentMaskId != 0)
            {
                _playerDataService.AddItem(CurrentMaskId, 1, true);
            }

            CurrentMaskId = maskItemId;

            // if there is UI to update also update the server
            if (updateStatueData)
            {
                UpdateStatueData();
            }

            return true;
        }

        /// <summary>
        /// Updates the statue with the current hat and mask ids.
        /// </summary>
        private void UpdateStatueData()
        {
            if (_levelInstanceService == null || _statueStateData == null)
            {
	            return;
            }
            
            _levelInstanceService.UpdateStatue(_statueStateData.UniqueId, CurrentHatId, CurrentMaskId);
        }
        
        /// <summary>
        /// Spawns the decoration and places it under the parent.
        /// </summary>
        /// <param name="decorationParent">The decoration parent.</param>
        /// <param name="decorationId">The decoration identifier.</param>
        /// <param name="reduceFromInventory">If true, reduce from inventory.</param>
        private GameObject SpawnDecoration(Transform decorationParent, int decorationId, bool reduceFromInventory)
        {
            if (decorationId == 0 || decorationParent == null || _config == null || _playerDataService == null)
            {
	            return null;
            }

            if (_decorationLookup == null)
            {
                _decorationLookup = new Dictionary<int, GameObject>();
            }
            
            // If the decorations is set to be reduced from inventory make sure there is one.
            if (reduceFromInventory && !_playerDataService.RemoveItem(decorationId, 1))
            {
                return null;
            }
            
            // If the look already contains the object, activate and return it.
            if (_decorationLookup.ContainsKey(decorationId))
            {
                _decorationLookup[decorationId].SetGameObjectActive(true);
                return _decorationLookup[decorationId];
            }

            // Get the item.
            ItemConfigData decoration = _config.GetItem(decorationId);
            if (decoration == null)
            {
                return null;
            }

            // Spawn decoration and place it.
            GameObject gameObject = GameObjectUtils.InstantiateResource(decoration.PrefabPath, decorationParent.position, decorationParent.rotation);
            if (gameObject != null)
            {
                // Assign the hat to the hat parent.
                gameObject.SetParent(decorationParent, true);
                
                // Remove the base item if it is there.
                BaseItem baseItem = gameObject.GetComponentInChildren<BaseItem>();
                if (baseItem != null)
                {
                    Destroy(baseItem);
                }
                
                _decorationLookup.Add(decorationId, gameObject);
            }

            // Activate the decoration and return it.
            gameObject.SetGameObjectActive(true);
            return gameObject;
        }
    }
}
