using System;

namespace DraroZo.Services.Rest.API.Client
{
    /// <summary>
    /// Defines a delegate to a method which can create exceptions from an <see cref="ApiResponse"/>
    /// </summary>
    public delegate Exception ExceptionFactory(string methodName, RestSharp.IRestResponse response);

    /// <summary>
    /// Represents configuration aspects required to interact with the API endpoints.
    /// </summary>
    public interface IApiAccessor
    {
        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        Configuration Configuration{get;set;}
        /// <summary>
        /// Gets the base path
        /// </summary>
        String GetBasePath();
        /// <summary>
        /// Gets or sets the factory delegate for exceptions which are thrown when API calls fail.
        /// </summary>
        ExceptionFactory ExceptionFactory{ get; set;}
    }
}
