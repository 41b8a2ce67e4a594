/*
 * Adds per-spot fishing runtime data to a minigame spot: the bobber object, the player's fishing
 * state and catch flag, handles to running coroutines, and a forced wait time.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class FishingMinigameSpot : MinigameSpot
    {
        // ***** PUBLIC FIELDS *****

        internal GameObject Bobber;
        internal FishingState PlayerFishingState;
        internal bool PlayerCatchStatus = false;
        public Coroutine CurrentMinigameStatus = null;
        public Coroutine ActiveRandomDropLogic = null;

        public DateTime ForceWaitTime;

        // ***** PUBLIC METHODS *****

        public override void ClearSpot()
        {
            base.ClearSpot();
        }
    }
}
