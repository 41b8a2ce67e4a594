/*
 * One entry in a hint popup. Setup fills the header, description and icon and replaces the close
 * button's actions with the given callback. The click blocker object is exposed so the popup can
 * manage it.
 */
using System;

using DraroZo.Avatar.Utils;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class HintsPopupItem : MonoBehaviour
    {
        // Inspector Variables
        [SerializeField]
        private TextMeshProUGUI _headerLabel;

        [SerializeField]
        private TextMeshProUGUI _descriptionLabel;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Button _closePopupButton;

        [SerializeField]
        private GameObject _clickBlockerObject;

        // Properties
        public GameObject ClickBlockerObject { get { return _clickBlockerObject; } }

        // Set up the Hint of the Item.
        public void Setup(string headerText, string descriptionText, string iconPath, Action closeButtonCallback)
        {
            _headerLabel.SetText(headerText);
            _descriptionLabel.SetText(descriptionText);
            _icon.SetSprite(iconPath);
            // Clearing first means repeated Setup calls leave only the latest close callback on
            // the button.
            _closePopupButton.RemoveAllActions();
            _closePopupButton.AddAction(closeButtonCallback);
        }
    }
}
