/*
 * PlayerStateData holds one player's progress: quests, onboarding quests, an inventory map,
 * unlocked emojis and areas, milestones, experience, wave index, flea market slots and daily offer
 * state. The constructor leaves every collection null and every value at its default, so ResetData
 * or code that fills the fields must run before the collections are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class PlayerStateData
    {
        public List<int> CompletedQuests;
        public Dictionary<int, DraroZo.Services.Shared.Quest> OngoingQuests;
        public List<int> CompletedOnboardingQuests;
        public System.DateTime LastSlotAdvertiseTimeStamp;
        public int CurrentProfileBackgroundId;        
        public Dictionary<int, int> OngoingOnboardingQuests;
        public Dictionary<int, NPCSaleSlotStateData> NPCFleaMarketSlots;
        public Dictionary<int, int> Inventory;
        public List<int> UnlockedEmojis;
        public Dictionary<int, bool> UnlockedAreas;
        public List<int> Milestones;
        public int CurrentExperience;
        public int CurrentWaveIndex;

        public int DailyOffersClaimed;
        public System.DateTime NextDailyOfferResetTime;
        public bool DailyOfferClaimAllowed;

        public PlayerStateData() {}

        /// <summary>
        /// Restores a fresh-start state for every field: new empty collections, zero counters and
        /// background id, DateTime.MinValue for both timestamps, and daily offer claiming allowed.
        /// </summary>
        public void ResetData()
        {
            CompletedQuests = new List<int>();
            OngoingQuests = new Dictionary<int, DraroZo.Services.Shared.Quest>();
            CompletedOnboardingQuests = new List<int>();
            
            DailyOffersClaimed = 0;
            DailyOfferClaimAllowed = true;
            NextDailyOfferResetTime = System.DateTime.MinValue;

            UnlockedEmojis = new List<int>();
            LastSlotAdvertiseTimeStamp = System.DateTime.MinValue;
            CurrentProfileBackgroundId = 0;
            OngoingOnboardingQuests = new Dictionary<int, int>();
            NPCFleaMarketSlots = new Dictionary<int, NPCSaleSlotStateData>();
            Inventory = new Dictionary<int, int>();
            UnlockedAreas = new Dictionary<int, bool>();
            Milestones = new List<int>();
            CurrentExperience = 0;
            CurrentWaveIndex = 0;
        }

    }
}
