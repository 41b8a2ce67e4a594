// Stand-in for RestSharp.Portable's Method enum: the HTTP verbs a RestRequest can use.
namespace RestSharp.Portable
{
    public enum Method
    {
        GET,
        POST
    }
}
