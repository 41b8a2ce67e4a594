/*
 * Replenishable harvestable that ignores direct interaction, counts as harvestable while
 * replenishing or fully harvestable, and requires the player to move to it only while collectables
 * remain.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;


using DraroZo;
using DraroZo.Avatar;
using DraroZo.Avatar.Animations;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;

using UnityEngine.AI;

namespace DraroZo.Avatar
{
    public class FruitTreeHarvestable : BaseReplenishableHarvestable
    {
        public override void Interact(PermissionsType permissions, NetworkIdentity sender)
        {
            // We don't want to do anything, as FruitTree doesn't allow us to pick it
        }

        protected override bool CheckStateForHarvesting()
        {
            return _stateData.CurrentState == HarvestableStateIdentifier.REPLENISHING || _stateData.CurrentState == HarvestableStateIdentifier.HARVESTABLE;
        }

        protected override bool CheckForRequireMovement()
        {
            // At zero collectables no approach is needed.
            return _currentAmountOfCollectables > 0;
        }

        [ClientRpc]
        private void RpcAnimateInteract(NetworkIdentity sender)
        {
            // Sets the animator's Interact trigger on each client that receives the RPC.
            _animator.SetTrigger("Interact");
        }
    }
}
