/*
 * Handles the PLAYER_TOWN_NPC_QUEST event type. Its empty initialize hook means Init only runs the
 * base cleanup.
 */
using UnityEngine;
using DraroZo.Avatar.Events;

namespace DraroZo.Avatar
{
    public class NPCQuestEventHandler : DraroZo.Avatar.Events.BaseAvatarEventHandler
    {
        private const int MAX_NPC_QUEST_EVENTS = 3;

        protected override AvatarEventType EventType { get { return AvatarEventType.PLAYER_TOWN_NPC_QUEST; } }


        protected override void OnInitialize() {}
    }
}
