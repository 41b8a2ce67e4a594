using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using UnityEngine;
using UnityEngine.AI;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Onboarding event for prompting the player to harvest from a specific harvest node
    /// Current event flow is as follows:
    /// Step 1: Highlight a harvestable rock within close proximity, player clicks on it to harvest it. This step is completed when the player clicks on the rock and spawns the rock.
    /// Step 2: Wait for the harvestable rock to respawn, notify the player that they can click on it once more to collect it. This step is complete once the rock is spawned again.
    /// Step 3: Wait for the player to collect the rock.
    /// </summary>
    public class OnboardingRockHarvestEvent : BaseOnboardingEvent
    {
        private const int HARVESTABLE_ID             = 102;
        private const int ROCK_HARVEST_CLICK_GUIDE_ID = 33;

        private const int HARVEST_CLICK_GUIDE_ROCK_POINTING_STEP = 0;
        
        private const float HARVEST_STEP_RESOLUTION_INTERVAL = 0.25f;

        private enum EventStageIdentifier
        {
            ROCK_POINTING      = 0,
            ROCK_HARVESTING    = 1,
            ROCK_HARVESTED     = 2,
            ROCK_COLLECTED     = 3,
        }

        private BaseHarvestable                     _targetHarvestable;

        private IPlayer                             _player;

        public OnboardingRockHarvestEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 3;

        /// <summary>
        /// BeginEvent -- Handle event start -- Configure UI / Play sounds / etc. Coroutines can be used to Progress stages
        /// </summary>
        public override void BeginEvent()
        {
            base.BeginEvent();
            
            // Sanity
            if (_eventManager.OnboardingManager == null || _eventManager.OnboardingManager.ClickGuideController == null || _eventManager.LevelInstanceService == null)
            {
                Debug.LogError("Null dependencies when attempting to initialize the harvestable event.");
                return;
            }
            
            // Register for harvestable data updates
            LevelInstanceService.HarvestableUpdated += OnHarvestableUpdated;
            PlayerSpawner.PlayerChanged += OnPlayerChanged;

            // Check if player has already been instantiated. This can happen if the client is authorized *before* this event be started.
            if (_eventManager.PlayerSpawner != null)
            {
                OnPlayerChanged(_eventManager.PlayerSpawner.Player);
            }

            _eventManager.StartEventProcessing(HarvestableEventCoroutine());
        }

        /// <summary>
        /// EndEvent -- Called when the event is no longer active and is now inactive
        /// </summary>
        public override void EndEvent()
        {
            base.EndEvent();
            
            _eventManager.OnboardingManager.ClickGuideController.EndCurrentSet();
        }

        private IEnumerator HarvestableEventCoroutine()
        {
            var harvestables = new List<BaseHarvestable>(UnityEngine.Object.FindObjectsOfType<BaseHarvestable>()).FindAll(harvestable => harvestable.HarvestedItemId == HARVESTABLE_ID);
            var harvestablesCount = harvestables.Count;
            if (harvestablesCount == 0)
            {
                Debug.LogError("No rock harvestables found. Aborting RockHarvestEvent.");
                yield break;
            }

            _eventManager.OnboardingManager.ClickGuideController.BeginClickGuideSet(ROCK_HARVEST_CLICK_GUIDE_ID);
            
            var checkInterval = new WaitForSeconds(HARVEST_STEP_RESOLUTION_INTERVAL);

            while (_stateData.CurrentStage < _stageAmount)
            {
                switch ((EventStageIdentifier) _stateData.CurrentStage)
                {
                    case EventStageIdentifier.ROCK_POINTING:
                        /**
                         * @attention
                         * This code block is responsible for handling point selection logic and highlighting point that the player should target.
                         * Since player spawner should always be active, and player instance should be spawned on both cleint and server, we can safely
                         * reference local player instance to get player's TargetHarvestable that he has currently clicked.
                         * If player has already clicked on a harvestable, set it as target and skip to next stage.
                        **/
                        if (_player != null && _player.TargetHarvestable != null)
                        {
                            _targetHarvestable = _player.TargetHarvestable;

                            if (_targetHarvestable.ClickableObject != null)
                            {
                                _targetHarvestable.ClickableObject.RegisterObject(OnboardingClickableObjectIdentifier.NONE);
                            }

                            SetStage((int) EventStageIdentifier.ROCK_HARVESTING);
                        }
                        /**
                         * @attention
                         * If player hasn't yet clicked on any harvestable, we should find a closest one for them and suggest that they should click on it.
                         * This is done by resolving the closest standable position of the player, and then testing all the harvestables in the scene and selecting a closest one to the player.
                         */
                        else if (_player != null && _eventManager.OnboardingManager.ClickGuideController.CurrentGuideSetStep == HARVEST_CLICK_GUIDE_ROCK_POINTING_STEP)
                        {
                            var playerPosition = _player.transform.position;

                            NavMeshHit sampleHit;
                            if (NavMesh.SamplePosition(playerPosition, out sampleHit, 2.0f, NavMesh.AllAreas))
                            {
                                playerPosition = sampleHit.position;
                            }

                            /// Find closest installed harvestable to the avatar position that is not disabled or already harvested, has valid path to it,  and is not locked.
                            var closestRockDistance = float.PositiveInfinity;
                            for (var i = 0; i < harvestablesCount; i++)
                            {
                                if (harvestables[i] == null || harvestables[i].StateData == null ||
                                    harvestables[i].StateData.CurrentState != HarvestableStateIdentifier.HARVESTABLE)
                                {
                                    continue;
                                }

                                var tile = _eventManager.TileMapController.GetTileAt(harvestables[i].transform.position);

                                if (tile == null || tile.TileLocked)
                                {
                                    continue;
                                }

                                /// Check if path to harvestable exists
                                var path = new NavMeshPath();
                                if (NavMesh.SamplePosition(harvestables[i].transform.position, out sampleHit, 2.0f, NavMesh.AllAreas) && (!NavMesh.CalculatePath(playerPosition, sampleHit.position, NavMesh.AllAreas, path) || path.status != NavMeshPathStatus.PathComplete))
                                {
                                    continue;
                                }

                                var squareMagnitude = Vector3.SqrMagnitude(_player.transform.position - harvestables[i].transform.position);
                                if (squareMagnitude < closestRockDistance)
                                {
                                    _targetHarvestable = harvestables[i];
                                    closestRockDistance = squareMagnitude;

                                    if (_targetHarvestable.ClickableObject != null)
                                    {
                                        // Register suggestion for client to highlight it on their side
                                        _targetHarvestable.ClickableObject.RegisterObject(OnboardingClickableObjectIdentifier.NONE);
                                    }
                                }
                            }

                            if (_targetHarvestable == null)
                            {
                                SetStage(_stageAmount);
                            }
                        }

                        break;

                    case EventStageIdentifier.ROCK_HARVESTING:
                        // Sanity
                        if (_player.TargetHarvestable == null)
                        {
                            SetStage((int)EventStageIdentifier.ROCK_POINTING);
                            break;
                        }
                        break;
                }

                yield return checkInterval;
            }
        }

        private void OnPlayerChanged(IPlayer player)
        {
            _player = player;
        }

        private void OnHarvestableUpdated(HarvestableStateData harvestableStateData)
        {
            switch (harvestableStateData.CurrentState)
            {
                // Rock was collected.
                case HarvestableStateIdentifier.COLLECTED:
                    SetStage((int)EventStageIdentifier.ROCK_COLLECTED);
                    break;
                
                // Rock was harvested, but not finished respawning.
                case HarvestableStateIdentifier.HARVESTED:
                    SetStage((int)EventStageIdentifier.ROCK_HARVESTED);
                    break;
            }
        }
        
        public override void Cleanup()
        {
            PlayerSpawner.PlayerChanged -= OnPlayerChanged;
            LevelInstanceService.HarvestableUpdated -= OnHarvestableUpdated;
        }
    }
}
