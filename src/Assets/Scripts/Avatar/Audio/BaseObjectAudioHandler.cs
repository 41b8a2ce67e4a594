using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Handles the playing of events from game objects
    /// </summary>
    public class BaseObjectAudioHandler : AvatarMonoBehaviour
    {
        #region Unity Inspector Fields

        [SerializeField]
        private List<AudioEventTuple> _audioEvents;

        #endregion Unity Inspector Fields

        #region Public Methods

        /// <summary>
        /// Plays the audio tuple parameter through the audio controller
        /// </summary>
        /// <param name="eventToPlay"></param>
        public void PlayEventTuple(AudioEventTuple eventToPlay)
        {
            if (_audioController == null)
            {
                return;
            }
            _audioController.PlayAudio(transform, eventToPlay);
        }

        /// <summary>
        /// Plays an audio event tuple
        /// </summary>
        /// <param name="eventIndex"></param>
        public void PlayEvent(int eventIndex)
        {
            if (_audioController == null || eventIndex >= _audioEvents.Count || eventIndex < 0)
            {
                return;
            }
            _audioController.PlayAudio(transform, _audioEvents[eventIndex]);
        }

        /// <summary>
        /// Stops an audio event
        /// </summary>
        /// <param name="eventIndex"></param>
        public void StopEvent(int eventIndex)
        {
            if (_audioController == null || eventIndex >= _audioEvents.Count || eventIndex < 0)
            {
                return;
            }
            _audioController.StopAudio(_audioEvents[eventIndex].Id, null);
        }

        /// <summary>
        /// Stops all audio events played from this object
        /// </summary>
        public void StopAllOwnedEvents()
        {
            if (_audioController == null)
            {
                return;
            }

            _audioController.StopAllAudio((BaseAudioInstance instance) => 
            { 
                return instance.Source == transform;
            }
            );
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Executes an action based on the given ObjectAudioHandlerActionTuple
        /// </summary>
        /// <param name="action"></param>
        protected void ExecuteAction(ObjectAudioHandlerActionTuple action)
        {
            switch (action.Action)
            {
                case AudioHandlerActionIdentifier.PLAY_EVENT:
                    PlayEvent(action.EventIndex);
                    break;

                case AudioHandlerActionIdentifier.STOP_EVENT:
                    StopEvent(action.EventIndex);
                    break;

                case AudioHandlerActionIdentifier.STOP_ALL_EVENTS:
                    StopAllOwnedEvents();
                    break;
            }
        }

        #endregion Protected Methods
    }
}
