/*
 * Shows quest and reward results on one client's screen, called from the server.
 * TargetShowQuestPanel logs the quest data it received, pairs its parallel id and amount arrays
 * into ItemTuple lists, and hands them to the quest panel. TargetShowRewardScreen takes one of two
 * paths. Several rewards open a gift-box reward screen that leads back to the default panel. A
 * single reward plays an item-fly effect toward a label or button picked by item id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Networking;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    public abstract class BaseQuestBehaviour : IdleBehaviour
    {
        static readonly LanroraLogger _logger = new LanroraLogger(typeof(BaseQuestBehaviour));

        /// <summary>
        /// Each amount and progression array must be at least as long as its id array, or indexing
        /// throws IndexOutOfRangeException.
        /// </summary>
        [TargetRpc]
        protected void TargetShowQuestPanel(NetworkConnection connection, int[] requestedItemIds, int[] requestedItemAmouns, int[] progression,
                                            int[] rewardIds, int[] rewardAmounts, int expReward, string dialogue, bool canBeCompleted, bool offer)
        {
            // Builds one multi-line debug message so all of the quest data is logged in a single
            // call.
            StringBuilder logger = new StringBuilder();
            logger.Append("Received Show Quest Panel");

            for (int index = 0; index < requestedItemIds.Length; index++)
            {
                logger.AppendFormat("\n{0}x Item {1}", requestedItemAmouns[index], requestedItemIds[index]);
            }

            logger.Append("\nRewards");
            for (int index = 0; index < rewardIds.Length; index++)
            {
                logger.AppendFormat("\n{0}x Item {1}", rewardAmounts[index], rewardIds[index]);
            }

            logger.AppendFormat("\nExp Reward {0}\nDialogue {1}", expReward, dialogue);

            _logger.Debug(logger.ToString());

            List<ItemTuple> requestedItemList = new List<ItemTuple>();
            List<ItemTuple> progressionList = new List<ItemTuple>();
            List<ItemTuple> rewardList = new List<ItemTuple>();

            // Progression is paired with the same requested ids as the amounts, so index i of both
            // lists refers to the same item.
            for (int index = 0; index < requestedItemIds.Length; index++)
            {
                requestedItemList.Add(new ItemTuple()
                {
                    Id = requestedItemIds[index],
                    Value = requestedItemAmouns[index]
                });

                progressionList.Add(new ItemTuple()
                {
                    Id = requestedItemIds[index],
                    Value = progression[index]
                });
            }

            for (int index = 0; index < rewardIds.Length; index++)
            {
                rewardList.Add(new ItemTuple()
                {
                    Id = rewardIds[index],
                    Value = rewardAmounts[index]
                });
            }

            // The cast gives null if the shown panel is not a QuestPanel, and the quest data is
            // then dropped.
            QuestPanel questPanel = _panelManager.ShowPanel(PanelViewIdentifier.QUESTS, false, true, true) as QuestPanel;
            if (questPanel != null)
            {
                questPanel.SetupQuestInfo(_npc.CharacterIdentifier, requestedItemList, progressionList, rewardList,
                                          expReward, dialogue, canBeCompleted, offer);
            }           
        }

        /// <summary>
        /// Reward ids and amounts are parallel arrays.
        /// </summary>
        [TargetRpc]
        protected void TargetShowRewardScreen(NetworkConnection connection, int[] rewardIds, int[] rewardAmounts)
        {
            // Three rewards take the gift-box screen; exactly one reward takes the fly effect.
            bool shouldCreateRewardScreen = rewardIds.Length > 1;

            // Without a panel manager neither path runs, not even the fly effect.
            if (_panelManager != null)
            {
                List<ItemTuple> rewardList = new List<ItemTuple>(rewardIds.Length);

                for (int index = 0; index < rewardIds.Length; index++)
                {
                    rewardList.Add(new ItemTuple()
                    {
                        Id = rewardIds[index],
                        Value = rewardAmounts[index]
                    });
                }

                if (shouldCreateRewardScreen)
                {
                    RewardScreenPanel rewardScreenPanel = _panelManager.ShowPanel(PanelViewIdentifier.REWARD_SCREEN, true, true, true) as RewardScreenPanel;
                    if (rewardScreenPanel != null)
                    {
                        rewardScreenPanel.ShowRewardBox(new RewardBoxContentTuple() 
                        {
                            RewardBoxType = RewardBoxType.GIFT_BOX, 
                            Contents = rewardList
                        }, () => 
                        {
                            // Callback handed to ShowRewardBox; it switches back to the default
                            // panel.
                            _panelManager.ShowDefaultPanel(true, true);
                        });
                    }
                }
                else
                {
                    if (_uifxManager != null)
                    {
                        // This branch reads the first entry, so it expects at least one reward.
                        ItemTuple itemTuple = rewardList[0];
                        ItemFlyTargetIdentifier identifier;
                        // Item id 1 flies to the coin label, id 2 to the gem label, and any other
                        // id to the inventory button.
                        if (itemTuple.Id == 1)
                        {
                            identifier = ItemFlyTargetIdentifier.COIN_LABEL;
                        }
                        else if (itemTuple.Id == 2)
                        {
                            identifier = ItemFlyTargetIdentifier.GEM_LABEL;
                        }
                        else
                        {
                            identifier = ItemFlyTargetIdentifier.INVENTORY_BUTTON;
                        }

                        // The effect starts from this behaviour's world position.
                        _uifxManager.InitiateItemFlyFX(transform.position, itemTuple, identifier, true);
                    }
                }
            }
            
        }
    }
}
