using RestSharp.Portable;
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ISessionApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">session request</param>
        /// <returns>GameSession</returns>
        GameSession SessionPost (GameSessionRequest body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">session request</param>
        /// <returns>ApiResponse of GameSession</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<GameSession> SessionPostWithHttpInfo (GameSessionRequest body);
        #endregion Synchronous Operations

    }
  
}
