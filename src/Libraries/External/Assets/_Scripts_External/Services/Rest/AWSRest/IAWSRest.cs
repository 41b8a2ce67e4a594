/*
 * Disposable REST client contract with asynchronous GET and POST calls that report through AWS SDK
 * service callbacks. The async options default to null.
 */
using System;

namespace DraroZo.Services.Rest.AWSRest
{
    public interface IAWSRest : IDisposable
    {
        void GetRequestAsync(AWSRestGetRequest request, Amazon.Runtime.AmazonServiceCallback<AWSRestGetRequest, AWSRestGetResponse> callback, Amazon.Runtime.AsyncOptions options = null);
        void PostRequestAsync(AWSRestPostRequest request, Amazon.Runtime.AmazonServiceCallback<AWSRestPostRequest, AWSRestPostResponse> callback, Amazon.Runtime.AsyncOptions options = null);
    }
}
