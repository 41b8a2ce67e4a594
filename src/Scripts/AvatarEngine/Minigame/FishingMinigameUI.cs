/*
 * Drives the fishing screen's widgets: the lure timer bar, the bottom bar with lure and bait
 * counts, a timed catch button, and short popups. Awake in the base class calls Init, which hides
 * every widget and resets the lure bar text and fill. SetMinigameUIVisibility shows or hides the
 * exit button, lure bar and bottom bar together, and clears popups on close.
 * SetCatchIndicatorActive places the catch button over a world point, attaches the given callback
 * and starts a countdown fill; hiding it removes the attached actions. Each popup is a coroutine
 * that enables a dialog, waits _popupDuration seconds and disables it.
 */
using DraroZo.Avatar.Utils;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.UI;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public class FishingMinigameUI : MinigameUI
    {
        // ***** PRIVATE FIELDS *****

        [SerializeField]
        private GameObject _catchIndicatorParent;

        /// <summary>
        /// Button the player taps to catch; its actions are replaced on every show and removed on
        /// hide.
        /// </summary>
        [SerializeField] private Button _catchIndicator;

        [SerializeField] private GameObject _caughtFishDialog;

        [SerializeField] private GameObject _lostFishDialog;

        [SerializeField] private Image _catchIndicatorFillBar;
        [SerializeField] private Animator _catchIndicatorAnimator;

        /// <summary>
        /// Seconds each result, no-fish or no-bait popup stays visible.
        /// </summary>
        [SerializeField] private float _popupDuration = 3.0f;

        // lower lure bar

        [SerializeField] private GameObject _lureBarParent;
        [SerializeField] private Image _lureBarFill;
        [SerializeField] private TextMeshProUGUI _lureBarLabel;

        // bottom bar

        [SerializeField] private GameObject _bottomBar;
        [SerializeField] private LureUIItem _lureUIItem;

        [SerializeField] private TextMeshProUGUI _lureAmountLabel;
        [SerializeField] private TextMeshProUGUI _baitAmountLabel;
        [SerializeField] private GameObject _noFishesDialogue;
        [SerializeField] private GameObject _missingBaitDialogue;

        [SerializeField] private FishingRarityIndicatorHandler _rarityIndicator;

        // Not the greatest solution, but each time lureui reinits, it spawns new button instances.
        private bool _lureUISetupDone = false;

        // ***** PUBLIC METHODS *****

        public override void Init()
        {
            base.Init();

            // Reset here so the next SetupLureUIItem call runs the lure item setup once more after
            // a re-init.
            _lureUISetupDone = false;

            UIUtils.SetText(_lureBarLabel, "No active lures");
            _lureBarFill.fillAmount = 0.0f;

            // The exit button stays hidden until SetMinigameUIVisibility(true) turns it on.
            GameObjectUtils.SetGameObjectActive(ExitButton, false);

            GameObjectUtils.SetGameObjectActive(_catchIndicatorParent, false);
            GameObjectUtils.SetGameObjectActive(_caughtFishDialog, false);
            GameObjectUtils.SetGameObjectActive(_lostFishDialog, false);

            GameObjectUtils.SetGameObjectActive(_lureBarParent, false);
            SetLureUIActive(false);
        }

        public override void SetMinigameUIVisibility(bool visible)
        {
            base.SetMinigameUIVisibility(visible);
            // The exit button, lure bar and bottom bar follow the minigame's visibility together.
            GameObjectUtils.SetGameObjectActive(ExitButton, visible);
            GameObjectUtils.SetGameObjectActive(_lureBarParent, visible);
            SetLureUIActive(visible);

            if (!visible)
            {
                // Disables all get-dialogues if game closed
                ResetUIPopups();
            }
        }

        // LURE UI ITEM (bottom bar)

        public void SetupLureUIItem(FishingMinigame minigame)
        {
            // Only Init clears this flag, so repeated calls between inits leave the existing lure
            // item untouched.
            if (_lureUISetupDone) return;

            _lureUIItem.Setup(minigame, null, false);

            _lureUISetupDone = true;
        }

        public void ResetUIPopups()
        {
            GameObjectUtils.SetGameObjectActive(_caughtFishDialog, false);
            GameObjectUtils.SetGameObjectActive(_lostFishDialog, false);
            GameObjectUtils.SetGameObjectActive(_missingBaitDialogue, false);
            GameObjectUtils.SetGameObjectActive(_noFishesDialogue, false);
        }

        public void SetLureUIActive(bool active)
        {
            GameObjectUtils.SetGameObjectActive(_bottomBar, active);
        }

        public void SetCatchIndicatorActive(bool active, float fishBiteTime = 0, Action callback = null, Vector3 indicatorWorldAnchor = default(Vector3))
        {
            GameObjectUtils.SetGameObjectActive(_catchIndicatorParent, active);
            // The exit button is hidden while the catch button shows and restored when it hides,
            // so it can't be pressed during a bite.
            GameObjectUtils.SetGameObjectActive(ExitButton, !active);

            if (!active)
            {
                // Removes the actions added on show, so the next show starts with only its own
                // callback on the button.
                UIUtils.RemoveAllActions(_catchIndicator);
                AnimatorUtils.SetTrigger(_catchIndicatorAnimator, "HideCatchIndicator");
            }
            else
            {
                // The world anchor is converted to screen space once, when shown; the indicator is
                // not moved afterwards.
                _catchIndicatorParent.transform.position = _cameraManager.Camera.WorldToScreenPoint(indicatorWorldAnchor);

                UIUtils.AddAction(_catchIndicator, callback);

                AnimatorUtils.SetTrigger(_catchIndicatorAnimator, "ShowCatchIndicator");
                // Updates the animator with zero delta straight after setting the trigger, in the
                // same frame.
                AnimatorUtils.UpdateAnimator(_catchIndicatorAnimator, 0.0f);

                // The fill bar is optional; without it the button still works, just without a
                // countdown.
                if (_catchIndicatorFillBar != null)
                {
                    StartCoroutine(ActivateCatchIndicatorFillBarForSeconds(fishBiteTime));
                }
            }
        }

        public void ShowFishingResult(bool success)
        {
            StartCoroutine(ShowFishingResultCoroutine(success));
        }

        private IEnumerator ShowFishingResultCoroutine(bool success)
        {
            // The bottom bar is switched on before the popup appears, even if it had been hidden.
            SetLureUIActive(true);
            GameObjectUtils.SetGameObjectActive(_caughtFishDialog, success);
            GameObjectUtils.SetGameObjectActive(_lostFishDialog, !success);

            // WaitForSeconds uses scaled time, so the popup lasts _popupDuration game seconds (3
            // by default).
            yield return new WaitForSeconds(_popupDuration);

            GameObjectUtils.SetGameObjectActive(_caughtFishDialog, false);
            GameObjectUtils.SetGameObjectActive(_lostFishDialog, false);
        }

        public void ShowNoFishesDialogue()
        {
            StartCoroutine(ShowNoFishesDialogueCoroutine());
        }

        private IEnumerator ShowNoFishesDialogueCoroutine()
        {
            SetLureUIActive(true);
            GameObjectUtils.SetGameObjectActive(_noFishesDialogue, true);

            yield return new WaitForSeconds(_popupDuration);

            GameObjectUtils.SetGameObjectActive(_noFishesDialogue, false);
        }

        public void ShowNoBaitDialogue()
        {
            StartCoroutine(ShowNoBaitDialogueCoroutine());
        }

        private IEnumerator ShowNoBaitDialogueCoroutine()
        {
            SetLureUIActive(true);
            GameObjectUtils.SetGameObjectActive(_missingBaitDialogue, true);

            yield return new WaitForSeconds(_popupDuration);

            GameObjectUtils.SetGameObjectActive(_missingBaitDialogue, false);
        }

        public IEnumerator ActivateCatchIndicatorFillBarForSeconds(float maxBiteTime)
        {
            // Counts down from maxBiteTime, so the bar starts full and empties over that many
            // seconds.
            float currentTimeLeft = maxBiteTime;

            // E.g. maxBiteTime 2 at 60 frames per second: about 0.0167 is subtracted per frame,
            // giving fills 1.0, 0.992, and so on, until time left drops below zero.
            while (currentTimeLeft >= 0)
            {
                _catchIndicatorFillBar.fillAmount = currentTimeLeft / maxBiteTime;
                currentTimeLeft -= Time.deltaTime;
                // One Time.deltaTime is subtracted per frame because each step waits for the end
                // of that frame.
                yield return new WaitForEndOfFrame();
            }

            // Set exactly to zero, since the last fill in the loop is usually just above zero.
            _catchIndicatorFillBar.fillAmount = 0;

            yield return null;

        }

        public void UpdateLureDuration(float time, float maxTime)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            // Both values are in seconds; e.g. 90 of 120 gives a fill of 0.75 and a label built
            // from a 90-second TimeSpan.
            _lureBarFill.fillAmount = time / maxTime;

            if (time > 0)
            {
                UIUtils.SetText(_lureBarLabel, UIUtils.GetTimeStringFromTimeSpan(timeSpan, false));
            }
            else
            {
                // Zero or negative remaining time shows the same text that Init sets.
                UIUtils.SetText(_lureBarLabel, "No active lures");
            }
        }

        public void UpdateLureAmount(int lureAmount,int rarityLevel)
        {
            UIUtils.SetText(_lureAmountLabel,lureAmount.ToString());
            // The rarity indicator is updated with the count, so the two always change together.
            _rarityIndicator.SetRarityLevel(rarityLevel);
        }

        public void UpdateBaitAmount(int baitAmount)
        {
            UIUtils.SetText(_baitAmountLabel, baitAmount.ToString());
        }
    }
}
