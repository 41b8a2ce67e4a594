/*
 * Network handler for the town battle event. On clients it registers itself with the event manager
 * as a passive handler. Its client RPCs show a toast and raise static began and ended events for
 * any listener.
 */
using System;
using DraroZo.Services.Shared;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AI;
using Random = System.Random;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Handler responsible for controlling NPC Minions assault on player town
    /// </summary>
	public class PlayerTownBattleEventHandler : BaseAvatarEventHandler
	{
		#region Logger

	    private static readonly LanroraLogger _logger = new LanroraLogger(typeof(PlayerTownBattleEventHandler));

		#endregion
        
        /// <summary>
        /// These events are static, so subscribers hear every handler instance and must unsubscribe
        /// themselves.
        /// </summary>
        public static event BattleEventHandler PlayerTownBattleBegan;
        public static event BattleEventHandler PlayerTownBattleEnded;
        
        public delegate void BattleEventHandler();

        public const string EVENT_NOTIFICATION_MESSAGE = "Minions are attacking the town!";
        
	    protected override AvatarEventType EventType => AvatarEventType.PLAYER_TOWN_BATTLE;

		#region Setup/Init/Reset
        
        protected override void SetupAsClient(bool localClientReady)
	    {
	        base.SetupAsClient(localClientReady);

	        if (_eventManager != null)
	        {
	            // The overload stores this instance directly, so Init is not called here and any
	            // earlier passive handler for this type is replaced.
	            _eventManager.RegisterEventHandler(AvatarEventType.PLAYER_TOWN_BATTLE, this, false);
	        }
	    }

		protected override void OnInitialize() {}
		#endregion
        
        #region RPC Calls

        /// <summary>
        /// Sent by the server and run on clients. The toast is shown before the event fires, and
        /// the event is raised only when it has subscribers.
        /// </summary>
        [ClientRpc]
        private void RpcBattleBegan()
        {
            _eventManager.PanelManager.ShowToast(EVENT_NOTIFICATION_MESSAGE);
            if (PlayerTownBattleBegan != null)
            {
                PlayerTownBattleBegan();    
            }
        }
        
        [ClientRpc]
        private void RpcBattleEnded()
        {
            if (PlayerTownBattleEnded != null)
            {
                PlayerTownBattleEnded();    
            }
        }
        
        #endregion
    }
}
