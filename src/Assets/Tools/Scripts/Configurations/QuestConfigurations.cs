/*
 * Holds one quest's configuration and derives ready-to-use values from it. Each Config-backed
 * property reads a single key and returns a fixed default when Config is null or lacks that key.
 * PrunedObjectives and PrunedRewards turn the key/value lists into int dictionaries: for a fixed
 * quest the dictionary is built once and cached, while for a randomized quest a new random
 * selection is made on every read, so two reads can return different contents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Contains static data that helps us configure our quests without bothering the engineers. Is coded in XML and formatted in the QuestConfigurationInterface window.
    ///
    /// FOR INTERNAL USE ONLY. Game models should never need this information, because it is specific to configuration.
    /// </summary>
    [Serializable]
    public class QuestTuple
    {
        public int Id;
        public string Name;
        public QuestCategoryIdentifier Category;
        public int Priority;
        public int Duration;
        public DateTime ValidityStart;
        public DateTime ValidityEnd;
        public Dictionary<QuestConfigEntryIdentifier, int> Config;
        public List<KeyValueTuple> Objectives;
        public List<KeyValueTuple> Rewards;
        public List<KeyValueTuple> StatusDependencies;
        public List<KeyValueTuple> BuildingLevelDependencies;
        public List<KeyValueTuple> ResourceDependencies;

        /// <summary>
        /// Only this exact Config value marks a quest as randomized; any other stored value, such
        /// as 0 or 2, reads as not randomized.
        /// </summary>
        private const int RANDOMIZED_TRADE_TRUE_VALUE = 1;

        #region Prune

        public int NPCId
        {
            get
            {
                if (Config != null && Config.ContainsKey(QuestConfigEntryIdentifier.NPC_ID))
                {
                    return Config[QuestConfigEntryIdentifier.NPC_ID];
                }
                // -1 signals that no NPC is configured, unlike the other Config properties, which
                // fall back to 0 or 1.
                return -1;
            }
        }

        public bool IsRandomized
        {
            get
            {
                if (Config != null && Config.ContainsKey(QuestConfigEntryIdentifier.RANDOMIZED))
                {
                    return Config[QuestConfigEntryIdentifier.RANDOMIZED] == RANDOMIZED_TRADE_TRUE_VALUE;
                }
                return false;
            }
        }

        public int PrewarmTime
        {
            get
            {
                if (Config != null && Config.ContainsKey(QuestConfigEntryIdentifier.SETTING_PREWARM_DURATION))
                {
                    return Config[QuestConfigEntryIdentifier.SETTING_PREWARM_DURATION];
                }
                return 0;
            }
        }

        public int DialogueId
        {
            get
            {
                if (Config != null && Config.ContainsKey(QuestConfigEntryIdentifier.DIALOGUE))
                {
                    return Config[QuestConfigEntryIdentifier.DIALOGUE];
                }
                return 0;
            }
        }

        public int PrologueId
        {
            get
            {
                if (Config != null && Config.ContainsKey(QuestConfigEntryIdentifier.PROLOGUE))
                {
                    return Config[QuestConfigEntryIdentifier.PROLOGUE];
                }
                return 0;
            }
        }

        public int RandomizedItemCount
        {
            get
            {
                if (Config != null && Config.ContainsKey(QuestConfigEntryIdentifier.RANDOMIZED_ITEM_COUNT))
                {
                    return Config[QuestConfigEntryIdentifier.RANDOMIZED_ITEM_COUNT];
                }
                // Defaults to 1, so a randomized quest without this setting picks a single
                // objective.
                return 1;
            }
        }

        private Dictionary<int, int> _prunedObjectives;
        public Dictionary<int, int> PrunedObjectives
        {
            get
            {
                // Randomized quests throw away the cached dictionary on every read so each read
                // draws afresh; fixed quests reuse the same instance.
                if (_prunedObjectives == null || IsRandomized)
                {
                    _prunedObjectives = new Dictionary<int, int>();
                }

                if (Objectives != null && Objectives.Count > 0)
                {
                    if (IsRandomized == false)
                    {
                        // Built only while empty, so once filled, later changes to Objectives are
                        // not picked up; assigning by key lets a duplicate key keep its last
                        // value.
                        if (_prunedObjectives.Count == 0)
                        {
                            foreach (KeyValueTuple objective in Objectives)
                            {
                                _prunedObjectives[objective.Key] = objective.Value;
                            }
                        }
                    }
                    else
                    {
                        // Clamps the pick count to the list size, e.g. RandomizedItemCount 3 with
                        // 2 objectives picks both; without the clamp the retry loop below would
                        // never end.
                        int numIterations = RandomizedItemCount <= Objectives.Count ? RandomizedItemCount : Objectives.Count;
                        List<int> indeces = new List<int>();
                        for (int i = 0; i < numIterations; i++)
                        {
                            while (true)
                            {
                                // The int overload excludes the maximum, so indices fall in
                                // 0..Count-1; a collision is retried, which keeps the picked
                                // indices distinct.
                                int randomIndex = UnityEngine.Random.Range(0, Objectives.Count);
                                if (indeces.Contains(randomIndex) == false)
                                {
                                    indeces.Add(randomIndex);
                                    break;
                                }
                            }
                        }
                        for (int i = 0; i < indeces.Count; i++)
                        {
                            // Add throws if two picked objectives share the same Key.
                            _prunedObjectives.Add(Objectives[indeces[i]].Key, Objectives[indeces[i]].Value);
                        }
                    }
                }

                return _prunedObjectives;
            }
        }

        private Dictionary<int, int> _prunedRewards;
        public Dictionary<int, int> PrunedRewards
        {
            get
            {
                if (_prunedRewards == null || IsRandomized)
                {
                    _prunedRewards = new Dictionary<int, int>();
                }

                if (Rewards != null && Rewards.Count > 0)
                {
                    if (IsRandomized == false)
                    {
                        if (_prunedRewards.Count == 0)
                        {
                            foreach (KeyValueTuple reward in Rewards)
                            {
                                // Add, unlike the indexer used for objectives, throws on a
                                // duplicate reward key.
                                _prunedRewards.Add(reward.Key, reward.Value);
                            }
                        }
                    }
                    else
                    {
                        // A randomized reward list is read as a range: the first entry supplies
                        // the item key and the lower bound, the second entry the upper bound; any
                        // other entry count leaves the result empty.
                        if (Rewards.Count == 2)
                        {
                            // The upper bound is exclusive for ints, so values 10 and 20 yield an
                            // amount from 10 to 19; equal values yield that value.
                            int rewardAmount = UnityEngine.Random.Range(Rewards[0].Value, Rewards[1].Value);
                            _prunedRewards.Add(Rewards[0].Key, rewardAmount);
                        }
                    }
                }
                return _prunedRewards;
            }
        }

        #endregion
    }
}
