// Missing from the first commit (Swagger-generated): FriendApi, the client of the friend service: the player's friends and friend requests; real HTTP calls to the base path it is made with.
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Client for the friend endpoints, each route relative to the basePath given to the
    /// constructor. Each endpoint has a pair of methods. The plain method returns only the
    /// response's Data. The WithHttpInfo method does the work: it calls
    /// Configuration.ApiClient.CallApi with an operation name, the route, the HTTP method, no path
    /// parameters, the body if there is one, and ExceptionFactory. Methods that take a body reject
    /// null before any request is built.
    /// </summary>
    public class FriendApi : ApiAccessor, IFriendApi
    {
        /// <summary>
        /// ApiAccessor keeps basePath, and every route below is appended to it.
        /// </summary>
        public FriendApi(string basePath) : base(basePath)
        {
        }

        // POST {basePath}/friends/accept
        public Status FriendsAcceptPost(UserId body)
        {
            // Returns only Data, discarding the rest of the ApiResponse.
            return FriendsAcceptPostWithHttpInfo(body).Data;
        }

        public ApiResponse<Status> FriendsAcceptPostWithHttpInfo(UserId body)
        {
            if (body == null)
            {
                // A null body raises ApiException with code 400 locally, so no request is sent.
                throw new ApiException(400, "Missing required parameter 'body' when calling FriendApi->FriendsAcceptPost");
            }
            // The path parameters are null because the route has no placeholders.
            return Configuration.ApiClient.CallApi<Status>("FriendsAcceptPost", "/friends/accept", Method.POST, null, body, ExceptionFactory);
        }

        // POST {basePath}/friends/add
        public Status FriendsAddPost(UserId body)
        {
            return FriendsAddPostWithHttpInfo(body).Data;
        }

        public ApiResponse<Status> FriendsAddPostWithHttpInfo(UserId body)
        {
            if (body == null)
            {
                // Same null check as the accept call, giving the same code 400.
                throw new ApiException(400, "Missing required parameter 'body' when calling FriendApi->FriendsAddPost");
            }
            return Configuration.ApiClient.CallApi<Status>("FriendsAddPost", "/friends/add", Method.POST, null, body, ExceptionFactory);
        }

        // POST {basePath}/friends/decline
        public Status FriendsDeclinePost(UserId body)
        {
            return FriendsDeclinePostWithHttpInfo(body).Data;
        }

        public ApiResponse<Status> FriendsDeclinePostWithHttpInfo(UserId body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling FriendApi->FriendsDeclinePost");
            }
            // The operation name passed first matches the public method's name, as in every call
            // here.
            return Configuration.ApiClient.CallApi<Status>("FriendsDeclinePost", "/friends/decline", Method.POST, null, body, ExceptionFactory);
        }

        // GET {basePath}/friends
        public UserProfiles FriendsGet()
        {
            return FriendsGetWithHttpInfo().Data;
        }

        public ApiResponse<UserProfiles> FriendsGetWithHttpInfo()
        {
            // A GET with neither path parameters nor a body; the friend list comes back as
            // UserProfiles.
            return Configuration.ApiClient.CallApi<UserProfiles>("FriendsGet", "/friends", Method.GET, null, null, ExceptionFactory);
        }

        // POST {basePath}/friends/remove
        public Status FriendsRemovePost(UserId body)
        {
            return FriendsRemovePostWithHttpInfo(body).Data;
        }

        public ApiResponse<Status> FriendsRemovePostWithHttpInfo(UserId body)
        {
            if (body == null)
            {
                // Refused like the other POSTs when body is null.
                throw new ApiException(400, "Missing required parameter 'body' when calling FriendApi->FriendsRemovePost");
            }
            return Configuration.ApiClient.CallApi<Status>("FriendsRemovePost", "/friends/remove", Method.POST, null, body, ExceptionFactory);
        }

        // GET {basePath}/friends/requests
        public FriendRequests FriendsRequestsGet()
        {
            return FriendsRequestsGetWithHttpInfo().Data;
        }

        public ApiResponse<FriendRequests> FriendsRequestsGetWithHttpInfo()
        {
            // Returns the pending friend requests as FriendRequests, with no body or parameters
            // sent.
            return Configuration.ApiClient.CallApi<FriendRequests>("FriendsRequestsGet", "/friends/requests", Method.GET, null, null, ExceptionFactory);
        }
    }
}
