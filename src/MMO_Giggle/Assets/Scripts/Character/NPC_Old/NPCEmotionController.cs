/*
 * Shows an NPC's emotion indicator on clients. A synced emotion id goes into HandleChangeEmotion,
 * which finds the matching indicator in a dictionary, shows or hides the image, sets its sprite
 * and fires animator parameters. The dictionary is built from the assigned indicator data, or from
 * data loaded from Resources when none is assigned. Timed emotions count down each client update
 * and revert to NONE. While tile painting runs, the image's GameObject is hidden through static
 * events, which client setup subscribes to and OnDestroy unsubscribes from.
 */
using DraroZo.Avatar.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class NPCEmotionController : NetworkedAvatarMonoBehaviour
    {
        public const string FALLBACK_EMOTIONS_DATA_PATH = "Data/CharacterIndicators";

        [SerializeField]
        private float _timedEmotionDuration;
        [SerializeField]
        private CharacterIndicatorsScriptableObject _characterIndicatorData;
        [SerializeField]
        [Header("Object References")]
        private Animator _emotionAnimator;
        [SerializeField]
        private Image _emotionImage;

        /// <summary>
        /// When this value changes, the SyncVar hook calls OnEmotionChanged, which re-applies it as
        /// an untimed emotion.
        /// </summary>
        [SyncVar(hook = "OnEmotionChanged")]
        private int _currentEmotionId;

        private NPC _npc;
        /// <summary>
        /// Seconds left on a timed emotion; a negative value means the emotion stays until it is
        /// changed.
        /// </summary>
        private float _emotionTimer;
        private Dictionary<CharacterStateIdentifier, CharacterStateIndicator> _emotionLookup;

        #region MonoBehaviours & NetworkedAvatarMonoBehaviour

        private void OnDestroy()
        {
            TilePaintingController.TilePaintingBegun -= OnTilePaintingBegun;
            TilePaintingController.TilePaintingEnded -= OnTilePaintingEnded;
        }

        protected override void SetupAsClient(bool localClientReady)
        {
            PopulateEmotionLookup();
            // Applies whatever id is already synced when the client is set up.
            HandleChangeEmotion((CharacterStateIdentifier)_currentEmotionId);

            TilePaintingController.TilePaintingBegun += OnTilePaintingBegun;
            TilePaintingController.TilePaintingEnded += OnTilePaintingEnded;

            _emotionTimer = -1;
        }

        protected override void SetupAsLocalClient()
        {
        }

        protected override void SetupAsServer()
        {
        }

        protected override void OnClientUpdate()
        {
            // The countdown runs only while the timer is positive. With a duration of 3, the
            // emotion reverts to NONE after about 3 seconds. A duration of 0 never counts down, so
            // the emotion stays.
            if(_emotionTimer > 0)
            {
                _emotionTimer -= Time.deltaTime;

                if(_emotionTimer <= 0)
                {
                    HandleChangeEmotion(CharacterStateIdentifier.NONE);
                }
            }
        }

        protected override void OnServerUpdate()
        {
        }

        #endregion

        public void Init(NPC npc)
        {
            if(_emotionImage == null)
            {
                _emotionImage = GetComponent<Image>();
            }

            // cache reference to the npc and default the emotion
            _npc = npc;
            ChangeEmotion(CharacterStateIdentifier.NONE);
        }

        #region Emotions

        public void ChangeEmotion(CharacterStateIdentifier emotionId, bool timed = false, NetworkIdentity playerResponsible = null)
        {
            HandleChangeEmotion(emotionId, timed);
        }

        [TargetRpc]
        private void TargetChangeEmotion(NetworkConnection connection, CharacterStateIdentifier emotionId, bool timed)
        {
            HandleChangeEmotion(emotionId, timed);
        }

        private void HandleChangeEmotion(CharacterStateIdentifier emotionId, bool timed = false)
        {
            // The timer is reset before the lookup, so an unknown id still cancels any running
            // countdown.
            _emotionTimer = timed ? _timedEmotionDuration : -1;
            _currentEmotionId = (int)emotionId;

            // Built lazily because Init can call ChangeEmotion before client setup has populated
            // the lookup.
            if (_emotionLookup == null)
            {
                PopulateEmotionLookup();
            }

            CharacterStateIndicator indicator;
            // A missing id is logged only with the debug flag set; either way indicator is left
            // null and the image is hidden below.
            if(!_emotionLookup.TryGetValue(emotionId, out indicator) && GameConfig.DebugAllFlag)
            {
                Debug.LogErrorFormat("{0} - No NPC emotion found for id {1}", "NPC Emotion Controller", emotionId);
            }

            // NONE, unmapped ids and indicators without a sprite all hide the image, and the
            // animator is only triggered when something is shown.
            if (indicator == null || indicator.Sprite == null)
            {
                GameObjectUtils.SetBehaviourEnabled(_emotionImage, false);
            }
            else
            {
                GameObjectUtils.SetBehaviourEnabled(_emotionImage, true);
                UIUtils.SetSprite(_emotionImage, indicator.Sprite);

                AnimatorUtils.SetTrigger(_emotionAnimator, "EmotionUpdated");
                AnimatorUtils.SetInt(_emotionAnimator, "EmotionId", (int)emotionId);
            }
        }

        private void PopulateEmotionLookup()
        {
            if(_characterIndicatorData == null)
            {
                _characterIndicatorData = Resources.Load<CharacterIndicatorsScriptableObject>(FALLBACK_EMOTIONS_DATA_PATH);
            }

            _emotionLookup = new Dictionary<CharacterStateIdentifier, CharacterStateIndicator>();
            // The first indicator for each id wins; later duplicates are logged and skipped.
            for (int i = 0; i < _characterIndicatorData.Indicators.Length; ++i)
            {
                if(_emotionLookup.ContainsKey(_characterIndicatorData.Indicators[i].Id))
                {
                    Debug.LogErrorFormat("{0} - Duplicate NPC indicator found for id {1}", "NPC Emotion Controller", _characterIndicatorData.Indicators[i].Id);
                }
                else
                {
                    _emotionLookup[_characterIndicatorData.Indicators[i].Id] = _characterIndicatorData.Indicators[i];
                }
            }
        }

        #endregion

        /// <summary>
        /// Toggles the GameObject rather than the Image behaviour, so hiding during painting does
        /// not change which emotion is shown afterwards.
        /// </summary>
        private void OnTilePaintingBegun()
        {
            GameObjectUtils.SetGameObjectActive(_emotionImage, false);
        }

        private void OnTilePaintingEnded()
        {
            GameObjectUtils.SetGameObjectActive(_emotionImage, true);
        }

        private void OnEmotionChanged(int emotionId)
        {
            HandleChangeEmotion((CharacterStateIdentifier)emotionId);
        }
    }
}
