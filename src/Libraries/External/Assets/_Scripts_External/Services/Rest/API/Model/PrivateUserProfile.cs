// Missing from the first commit (Swagger-generated model): PrivateUserProfile, the body of POST /user (no caller in src builds one).
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class PrivateUserProfile
    {
    }
}
