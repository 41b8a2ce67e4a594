/*
 * Base for a label-plus-icon widget. SetData pushes the text and the sprite path through UIUtils,
 * and the protected fields let subclasses such as LabelShaker animate both.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class IconWithText : AvatarMonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI   _label;
        [SerializeField]
        protected Image             _icon;

        public void SetData(string iconPath, string labelText)
        {
            UIUtils.SetText(_label, labelText);
            UIUtils.SetSprite(_icon, iconPath);           
        }
    }
}
