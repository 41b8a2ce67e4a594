using RestSharp.Portable;
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IBotApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">chat message</param>
        /// <returns>ChatMessage</returns>
        ChatMessage BotsSarahPost (ChatMessage body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">chat message</param>
        /// <returns>ApiResponse of ChatMessage</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<ChatMessage> BotsSarahPostWithHttpInfo (ChatMessage body);
        #endregion Synchronous Operations

    }
  
}
