/*
 * Copies a name, an amount and an icon path onto a label pair and an image; the amount string is
 * shown exactly as passed, with no formatting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class ProgressionUIItem : AvatarMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private TextMeshProUGUI _amountLabel;
        [SerializeField] private Image _icon;

        public void SetInfo(string name, string amount, string iconPath)
        {
            _nameLabel.SetText(name);
            _amountLabel.SetText(amount);
            _icon.SetSprite(iconPath);
        }
    }
}
