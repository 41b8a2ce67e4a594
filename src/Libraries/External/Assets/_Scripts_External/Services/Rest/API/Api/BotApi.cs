// Missing from the first commit (Swagger-generated): BotApi, the client of the chat bot service (Sarah); real HTTP calls to the base path it is made with.
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    public class BotApi : ApiAccessor, IBotApi
    {
        public BotApi(string basePath) : base(basePath)
        {
        }

        // POST {basePath}/bots/sarah
        public ChatMessage BotsSarahPost(ChatMessage body)
        {
            return BotsSarahPostWithHttpInfo(body).Data;
        }

        public ApiResponse<ChatMessage> BotsSarahPostWithHttpInfo(ChatMessage body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling BotApi->BotsSarahPost");
            }
            return Configuration.ApiClient.CallApi<ChatMessage>("BotsSarahPost", "/bots/sarah", Method.POST, null, body, ExceptionFactory);
        }
    }
}
