/*
 * Shows a reward screen in one of two modes: a reward box with several items and an opening
 * animation, or a single item with an optional animator trigger. Both entry points do the same
 * things before any check: they set the header, toggle the two groups, store the continue callback
 * and clear the continue button. Because of that, every failure path can call Continue at once and
 * hand control back to the caller. In box mode, a press during the animation only fast-forwards it
 * through the animation handler. The callback runs once the handler reports the last filled slot
 * or a skip has set the continuation flag. Setup subscribes to the handler's reward event, and
 * Close or a completed Continue removes that subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;
using TMPro;

namespace DraroZo.Avatar.UI
{
    public class RewardScreenPanel : BasePanel
    {
        /// <summary>
        /// Shown only when the header string is non-empty, so the overloads without a header leave
        /// the whole header area hidden.
        /// </summary>
        [SerializeField]
        private GameObject          _headerGroup;
        [SerializeField]
        private TextMeshProUGUI     _header;

        [SerializeField]
        private Button              _continueButton;

        //Multi Reward

        [Header("Multi Reward")]
        [Space]
        [SerializeField]
        private GameObject                  _multiRewardGroup;

        /// <summary>
        /// Spawned reward boxes take this point's position and rotation, become its children and
        /// get their local scale reset to one.
        /// </summary>
        [SerializeField]
        private Transform                   _rewardBoxSpawnPoint;

        [SerializeField]
        private RewardBoxAnimationHandler   _rewardBoxAnimationHandler;

        /// <summary>
        /// Fixed slots filled in order from the box contents; slots beyond the content count are
        /// hidden.
        /// </summary>
        [SerializeField]
        private RewardItem[]                _rewardItems;

        //Single Reward
        [Space]
        [Header("Single Reward")]
        [SerializeField]
        private GameObject                  _singleRewardGroup;

        [SerializeField]
        private RewardItem                  _singleRewardItem;
        
        [SerializeField]
        private Animator                    _singleRewardAnimator;

        //Internal
        private Dictionary<int, Animator>   _rewardBoxAnimators;
        /// <summary>
        /// Box shown last; it is hidden before the next box is activated, so at most one cached box
        /// is visible at a time.
        /// </summary>
        private GameObject                  _currentRewardBox;

        private Action                      _continueCallback;

        /// <summary>
        /// False while the box animation plays, making Continue skip the animation instead of
        /// invoking the callback.
        /// </summary>
        private bool                        _allowContinuation;

        /// <summary>
        /// Index of the last content entry, for example 2 for three contents; OnNewRewardShown
        /// compares each reported index against it.
        /// </summary>
        private int                         _lastActiveRewardItemIndex;


        public override void Setup()
        {
            base.Setup();

            if (_rewardBoxAnimationHandler != null)
            {
                // This subscription is removed again by Close and by a completed Continue.
                _rewardBoxAnimationHandler.NewRewardShown += OnNewRewardShown;
            }
        }

        public override void Close()
        {
            base.Close();

            if (_rewardBoxAnimationHandler != null)
            {
                _rewardBoxAnimationHandler.NewRewardShown -= OnNewRewardShown;
            }
        }

        public void ShowRewardBox(RewardBoxContentTuple content, Action continueCallback)
        {
            ShowRewardBox(content, string.Empty, continueCallback);
        }

        public void ShowRewardBox(RewardBoxContentTuple content, string header, Action continueCallback)
        {
            //Setup UI
            UIUtils.SetText(_header, header);
            GameObjectUtils.SetGameObjectActive(_headerGroup, !string.IsNullOrEmpty(header));
            GameObjectUtils.SetGameObjectActive(_multiRewardGroup, true);
            GameObjectUtils.SetGameObjectActive(_singleRewardGroup, false);

            //Store callback
            _continueCallback = continueCallback;
            // Set true before the checks so any early Continue below goes straight to the callback
            // instead of trying to skip an animation.
            _allowContinuation = true;
            // Clears actions from a previous showing so the button is bound to Continue exactly
            // once after this setup.
            UIUtils.RemoveAllActions(_continueButton);

            //Sanity checks
            if (_config == null)
            {
                Debug.LogError("RewardScreenPanel -- No access to Config");
                // Each failed check ends the screen through the callback, so the caller is not
                // left waiting on a screen that cannot be shown.
                Continue();
                return;
            }

            if (content == null || content.Contents == null || content.Contents.Count == 0)
            {
                Debug.LogError("RewardScreenPanel -- Tried to Show Reward Box with null or empty contents");
                Continue();
                return;
            }

            if (_rewardBoxAnimationHandler == null)
            {
                Debug.LogError("RewardScreenPanel -- No Reward Screen Animation Handler has been set");
                Continue();
                return;
            }

            if (_rewardItems == null || _rewardItems.Length == 0)
            {
                Debug.LogError("RewardScreenPanel -- No Reward Items has been defined");
                Continue();
                return;
            }

            //Init Cache
            if (_rewardBoxAnimators == null)
            {
                // Lazily created cache of one Animator per reward box type, so each box prefab is
                // instantiated once and reused on later showings of that type.
                _rewardBoxAnimators = new Dictionary<int, Animator>();
            }

            //Instantiate Reward Box
            if (!_rewardBoxAnimators.ContainsKey(content.RewardBoxType))
            {
                //Sanity checks
                if (_rewardBoxSpawnPoint == null)
                {
                    Debug.LogError("RewardScreenPanel -- No Reward Box Spawn point has been designated");
                    Continue();
                    return;
                }

                RewardBoxDataTuple rewardBoxData = _config.GetRewardBoxData(content.RewardBoxType);
                if (rewardBoxData == null)
                {
                    // A missing config entry ends the screen without a log from this panel.
                    Continue();
                    return;
                }

                GameObject spawnedRewardBox = GameObjectUtils.InstantiateResource(rewardBoxData.PrefabPath, _rewardBoxSpawnPoint.position, _rewardBoxSpawnPoint.rotation);
                if (spawnedRewardBox == null)
                {
                    Debug.LogError($"RewardScreenPanel -- Unable to spawn a Reward Box of Type {(RewardBoxIdentifier)content.RewardBoxType}");
                    Continue();
                    return;
                }
                GameObjectUtils.SetParent(spawnedRewardBox, _rewardBoxSpawnPoint);
                spawnedRewardBox.transform.localScale = Vector3.one;
                
                Animator rewardBoxAnimator = spawnedRewardBox.GetComponentInChildren<Animator>();
                if (rewardBoxAnimator == null)
                {
                    Debug.LogError($"RewardScreenPanel -- No Animator found from Reward Box of Type {(RewardBoxIdentifier)content.RewardBoxType}");
                    Continue();
                    return;
                }

                // Cached only after an Animator is found, so a box type whose setup failed is
                // attempted again on the next call.
                _rewardBoxAnimators.Add(content.RewardBoxType, rewardBoxAnimator);
            }

            //Setup Content
            for (int i = 0; i < _rewardItems.Length; ++i)
            {
                if (i < content.Contents.Count)
                {
                    // A slot shows only if its Setup accepts the id and value; with 3 contents and
                    // 5 slots, slots 0 to 2 run Setup and slots 3 and 4 are hidden.
                    GameObjectUtils.SetGameObjectActive(_rewardItems[i], _rewardItems[i].Setup(content.Contents[i].Id, content.Contents[i].Value));
                }
                else 
                {
                    GameObjectUtils.SetGameObjectActive(_rewardItems[i], false);
                }
            }
            _lastActiveRewardItemIndex = content.Contents.Count - 1;

            //Setup reward screen
            _rewardBoxAnimationHandler.SetRewardBoxAnimator(_rewardBoxAnimators[content.RewardBoxType]);

            //Temporary toggling for box being shown
            GameObjectUtils.SetGameObjectActive(_currentRewardBox, false);
            // The Animator's own GameObject is what gets toggled, which may be a child of the
            // spawned prefab.
            _currentRewardBox = _rewardBoxAnimators[content.RewardBoxType].gameObject;
            GameObjectUtils.SetGameObjectActive(_currentRewardBox, true);

            //Show the animation
            UIUtils.AddAction(_continueButton, Continue);
            // Cleared only after the button is wired, so from here the first press skips the
            // animation unless the last slot has already been reported.
            _allowContinuation = false;

            //Trigger the animation
            _rewardBoxAnimationHandler.SetTrigger("OpenRewardBox");
        }

        public void ShowSingleReward(ItemTuple reward, Action continueCallback)
        {
            ShowSingleReward(reward, string.Empty, continueCallback);
        }

        public void ShowSingleReward(ItemTuple reward, string header, Action continueCallback)
        {
            //Setup UI
            UIUtils.SetText(_header, header);
            GameObjectUtils.SetGameObjectActive(_headerGroup, !string.IsNullOrEmpty(header));
            GameObjectUtils.SetGameObjectActive(_multiRewardGroup, false);
            GameObjectUtils.SetGameObjectActive(_singleRewardGroup, true);

            //Store callback
            _continueCallback = continueCallback;
            // Single mode never clears this flag, so one press of the continue button goes
            // straight to the callback.
            _allowContinuation = true;
            UIUtils.RemoveAllActions(_continueButton);

            //Sanity checks
            if (_config == null)
            {
                Debug.LogError("RewardScreenPanel -- No access to Config");
                Continue();
                return;
            }

            if (_singleRewardItem == null)
            {
                Debug.LogError("RewardScreenPanel -- Single Reward Item reference is missing");
                Continue();
                return;
            }

            // A reward its item cannot display ends the screen immediately.
            if (!_singleRewardItem.Setup(reward.Id, reward.Value))
            {
                Continue();
                return;
            }

            if (_singleRewardAnimator != null)
            {
                _singleRewardAnimator.SetTrigger("ShowReward");
            }
            
            UIUtils.AddAction(_continueButton, Continue);
        }

        #region Callbacks
        private void Continue()
        {
            // During the box animation a press only finishes it and unlocks the next press;
            // without a handler the press does nothing.
            if (!_allowContinuation)
            {
                if (_rewardBoxAnimationHandler != null)
                {
                    _rewardBoxAnimationHandler.FinishAnimation();
                    _allowContinuation = true;
                }
                return;
            }

            if (_rewardBoxAnimationHandler != null)
            {
                // Drops the reward event subscription before handing off; it is added back only
                // when Setup runs again.
                _rewardBoxAnimationHandler.NewRewardShown -= OnNewRewardShown;
            }

            if (_continueCallback != null)
            {
                _continueCallback.Invoke();
            }
            else
            {
                Debug.LogError("RewardScreenPanel -- No Continue callback has been provided");
            }
        }
        #endregion

        #region Handlers
        private void OnNewRewardShown(int rewardIndex)
        {
            // Recomputed on every event: with a last index of 2, events for rewards 0 and 1 keep
            // continuation blocked and the event for 2 unblocks it.
            _allowContinuation = rewardIndex >= _lastActiveRewardItemIndex;
        }
        #endregion
    }
}
