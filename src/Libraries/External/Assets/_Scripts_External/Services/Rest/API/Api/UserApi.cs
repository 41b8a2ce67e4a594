// Missing from the first commit (Swagger-generated): UserApi, the client of the user service: player profiles; real HTTP calls to the base path it is made with.
using System.Collections.Generic;
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Rest.API.Model;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Api
{
    public class UserApi : IUserApi
    {
        public UserApi(string basePath)
        {
            Configuration = new Configuration(new ApiClient(basePath));
            ExceptionFactory = Configuration.DefaultExceptionFactory;
        }

        public Configuration Configuration { get; set; }

        public ExceptionFactory ExceptionFactory { get; set; }

        public string GetBasePath()
        {
            return Configuration.ApiClient.RestClient.BaseUrl.ToString();
        }

        // POST {basePath}/user
        public UserProfile UserPost(PrivateUserProfile body)
        {
            return UserPostWithHttpInfo(body).Data;
        }

        public ApiResponse<UserProfile> UserPostWithHttpInfo(PrivateUserProfile body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling UserApi->UserPost");
            }
            return Configuration.ApiClient.CallApi<UserProfile>("UserPost", "/user", Method.POST, null, body, ExceptionFactory);
        }

        // GET {basePath}/user/{userId}
        public UserProfile UserUserIdGet(string userId)
        {
            return UserUserIdGetWithHttpInfo(userId).Data;
        }

        public ApiResponse<UserProfile> UserUserIdGetWithHttpInfo(string userId)
        {
            if (userId == null)
            {
                throw new ApiException(400, "Missing required parameter 'userId' when calling UserApi->UserUserIdGet");
            }
            return Configuration.ApiClient.CallApi<UserProfile>("UserUserIdGet", "/user/{userId}", Method.GET, new Dictionary<string, string> { { "userId", userId } }, null, ExceptionFactory);
        }

        // POST {basePath}/users
        public UserProfiles UsersPost(UserIds body)
        {
            return UsersPostWithHttpInfo(body).Data;
        }

        public ApiResponse<UserProfiles> UsersPostWithHttpInfo(UserIds body)
        {
            if (body == null)
            {
                throw new ApiException(400, "Missing required parameter 'body' when calling UserApi->UsersPost");
            }
            return Configuration.ApiClient.CallApi<UserProfiles>("UsersPost", "/users", Method.POST, null, body, ExceptionFactory);
        }
    }
}
