// Missing from the first commit (Swagger-generated): SocialApi, the client of the social service: Facebook login and push registration; real HTTP calls to the base path it is made with.
using System;
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    public class SocialApi : ApiAccessor, ISocialApi
    {
        public SocialApi(string basePath) : base(basePath)
        {
        }

        // POST {basePath}/facebook
        public void FacebookPost(FBLogin body)
        {
            FacebookPostWithHttpInfo(body);
        }

        public ApiResponse<Object> FacebookPostWithHttpInfo(FBLogin body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling SocialApi->FacebookPost");
            }
            return Configuration.ApiClient.CallApi<Object>("FacebookPost", "/facebook", Method.POST, null, body, ExceptionFactory);
        }

        // POST {basePath}/push/register
        public void PushRegisterPost(SNSEndpoint body)
        {
            PushRegisterPostWithHttpInfo(body);
        }

        public ApiResponse<Object> PushRegisterPostWithHttpInfo(SNSEndpoint body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling SocialApi->PushRegisterPost");
            }
            return Configuration.ApiClient.CallApi<Object>("PushRegisterPost", "/push/register", Method.POST, null, body, ExceptionFactory);
        }
    }
}
