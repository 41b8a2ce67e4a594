/*
 * Builds the initial saved state for a fishing spot placed from a prefab, adding pond data to what
 * the generic minigame placeholder produces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class FishingMinigamePlaceholder : MinigamePlaceholder
    {
        // ***** PUBLIC PROPERTIES *****

        public override PlaceholderTypeIdentifier Type => PlaceholderTypeIdentifier.FISHING_MINIGAME;

        // ***** PRIVATE FIELDS *****

        [SerializeField] private float _defaultLastPassiveFishSpawned = -7200; // -7200f = -2 hours

        // ***** PUBLIC METHODS *****

        public override BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController)
        {
            SerializableVector3 pos = transform.position;

            // A new pond starts with zero fish and an empty lure list; its last passive spawn time
            // is now plus _defaultLastPassiveFishSpawned seconds, so the default puts it in the
            // past.
            FishingStateData dataToReturn = new FishingStateData(0, DateTime.UtcNow.AddSeconds(_defaultLastPassiveFishSpawned), new List<DateTime>(), uniqueId, _minigameIdentifier, pos);
            return dataToReturn;
        }
    }
}
