// Stand-in for the AWS SDK for Unity's callback API (Amazon.Runtime.AmazonServiceCallback, AmazonServiceResult, AsyncOptions),
// which the .NET AWSSDK.Core package does not have, and for its main-thread dispatcher.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Amazon.Runtime
{
    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject)
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse;

    public class AmazonServiceResult<TRequest, TResponse>
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse
    {
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception, object state)
        {
            Request = request;
            Response = response;
            Exception = exception;
            State = state;
        }

        public TRequest Request { get; }

        public TResponse Response { get; }

        public Exception Exception { get; }

        public object State { get; }
    }

    public class AsyncOptions
    {
        public bool ExecuteCallbackOnMainThread { get; set; } = true;

        public object State { get; set; }
    }

    // Runs callbacks on the main thread: queued and run at the start of the engine's next frame, as the Unity SDK's dispatcher does.
    internal static class MainThreadDispatcher
    {
        private static readonly Queue<Action> s_pending = new Queue<Action>();
        private static bool s_registered;

        public static void Post(Action action, AsyncOptions options)
        {
            if (options != null && !options.ExecuteCallbackOnMainThread)
            {
                action();
                return;
            }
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
