using System;
using RestSharp.Portable;
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ISocialApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">facebook login data</param>
        void FacebookPost (FBLogin body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">facebook login data</param>
        /// <returns>ApiResponse of Object(void)</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Object> FacebookPostWithHttpInfo (FBLogin body);
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">endpoint</param>
        void PushRegisterPost (SNSEndpoint body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">endpoint</param>
        /// <returns>ApiResponse of Object(void)</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<Object> PushRegisterPostWithHttpInfo (SNSEndpoint body);
        #endregion Synchronous Operations
    }
}
