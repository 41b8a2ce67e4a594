/*
 * Maps a player's presence record to the DynamoDB PlayerPresence table through the object
 * persistence model. Records are keyed by CognitoId, and Status is the hash key of a global
 * secondary index.
 */
using System;
using Amazon.DynamoDBv2.DataModel;

namespace DraroZo.Server.Model
{
    [DynamoDBTable ("PlayerPresence")]
    public class PlayerPresence
    {
        [DynamoDBHashKey]
        public string CognitoId { get; set; }

        [DynamoDBProperty]
        public string LanroraTag { get; set; }

        [DynamoDBGlobalSecondaryIndexHashKey]
        public int Status { get; set; }

        [DynamoDBProperty]
        public string GameSession { get; set; }

        [DynamoDBProperty]
        public DateTime LastUpdate { get; set; }

        [DynamoDBProperty]
        public long TimeToLive { get; set; }
    }
}
