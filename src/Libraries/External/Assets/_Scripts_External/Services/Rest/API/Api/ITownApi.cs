using RestSharp.Portable;
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ITownApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">town</param>
        /// <returns>Status</returns>
        Status TownPost (TownData body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">town</param>
        /// <returns>ApiResponse of Status</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Status> TownPostWithHttpInfo (TownData body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">User Id</param>
        /// <returns>TownData</returns>
        TownData TownUserIdGet (string userId);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">User Id</param>
        /// <returns>ApiResponse of TownData</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<TownData> TownUserIdGetWithHttpInfo (string userId);
        #endregion Synchronous Operations
    }
}
