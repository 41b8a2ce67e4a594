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

    // Callbacks run on the main thread at the next frame, as the Unity SDK's dispatcher does, unless the options ask otherwise.
    internal static class MainThreadDispatcher
    {
        public static void Post(Action action, AsyncOptions options)
        {
            if (options != null && !options.ExecuteCallbackOnMainThread)
            {
                action();
                return;
            }
            PlayerLoop.Post(action);
        }
    }
}
