// Missing from the first commit (Swagger-generated): ApiClient, which sends an API call through RestSharp.Portable and (de)serializes JSON with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Portable;

namespace DraroZo.Services.Rest.API.Client
{
    public class ApiClient
    {
        private const string JsonContentType = "application/json";

        public ApiClient(string basePath)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                throw new ArgumentException("basePath cannot be empty");
            }
            RestClient = new RestClient(basePath);
        }

        public RestClient RestClient { get; set; }

        // Sends {basePath}{path} (path segments filled from pathParams) with body as JSON, checks the status with
        // exceptionFactory and reads the JSON answer as T (T = object: no answer is read, as for Swagger's void calls).
        public ApiResponse<T> CallApi<T>(string methodName, string path, Method method, IDictionary<string, string> pathParams, object body, ExceptionFactory exceptionFactory)
        {
            RestRequest request = new RestRequest(path, method);
            request.AddHeader("Accept", JsonContentType);
            if (pathParams != null)
            {
                foreach (KeyValuePair<string, string> param in pathParams)
                {
                    request.AddParameter(param.Key, param.Value, ParameterType.UrlSegment);
                }
            }
            if (body != null)
            {
                request.AddParameter(JsonContentType, Serialize(body), ParameterType.RequestBody);
            }

            IRestResponse response = RestClient.Execute(request).GetAwaiter().GetResult();

            if (exceptionFactory != null)
            {
                Exception exception = exceptionFactory(methodName, response);
                if (exception != null)
                {
                    throw exception;
                }
            }

            T data = typeof(T) == typeof(object) ? default(T) : Deserialize<T>(response);
            return new ApiResponse<T>((int)response.StatusCode, response.Headers, data);
        }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public T Deserialize<T>(IRestResponse response)
        {
            if (string.IsNullOrWhiteSpace(response.Content))
            {
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
            catch (JsonException e)
            {
                throw new ApiException(500, e.Message);
            }
        }
    }
}
