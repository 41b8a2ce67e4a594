/*
 * Plays the loading-screen music from Init onward, then cross-fades into the main music once a
 * scene finishes loading. Init must run first: it subscribes to the scene-loaded event, starts the
 * loading track and preloads the main event. The scene-loaded coroutine starts the main track
 * silently, and Update then performs the fade until the loading track is stopped.
 */
using System.Collections;
using UnityEngine;
using DraroZo.Avatar;

namespace DraroZo.Avatar.Audio
{
    public class MusicController : AvatarMonoBehaviour
    {
        #region References

        [SerializeField] private AudioEventTuple _mainMusic;
        [SerializeField] private AudioEventTuple _loadingScreenMusic;

        private BaseAudioInstance _loadingScreenMusicInstance;
        private BaseAudioInstance _mainMusicInstance;

        /// <summary>
        /// Fade progress from 0 to 1. The main track plays at this volume and the loading track at
        /// its complement.
        /// </summary>
        private float _mainMusicVolume = 0f;

        #endregion
        #region Inspector Variables

        [SerializeField] private float _musicTransitionSpeed = 0.3f;
        [SerializeField] private float _musicTransitionWaitTime = 1f;

        #endregion

        public void Init()
        {
            Services.Client.SceneControlService.SceneLoaded += OnSceneWasLoaded;
            _loadingScreenMusicInstance = _audioController.PlayAudio(null, _loadingScreenMusic);
            _audioController.LoadEvent(_mainMusic);
        }

        private void OnSceneWasLoaded(string sceneName)
        {
            StartCoroutine(MainMusicTransitionCoroutine());
        }

        private IEnumerator MainMusicTransitionCoroutine()
        {
            // Counts down in real frame time, so the main track starts about
            // _musicTransitionWaitTime seconds after the scene loads.
            float waitTimer = _musicTransitionWaitTime;
            while(waitTimer > 0f)
            {
                waitTimer -= Time.deltaTime;
                yield return null;
            }

            // Once a finished fade has cleared the loading instance, later scene loads no longer
            // start the main music again.
            if (_audioController != null && _loadingScreenMusicInstance != null)
            {
                _mainMusicInstance = _audioController.PlayAudio(null, _mainMusic);
                _mainMusicInstance.Volume = 0f;
                // Copying the loading track's playback position keeps the two tracks aligned, so
                // the cross-fade does not jump.
                _mainMusicInstance.Time = _loadingScreenMusicInstance.Time;
                _mainMusicVolume = 0f;
            }
        }

        private void Update()
        {
            if(_mainMusicInstance != null && _loadingScreenMusicInstance != null)
            {
                // Moves at most _musicTransitionSpeed per second toward 1. With the default of 0.3
                // the fade takes about 3.3 seconds.
                _mainMusicVolume = Mathf.MoveTowards(_mainMusicVolume, 1f, Time.deltaTime * _musicTransitionSpeed);
                _mainMusicInstance.Volume = _mainMusicVolume;
                _loadingScreenMusicInstance.Volume = 1f - _mainMusicVolume;

                // Clearing the loading instance also stops this block from running on later
                // frames.
                if(Mathf.Approximately(_mainMusicVolume, 1f))
                {
                    _audioController.StopAudio(_loadingScreenMusic.Id, null);
                    _loadingScreenMusicInstance = null;
                }
            }
        }

        private void OnDestroy()
        {
            Services.Client.SceneControlService.SceneLoaded -= OnSceneWasLoaded;
        }
    }
}
