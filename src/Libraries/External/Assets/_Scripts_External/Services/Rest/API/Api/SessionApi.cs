// Missing from the first commit (Swagger-generated): SessionApi, the client of the session service: the town server a player joins; real HTTP calls to the base path it is made with.
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    public class SessionApi : ApiAccessor, ISessionApi
    {
        public SessionApi(string basePath) : base(basePath)
        {
        }

        // POST {basePath}/session
        public GameSession SessionPost(GameSessionRequest body)
        {
            return SessionPostWithHttpInfo(body).Data;
        }

        public ApiResponse<GameSession> SessionPostWithHttpInfo(GameSessionRequest body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling SessionApi->SessionPost");
            }
            return Configuration.ApiClient.CallApi<GameSession>("SessionPost", "/session", Method.POST, null, body, ExceptionFactory);
        }
    }
}
