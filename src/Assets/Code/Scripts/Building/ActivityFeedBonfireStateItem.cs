/*
 * Shows the bonfire's state in an activity feed entry. When the item is set up or updated, it
 * fetches the bonfire's state interpolator from the feed manager. It then shows either the active
 * or the inactive group, depending on whether the state is OPERATING. Each LateUpdate pushes the
 * interpolator's remaining time and progress into the timed progress bar, so the bar keeps moving
 * between feed updates.
 */
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class ActivityFeedBonfireStateItem : BaseActivityFeedItem
    {
        [SerializeField]
        [Header("Bonfire Handling")]
        RectTransform _bonfireActiveGroup;
        [SerializeField]
        RectTransform _bonfireInactiveGroup;

        [SerializeField]
        TimedProgressBarItem _progressBarItem;

        BuildingStateInterpolator _bonfireState;

        void LateUpdate()
        {
            if(_progressBarItem != null && _bonfireState != null)
            {
                // While OPERATING the fill counts down, so a progress of 0.25 shows as a bar 0.75
                // full; in any other state the raw progress is shown.
                _progressBarItem.SetProgress(
                    _bonfireState.TimeLeft, 
                    _bonfireState.StateId == BuildingStateIdentifier.OPERATING ? 
                        1.0f - _bonfireState.Progress : 
                        _bonfireState.Progress);
            }
        }

        public override void HandleItemCached()
        {
        }

        public override void HandleItemUpdated()
        {
            if(_activityFeedManager == null)
            {
                return;
            }

            // The interpolator is kept in a field so that LateUpdate can read its current time and
            // progress every frame.
            _bonfireState = _activityFeedManager.GetBuildingStateInterpolator((long)BuildingTypeIdentifier.BONFIRE);

            GameObjectUtils.SetGameObjectActive(_bonfireActiveGroup, _bonfireState.StateId == BuildingStateIdentifier.OPERATING);
            GameObjectUtils.SetGameObjectActive(_bonfireInactiveGroup, _bonfireState.StateId != BuildingStateIdentifier.OPERATING);
        }
        
        protected override void HandleSetup()
        {
            HandleItemUpdated();
        }
    }
}
