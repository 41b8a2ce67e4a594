namespace DraroZo.Avatar
{
    using System;
    using System.Collections.Generic;
    using DraroZo.Avatar.Utils;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Handles the construction menu display for Avatar building.
    /// </summary>
    public class ConstructionInfoPanel : BasePanel
    {
        #pragma warning disable 414, 649
        
        //time in seconds we check the validity of the current build position. We don't check this every frame for performance reasons.
        private const float BUILD_VALIDITY_CHECK_INTERVAL = 0.25f;

        // The number of icon components in the inspector that are supported.
        private const int MAX_SUPPORTED_REQUIRED_ITEMS    = 2;

        //current state we we're dragging the ghost.
        private DragAndDropGhostStateIdentifier _currentGhostState;

        [SerializeField]
        private IconWithText      _buildingInfo = null;
      
        [SerializeField]
        private IconWithText[]    _requiredItemGroups = null;

        [SerializeField]
        private TextMeshProUGUI   _timerLabel = null;
        
        [SerializeField]
        private PanelViewIdentifier _panelToShowAfter = PanelViewIdentifier.BUILD_OPTIONS;

        [SerializeField]
        private Button            _constructBuildingButton = null;

        [SerializeField]
        private Button            _rotateBuildingButton = null;

        [SerializeField]
        private Color             _constructionAllowedColor = Color.green;

        [SerializeField]
        private Color             _constructionObstructedColor = Color.red;

        [SerializeField]
        private GhostIndicator    _ghostIndicatorPrefab = null;

        [SerializeField]
        private DragAndDroppableItem _draggableConstructionItem = null;

        [SerializeField]
        private RectTransform     _worldConfirmationUI = null;
        
        [SerializeField]
        private Animator          _worldConfirmationUIAnimator = null;

        
        //indicates if the player has enough materials to get the construction done.
        private bool              _enoughResourcesAvailable;

        //Indicates how long ago we last checked the validity of the ghost tile.
        private float             _buildValidityCheckTimer;

        //List of tiles we're currently trying to build the selected structure on.
        private List<TileData>    _constructionGrid;       
        
        //reference to the tile the ghost currently resides on.
        private TileData          _ghostTileRef;  

        private Vector3           _ghostTilePosition;

        //Current rotation of the building. Ranges from 0 to 3.
        private int               _buildingRotation;

        //the ghost representing the potential build location.
        private GhostIndicator    _ghostIndicator;

        //reference to the render camera.
        private Camera            _renderCam;

        private int               _constructionGridSizeX;

        private int               _constructionGridSizeY;

        //Indicates whether the ghost is currently within an editable area or not.
        private bool              _validTile;
        #pragma warning restore 414, 649

        /***********************************************************************
        *                               MONOBEHAVIOR METHODS
        ***********************************************************************/

        /// <summary>
        /// Assert we've set up our references correctly. 
        /// </summary>
        private void Awake()
        {
            if (_requiredItemGroups == null ||
                _requiredItemGroups.Length < MAX_SUPPORTED_REQUIRED_ITEMS)
            {
                Debug.LogError("You're done goofed! Not enough references for Required Items groups");
            }

            InitializeReferences();
            InitializeEvents();

            GameObjectUtils.SetGameObjectActive(_ghostIndicator, false);
            GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
            _currentGhostState = DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST;
        }

        /// <summary>
        /// Periodically check if the current build position of the ghost is still valid.
        /// </summary>
        private void Update() 
        {
            switch (_currentGhostState)
            {
                case DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST:
                case DragAndDropGhostStateIdentifier.DRAGGING_GHOST:
                case DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST:
                    break;
                case DragAndDropGhostStateIdentifier.PLACED_GHOST:
                    if(_worldConfirmationUI!=null)
                    {
                        _worldConfirmationUI.position = _renderCam.WorldToScreenPoint(_ghostIndicator.Center);
                    }
                    _buildValidityCheckTimer -= Time.deltaTime;
                    if (_buildValidityCheckTimer < 0.0f)
                    {
                        CheckForBuildValidity(_ghostTileRef);
                        _buildValidityCheckTimer = BUILD_VALIDITY_CHECK_INTERVAL;
                    }
                    break;
            }
        }

        /***********************************************************************
        *                               INITIALIZATION METHODS
        ***********************************************************************/

        /// <summary>
        /// Initialize event handlers.
        /// </summary>
        private void InitializeEvents()
        {
            if (_draggableConstructionItem != null)
            {
                _draggableConstructionItem.DragAndDropBegun += OnConstructionItemDragAndDropBegun;
            }
            if (_ghostIndicator != null)
            {
                _ghostIndicator.DragAndDropUpdated += OnGhostIndicatorDragAndDropUpdated;
                _ghostIndicator.DragAndDropEnded   += OnGhostIndicatorDragAndDropEnded;
            }
        }

        /// <summary>
        /// Initialize additional references gathered from the scene.
        /// </summary>
        private void InitializeReferences()
        {
            if (_ghostIndicatorPrefab != null)
            {
                _ghostIndicator = Instantiate(_ghostIndicatorPrefab);
            }

            GameObject renderCamGO = GameObject.FindGameObjectWithTag("RenderCamera");
            if (renderCamGO != null)
            {
                _renderCam = renderCamGO.GetComponent<Camera>();
            }
        }
        /***********************************************************************
        *                               GHOST HANDLING METHODS
        ***********************************************************************/
        /// <summary>
        /// Switches to one of specified drag and drop states and configures the UI elements accordingly.
        /// </summary>
        /// <param name="newState"></param>
        public void SetGhostState(DragAndDropGhostStateIdentifier newState)
        {
            if (_currentGhostState == newState ||
                !_enoughResourcesAvailable)
            {
                return;
            }

            switch (newState)
            {
                case DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST:
                    GameObjectUtils.SetGameObjectActive(_ghostIndicator, false);
                    GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
                    _validTile = false;
                    _ghostTilePosition = Vector3.one * -1.0f;
                    break;
                case DragAndDropGhostStateIdentifier.DRAGGING_GHOST:
                case DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST:
                    GameObjectUtils.SetGameObjectActive(_ghostIndicator, true);
                    GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
                    if (_currentGhostState == DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST)
                    {
                        SetGhostRotation(0);
                    }
                    _validTile = false;
                    _ghostTilePosition = Vector3.one * -1.0f;
                    break;
                case DragAndDropGhostStateIdentifier.PLACED_GHOST:
                    GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, true);
                    if(_worldConfirmationUIAnimator!=null)
                    {
                        _worldConfirmationUIAnimator.SetTrigger("OnEnabled");
                    }
                    break;
            }


            _currentGhostState = newState;
        }

        /// <summary>
        /// Callback sent when the the ghost is dragged across the world by the player.
        /// </summary>
        /// <param name="input"></param>
        public void OnGhostIndicatorDragAndDropUpdated(DragAndDropInput input)
        {
            Vector3 oldTilePosition = _ghostTilePosition;
            UpdateGhostPosition(input.LastWorldHit.point);
            if (!Mathf.Approximately((oldTilePosition - _ghostTilePosition).sqrMagnitude, 0.0f))
            {
                GameObjectUtils.SetGameObjectActive(_ghostIndicator, !(_ghostTileRef == null));
                CheckForBuildValidity(_ghostTileRef);
                _ghostIndicator.SetColor(_validTile ? _constructionAllowedColor : _constructionObstructedColor);
            }
        }

        /// <summary>
        /// Callback sent when the ghost eveluates to a still position in the world.
        /// </summary>
        /// <param name="input"></param>
        public void OnGhostIndicatorDragAndDropEnded(DragAndDropInput input)
        {
            SetGhostState(DragAndDropGhostStateIdentifier.PLACED_GHOST);
        }

        /// <summary>
        /// Rotates the ghost indicator to the desired angle.
        /// </summary>
        /// <param name="rotation"></param>
        private void SetGhostRotation(int rotation)
        {
            _buildingRotation = rotation % 4;
            if (_ghostIndicator != null)
            {
                Vector3 previousCenter = _ghostIndicator.Center;
                _ghostIndicator.transform.eulerAngles = new Vector3(0.0f, ((float)_buildingRotation) * 90.0f, 0.0f);
                _ghostIndicator.transform.position += (previousCenter - _ghostIndicator.Center);
                UpdateGhostPosition(_ghostIndicator.transform.position);
                CheckForBuildValidity(_ghostTileRef);
                _ghostIndicator.SetColor(_validTile ? _constructionAllowedColor : _constructionObstructedColor);
            }

        }

        /// <summary>
        /// Rotate the ghost 90 degrees clockwise. Wraps around to zero if the player rotates over 3.
        /// </summary>
        private void RotateGhost()
        {
            SetGhostRotation(_buildingRotation + 1);
        }

        /// <summary>
        /// Updates the world position of the ghost indicator.
        /// </summary>
        /// <param name="newPosition"></param>
        private void UpdateGhostPosition(Vector3 newPosition)
        {
            _ghostTilePosition = newPosition;
            _ghostTileRef = _tileMapController.GetTileAt(ref _ghostTilePosition);
            _ghostIndicator.transform.position = _ghostTilePosition;
        }

        /***********************************************************************
        *                               INHERITED METHODS
        ***********************************************************************/
        /// <summary>
        /// On close, make sure the ghost indicator is no longer visible. 
        /// </summary>
        public override void Close()
        {
            base.Close();
            GameObjectUtils.SetGameObjectActive(_ghostIndicator, false);
            GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
        }
        /***********************************************************************
        *                               EVENT HANDLING METHODS
        ***********************************************************************/
       
        /// <summary>
        /// Initiates the drag and drop behaviour of the building ghost.
        /// </summary>
        /// <param name="input"></param>
        private void OnConstructionItemDragAndDropBegun(DragAndDropInput input)
        {
            _inputController.TransferDragAndDropStateTo(_ghostIndicator);
            SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
        }

        /***********************************************************************
        *                               CONSTRUCTION METHODS
        ***********************************************************************/

        /// <summary>
        /// Checks if the Ghost is currently in a location where we can build something at. If it is, generate a set of TileData we can build on.
        /// </summary>
        /// <param name="originTile"></param>
        private void CheckForBuildValidity(TileData originTile)
        {

            //assume by default that we don't have a valid build position.
            _validTile = false;
            if (_ghostIndicator == null || _tileMapController == null)
            {
                return;
            }

            //Generate a grid of tiles to build on, to see if we can fit the desired building on said tiles.
            _constructionGrid = _tileMapController.GetConstructionGridAt(originTile, _constructionGridSizeX, _constructionGridSizeY, _buildingRotation);
            
            //check if we have a tile at the chosen build position at all.
            if (_constructionGrid != null)
            {
                _validTile = true;

                //check every tile we're building on if it'll fit the desired building. If it doesn't, the construction is invalid.
                for (int i = 0; i < _constructionGrid.Count; ++i)
                {
                    if (_constructionGrid[i] == null || _constructionGrid[i].TileOccupied)
                    {
                        _validTile = false;
                        break;
                    }
                }
            }

        }

        /***********************************************************************
        *                               UI METHODS
        ***********************************************************************/

        /// <summary>
        /// Update the information regarding our desired construction.
        /// </summary>
        /// <param name="buildingId"></param>
        public void ShowConstructionInfo(int buildingId)
        {
            //clear out if we still have any on press events generated from the previous iteration.
            UIUtils.RemoveAllActions(_constructBuildingButton);
            UIUtils.RemoveAllActions(_rotateBuildingButton);
            
            if (_config == null || _playerDataService == null)
            {
                return;
            }

            BuildingConfigData buildingConfigData;
            buildingConfigData = _config.GetBuilding(buildingId);
            if (buildingConfigData == null)
            {
                return;
            }
            UIUtils.SetTextAndIcon(_buildingInfo, buildingConfigData.IconPath, buildingConfigData.Name);

            BuildingLevelConfigData firstLevelConfigData = buildingConfigData.GetLevel(1);
            if (firstLevelConfigData == null)
            {
                return;
            }


            List<ItemTuple> requiredItems   = firstLevelConfigData.RequiredItems;
            int             numRequiredItems = Mathf.Min(requiredItems.Count, MAX_SUPPORTED_REQUIRED_ITEMS);
            ItemConfigData  requiredItem    = null;
            int             itemCount       = 0;

            _enoughResourcesAvailable = true;

            // Iterate through all of the supported required items icons and set up the UI accordingly.
            for (int i = 0; i < MAX_SUPPORTED_REQUIRED_ITEMS; ++i)
            {
                // Figure out if we need to set up this icon or if it needs to be disabled due to no required items.
                if (i < requiredItems.Count)
                {
                    requiredItem    = _config.GetItem(requiredItems[i].Id);
                    itemCount       = _playerDataService.GetItemCount(requiredItems[i].Id);
                    if(requiredItem != null)
                    {
                        UIUtils.SetTextAndIcon(_requiredItemGroups[i], requiredItem.IconPath, string.Format("{0} / {1}", itemCount, requiredItems[i].Value));
                        GameObjectUtils.SetGameObjectActive(_requiredItemGroups[i], true);
                        if (itemCount < requiredItems[i].Value)
                        {
                            _enoughResourcesAvailable = false;
                        }
                        continue;
                    }
                }
                GameObjectUtils.SetGameObjectActive(_requiredItemGroups[i], false);
            }


            float constructionTime;
            if (firstLevelConfigData.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out constructionTime))
            {
                DateTime baseTime = System.DateTime.UtcNow;
                TimeSpan constructionSpan = baseTime.AddSeconds(constructionTime).Subtract(baseTime);
                UIUtils.SetText(_timerLabel, constructionSpan.GetTimeStringFromTimeSpan());
            }

            //add button press responses
            UIUtils.AddAction(_constructBuildingButton, () => ConstructBuilding(buildingConfigData, firstLevelConfigData));
            UIUtils.AddAction(_rotateBuildingButton, () => RotateGhost());

            _constructionGridSizeX = (buildingConfigData.BuildingSize != null) ? (int)buildingConfigData.BuildingSize.x : 2;
            _constructionGridSizeY = (buildingConfigData.BuildingSize != null) ? (int)buildingConfigData.BuildingSize.y : 2;


            if (_ghostIndicator != null)
            {
                _ghostIndicator.SetSize(_constructionGridSizeX, _constructionGridSizeY);
            }
        }
        /// <summary>
        /// Callback for when the build button is pressed. Finalizes the build position and spawns a construction site at the prescribed position.
        /// </summary>
        /// <param name="buildingConfigData"></param>
        /// <param name="firstLevelConfigData"></param>
        public void ConstructBuilding(BuildingConfigData buildingConfigData, BuildingLevelConfigData firstLevelConfigData)
        {
            if (_levelInstanceService == null)
            {
                return;
            }

            if (!_validTile ||
                _currentGhostState != DragAndDropGhostStateIdentifier.PLACED_GHOST)
            {
                return;
            }

            float constructionTime;
            if (!firstLevelConfigData.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out constructionTime))
            {
                return;
            }

            //get us the Builder building that finishes building the soonest.
            BuilderBuilding builderBuilding = GetBuilderClosestToCompletion();
            
            //check if we actually have a builder building. If we do not, we can still construct one if desired.
            //otherwise check if the building is available to build stuff.
            if(buildingConfigData.BuildingId != BuildingIdentifier.HOME)
            {
                if (builderBuilding == null || !builderBuilding.StateData.IsStateActive(BuildingStateIdentifier.IDLE))
                {
                    if(_panelManager != null)
                    {
                        // We don't have an idle builder hut build it

                        FreeBuilderPanel builderPanel = _panelManager.ShowPanel(PanelViewIdentifier.FREE_BUILDER, false, true, true) as FreeBuilderPanel;
                        if(builderPanel != null)
                        {
                            builderPanel.SetupBuilder(builderBuilding, () => AssignBuilder(buildingConfigData, firstLevelConfigData, builderBuilding));
                        }
                    }
                    if(_uifxManager != null)
                    {
                        // no builder feedback
                        _uifxManager.NoBuildersFeedback();
                    }
                    return;
                }
            }
    
            //we have an available building hut / we're constructing a builder hut
            AssignBuilder(buildingConfigData, firstLevelConfigData, builderBuilding);
        }   

        /// <summary>
        /// Assigns a chosen builder to the construction of the desired building.
        /// </summary>
        /// <param name="buildingConfigData"></param>
        /// <param name="firstLevelConfigData"></param>
        /// <param name="builder"></param>
        private void AssignBuilder(BuildingConfigData buildingConfigData, BuildingLevelConfigData firstLevelConfigData, BuilderBuilding builder)
        {

            //remove the required resources.
            bool resourcesRemoved = true;
            for (int i = 0; i < firstLevelConfigData.RequiredItems.Count; i++)
            {
                //if we encounter any problems, replenish everything we already removed and display an error.
                if (!_playerDataService.RemoveItem(firstLevelConfigData.RequiredItems[i].Id, firstLevelConfigData.RequiredItems[i].Value))
                {
                    resourcesRemoved = false;
                    for (int j = 0; j < i; j++)
                    {
                        _playerDataService.AddItem(firstLevelConfigData.RequiredItems[j].Id, firstLevelConfigData.RequiredItems[j].Value);
                    }
                    break;
                }
            }

            if (resourcesRemoved)
            {
                //we've got the resources required, we can build the damn thing for real now!
                _levelInstanceService.AddBuilding(buildingConfigData.Id, _constructionGrid, (CardinalRotationIdentifier)_buildingRotation, BuildingStateIdentifier.UNDER_CONSTRUCTION);
                
                if(_panelManager!=null)
                {
                    _panelManager.ShowPanel(_panelToShowAfter, false, true, true);
                }
                
            }
            else //insufficient resources
            {
                NotEnoughResourcesPanel notEnoughResourcesPanel = _panelManager.ShowPanel(PanelViewIdentifier.NOT_ENOUGH_RESOURCES) as NotEnoughResourcesPanel;
                if(notEnoughResourcesPanel!=null)
                {
                    
                    notEnoughResourcesPanel.ShowNotEnoughResources(firstLevelConfigData.RequiredItems, () => AssignBuilder(buildingConfigData, firstLevelConfigData, builder));
                }
                
            }
        }


        /// <summary>
        /// Returns a builder hut that can attempt to build /upgrade buildings.
        /// </summary>
        private BuilderBuilding GetBuilderClosestToCompletion()
        {
            List<BuilderBuilding> allBuilderHuts = BaseBuilding.GetAllBuildingsOfType<BuilderBuilding>(BuildingIdentifier.BUILDER_HOUSE);
            
            //early out if we don't have any builders at all.
            if(allBuilderHuts.Count==0)
            {
                return null;
            }

            BuilderBuilding builderHutClosestToBuilding = null;
            for (int i = 0; i < allBuilderHuts.Count; i++)
            {
                //set initial candidate
                if (builderHutClosestToBuilding == null)
                {
                    builderHutClosestToBuilding = allBuilderHuts[i];
                }
                //if this builder will finish its operation before the other construction crew, set it as the new candidate.
                else if(allBuilderHuts[i].GetTimeUntilFree() < builderHutClosestToBuilding.GetTimeUntilFree())
                {
                    builderHutClosestToBuilding = allBuilderHuts[i];
                }
                
            }

            return builderHutClosestToBuilding;
        }
    }
}
