using System;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using TMPro;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Provides base implementation to set up an Activity Feed Item for the requested ActivityFeedFilterIdentifier.
    /// Derived classes generally just need to define the HandleSetup() method to set up the necessary pieces.
    /// </summary>
    public abstract class BaseActivityFeedItem : AvatarMonoBehaviour
    {
        #region Properties

        public ActivityFeedData ItemData { get; private set; }
        
        #endregion

        #region Serialized Fields

        [SerializeField] protected OnboardingClickableObject _clickableObject;

        [Header("Activity Feed Item Elements")]
        [SerializeField] protected Image _icon;
        [SerializeField] protected Button[] _actionButtons;

        #endregion


        #region Base Overrides

        public virtual void Setup(ActivityFeedData data, Action<BaseActivityFeedItem> onButtonClicked)
        {
            ItemData = data;

            foreach(Button actionButton in _actionButtons)
            {
                UIUtils.RemoveAllActions(actionButton);
                UIUtils.AddAction(actionButton, () => { onButtonClicked(this); });
            }

            HandleSetup();
        }

        protected abstract void HandleSetup();

        #endregion

        #region Public Methods

        public abstract void HandleItemUpdated();
        public abstract void HandleItemCached();

        #endregion
    }
}
