/*
 * Shows a building that is under construction or upgrading: its icon, a progress bar, the time
 * left and a gem-priced speed-up button. SetBuildingInfo binds the panel to one building and
 * subscribes to its progress event, so HandleBuildingProgress keeps the bar, label, cost and
 * button state current; Close unbinds it. Pressing speed-up removes the gems and records a virtual
 * transaction when the event service exists. SpeedUpRoutine then stops listening for progress and
 * asks the action handler to finish instantly. It animates the bar to full and waits for the
 * handler's callback.
 */
using DraroZo.Avatar.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class BuildingUnderConstructionPanel : BaseBuildingPanel
    {
        [SerializeField]
        private Image _buildingIcon = null;
        [SerializeField]
        private TextMeshProUGUI _timeRemainingLabel = null;
        [SerializeField]
        private Image _progressBar = null;
        [SerializeField]
        private Button _speedUpButton = null;
        [SerializeField]
        private TextMeshProUGUI _speedUpCostLabel = null;
        [SerializeField]
        private Animator _speedUpBarAnimator = null;
        /// <summary>
        /// Seconds the animation takes to fill an empty bar; a partly filled bar takes a
        /// proportional share.
        /// </summary>
        [SerializeField]
        private float _fullBarSpeedUpTime = 1f;
        /// <summary>
        /// Seconds waited after firing the SpeedUpComplete trigger before checking for
        /// confirmation.
        /// </summary>
        [SerializeField]
        private float _speedUpCompleteAnimLength = 0.1f;

        private BaseBuilding _currentBuilding = null;
        private int _currentBuildingsProductionAmount = 0;
        /// <summary>
        /// Reset on each SetBuildingInfo from onboarding. When true, every computed cost is 0, so
        /// the button is usable with no gems and RemoveItem is asked for 0.
        /// </summary>
        private bool _freeSpeedup = false;

        public override void SetBuildingInfo(BaseBuilding building)
        {
            base.SetBuildingInfo(building);

            // The previous building is unsubscribed before the new one is bound, so a reused panel
            // follows only one building's progress.
            if(_currentBuilding != null)
            {
                _currentBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }
            _speedUpButton.RemoveAllActions();

            // This return comes after the button was cleared, so a missing service leaves the
            // button with no action.
            if (_config == null || _playerDataService == null)
            {
                return;
            }

            if (_onboardingManager != null && _onboardingManager.AllowFreeSpeedup)
            {
                _freeSpeedup = true;
            }
            else
            {
                _freeSpeedup = false;
            }

            _currentBuilding = building;

            _buildingIcon.SetSprite(_currentBuilding.ConfigData.IconPath);
            HandleBuildingProgress(_currentBuilding.CurrentProgress, _currentBuilding.TimeElapsed, _currentBuilding.TimeRemaining);

            _currentBuilding.BuildingProgressUpdate += OnBuildingProgressUpdate;

            // Recomputed from TimeRemaining on every progress update in HandleBuildingProgress, so
            // the price follows the remaining time.
            int gemCost = _freeSpeedup ? 0 : _currentBuilding.TimeRemaining.ConvertTimeToGems();
            // Interactable only when the gem count covers the cost; an equal count is enough.
            _speedUpButton.SetInteractable(_playerDataService.GetItemCount(ItemIdentifier.GEMS) >= gemCost);

            _speedUpCostLabel.SetText(gemCost.ToString());

            _speedUpButton.AddAction(SpeedUp);
        }

        public override void Close()
        {
            base.Close();

            if(_currentBuilding != null)
            {
                _currentBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;
                _currentBuilding = null;
            }
        }

        private void OnBuildingProgressUpdate(float currentProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            HandleBuildingProgress(currentProgress, timeElapsed, timeRemaining);
        }

        private void HandleBuildingProgress(float currentProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            _timeRemainingLabel.SetGameObjectActive(true);
            _progressBar.SetFill(currentProgress);
            _timeRemainingLabel.SetText(string.Format("{0} Left", timeRemaining.GetTimeStringFromTimeSpan(false)));

            // Reads the building's TimeRemaining property, not the timeRemaining argument passed
            // with the event.
            int gemCost = _freeSpeedup ? 0 : _currentBuilding.TimeRemaining.ConvertTimeToGems();
            _speedUpButton.SetInteractable(_playerDataService.GetItemCount(ItemIdentifier.GEMS) >= gemCost);
            _speedUpCostLabel.SetText(gemCost.ToString());
        }

        protected virtual void SpeedUp()
        {
            int gemCost = _freeSpeedup ? 0 : _currentBuilding.TimeRemaining.ConvertTimeToGems();
            // If RemoveItem reports failure, nothing more happens: no transaction is recorded and
            // no speed-up starts.
            if(_playerDataService.RemoveItem(ItemIdentifier.GEMS, gemCost))
            {
                // Without the event service, the speed-up still goes ahead; only the transaction
                // record is skipped.
                if(_events == null)
                {
                    Debug.LogError("Unable to Log Speedup event -- No access to GameEventService");
                    HandleSpeedUp();
                    return;
                }

                List<KeyValueTuple> currency = new List<KeyValueTuple>
                {
                    new KeyValueTuple
                    {
                        Key = (int)ItemIdentifier.GEMS,
                        Value = gemCost
                    }
                };

                List<KeyValueTuple> wares = new List<KeyValueTuple>
                {
                    new KeyValueTuple
                    {
                        Key = (int)_currentBuilding.BuildingId,
                        Value = 1
                    }
                };

                // Any state other than UNDER_CONSTRUCTION is recorded as an upgrade.
                TransactionTarget target = _currentBuilding.StateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION)
                    ? TransactionTarget.BUILDING_CONSTRUCTION
                    : TransactionTarget.BUILDING_UPGRADING;

                _events.RecordVirtualTransaction(TransactionSource.SPEED_UP, target, wares, currency);
                HandleSpeedUp();
            }
        }

        protected void HandleSpeedUp()
        {
            // Unsubscribing first stops progress events from redrawing the bar and label while the
            // coroutine animates them.
            _currentBuilding.BuildingProgressUpdate -= this.OnBuildingProgressUpdate;
            StartCoroutine(SpeedUpRoutine());
        }

        private System.Collections.IEnumerator SpeedUpRoutine()
        {
            // Without a building or action handler, the coroutine ends at once and InstantFinish
            // is never called.
            if (_currentBuilding == null || _buildingActionHandler == null)
            {
                yield break;
            }

            _speedUpButton.RemoveAllActions(); // Disable the speedup button for now
            _timeRemainingLabel.SetGameObjectActive(false);

            float initialProgress = _currentBuilding.CurrentProgress;
            float currentProgress = initialProgress;
            // Remaining fraction times the full-bar time, so at progress 0.4 with
            // _fullBarSpeedUpTime 1 the fill takes 0.6 seconds. At progress 1 the time is 0, the
            // later division gives infinity, Clamp01 makes it 1, and the loop ends after one
            // frame.
            float speedUpTime = ((1 - initialProgress) / 1) * _fullBarSpeedUpTime;
            float speedUpTimer = 0;

            bool speedUpConfirmed = false;

            // The callback sets the flag whether or not successful is true, so the final wait ends
            // on any reply.
            _buildingActionHandler.InstantFinish(_currentBuilding, delegate (bool successful) {
                speedUpConfirmed = true;
            });

            do
            {
                // Yielding before the first step means the bar starts moving on the next frame.
                yield return null;
                speedUpTimer += Time.deltaTime;
                // Clamp01 holds the lerp factor at 1 once the timer passes speedUpTime, so
                // currentProgress reaches exactly 1 and the loop exits.
                currentProgress = Mathf.Lerp(initialProgress, 1.0f, Mathf.Clamp01(speedUpTimer / speedUpTime));
                _progressBar.SetFill(currentProgress);
            }
            while (currentProgress < 1);

            // Play the filled Bar animation
            if(_speedUpBarAnimator != null)
            {
                _speedUpBarAnimator.SetTrigger("SpeedUpComplete");
                yield return new WaitForSeconds(_speedUpCompleteAnimLength);
            }

            //Check if state sync is done
            while(!speedUpConfirmed)
            {
                // Waits one frame at a time with no timeout; the coroutine stays here until the
                // InstantFinish callback runs.
                yield return null;
            }
        }
    }
}
