/*
 * A progress bar row that writes a remaining time as text and a fill value into the bar image each
 * time SetProgress is called, for example from the bonfire feed item every LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class TimedProgressBarItem : AvatarMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _timeLabel;
        [SerializeField]
        Image _progressBarImage;

        public void SetProgress(System.TimeSpan timeLeft, float progress)
        {
            UIUtils.SetText(_timeLabel, UIUtils.GetTimeStringFromTimeSpan(timeLeft, false));
            UIUtils.SetFill(_progressBarImage, progress);
        }
    }
}
