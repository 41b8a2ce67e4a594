/*
 * Plays a tooltip opening animation and shows either an animal name with its count or a
 * building-full message.
 */
using UnityEngine;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class AnimalAmountTooltip : AvatarMonoBehaviour
    {
        #region *** Editor Exposed ***
        [SerializeField]
        private Animator _animator = null;
        [SerializeField]
        private TextMeshProUGUI _infoLabel = null;
        [SerializeField, TextArea]
        private string _animalAmountFormat = "{0}:\n{1}";
        [SerializeField, TextArea]
        private string _buildingFullFormat = "Building\nFull";
        #endregion

        #region *** Public Methods ***
        public void Setup(string animalName, int animalAmount, bool buildingFull)
        {
            AnimatorUtils.SetTrigger(_animator, "Open");
            _animator.UpdateAnimator(0.0f);
            // Both formats receive the name and the amount. The default full format uses neither,
            // while the amount format gives the name, a colon, a line break and the count. An
            // edited format may reference only {0} and {1}, because a higher index makes
            // string.Format throw.
            UIUtils.SetText(_infoLabel, string.Format(buildingFull ? _buildingFullFormat : _animalAmountFormat, animalName, animalAmount));
        }
        #endregion
    }
}
