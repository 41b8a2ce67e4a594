/*
 * Runs builds and upgrades of other buildings through a builder NPC. StartBuilding moves the state
 * from IDLE to OPERATING, saves the target's id as state info, subscribes to the target's progress
 * event and raises BuilderStatusChanged(false). A build ends when progress reaches 1 or when
 * FreeUp's instant finish succeeds; both paths call FinalizeConstruction, which returns to IDLE,
 * removes the target info and raises BuilderStatusChanged(true). On initialization, two coroutines
 * wait for the end of the frame and then restore the builder and the target from saved state info.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Building that "upgrades" other buildings
    /// </summary>

    public class BuilderBuilding : BaseBuilding, IFreeBuilder
    {
        [SerializeField] private BuilderNPC _builderPrefab;
        [SerializeField] private Transform _builderSpawnPoint;
        public delegate void BuilderStatusChangedHandler(bool isFree);
        /// <summary>
        /// Static, so subscribers hear from every BuilderBuilding instance: false when a build
        /// starts and true when one ends.
        /// </summary>
        public static BuilderStatusChangedHandler BuilderStatusChanged;

        /// <summary>
        /// StartBuilding unsubscribes from the previous target before it replaces this one.
        /// </summary>
        protected BaseBuilding _currentBuildTarget = null;
        private BuilderBehaviour _builderBehaviour;

        private BuilderNPC _builder = null;
        public BuilderNPC Builder
        {
            get
            {
                return _builder;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribing stops the target's event from calling back into a destroyed building.
            if (_currentBuildTarget != null)
            {
                _currentBuildTarget.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }
        }

        protected override void HandleAdditionalInitialization(bool isNewBuilding)
        {
            // The builder is looked up for every initialized building, but the target only when
            // the saved state is OPERATING.
            StartCoroutine(GetBuilder());

            if (_stateData.IsStateActive(BuildingStateIdentifier.OPERATING))
            {
                StartCoroutine(GetBuildTarget());
            }
        }

        /// <summary>
        /// Start building the given target.
        /// </summary>
        public void StartBuilding(BaseBuilding buildingTarget)
        {
            // Leave idle state
            CancelBuildingState(BuildingStateIdentifier.IDLE);
            ChangeBuildingState(BuildingStateIdentifier.OPERATING, false, false);

            // Save this target as state info
            AddStateInfo(StateInfoIdentifier.BUILD_TARGET, buildingTarget.StateData.UniqueId);

            // Detaching here keeps the old target's progress from finalizing the new build.
            if (_currentBuildTarget != null)
            {
                _currentBuildTarget.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }

            _currentBuildTarget = buildingTarget;
            _currentBuildTarget.BuildingProgressUpdate += OnBuildingProgressUpdate;

            if (BuilderStatusChanged != null) BuilderStatusChanged(false);

            if (_builder == null)
            {
                SpawnBuilder();
            }

            // The behaviour restarts only when the NPC is not already running its builder
            // behaviour, for example after RegisterBuilder has already started it.
            if (_builder != null && _builder.CurrentBehaviourId != NPCBehaviourIdentifier.BUILDER)
            {
                _builderBehaviour = _builder.BeginBuilderBehaviour(this);
            }
        }

        public TimeSpan GetTimeUntilFree()
        {
            // No target, or the IDLE state, gives zero, meaning free now; otherwise the result is
            // the target's remaining time.
            if (_currentBuildTarget == null || _stateData.IsStateActive(BuildingStateIdentifier.IDLE))
            {
                return new TimeSpan(0, 0, 0);
            }

            return _currentBuildTarget.TimeRemaining;
        }

        public void FreeUp()
        {
            if (_buildingActionHandler == null)
            {
                return;
            }

            // The gems are paid already: the construction finishes at once, and the builder is free once the server confirms it
            _buildingActionHandler.InstantFinish(_currentBuildTarget, (successful) =>
            {
                if (successful)
                {
                    FinalizeConstruction();
                }
            });
        }

        public void RegisterBuilder(BuilderNPC builder)
        {
            if (builder == null)
            {
                return;
            }

            // Saving the NPC's id lets GetBuilder link the same builder again when the building is
            // initialized from saved state.
            UpdateStateInfo(StateInfoIdentifier.BUILDER, builder.StateData.UniqueId);
            _builder = builder;

            _builderBehaviour = builder.BeginBuilderBehaviour(this);
        }

        private void OnBuildingProgressUpdate(float progress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            // Any value of 1.0 or more counts as finished, so an overshoot such as 1.02 still
            // finalizes.
            if (progress >= 1.0f)
            {
                FinalizeConstruction();
            }
        }

        /// <summary>
        /// The end path shared by natural completion and FreeUp. It does not clear
        /// _currentBuildTarget, so GetTimeUntilFree depends on the IDLE check to report zero
        /// afterwards.
        /// </summary>
        private void FinalizeConstruction()
        {
            // Turn off operating state
            CancelBuildingState(BuildingStateIdentifier.OPERATING);
            ChangeBuildingState(BuildingStateIdentifier.IDLE, false, false);
            RemoveStateInfo(StateInfoIdentifier.BUILD_TARGET);

            if (BuilderStatusChanged != null) BuilderStatusChanged(true);
        }

        private IEnumerator GetBuildTarget()
        {
            // The lookup runs after the current frame ends rather than during initialization.
            yield return new WaitForEndOfFrame();

            long targetId;
            if (_stateData.GetStateInfo(StateInfoIdentifier.BUILD_TARGET, out targetId))
            {
                BaseBuilding target = GetBuildingWithUniqueId(targetId);

                // The saved id is used only if that building is still under construction or
                // upgrading; otherwise no target is restored.
                if (target != null && target.StateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION, BuildingStateIdentifier.UPGRADING))
                {
                    _currentBuildTarget = target;
                    _currentBuildTarget.BuildingProgressUpdate += OnBuildingProgressUpdate;
                }
            }
        }

        private IEnumerator GetBuilder()
        {
            yield return new WaitForEndOfFrame();

            // Stops here if StartBuilding or RegisterBuilder set a builder during the wait.
            if (_builder != null)
            {
                yield break;
            }

            long builderId;
            if (_stateData.GetStateInfo(StateInfoIdentifier.BUILDER, out builderId))
            {
                BuilderNPC builder = (_npcManager.GetNPC(CharacterIdentifier.BUILDER)) as BuilderNPC;

                // The BUILDER NPC is accepted only when its unique id matches the saved one.
                if (builder != null && builder.StateData != null && builder.StateData.UniqueId == builderId)
                {
                    RegisterBuilder(builder);
                }
            }
        }

        private void SpawnBuilder()
        {
        }
    }
}
