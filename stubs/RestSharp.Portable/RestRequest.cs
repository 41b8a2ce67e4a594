// Stand-in for RestSharp.Portable's RestRequest: a resource path (with {segments}), an HTTP method and its parameters.
using System.Collections.Generic;

namespace RestSharp.Portable
{
    public class RestRequest
    {
        public RestRequest(string resource, Method method)
        {
            Resource = resource;
            Method = method;
            Parameters = new List<Parameter>();
        }

        public string Resource { get; set; }
        public Method Method { get; set; }
        public IList<Parameter> Parameters { get; private set; }

        // For ParameterType.RequestBody the name is the body's content type, as RestSharp has it.
        public RestRequest AddParameter(string name, object value, ParameterType type)
        {
            Parameters.Add(new Parameter
            {
                Name = name,
                Value = value,
                Type = type,
                ContentType = type == ParameterType.RequestBody ? name : null
            });
            return this;
        }

        public RestRequest AddHeader(string name, string value)
        {
            return AddParameter(name, value, ParameterType.HttpHeader);
        }
    }
}
