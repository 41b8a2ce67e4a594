// Missing from the first commit (Swagger-generated): ApiResponse<T>, what the *WithHttpInfo calls return.
using System.Collections.Generic;

namespace DraroZo.Services.Rest.API.Client
{
    public class ApiResponse<T>
    {
        public ApiResponse(int statusCode, IDictionary<string, string> headers, T data)
        {
            StatusCode = statusCode;
            Headers = headers;
            Data = data;
        }

        public int StatusCode { get; private set; }
        public IDictionary<string, string> Headers { get; private set; }
        public T Data { get; private set; }
    }
}
