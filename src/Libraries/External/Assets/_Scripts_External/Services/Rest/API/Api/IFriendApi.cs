using RestSharp.Portable;
using System.Collections.Generic; 
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IFriendApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to accept Friend Request from.</param>
        /// <returns>Status</returns>
        Status FriendsAcceptPost (UserId body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to accept Friend Request from.</param>
        /// <returns>ApiResponse of Status</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Status> FriendsAcceptPostWithHttpInfo (UserId body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to send a friend request.</param>
        /// <returns>Status</returns>
        Status FriendsAddPost (UserId body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to send a friend request.</param>
        /// <returns>ApiResponse of Status</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Status> FriendsAddPostWithHttpInfo (UserId body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to decline Friend Request from.</param>
        /// <returns>Status</returns>
        Status FriendsDeclinePost (UserId body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to decline Friend Request from.</param>
        /// <returns>ApiResponse of Status</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Status> FriendsDeclinePostWithHttpInfo (UserId body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>UserProfiles</returns>
        UserProfiles FriendsGet ();

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of UserProfiles</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<UserProfiles> FriendsGetWithHttpInfo ();
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to remove from your Friends List.</param>
        /// <returns>Status</returns>
        Status FriendsRemovePost (UserId body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User ID of the player to remove from your Friends List.</param>
        /// <returns>ApiResponse of Status</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Status> FriendsRemovePostWithHttpInfo (UserId body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>FriendRequests</returns>
        FriendRequests FriendsRequestsGet ();

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of FriendRequests</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<FriendRequests> FriendsRequestsGetWithHttpInfo ();
        #endregion Synchronous Operations

    }
  
}
