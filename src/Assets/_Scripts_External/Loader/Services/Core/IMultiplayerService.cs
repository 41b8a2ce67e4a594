using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Services
{    
    public delegate void SessionEventHandler( bool sessionActive );
    public delegate void NetworkedObjectEventHandler(int trackingId, NetworkedObjectTrackingInfo trackingInfo, NetworkedObjectStatusIdentifier status);
    
    public enum NetworkedObjectStatusIdentifier
    {
        SPAWNED,
        WAITING_FOR_SPAWNING,
        REMOVED
    }

    public interface IMultiplayerService : IDependencyLinkedGameService
    {
        //--- Events ---
        event NetworkedObjectEventHandler NetworkedObjectStatusChanged; //NOTE Used by network prefabs to detect their own spawn/removal.
        event SessionEventHandler SessionStatusChanged;

        //--- Properties ---
        bool SessionActive { get; }
        float Latency { get; }

        //--- Manual Control ---

        /// <summary>
        /// Joins a session and registers all network prefabs to the received network id.
        /// </summary>
        void JoinSession(string sessionName);

        /// <summary>
        /// Leaves a session and destroys all known network prefabs.
        /// </summary>
        void LeaveSession();

        /// <summary>
        /// Removes a tracked object of the provided tracking id.
        /// </summary>
        void RemoveTrackedObject(int trackingId);

        /// <summary>
        /// Asks the server to spawn the local player's networked object; trackingId follows its spawn status.
        /// </summary>
        void SpawnNetworkedPlayer(string playerPrefabPath, Vector3 position, Quaternion rotation, out int trackingId, NetworkedObjectTrackingInfoUpdateHandler updateDataCallback);
    }
}
