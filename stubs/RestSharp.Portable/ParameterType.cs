// Stand-in for RestSharp.Portable's ParameterType enum: where a request parameter goes.
namespace RestSharp.Portable
{
    public enum ParameterType
    {
        UrlSegment,
        HttpHeader,
        RequestBody
    }
}
