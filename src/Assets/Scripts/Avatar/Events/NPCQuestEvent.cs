/*
 * Minimal avatar event for NPC quests: it passes its manager, handler and state data to the base
 * event and has nothing to release on cleanup.
 */
using System;
using UnityEngine;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;

namespace DraroZo.Avatar
{
	[Serializable]
	public class NPCQuestEvent : Events.BaseAvatarEvent
	{
		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(NPCQuestEvent));
		
        public NPCQuestEvent(Events.EventManager eventManager, Events.BaseAvatarEventHandler eventHandler, Events.NPCQuestEventStateData stateData, Quest quest) : base(eventManager, eventHandler, stateData)
        {
            
        }
        
	    public override void Cleanup()
	    {
	        
	    }
	}
}
