/*
 * Maps the UserNameCount DynamoDB table, keyed by Name, with one integer Number for each name.
 */
using Amazon.DynamoDBv2.DataModel;

namespace DraroZo.Server.Model
{
    [DynamoDBTable ("UserNameCount")]
    public class UserNameCount
    {
        [DynamoDBHashKey]
        public string Name { get; set; }

        [DynamoDBProperty]
        public int Number { get; set; }
    }
}
