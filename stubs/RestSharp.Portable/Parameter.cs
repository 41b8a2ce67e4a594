// Stand-in for RestSharp.Portable's Parameter: a named value of a request and where it goes.
namespace RestSharp.Portable
{
    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public ParameterType Type { get; set; }
        // For a RequestBody parameter: the body's media type.
        public string ContentType { get; set; }
    }
}
