/*
 * Fills the end-of-battle dialog from one BattleStatsTuple. It shows the won or lost group and
 * formats the elapsed time and kill count. It also sums the coin loot and reports it as collected
 * on a victory or lost on a defeat.
 */
using System;
using TMPro;
using UnityEngine;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{    
    public class BattleResultsPanel : BasePanel
    {
        [SerializeField] private TextMeshProUGUI _timerLabel;
        [SerializeField] private TextMeshProUGUI _killCountLabel;
        [SerializeField] private TextMeshProUGUI _lootCollectedLabel;

        [SerializeField] private GameObject _wonGroup;
        [SerializeField] private GameObject _lostGroup;

        /// <summary>
        /// The format strings are serialized, so each instance can replace these defaults; each
        /// format takes one argument.
        /// </summary>
        [SerializeField] private string _timeTextFormat = "Time passed: {0}";
        [SerializeField] private string _killCountFormat = "Enemies killed: {0}";
        [SerializeField] private string _lootCollectedFormat = "Gold collected: {0}";
        [SerializeField] private string _lootLostFormat = "Gold lost: {0}";
        
        public override void Close()
        {
            base.Close();
        }

        public void Setup(BattleStatsTuple battleStats)
        {
            base.Setup();

            GameObjectUtils.SetGameObjectActive(_wonGroup, battleStats.Victory);
            GameObjectUtils.SetGameObjectActive(_lostGroup, !battleStats.Victory);

            // TotalTime is cast to whole seconds before formatting.
            UIUtils.SetText(_timerLabel, string.Format(_timeTextFormat,
                UIUtils.GetTimeStringFromTimeSpan(new TimeSpan(0, 0, (int)battleStats.TotalTime), false)));

            UIUtils.SetText(_killCountLabel, string.Format(_killCountFormat, battleStats.KillCount));

            int goldCollected = 0;
            // Only COINS entries are summed, and null or empty loot leaves the total at 0.
            if(battleStats.Loot != null && battleStats.Loot.Count > 0)
            {
                for (int i = 0; i < battleStats.Loot.Count; i++)
                {
                    if (battleStats.Loot[i].ItemId == ItemIdentifier.COINS)
                    {
                        goldCollected += battleStats.Loot[i].Value;
                    }
                }
            }

            // Example: coin entries of 30 and 20 after a defeat show "Gold lost: 50" with the
            // default format.
            UIUtils.SetText(_lootCollectedLabel, string.Format(battleStats.Victory ? _lootCollectedFormat : _lootLostFormat,
                goldCollected));
        }
    }
}
