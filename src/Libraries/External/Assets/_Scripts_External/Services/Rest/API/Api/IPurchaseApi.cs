using RestSharp.Portable;
using DraroZo.Services.Rest.API.Model;

namespace DraroZo.Services.Rest.API.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IPurchaseApi : DraroZo.Services.Rest.API.Client.IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User Purchase Receipt</param>
        /// <returns>PurchaseResponse</returns>
        PurchaseResponse PurchaseValidatePost (PurchaseReceipt body);

        /// <exception cref="DraroZo.Services.Rest.API.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="body">User Purchase Receipt</param>
        /// <returns>ApiResponse of PurchaseResponse</returns>
        DraroZo.Services.Rest.API.Client.ApiResponse<PurchaseResponse> PurchaseValidatePostWithHttpInfo (PurchaseReceipt body);
        #endregion Synchronous Operations

    }
  
}
