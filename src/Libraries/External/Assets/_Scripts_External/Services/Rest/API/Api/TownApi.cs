// Missing from the first commit (Swagger-generated): TownApi, the client of the town service: stored towns; real HTTP calls to the base path it is made with.
using System.Collections.Generic;
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    public class TownApi : ApiAccessor, ITownApi
    {
        public TownApi(string basePath) : base(basePath)
        {
        }

        // POST {basePath}/town
        public Status TownPost(TownData body)
        {
            return TownPostWithHttpInfo(body).Data;
        }

        public ApiResponse<Status> TownPostWithHttpInfo(TownData body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling TownApi->TownPost");
            }
            return Configuration.ApiClient.CallApi<Status>("TownPost", "/town", Method.POST, null, body, ExceptionFactory);
        }

        // GET {basePath}/town/{userId}
        public TownData TownUserIdGet(string userId)
        {
            return TownUserIdGetWithHttpInfo(userId).Data;
        }

        public ApiResponse<TownData> TownUserIdGetWithHttpInfo(string userId)
        {
            if (userId == null)
            {
                throw new ApiException(400, "Missing required parameter 'userId' when calling TownApi->TownUserIdGet");
            }
            return Configuration.ApiClient.CallApi<TownData>("TownUserIdGet", "/town/{userId}", Method.GET, new Dictionary<string, string> { { "userId", userId } }, null, ExceptionFactory);
        }
    }
}
