/*
 * Draws one page dot that switches between an active and an inactive sprite. Setup records which
 * page the dot stands for and starts it inactive; Toggle then lights it only when the current page
 * matches.
 */
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class PaginationIndicatorItem : AvatarMonoBehaviour
    {
        [SerializeField] private Image _indicatorIcon;
        [SerializeField] private Sprite _indicatorActiveSprite;
        [SerializeField] private Sprite _indicatorInactiveSprite;

        private int _indicatedPage;

        public void Setup(int pageNumber)
        {
            _indicatedPage = pageNumber;
            UIUtils.SetSprite(_indicatorIcon, _indicatorInactiveSprite);
        }

        public void Toggle(int currentPageNumber)
        {
            UIUtils.SetSprite(_indicatorIcon, currentPageNumber == _indicatedPage ? _indicatorActiveSprite : _indicatorInactiveSprite);
        }

        public void SetIndicatorActive(bool active)
        {
            // Sets the sprite directly and ignores the stored page number.
            UIUtils.SetSprite(_indicatorIcon, active ? _indicatorActiveSprite : _indicatorInactiveSprite);
        }

    }
}
