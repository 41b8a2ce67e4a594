/*
 * Drives a tile painting tutorial that loops until the map has free room for a chosen building.
 * The check stage finishes the event at once if a dependency or the building config is missing, or
 * if a free area of the building's size already exists. Otherwise it picks the painting guide when
 * the player owns grass tiles and the eraser guide when not. Each guide's completion callback
 * sends the event back to the check stage, so guides repeat until the check passes.
 */
using UnityEngine;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    ///     An event that starts the tile painting tutorial click guides.
    /// </summary>
    public class OnboardingTilePaintingEvent : BaseOnboardingEvent
    {
        /// <summary>
        /// Cast from _stateData.CurrentStage: 0 checks, 1 and 2 run a guide, and 3 equals
        /// _stageAmount and ends the event.
        /// </summary>
        private enum EventStageIdentifier
        {
            CHECK_BUILDING_REQUIREMENTS,
            TILE_PAINTING_GUIDE,
            TILE_ERASER_GUIDE,
            BUILDING_REQUIREMENTS_VALID,
        }
        
        /// <summary>
        ///     The click guide set used for the tile painting tutorial.
        /// </summary>
        private const int TILE_PAINTING_GUIDE_ID = 0;
        
        /// <summary>
        /// Cached after the first lookup, so the repeated checks after each guide do not query the
        /// config again.
        /// </summary>
        private BuildingConfigData _building;
        
        public OnboardingTilePaintingEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }
        
        protected override int _stageAmount => 3;

        protected override void HandleStageChange()
        {
            EventStageIdentifier currentStage = (EventStageIdentifier)_stateData.CurrentStage;
            switch (currentStage)
            {
                case EventStageIdentifier.CHECK_BUILDING_REQUIREMENTS:
                    if (_eventManager.TileMapController == null)
                    {
                        Debug.LogErrorFormat("Tile map controller is null when attempting to initiate a tile painting event. Skipping.");
                        SetStage(_stageAmount);
                        return;
                    }
                    
                    if (_eventManager.Config == null)
                    {
                        Debug.LogErrorFormat("GCS is null when attempting to initiate a tile painting event. Skipping.");
                        SetStage(_stageAmount);
                        return;
                    }
                    
                    if (_eventManager.OnboardingManager == null)
                    {
                        Debug.LogErrorFormat("Onboarding Manager is null when attempting to initiate a tile painting event. Skipping.");
                        SetStage(_stageAmount);
                        return;
                    }

                    if (_building == null)
                    {
                        _building = _eventManager.Config.GetBuilding(_targetId);
                    
                        if (_building == null)
                        {
                            Debug.LogErrorFormat("Building {0} not found when attempting to initiate a tile painting event. Skipping.", _targetId);
                            SetStage(_stageAmount);
                            return;
                        }
                    }
                    
                    // Size components are truncated by the int casts, so a size of 2.9 by 3.0
                    // checks a 2 by 3 grid.
                    SerializableVector2i buildingSize = new SerializableVector2i((int)_building.BuildingSize.x, (int)_building.BuildingSize.y);
                
                    // A tile counts as free only when it is unoccupied, unobstructed and
                    // unpolluted; finding a grid of such tiles ends the event without any guide.
                    if (_eventManager.TileMapController.HasValidTileGrid(buildingSize, (tile) => tile.TileOccupied == false &&
                                                                                                 tile.TileObstructed == false && tile.TilePolluted == false))
                    {
                        SetStage(_stageAmount);
                        return;
                    }
                    
                    // This check comes after the grid test, so a map that already has room
                    // finishes even without a player data service.
                    if (_eventManager.PlayerDataService == null)
                    {
                        Debug.LogErrorFormat("PDS is null when attempting to initiate a tile painting event. Skipping.");
                        SetStage(_stageAmount);
                        return;
                    }
                
                    if (_eventManager.PlayerDataService.GetItemCount(ItemIdentifier.GRASS_TILE) > 0)
                        SetStage((int)EventStageIdentifier.TILE_PAINTING_GUIDE);
                    else
                        SetStage((int)EventStageIdentifier.TILE_ERASER_GUIDE);
                    break;
                case EventStageIdentifier.TILE_ERASER_GUIDE:
                    // Both guides start the same click guide set and differ only in the last
                    // argument; completing either one returns to the check stage.
                    _eventManager.OnboardingManager.ClickGuideController.BeginClickGuideSet(TILE_PAINTING_GUIDE_ID, () => SetStage((int)EventStageIdentifier.CHECK_BUILDING_REQUIREMENTS),
                        0, 251);
                    break;
                case EventStageIdentifier.TILE_PAINTING_GUIDE:
                    _eventManager.OnboardingManager.ClickGuideController.BeginClickGuideSet(TILE_PAINTING_GUIDE_ID, () => SetStage((int)EventStageIdentifier.CHECK_BUILDING_REQUIREMENTS),
                        0, 239);
                    break;
            }
        }

        public override void Cleanup()
        {
          
        }
    }
}
