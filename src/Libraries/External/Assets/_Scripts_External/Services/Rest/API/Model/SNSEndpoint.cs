// Missing from the first commit (Swagger-generated model): SNSEndpoint, the body of POST /push/register: the device's push token.
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class SNSEndpoint
    {
        public SNSEndpoint(string Token = default(string))
        {
            this.Token = Token;
        }

        [DataMember(Name = "token", EmitDefaultValue = false)]
        public string Token { get; set; }
    }
}
