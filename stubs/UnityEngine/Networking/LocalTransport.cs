// Stand-in for UNET's transport layer (NetworkTransport): the network between the NetworkClients and the NetworkServer
// of this process. Connects, packets and disconnects are queued and delivered once a frame from the engine's frame
// loop, in the order they were sent, so a reply comes a frame after its request as it would over a network.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    internal static class LocalTransport
    {
        private static readonly Queue<Action> s_events = new Queue<Action>();
        private static readonly List<(double due, Action action)> s_timed = new List<(double, Action)>();
        private static bool s_hooked;

        private static void EnsurePumping()
        {
            if (!s_hooked)
            {
                s_hooked = true;
                PlayerLoop.AddFrameCallback(Pump);
            }
        }

        internal static void Post(Action action)
        {
            EnsurePumping();
            s_events.Enqueue(action);
        }

        internal static void PostAfter(float seconds, Action action)
        {
            EnsurePumping();
            s_timed.Add((Time.time + seconds, action));
        }

        // A packet for the given end of a link.
        internal static void Deliver(NetworkConnection target, byte[] packet, int channelId) =>
            Post(() =>
            {
                if (target.isConnected)
                {
                    target.TransportReceive(packet, packet.Length, channelId);
                }
            });

        // Tells the other end of a link that this end closed it.
        internal static void Disconnect(NetworkConnection closing)
        {
            NetworkConnection peer = closing.Peer;
            if (!closing.IsClientSide)
            {
                NetworkServer.RemoveConnectionInternal(closing);
            }
            if (peer == null)
            {
                return;
            }
            Post(() =>
            {
                if (!peer.isConnected)
                {
                    return;
                }
                if (peer.IsClientSide)
                {
                    NetworkClient.OnDisconnectedByServer(peer);
                }
                else
                {
                    NetworkServer.OnClientDisconnected(peer);
                }
            });
        }

        private static void Pump()
        {
            foreach ((double due, Action action) entry in s_timed.ToArray())
            {
                if (entry.due <= Time.time)
                {
                    s_timed.Remove(entry);
                    s_events.Enqueue(entry.action);
                }
            }
            // What handlers send now is delivered on the next frame.
            int count = s_events.Count;
            for (int i = 0; i < count; i++)
            {
                Action action = s_events.Dequeue();
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            NetworkServer.UpdateObjects();
        }
    }
}
