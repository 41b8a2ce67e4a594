// Stand-in for RestSharp's IRestResponse (named RestSharp.IRestResponse by the game's ExceptionFactory): what came back.
using System.Collections.Generic;
using System.Net;

namespace RestSharp
{
    public interface IRestResponse
    {
        HttpStatusCode StatusCode { get; }
        string Content { get; }
        // Response and content headers; several values of one name are joined with ", ".
        IDictionary<string, string> Headers { get; }
    }

    public class RestResponse : IRestResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; }
        public IDictionary<string, string> Headers { get; set; }
    }
}
