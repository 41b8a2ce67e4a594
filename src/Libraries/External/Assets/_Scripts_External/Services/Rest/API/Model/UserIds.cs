// Missing from the first commit (Swagger-generated model): UserIds, the body of POST /users (no caller in src builds one).
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class UserIds
    {
    }
}
