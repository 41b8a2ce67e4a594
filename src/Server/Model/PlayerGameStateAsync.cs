/*
 * Maps one player's saved game state to a DynamoDB table row through the object persistence
 * model's attributes, with custom converters for the int-keyed dictionaries. DeepCopy builds a
 * separate instance whose collections are new copies, so changes to the copy's inventory, quests,
 * milestones or other sets and maps leave the source untouched.
 */
using System;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;
using DraroZo.Server.Utils;

namespace DraroZo.Server.Model
{
    /// <summary>
    /// Table name the DynamoDB context uses when loading and saving this type.
    /// </summary>
    [DynamoDBTable ("PlayerGameState")]
    public class PlayerGameState
    {
        /// <summary>
        /// CognitoId is the partition key, so at most one state row exists per CognitoId.
        /// </summary>
        [DynamoDBHashKey]
        public string CognitoId { get; set; }

        /// <summary>
        /// LanroraTag also keys the LanroraTag-index global secondary index, so rows can be queried
        /// by tag; index keys need not be unique.
        /// </summary>
        [DynamoDBGlobalSecondaryIndexHashKey("LanroraTag-index")]
        public string LanroraTag { get; set; }

        [DynamoDBProperty]
        public string DisplayName { get; set; }

        [DynamoDBProperty]
        public string Country { get; set; }

        [DynamoDBProperty]
        public int PlayerLevel { get; set; }

        [DynamoDBProperty]
        public string Quote { get; set; }

        [DynamoDBProperty]
        public int CustomizationId { get; set; }

        [DynamoDBProperty]
        public int AvatarId { get; set; }

        /// <summary>
        /// Inventory maps int to int and is persisted through IntDictionaryConverter rather than
        /// default conversion.
        /// </summary>
        [DynamoDBProperty (typeof (IntDictionaryConverter))]
        public Dictionary<int, int> Inventory { get; set; }

        [DynamoDBProperty]
        public int ProfileBackgroundId { get; set; }

        [DynamoDBProperty (typeof (IntDictionaryConverter))]
        public Dictionary<int, int> OngoingQuests { get; set; }

        /// <summary>
        /// DiscardedQuests pairs each quest id with a DateTime and uses its own converter for that
        /// value type.
        /// </summary>
        [DynamoDBProperty (typeof (IntDateTimeDictionaryConverter))]
        public Dictionary<int, DateTime> DiscardedQuests { get; set; }

        [DynamoDBProperty]
        public HashSet<int> CompletedQuests { get; set; }

        [DynamoDBProperty]
        public HashSet<int> CompletedOnboardingQuests { get; set; }

        [DynamoDBProperty (typeof (IntDictionaryConverter))]
        public Dictionary<int, int> OngoingOnboardingQuests { get; set; }

        [DynamoDBProperty]
        public int CurrentExperience { get; set; }

        [DynamoDBProperty]
        public HashSet<int> Milestones { get; set; }

        [DynamoDBProperty]
        public int PlayerTownBattleWave { get; set; }

        /// <summary>
        /// DeepCopy copies this field's dictionary just like the properties.
        /// </summary>
        [DynamoDBProperty (typeof (IntDictionaryConverter))]
        public Dictionary<int, int> PreviouslyCompletedQuests;

        [DynamoDBProperty]
        public HashSet<int> UnprocessedLevels { get; set; }

        [DynamoDBProperty]
        public HashSet<int> IntroducedNPCs { get; set; }

        [DynamoDBProperty]
        public string Version { get; set; }

        /// <summary>
        /// Parameterless constructor; the DynamoDB context needs one to create instances when
        /// loading.
        /// </summary>
        public PlayerGameState ()
        {
        }

        /// <summary>
        /// Ints are copied by value and strings share the same immutable instance, while every
        /// HashSet and Dictionary is rebuilt from the source's entries; a null collection stays
        /// null in the copy instead of becoming empty.
        /// </summary>
        public PlayerGameState DeepCopy ()
        {
            PlayerGameState playerState = new PlayerGameState ()
            {
                AvatarId = AvatarId,
                CognitoId = CognitoId,
                CompletedOnboardingQuests = CompletedOnboardingQuests == null ? null : new HashSet<int> (CompletedOnboardingQuests),
                DiscardedQuests = DiscardedQuests == null ? null : new Dictionary<int, DateTime> (DiscardedQuests),
                CompletedQuests = CompletedQuests == null ? null : new HashSet<int> (CompletedQuests),
                Country = Country,
                CurrentExperience = CurrentExperience,
                CustomizationId = CustomizationId,
                LanroraTag = LanroraTag,
                DisplayName = DisplayName,
                Inventory = Inventory == null ? null : new Dictionary<int, int> (Inventory),
                Milestones = Milestones == null ? null : new HashSet<int> (Milestones),
                OngoingOnboardingQuests = OngoingOnboardingQuests == null ? null : new Dictionary<int, int> (OngoingOnboardingQuests),
                OngoingQuests = OngoingQuests == null ? null : new Dictionary<int, int> (OngoingQuests),
                PlayerLevel = PlayerLevel,
                PlayerTownBattleWave = PlayerTownBattleWave,
                PreviouslyCompletedQuests = PreviouslyCompletedQuests == null ? null : new Dictionary<int, int> (PreviouslyCompletedQuests),
                ProfileBackgroundId = ProfileBackgroundId,
                Quote = Quote,
                UnprocessedLevels = UnprocessedLevels == null ? null : new HashSet<int> (UnprocessedLevels),
                IntroducedNPCs = IntroducedNPCs == null ? null : new HashSet<int> (IntroducedNPCs),
                Version = Version,
            };
            return playerState;
        }
    }
}
