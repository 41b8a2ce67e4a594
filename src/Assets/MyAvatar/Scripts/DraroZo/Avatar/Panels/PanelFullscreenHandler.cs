/*
 * Keeps a panel's fullscreen flag, applies a serialized default once Init gets a manager, and
 * announces each real change through a static event before setting the animator's bool.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class PanelFullscreenHandler : MonoBehaviour
    {
        public delegate void FullscreenStateChangeEventHandler(bool isFullscreen);

        public static event FullscreenStateChangeEventHandler FullscreenStateChanged;

        public bool IsFullscreen { get; private set; }

        private bool _fullscreenLocked;

        public bool FullscreenLocked {
            get {
                return _fullscreenLocked;
            }
            set {
                _fullscreenLocked = value;
            }
        }

        private PanelManager _panelManager;

        [SerializeField]
        private bool _defaultFullscreenState;

        [SerializeField]
        private Animator _panelAnimator;
        
        [SerializeField]
        private RectTransform _panelParent;

        /// <summary>
        /// With a null manager it returns early, leaving the default state unapplied.
        /// </summary>
        public void Init(PanelManager panelManager)
        {
            if (panelManager == null)
            {
                return;
            }

            _panelManager = panelManager;

            // Set a default fullscreen state
            SetFullscreen(_defaultFullscreenState);
        }

        public void SetFullscreen(bool state)
        {
            // A locked or unchanged state exits here with no event.
            if (_fullscreenLocked || IsFullscreen == state) {
                return;
            }

            // Fired before IsFullscreen updates, so handlers reading the property still see the
            // old value.
            if(FullscreenStateChanged != null) {
                FullscreenStateChanged(state);
            }

            IsFullscreen = state;

            // Without an enabled animator the state still changes but no animation plays.
            if (_panelAnimator != null && _panelAnimator.enabled) {
                _panelAnimator.SetBool("isFullscreen", IsFullscreen);
            }
        }
    }
}
