/*
 * Shows a bonfire's state by switching between an active and an inactive group and writing a timer
 * label, choosing the active or inactive format string. SetupBonFire attaches a bonfire,
 * subscribes to its BonFireUpdate event and draws the first state. Later events redraw through the
 * same SetTimerAndGroups path. Close detaches the handler.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class BonFirePanel : BasePanel
    {
        [SerializeField]
        private TextMeshProUGUI _bonFireTimerLabel = null;
        [SerializeField]
        private string _bonFireTimerTextFormatActive = "{0}";
        [SerializeField]
        private string _bonFireTimerTextFormatInactive = "Off for {0}";
        [SerializeField]
        private GameObject _bonFireActiveGroup = null;
        [SerializeField]
        private GameObject _bonFireInactiveGroup = null;
        [SerializeField]
        private Button _openHappinessPanelButton = null;
        
        /// <summary>
        /// Held so Close can unsubscribe from the same instance SetupBonFire subscribed to. When it
        /// is null, the panel only shows the state passed in directly.
        /// </summary>
        private BonFire _bonFire = null;

        private void Awake()
        {
        }

        public override void Close()
        {
            base.Close();
            if(_bonFire != null)
            {
                // Pairs with the += in SetupBonFire so a closed panel no longer redraws on bonfire
                // updates.
                _bonFire.BonFireUpdate -= OnBonFireUpdate;
            }
        }

        public void SetupBonFire(BonFire bonFire, bool isBonFireActive, TimeSpan stateTimeRemaining)
        {
            _bonFire = bonFire;
            if (_bonFire != null)
            {
                _bonFire.BonFireUpdate += OnBonFireUpdate;
            }

            // Draws from the passed values at once, so the panel is filled before any
            // BonFireUpdate arrives.
            SetTimerAndGroups(isBonFireActive, stateTimeRemaining);
        }

        public void SetTimerAndGroups(bool isBonFireActive, TimeSpan stateTimeRemaining)
        {
            _bonFireActiveGroup.SetGameObjectActive(isBonFireActive);
            _bonFireInactiveGroup.SetGameObjectActive(!isBonFireActive);
            // The format is picked by state. With the default strings, an inactive bonfire reads
            // "Off for " followed by the time string, and an active one shows the time string
            // alone.
            _bonFireTimerLabel.SetText(string.Format(isBonFireActive ? _bonFireTimerTextFormatActive : _bonFireTimerTextFormatInactive, stateTimeRemaining.GetTimeStringFromTimeSpan(false)));
        }

        private void OnBonFireUpdate(bool isBonFireActive, TimeSpan stateTimeRemaining)
        {
            SetTimerAndGroups(isBonFireActive, stateTimeRemaining);

        }
    }
}
