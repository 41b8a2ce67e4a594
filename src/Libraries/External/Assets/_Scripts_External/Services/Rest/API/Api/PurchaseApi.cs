// Missing from the first commit (Swagger-generated): PurchaseApi, the client of the purchase service: receipt validation; real HTTP calls to the base path it is made with.
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    public class PurchaseApi : ApiAccessor, IPurchaseApi
    {
        public PurchaseApi(string basePath) : base(basePath)
        {
        }

        // POST {basePath}/purchase/validate
        public PurchaseResponse PurchaseValidatePost(PurchaseReceipt body)
        {
            return PurchaseValidatePostWithHttpInfo(body).Data;
        }

        public ApiResponse<PurchaseResponse> PurchaseValidatePostWithHttpInfo(PurchaseReceipt body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling PurchaseApi->PurchaseValidatePost");
            }
            return Configuration.ApiClient.CallApi<PurchaseResponse>("PurchaseValidatePost", "/purchase/validate", Method.POST, null, body, ExceptionFactory);
        }
    }
}
