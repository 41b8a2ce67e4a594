using System;
using Amazon.DynamoDBv2.DataModel;
using DraroZo.Server.Utils;

namespace DraroZo.Server.Model
{
    [DynamoDBTable ("PlayerRelationship")]
    public class PlayerRelationship
    {
        [DynamoDBHashKey]
        [DynamoDBGlobalSecondaryIndexRangeKey ()]
        public string CognitoId { get; set; }

        [DynamoDBRangeKey]
        [DynamoDBGlobalSecondaryIndexHashKey ()]
        public string TargetId { get; set; }

        [DynamoDBProperty (typeof (EnumConverter<RelationshipStatus>))]
        public RelationshipStatus RelationshipStatus { get; set; }

        [DynamoDBProperty]
        public DateTime LastUpdated { get; set; }
    }

#if DUPLICATE_TYPE // the build takes the fuller [Flags] RelationshipStatus of src/Assets/_Scripts_External/Loader/Services/Player/RelationshipStatus.cs
    public enum RelationshipStatus
    {
        FRIENDS = 0,
        NEITHER = 1,
        BLOCKED = 2
    }
#endif
}
