// Stand-in for the PubNub Unity SDK's main-thread delivery: its Unity build hands callbacks to the main thread; here they are queued and run at the
// start of the engine's next frame (PlayerLoop frame callback), in the order they were posted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PubNubMessaging.Core
{
    internal static class MainThreadDispatcher
    {
        private static readonly Queue<Action> s_pending = new Queue<Action>();
        private static bool s_registered;

        public static void Post(Action action)
        {
            lock (s_pending)
            {
                if (!s_registered)
                {
                    s_registered = true;
                    PlayerLoop.AddFrameCallback(Drain);
                }
                s_pending.Enqueue(action);
            }
        }

        private static void Drain()
        {
            Action[] actions;
            lock (s_pending)
            {
                actions = s_pending.ToArray();
                s_pending.Clear();
            }
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
