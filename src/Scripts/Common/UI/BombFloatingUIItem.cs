/*
 * Floating countdown for a timed object. UpdateTimer writes the remaining time, fills the slider,
 * and tints the fill from the empty color through the half color to the full color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Shows a countdown timer and a colored progress bar floating above the level
    /// </summary>
    public class BombFloatingUIItem : BaseFloatingUIItem
    {
        #region Serialized Fields

        [SerializeField] private Slider _progressBar;
        [SerializeField] private Image _fillImage;

        [SerializeField] private Color _colorFull = Color.green;
        [SerializeField] private Color _colorHalf = Color.yellow;
        [SerializeField] private Color _colorEmpty = Color.red;

        [SerializeField] private TextMeshProUGUI _timerLabel;

        #endregion

        #region Public Methods

        public void UpdateTimer(TimeSpan remainingTime, float progress)
        {
            // Clamped first, so the fill and the color blend never use values outside 0 to 1.
            progress = Mathf.Clamp01(progress);
            UIUtils.SetText(_timerLabel, UIUtils.GetTimeStringFromTimeSpan(remainingTime, true));
            _progressBar.SetFill(progress);

            // Two linear blends meet at 0.5. Progress 0.75 gives the color halfway from half to
            // full, 0.25 gives the color halfway from half to empty, and 0.5 gives exactly the
            // half color.
            Color color = progress >= 0.5f ? Color.Lerp(_colorHalf, _colorFull, (progress - 0.5f) / 0.5f) : Color.Lerp(_colorHalf, _colorEmpty, (0.5f - progress) / 0.5f);
            _fillImage.SetColor(color);
        }

        #endregion
    }
}
