// Missing from the first commit (Swagger-generated): ApiException, raised when an API call answers an error status.
using System;

namespace DraroZo.Services.Rest.API.Client
{
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ApiException(int errorCode, string message, object errorContent) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }

        // The HTTP status code (0 when there was none).
        public int ErrorCode { get; private set; }
        // The response body of the failed call.
        public object ErrorContent { get; private set; }
    }
}
