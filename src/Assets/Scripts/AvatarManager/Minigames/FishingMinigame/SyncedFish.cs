using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    /// <summary>
    /// What the server tells the clients about one fish of the pond: the clients swim their own copy of it
    /// (see FishHandler) towards the target it is given.
    /// </summary>
    public struct SyncedFish
    {
        public long UniqueId;
        public int Type;
        public int State;
        public Vector2 Position;
        public Vector2 Target;

        public SyncedFish(Fish fish)
        {
            UniqueId = fish.UniqueId;
            Type = (int)fish.Type;
            State = (int)fish.State;
            Position = fish.Position;
            Target = fish.Target;
        }
    }

    /// <summary>
    /// The pond's fishes, kept in the same order on the server and on the clients.
    /// </summary>
    public class FishSyncList : SyncListStruct<SyncedFish>
    {
    }
}
