/*
 * Shows a building's ongoing progress as a slider, a remaining-time label and a gem cost to speed
 * it up, plus a button that asks the building action handler to finish it instantly. OnOpen
 * validates the building, sets the slider to its current progress and subscribes to
 * BuildingProgressUpdate. Each later update goes through UpdateUI, which stores a target that
 * Update eases the slider toward every frame. OnClose unsubscribes from the current building.
 * SpeedUp disables the button while its request is pending, then switches between the normal and
 * speeding-up layouts according to the callback result.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class InProgressBuildingUI : BaseBuildingUI
    {
        #region Private Member Variables

        [SerializeField]
        private Slider _progressBar;
        [FormerlySerializedAs("_timerLabel")]
        [SerializeField]
        protected TextMeshProUGUI _progressBarLabel;

        [SerializeField]
        private Button _speedUpButton;
        [SerializeField]
        private TextMeshProUGUI _speedUpCostLabel;
        [SerializeField]
        private RectTransform _speedingUpGroup;

        private static LanroraLogger _logger = new LanroraLogger(typeof(InProgressBuildingUI));

        /// <summary>
        /// Rate for the per-frame easing in Update; higher values reach the target faster.
        /// </summary>
        [SerializeField]
        private float _progressBarSmoothFactor = 5f;
        /// <summary>
        /// Latest progress passed to UpdateUI; the slider eases toward it instead of jumping.
        /// </summary>
        private float _targetProgress = 0f;

        #endregion


        #region Unity Functions

        private void Update()
        {
            if(_progressBar != null && _currentBuilding != null)
            {
                // Lerp clamps its t to 0..1, so each frame closes a fraction of the remaining gap:
                // value 0.2, target 0.6, deltaTime 0.02 and factor 5 give t 0.1 and a new value of
                // 0.24.
                _progressBar.SetFill(Mathf.Lerp(_progressBar.value, _targetProgress, Time.deltaTime * _progressBarSmoothFactor));
            }
        }

        #endregion


        #region Private Functions

        #region Base Override Functions

        protected override bool OnOpen(BaseBuilding building)
        {
            if(!base.OnOpen(building))
            {
                return false;
            }

            // Clears handlers left from an earlier opening so the button acts only on this
            // building.
            _speedUpButton.RemoveAllActions();

            if(building.ConfigData == null)
            {
                _logger.ErrorFormat("No Config data found for building {0} (UID {1})", building.BuildingId, building.UniqueId);
                return false;
            }

            if(building.StateData == null)
            {
                _logger.ErrorFormat("No State data found for building {0} (UID {1})", building.BuildingId, building.UniqueId);
                return false;
            }

            // Setting the slider before UpdateUI makes value and target equal, so the bar starts
            // at the real progress instead of easing from whatever the previous building showed.
            _progressBar.SetFill(building.CurrentProgress);
            UpdateUI(building.CurrentProgress, building.TimeRemaining);

            // Every later progress change arrives through this subscription, and OnClose removes
            // it.
            building.BuildingProgressUpdate += OnBuildingProgressUpdate;

            _speedUpButton.AddAction(() => { SpeedUp(building); });
            GameObjectUtils.SetGameObjectActive(_speedUpButton, true);
            GameObjectUtils.SetGameObjectActive(_progressBarLabel, true);
            GameObjectUtils.SetGameObjectActive(_speedingUpGroup, false);

            return true;
        }

        protected override void OnClose()
        {
            base.OnClose();

            if(_currentBuilding != null)
            {
                _currentBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }
        }

        #endregion


        private void OnBuildingProgressUpdate(float currentProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            UpdateUI(currentProgress, timeRemaining);
        }

        protected virtual void UpdateUI(float currentProgress, TimeSpan timeRemaining)
        {
            _targetProgress = currentProgress;

            _progressBarLabel.SetText(timeRemaining.GetTimeStringFromTimeSpan(true));
            _speedUpCostLabel.SetText(GemUtils.ConvertTimeToGems(timeRemaining).ToString());
        }

        private void SpeedUp(BaseBuilding building)
        {
            if(_buildingActionHandler == null)
            {
                return;
            }

            // With the action removed, further taps do nothing while InstantFinish is pending; on
            // failure the callback adds it back.
            _speedUpButton.RemoveAllActions();

            _buildingActionHandler.InstantFinish(building, (successful) =>
            {
                if(successful)
                {
                    GameObjectUtils.SetGameObjectActive(_progressBarLabel, false);
                    GameObjectUtils.SetGameObjectActive(_speedUpButton, false);
                    GameObjectUtils.SetGameObjectActive(_speedingUpGroup, true);
                }
                else
                {
                    GameObjectUtils.SetGameObjectActive(_progressBarLabel, true);
                    _speedUpButton.AddAction(() => { SpeedUp(building); });
                    GameObjectUtils.SetGameObjectActive(_speedUpButton, true);
                    GameObjectUtils.SetGameObjectActive(_speedingUpGroup, false);
                }
            });
        }
        #endregion
    }
}
