using System.Collections;
using System.Net.NetworkInformation;

using DraroZo.Services.Utils;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Watches the device's network connectivity and raises ConnectivityChanged on the main thread when it changes.
    /// </summary>
    public class NetworkManager
    {
        public delegate void ConnectivityEventHandler(bool hasConnectivity);

        public event ConnectivityEventHandler ConnectivityChanged;

        private bool _hasConnectivity;

        public NetworkManager()
        {
            // The initial state is sampled here, so the first event fires only on a real change.
            _hasConnectivity = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // raised on a system thread; the listeners restart services, so hand it to the main thread
            ThreadDispatcher.ExecuteCoroutineOnMainThread(ChangeConnectivity(e.IsAvailable));
        }

        private IEnumerator ChangeConnectivity(bool hasConnectivity)
        {
            // Repeated notifications with an unchanged value are dropped, so listeners see only
            // transitions.
            if (hasConnectivity != _hasConnectivity)
            {
                _hasConnectivity = hasConnectivity;

                if (ConnectivityChanged != null)
                {
                    ConnectivityChanged(hasConnectivity);
                }
            }
            yield break;
        }
    }
}
