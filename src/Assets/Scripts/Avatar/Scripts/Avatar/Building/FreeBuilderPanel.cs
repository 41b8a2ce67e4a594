/*
 * Offers to end a builder's wait immediately in exchange for gems. SetupBuilder stores the builder
 * and a callback, draws the current gem cost, and enables the button only if the player holds
 * enough gems at that moment. While the component updates, the cost label is refreshed about once
 * per second. When the remaining time reaches zero, the stored builder is dropped and the callback
 * runs. Pressing the button recomputes the cost, removes the gems, frees the builder and runs the
 * callback.
 */
using DraroZo.Avatar.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class FreeBuilderPanel : BasePanel
    {
        private const float UPDATE_COST_INTERVAL = 1.0f;

        [SerializeField] private Button _freeBuilderButton = null;
        [SerializeField] private TextMeshProUGUI _costLabel = null;

        private IFreeBuilder _builder;
        private Action _onBuilderFreedCallback;

        /// <summary>
        /// Counts down from UPDATE_COST_INTERVAL. It starts at 0, so before a builder is set Update
        /// calls UpdatePanel every frame, and UpdatePanel returns early without resetting the
        /// timer.
        /// </summary>
        private float _updateTimer;

        private void Update()
        {
            _updateTimer -= Time.deltaTime;
            
            // With a deltaTime of 0.016, a timer reset to 1.0 first goes below zero on the 63rd
            // frame.
            if (_updateTimer < 0.0f)
            {
                UpdatePanel();
            }
        }

        public void SetupBuilder(IFreeBuilder builder, Action onBuilderFreedCallback)
        {
            UIUtils.RemoveAllActions(_freeBuilderButton);

            if (builder == null)
            {
                return;
            }

            _builder = builder;
            _onBuilderFreedCallback = onBuilderFreedCallback;

            UpdatePanel();

            var gemsCost = GemUtils.ConvertTimeToGems(builder.GetTimeUntilFree());

            // Whether the button is interactable is decided here, from the cost at setup time.
            // Later label refreshes change only the text.
            if (_playerDataService.GetItemCount(ItemIdentifier.GEMS) >= gemsCost)
            {
                UIUtils.SetInteractable(_freeBuilderButton, true);
                UIUtils.AddAction(_freeBuilderButton, () => FreeBuilder(builder, onBuilderFreedCallback));
            }
            else
            {
                UIUtils.SetInteractable(_freeBuilderButton, false);
            }
        }

        private void FreeBuilder(IFreeBuilder builder, Action onBuilderFreedCallback)
        {
            if(builder == null || _playerDataService == null)
            {
                return;
            }

            // The cost is recomputed at press time because the remaining time has shrunk since
            // setup. The builder is freed only if RemoveItem reports success.
            var gemsCost = GemUtils.ConvertTimeToGems(builder.GetTimeUntilFree());

            if (_playerDataService.RemoveItem(ItemIdentifier.GEMS, gemsCost))
            {
                builder.FreeUp();

                if (onBuilderFreedCallback != null)
                {
                    onBuilderFreedCallback();
                }
            }
        }

        private void UpdatePanel()
        {
            if (_builder == null)
            {
                return;
            }

            _updateTimer = UPDATE_COST_INTERVAL;

            var timeUntilFree = _builder.GetTimeUntilFree();

            // Clearing _builder before the callback makes later UpdatePanel calls return early, so
            // the callback runs once. Without a callback, the builder is kept and the label is no
            // longer updated.
            if (timeUntilFree.TotalSeconds <= 0)
            {
                if(_onBuilderFreedCallback != null)
                {
                    _builder = null;
                    _onBuilderFreedCallback();
                }
            }
            else
            {
                UIUtils.SetText(_costLabel, GemUtils.ConvertTimeToGems(timeUntilFree).ToString());
            }
        }
    }
}
