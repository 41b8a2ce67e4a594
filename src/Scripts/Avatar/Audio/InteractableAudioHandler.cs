using DraroZo.Avatar.UI;
using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Plays audio events from an interactable
    /// </summary>
    public class InteractableAudioHandler : BaseObjectAudioHandler
    {
        #region Unity Inspector Fields

        [SerializeField]
        protected ObjectAudioHandlerActionTuple _actionOnInteract;

        #endregion Unity Inspector Fields

        #region Public Methods

        /// <summary>
        /// Plays the interaction action
        /// </summary>
        public void PlayInteractAction()
        {
            ExecuteAction(_actionOnInteract);
        }

        #endregion Public Methods
    }
}
