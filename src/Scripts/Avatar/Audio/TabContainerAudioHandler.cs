/*
 * Plays one configured action whenever the sibling TabContainer switches tabs. It subscribes in
 * Awake and unsubscribes in OnDestroy. The tab arguments are ignored, so the same action runs for
 * every tab change.
 */
using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Plays audio events for an object with a tab container
    /// </summary>
    [RequireComponent(typeof(TabContainer))]
    public class TabContainerAudioHandler : BaseObjectAudioHandler
    {
        #region Unity Inspector Fields

        [SerializeField]
        protected ObjectAudioHandlerActionTuple _actionOnTabChanged;

        #endregion Unity Inspector Fields

        #region Protected Members

        /// <summary>
        /// Fetches the TabContainer on first access and caches it, which lets Awake use it
        /// directly. If the component is missing, this returns null and subscription is skipped.
        /// </summary>
        protected TabContainer _tabContainer
        {
            get
            {
                if (_tabContainerReference == null)
                {
                    _tabContainerReference = GetComponent<TabContainer>();
                }
                return _tabContainerReference;
            }
        }

        protected TabContainer _tabContainerReference;

        #endregion Protected Members

        #region Unity Lifecycle

        private void Awake()
        {
            if (_tabContainer != null)
            {
                _tabContainer.TabChanged += PlayTabChangedAction;
            }
        }

        private void OnDestroy()
        {
            if (_tabContainer != null)
            {
                // Removing the handler stops the container from calling into this destroyed
                // component if the container outlives it.
                _tabContainer.TabChanged -= PlayTabChangedAction;
            }
        }

        #endregion Unity Lifecycle

        #region Public Methods

        /// <summary>
        /// Plays the tab changed action
        /// </summary>
        public void PlayTabChangedAction(TabContainer.Tab activeTab, int tabIndex)
        {
            ExecuteAction(_actionOnTabChanged);
        }

        #endregion Public Methods
    }
}
