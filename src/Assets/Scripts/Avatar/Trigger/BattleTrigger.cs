/*
 * Trigger volume that starts or ends a battle through _battleManager when the local player enters
 * it, depending on whether it is marked as an entry trigger.
 */
using Newtonsoft.Json.Linq;

using System.Timers;

using Pathfinding.Ionic.Zlib;

using Pathfinding;

using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

using DraroZo;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Services.Common;
using DraroZo.Services.Client;

using DraroZo.ServerConfig;

using DraroZo.Services;
using DraroZo.ServerConfig.Statics;

namespace DraroZo.Avatar
{
    public class BattleTrigger : AvatarMonoBehaviour
    {
        [SerializeField]
        private bool _isEntryTrigger;

        private void OnTriggerEnter(Collider collider)
        {
            // The search runs from the collider upward, so a hit on any child collider of the
            // player still counts.
            IPlayer player = collider.GetComponentInParent<IPlayer>();
            // Remote players are ignored, so each client reacts only to its own player crossing
            // the trigger.
            if (_battleManager == null || player == null || !player.IsLocalPlayer)
            {
                return;
            }

            if (_isEntryTrigger)
            {
                _battleManager.StartBattle();
            }
            else
            {
                _battleManager.EndBattle();
            }
        }
    }
}
