// Missing from the first commit (Swagger-generated): Configuration, the ApiClient an Api class calls through and the default error check.
using System;
using RestSharp;

namespace DraroZo.Services.Rest.API.Client
{
    public class Configuration
    {
        // A response whose status is not 2xx becomes an ApiException; a 2xx response none.
        public static readonly ExceptionFactory DefaultExceptionFactory = (methodName, response) =>
        {
            int status = (int)response.StatusCode;
            if (status >= 200 && status < 300)
            {
                return null;
            }
            return new ApiException(status, string.Format("Error calling {0}: {1} {2}", methodName, status, response.Content), response.Content);
        };

        public Configuration(ApiClient apiClient)
        {
            if (apiClient == null)
            {
                throw new ArgumentNullException("apiClient");
            }
            ApiClient = apiClient;
        }

        public ApiClient ApiClient { get; set; }
    }
}
