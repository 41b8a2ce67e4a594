using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Plays the game's audio events. An event's entry in the audio data (Data/AudioData) names the Resources path
    /// of its clip; every playing event is a BaseAudioInstance with its own AudioSource under this controller.
    /// The mute setting is kept in PlayerPrefs.
    /// </summary>
    public class BaseAudioController : AvatarMonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Clips by event id. An entry lives until a scene load finds its event neither kept in
        /// memory nor playing.
        /// </summary>
        private readonly Dictionary<int, AudioClip> _loadedClips = new Dictionary<int, AudioClip>();
        /// <summary>
        /// Ids are only ever added, so once an event asks to be kept, its clip survives every later
        /// scene load.
        /// </summary>
        private readonly HashSet<int> _clipsKeptInMemory = new HashSet<int>();
        private readonly List<BaseAudioInstance> _instances = new List<BaseAudioInstance>();

        private bool _isMuted;

        #endregion

        #region Properties

        public bool IsMuted
        {
            get { return _isMuted; }
        }

        #endregion

        #region Public Methods

        public void Init()
        {
            // With no saved value the default 1 means sound on. A stored 0 means muted.
            _isMuted = PlayerPrefs.GetInt(PlayerPrefKeys.SoundOn, 1) == 0;
            // Paired with the unsubscribe in OnDestroy.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Loads the event's clip ahead of playing it.
        /// </summary>
        public void LoadEvent(AudioEventTuple audioEvent)
        {
            GetClip(audioEvent);
        }

        /// <summary>
        /// Plays the event from the source (null for non-positional audio). An event already playing from the same
        /// source is handled by the event's DuplicateAction. Returns null when the event has no audio data.
        /// </summary>
        public BaseAudioInstance PlayAudio(Transform source, AudioEventTuple audioEvent)
        {
            // Instances match on both event id and source. All non-positional (null source)
            // instances of an event match each other.
            BaseAudioInstance playing = _instances.Find(instance => instance.EventId == audioEvent.Id && instance.Source == source);
            if (playing != null)
            {
                // Any other DuplicateAction falls through and starts a second instance beside the
                // one already playing.
                switch (audioEvent.DuplicateAction)
                {
                    case AudioEventDuplicateActionIdentifier.IGNORE:
                        return playing;
                    case AudioEventDuplicateActionIdentifier.RESET:
                        playing.Time = 0f;
                        return playing;
                }
            }

            AudioClip clip = GetClip(audioEvent);
            if (clip == null)
            {
                return null;
            }

            GameObject instanceObject = new GameObject(string.Format("AudioEvent_{0}", audioEvent.Id));
            instanceObject.transform.SetParent(transform, false);
            // With no source the sound sits at the controller, and spatialBlend 0 plays it as 2D.
            instanceObject.transform.position = source != null ? source.position : transform.position;

            AudioSource audioSource = instanceObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.spatialBlend = source != null ? 1f : 0f;
            // New instances take the current flag here, because SetMute only reaches instances
            // that already exist.
            audioSource.mute = _isMuted;
            audioSource.Play();

            BaseAudioInstance newInstance = new BaseAudioInstance(audioEvent.Id, source, audioEvent.FollowSource, audioSource);
            _instances.Add(newInstance);
            return newInstance;
        }

        /// <summary>
        /// Stops the event where it plays from the source, or everywhere when source is null.
        /// </summary>
        public void StopAudio(int eventId, Transform source)
        {
            StopAllAudio(instance => instance.EventId == eventId && (source == null || instance.Source == source));
        }

        /// <summary>
        /// Stops every playing event that the filter accepts (all of them when it is null).
        /// </summary>
        public void StopAllAudio(Predicate<BaseAudioInstance> filter)
        {
            // FindAll returns a new list, so StopInstance can remove from _instances while this
            // loop runs.
            foreach (BaseAudioInstance instance in _instances.FindAll(instance => filter == null || filter(instance)))
            {
                StopInstance(instance);
            }
        }

        public void SetMute(bool isMuted)
        {
            _isMuted = isMuted;
            PlayerPrefs.SetInt(PlayerPrefKeys.SoundOn, isMuted ? 0 : 1);

            foreach (BaseAudioInstance instance in _instances)
            {
                instance.AudioSource.mute = isMuted;
            }
        }

        #endregion

        #region Private Methods

        private AudioClip GetClip(AudioEventTuple audioEvent)
        {
            // The keep flag is recorded even when the clip is already cached or then fails to
            // load.
            if (audioEvent.KeepInMemory)
            {
                _clipsKeptInMemory.Add(audioEvent.Id);
            }

            AudioClip clip;
            if (_loadedClips.TryGetValue(audioEvent.Id, out clip))
            {
                return clip;
            }

            // With no config every event counts as having no audio data, so PlayAudio returns
            // null.
            AudioConfigData audioData = _config != null ? _config.GetAudioData(audioEvent.Id) : null;
            if (audioData == null)
            {
                Debug.LogWarning(string.Format("BaseAudioController -- No audio data for event {0}", audioEvent.Id));
                return null;
            }

            clip = Resources.Load<AudioClip>(audioData.EventPath);
            if (clip == null)
            {
                Debug.LogWarning(string.Format("BaseAudioController -- Unable to load the clip of event {0} from {1}", audioData.Name, audioData.EventPath));
                return null;
            }

            // Only successful loads are cached, so a missing clip is retried and warned about on
            // every call.
            _loadedClips[audioEvent.Id] = clip;
            return clip;
        }

        private void StopInstance(BaseAudioInstance instance)
        {
            _instances.Remove(instance);

            if (instance.AudioSource != null)
            {
                instance.AudioSource.Stop();
                Destroy(instance.AudioSource.gameObject);
            }
        }

        private void Update()
        {
            // Walks backwards because StopInstance removes the current element.
            for (int i = _instances.Count - 1; i >= 0; i--)
            {
                // isPlaying is also false for a paused source, so a paused instance is stopped and
                // removed here too.
                BaseAudioInstance instance = _instances[i];

                // finished, or its source is gone while it should follow it
                if (instance.AudioSource == null || !instance.AudioSource.isPlaying || (instance.FollowSource && instance.Source == null))
                {
                    StopInstance(instance);
                }
                else if (instance.FollowSource)
                {
                    instance.AudioSource.transform.position = instance.Source.position;
                }
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // release the clips that are neither kept in memory nor playing
            List<int> unusedClips = new List<int>();
            // Ids are collected first, because a Dictionary cannot be changed while its keys are
            // enumerated.
            foreach (int eventId in _loadedClips.Keys)
            {
                if (!_clipsKeptInMemory.Contains(eventId) && !_instances.Exists(instance => instance.EventId == eventId))
                {
                    unusedClips.Add(eventId);
                }
            }

            foreach (int eventId in unusedClips)
            {
                // Dropping the entry makes the next GetClip load the clip from Resources again.
                _loadedClips.Remove(eventId);
            }
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        #endregion
    }
}
