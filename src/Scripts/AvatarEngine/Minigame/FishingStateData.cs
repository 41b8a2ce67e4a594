/*
 * Serializable saved state of one fishing pond, built on the base minigame state: fish count, time
 * of the last passive spawn, and end times of active lures. The fish count can only change through
 * AddFishToPond and RemoveFishFromPond.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    [Serializable]
    public class FishingStateData : BaseMinigameStateData
    {
        // ***** PUBLIC FIELDS *****

        public DateTime LastPassiveFishSpawn;

        // ***** PRIVATE FIELDS *****

        private int _fishesInThePond = 3;

        public List<DateTime> ActiveLureEndTimes = new List<DateTime>();

        // ***** PROPERTIES *****

        public int FishesInThePond => _fishesInThePond;

        /// <summary>
        /// The fish count passed in replaces the field initializer's 3; the placeholder passes 0.
        /// </summary>
        public FishingStateData(int fishesInThePond, DateTime lastPassiveFishSpawn, List<DateTime> activeLureEndTimes, long uniqueId, MinigameIdentifier minigameIdentifier, SerializableVector3 origin) : base(uniqueId, minigameIdentifier, origin)
        {
            _fishesInThePond = fishesInThePond;
            LastPassiveFishSpawn = lastPassiveFishSpawn;

            // A null list becomes a new empty one, so ActiveLureEndTimes is never null after
            // construction; a given list is kept by reference.
            if(activeLureEndTimes == null)
            {
                ActiveLureEndTimes = new List<DateTime>();
            }
            else
            {
                ActiveLureEndTimes = activeLureEndTimes;
            }
        }

        // ***** PUBLIC METHODS *****

        public void AddFishToPond(int amount = 1)
        {
            // The amount is added as given, so a negative amount lowers the count.
            _fishesInThePond += amount;
        }

        public void RemoveFishFromPond()
        {
            // There is no lower bound: removing from an empty pond gives -1.
            _fishesInThePond--;
        }
    }
}
