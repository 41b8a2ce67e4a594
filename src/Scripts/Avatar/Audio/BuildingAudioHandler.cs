using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Plays audio events from a building
    /// </summary>
    public class BuildingAudioHandler : InteractableAudioHandler
    {
        #region Unity Inspector Fields

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnConstruct;

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnDestroy;

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnProduce;

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnProductionFinish;

        #endregion Unity Inspector Fields

        #region Public Methods

        /// <summary>
        /// Plays the construction action
        /// </summary>
        public void PlayConstructAction()
        {
            ExecuteAction(_actionOnConstruct);
        }

        /// <summary>
        /// Plays the production action
        /// </summary>
        public void PlayProductionAction()
        {
            ExecuteAction(_actionOnProduce);
        }

        /// <summary>
        /// Plays the production finish action
        /// </summary>
        public void PlayProductionFinishAction()
        {
            ExecuteAction(_actionOnProductionFinish);
        }

        #endregion Public Methods
    }
}
