/*
 * Numbers the unbranded network messages as short values in three ranges: 32 to 38, 200 to 213,
 * and 310 for player relationships.
 */
namespace DraroZo.Server
{
    //NOTE Unbranded Messages Only Here.
    public enum AvatarMessageCode : short
    {
        Connect = 32,
        Disconnect = 33,
        Error = 34,
        /// <summary>
        /// NotReady is 36 and Ready is 35, so declaration order differs from numeric order.
        /// </summary>
        NotReady = 36,
        Ready = 35,
        AddPlayer = 37,
        RemovePlayer = 38,
        ConnectionInfo = 200,
        SessionInfo = 201,
        RequestObjectSpawn = 202,
        Fragmented = 203,
        KeepAlive = 204,
        Town = 205,
        Ping = 206,
        Inventory = 207,
        GameState = 208,
        Presence = 209,
        LatencyCheck = 210,
        UpdateTownDataRequest = 211,
        GameStateUpdateReadStatic = 212,
        LargeMessageClientReceived = 213,
        PlayerRelationship = 310,
    }
}
