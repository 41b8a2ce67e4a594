namespace DraroZo.Avatar
{
    using System;
    using System.Collections.Generic;
    using DraroZo.Avatar.Utils;
    using UnityEngine;

    /// <summary>
    /// Handles a "Cutscene" that overrides the game world until it has looped often enough.
    /// Replaces the view in the background with the selected cutscene.
    /// </summary>
    public class CutscenePanel : BasePanel
    {
        [Serializable]
        private class CutsceneData
        {
            public int Id;
            public CutsceneEventController EventController;
            public int ForcedLoops;
            public int MaxLoops;
            public GameObject ContinuationAllowedIndicator;
        }

        #pragma warning disable 414, 649
        [SerializeField]
        private CutsceneData[] _cutscenes;
        #pragma warning restore 414, 649

        private Dictionary<int, CutsceneData> _cutsceneLookup;

        private CutsceneData _currentCutscene;
        private int          _cutsceneLoop;
        private Action       _cutsceneEndedCallback;

        /***********************************************************************
        *                               INITIALIZATION METHODS
        ***********************************************************************/

        /// <summary>
        /// Initializes references so we can show the desired cutscene at a later point.
        /// </summary>
        private void Awake()
        {
            _cutsceneLookup = new Dictionary<int, CutsceneData>();
            for (int i = 0; i < _cutscenes.Length; i++)
            {
                // With duplicate IDs the first entry wins. Later ones are not added and keep their
                // current active state.
                if (_cutsceneLookup.ContainsKey(_cutscenes[i].Id))
                {
                    Debug.LogErrorFormat("Duplicate cutscene with ID {0} at index {1}. Skipping.", _cutscenes[i].Id, i);
                    continue;
                }
                //disable the cutscene event controller by default, otherwise they'll trigger events as soon as their GameObject is enabled.
                GameObjectUtils.SetGameObjectActive(_cutscenes[i].EventController, false);
                GameObjectUtils.SetGameObjectActive(_cutscenes[i].ContinuationAllowedIndicator, false);

                _cutsceneLookup.Add(_cutscenes[i].Id, _cutscenes[i]);
            }
        }
        /***********************************************************************
        *                               CUTSCENE HANDLING METHODS
        ***********************************************************************/
        /// <summary>
        /// Setup the desired data so the cutscene sequence can function properly. Shows necessary UI elements.
        /// </summary>
        /// <param name="cutsceneId"></param>
        /// <param name="cutsceneEndedCallback"></param>
        public void Setup(int cutsceneId, Action cutsceneEndedCallback)
        {
            AnimatorUtils.UpdateAnimator(_animator, 0.0f);

            //disable old cutscene events if they still are in use.
            for (int i = 0; i < _cutscenes.Length; ++i)
            {
                if (_currentCutscene != null)
                {
                    GameObjectUtils.SetGameObjectActive(_cutscenes[i].EventController, false);
                    GameObjectUtils.SetGameObjectActive(_cutscenes[i].ContinuationAllowedIndicator, false);
                }
            }

            _cutsceneEndedCallback = cutsceneEndedCallback;
            // The count restarts here so a new cutscene is measured against its own ForcedLoops
            // and MaxLoops.
            _cutsceneLoop = 0;

            CutsceneData cutsceneData;
            if (!_cutsceneLookup.TryGetValue(cutsceneId, out cutsceneData))
            {
                Debug.LogErrorFormat("Unable to find cutscene with ID {0}. Aborting.", cutsceneId);
                // An unknown ID still goes through CloseCutscene, so the caller's callback runs at
                // once and the previous panel returns.
                CloseCutscene();
                return;
            }

            if (_clickBlockerController != null)
            {
                // The full-screen blocker routes every tap to HandleScreenTapped while the
                // cutscene is up.
                _clickBlockerController.RegisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN, HandleScreenTapped);
            }

            _currentCutscene = cutsceneData;
            GameObjectUtils.SetGameObjectActive(_currentCutscene.EventController, true);
            // No play has finished yet, so continuing is not allowed.
            GameObjectUtils.SetGameObjectActive(_currentCutscene.ContinuationAllowedIndicator, false);
            if (_currentCutscene.EventController != null)
            {
                _currentCutscene.EventController.Setup(this);
            }
        }

        /// <summary>
        /// Cleans the UI and sets it back to its starting position.
        /// </summary>
        private void CloseCutscene()
        {
            if (_clickBlockerController != null)
            {
                _clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);
            }
            if (_currentCutscene != null)
            {
                GameObjectUtils.SetGameObjectActive(_currentCutscene.EventController, false);
                GameObjectUtils.SetGameObjectActive(_currentCutscene.ContinuationAllowedIndicator, false);
            }
            if (_cutsceneEndedCallback != null)
            {
                _cutsceneEndedCallback();
                // Cleared after running so the callback fires at most once per Setup, even if a
                // tap and an automatic close both reach CloseCutscene.
                _cutsceneEndedCallback = null;
            }
            _panelManager.ShowPreviousPanel();
        }

        /// <summary>
        /// Callback when the cutscene controller sends a message declaring the cutscene is over.
        /// </summary>
        public void HandleCutsceneEnded()
        {
            ++_cutsceneLoop;
            // The indicator appears once the play count reaches ForcedLoops. With ForcedLoops 2 it
            // stays hidden after the first end (count 1) and shows after the second (count 2).
            GameObjectUtils.SetGameObjectActive(_currentCutscene.ContinuationAllowedIndicator, (_cutsceneLoop >= _currentCutscene.ForcedLoops));
            // MaxLoops of zero or less never closes automatically, so only a tap can end the
            // cutscene. With MaxLoops 3 it closes right after the third end.
            if (_currentCutscene.MaxLoops > 0 && _cutsceneLoop >= _currentCutscene.MaxLoops)
            {
                CloseCutscene();
            }
        }

        /// <summary>
        /// Called when the user clicks/taps on the cutscene panel. 
        /// Only handled if the number of forced loops has been satisfied.
        /// </summary>
        private void HandleScreenTapped()
        {
            // Taps before ForcedLoops plays are ignored. Since Setup resets the count to 0, a
            // ForcedLoops of 0 or less lets the first tap close the cutscene.
            if (_cutsceneLoop >= _currentCutscene.ForcedLoops)
            {
                CloseCutscene();
            }
        }
    }
}
