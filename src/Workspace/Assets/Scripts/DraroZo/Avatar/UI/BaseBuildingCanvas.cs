/*
 * Drives a floating UI item's progress bar and timer label, which callers show or hide separately
 * and feed with new values. The canvas keeps no state of its own beyond these references.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class BaseBuildingCanvas : BaseFloatingUIItem
    {
        #region *** Editor Exposed ***

        [SerializeField]
        private GameObject _progressBarGroup;
        [SerializeField]
        private Image _progressBar;
        [SerializeField]
        private TextMeshProUGUI _timerLabel;

        #endregion
        public void ToggleProgressBar(bool active)
        {
            _progressBarGroup.SetGameObjectActive(active);
        }

        public void UpdateProgressBar(float progress)
        {
            // Progress is clamped to 0..1, so 1.5 shows a full bar and -0.2 an empty one.
            _progressBar.SetFill(Mathf.Clamp01(progress));
        }

        public void ToggleTimer(bool active)
        {
            _timerLabel.SetGameObjectActive(active);
        }

        public void UpdateTimer(TimeSpan time)
        {
            UIUtils.SetText(_timerLabel, time.GetTimeStringFromTimeSpan(false));
        }
    }
}
