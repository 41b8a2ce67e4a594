using RestSharp.Portable;
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IUserApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">user</param>
        /// <returns>UserProfile</returns>
        UserProfile UserPost (PrivateUserProfile body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">user</param>
        /// <returns>ApiResponse of UserProfile</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<UserProfile> UserPostWithHttpInfo (PrivateUserProfile body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">User Id</param>
        /// <returns>UserProfile</returns>
        UserProfile UserUserIdGet (string userId);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">User Id</param>
        /// <returns>ApiResponse of UserProfile</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<UserProfile> UserUserIdGetWithHttpInfo (string userId);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">users</param>
        /// <returns>UserProfiles</returns>
        UserProfiles UsersPost (UserIds body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">users</param>
        /// <returns>ApiResponse of UserProfiles</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<UserProfiles> UsersPostWithHttpInfo (UserIds body);
        #endregion Synchronous Operations
    }
}
