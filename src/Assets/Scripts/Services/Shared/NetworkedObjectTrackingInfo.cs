using UnityEngine;
using DraroZo.Avatar;

namespace DraroZo.Services
{
    /// <summary>
    /// Asks the owner of a tracked object for its current position and rotation.
    /// </summary>
    public delegate void NetworkedObjectTrackingInfoUpdateHandler(ref Vector3 updatedPosition, ref Quaternion updatedRotation);

    public class NetworkedObjectTrackingInfo
    {
        public int TrackingId;
        public GameObject TrackedObject;
        public string TrackedObjectPath;
        public NetworkedObjectStatusIdentifier CurrentStatus;
        public Vector3 LastKnownPosition;
        public Quaternion LastKnownRotation;
        public NetworkedObjectTrackingInfoUpdateHandler UpdateDataCallback;
    }
}
