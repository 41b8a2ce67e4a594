// Missing from the first commit (Swagger-generated): what every Api class shares of IApiAccessor, its configuration on
// the base path it is made with.
namespace DraroZo.Services.Rest.API.Client
{
    public abstract class ApiAccessor : IApiAccessor
    {
        protected ApiAccessor(string basePath)
        {
            Configuration = new Configuration(new ApiClient(basePath));
            ExceptionFactory = Configuration.DefaultExceptionFactory;
        }

        public Configuration Configuration { get; set; }

        public ExceptionFactory ExceptionFactory { get; set; }

        public string GetBasePath()
        {
            return Configuration.ApiClient.RestClient.BaseUrl.ToString();
        }
    }
}
