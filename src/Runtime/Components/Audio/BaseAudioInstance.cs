using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// One playing audio event, made by BaseAudioController.PlayAudio: its volume and play position can be changed
    /// while it plays.
    /// </summary>
    public class BaseAudioInstance
    {
        private readonly AudioSource _audioSource;

        public BaseAudioInstance(int eventId, Transform source, bool followSource, AudioSource audioSource)
        {
            EventId = eventId;
            Source = source;
            FollowSource = followSource;
            _audioSource = audioSource;
        }

        public int EventId { get; private set; }

        /// <summary>The transform the event was played from, null for non-positional audio.</summary>
        public Transform Source { get; private set; }

        public bool FollowSource { get; private set; }

        public float Volume
        {
            get { return _audioSource.volume; }
            set { _audioSource.volume = value; }
        }

        /// <summary>Play position in seconds.</summary>
        public float Time
        {
            get { return _audioSource.time; }
            set { _audioSource.time = value; }
        }

        internal AudioSource AudioSource
        {
            get { return _audioSource; }
        }
    }
}
