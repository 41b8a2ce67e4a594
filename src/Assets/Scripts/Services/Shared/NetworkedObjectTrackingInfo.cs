using UnityEngine;
using DraroZo.Avatar;

namespace DraroZo.Services
{
    public class NetworkedObjectTrackingInfo
    {
        public int TrackingId;
        public GameObject TrackedObject;
        public string TrackedObjectPath;
        public NetworkedObjectStatusIdentifier CurrentStatus;
    }
}
