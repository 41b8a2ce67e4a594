/*
 * Fills a panel that describes an unlockable with its header, icon, description and the level at
 * which it unlocks.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class UnlockInfoPanel : BasePanel
    {
        [SerializeField]
        private TextMeshProUGUI _headerLabel;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private TextMeshProUGUI _descriptionLabel;

        [SerializeField]
        private TextMeshProUGUI _unlockedAtLabel;

        /// <summary>
        /// The format string takes the level as {0}, so with the default text, level 5 is shown as
        /// Unlocked at level 5; the text can be edited in the inspector.
        /// </summary>
        [SerializeField]
        private string _unlockedAtTextFormat = "Unlocked at level {0}";

        public void ShowUnlockInfo(string header, string iconPath, string description, int unlockLevel)
        {
            _headerLabel.SetText(header);
            _icon.SetSprite(iconPath);
            _descriptionLabel.SetText(description);
            _unlockedAtLabel.SetText(string.Format(_unlockedAtTextFormat, unlockLevel));
        }
    }
}
