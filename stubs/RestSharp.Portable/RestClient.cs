// Stand-in for RestSharp.Portable's RestClient: sends a RestRequest to BaseUrl through HttpClient.
// Every status code comes back as a response (the caller checks it); a transport failure throws HttpRequestException.
// The setting AVATAR_ADDRESS_MAP maps the addresses (stubs/UnityEngine/Core/AddressMap.cs, compiled here too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RestSharp;

namespace RestSharp.Portable
{
    public class RestClient
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public RestClient(string baseUrl) : this(new Uri(baseUrl))
        {
        }

        public RestClient(Uri baseUrl)
        {
            BaseUrl = baseUrl;
        }

        public Uri BaseUrl { get; set; }

        // BaseUrl + Resource (its path is kept: "http://h/api" + "/session" = "http://h/api/session"), {segments} filled in.
        public Uri BuildUri(RestRequest request)
        {
            string resource = request.Resource ?? string.Empty;
            foreach (Parameter p in request.Parameters.Where(p => p.Type == ParameterType.UrlSegment))
            {
                resource = resource.Replace("{" + p.Name + "}", Uri.EscapeDataString(Convert.ToString(p.Value)));
            }

            string url = BaseUrl.ToString().TrimEnd('/');
            if (resource.Length > 0)
            {
                url += "/" + resource.TrimStart('/');
            }

            return new Uri(url);
        }

        public async Task<IRestResponse> Execute(RestRequest request)
        {
            // The request goes to the address that AddressMap.Mapped makes of BuildUri's result,
            // whereas RestSharp.Portable's client sends to the built address itself, with no such
            // rewrite.
            using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.Method.ToString()), UnityEngine.AddressMap.Mapped(BuildUri(request).AbsoluteUri)))
            {
                Parameter body = request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody);
                if (body != null)
                {
                    string contentType = string.IsNullOrEmpty(body.ContentType) ? "application/json" : body.ContentType;
                    message.Content = new StringContent(Convert.ToString(body.Value), Encoding.UTF8);
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    message.Content.Headers.ContentType.CharSet = message.Content.Headers.ContentType.CharSet ?? "utf-8";
                }

                foreach (Parameter p in request.Parameters.Where(p => p.Type == ParameterType.HttpHeader))
                {
                    string value = Convert.ToString(p.Value);
                    if (!message.Headers.TryAddWithoutValidation(p.Name, value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(p.Name);
                        message.Content.Headers.TryAddWithoutValidation(p.Name, value);
                    }
                }

                // Any status code yields a response here, whereas RestSharp.Portable's client
                // throws for a status outside the success range unless IgnoreResponseStatusCode is
                // set.
                using (HttpResponseMessage response = await _httpClient.SendAsync(message).ConfigureAwait(false))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }

                    return new RestResponse
                    {
                        StatusCode = response.StatusCode,
                        Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                        Headers = headers
                    };
                }
            }
        }
    }
}
