/*
 * Drives a town NPC's emotion display from the player's quest with that NPC. Each client update
 * counts down a half-second timer. When the timer expires, the NPC's ongoing quest is looked up
 * and the emotion is set to new quest, quest complete or quest active.
 */
using DraroZo.Services.Shared;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class CommonTownNPC : NPC
    {
        private const float QUEST_STATUS_EVALUATION_INTERVAL = 0.5f;

        private float _questStatusEvaluationTimer;

        protected override void OnClientUpdate()
        {
            base.OnClientUpdate();

            // The timer starts at zero, so the first update already evaluates. After that the
            // check runs about twice per second rather than every frame.
            if (_questStatusEvaluationTimer <= 0.0f)
            {
                EvaluateActiveQuestStatus();
                _questStatusEvaluationTimer = QUEST_STATUS_EVALUATION_INTERVAL;
            }
            else
            {
                _questStatusEvaluationTimer -= Time.deltaTime;
            }
        }

        private void EvaluateActiveQuestStatus()
        {
            // The check is skipped while no quest manager exists, or while the NPC runs a
            // behaviour other than the common town one.
            if (_questManager == null || CurrentBehaviourId != NPCBehaviourIdentifier.COMMON_TOWN) return;

            Quest quest = _playerDataService.GetOngoingQuest((int) CharacterIdentifier);
            if (quest == null)
            {
                if (_emotionController != null)
                {
                    _emotionController.ChangeEmotion(CharacterStateIdentifier.NEW_QUEST);
                }
                return;
            }

            // Example: a quest needing 3 of an item while the player holds 2 is not completable. A
            // quest with an empty requirement list stays completable.
            bool completable = true;
            for (int i = 0; i < quest.RequiredItems.Count; i++)
            {
                ItemTuple tuple = quest.RequiredItems[i];
                if (_playerDataService.GetItemCount(tuple.Id) < tuple.Value)
                {
                    completable = false;
                    break;
                }
            }

            if (_emotionController != null)
            {
                _emotionController.ChangeEmotion(completable ? CharacterStateIdentifier.QUEST_COMPLETE : CharacterStateIdentifier.QUEST_ACTIVE);                
            }
        }
    }
}
