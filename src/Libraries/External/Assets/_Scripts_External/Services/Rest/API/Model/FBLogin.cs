// Missing from the first commit (Swagger-generated model): FBLogin, the body of POST /facebook: the player's Facebook access token.
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class FBLogin
    {
        public FBLogin(string AccessToken = default(string))
        {
            this.AccessToken = AccessToken;
        }

        [DataMember(Name = "accessToken", EmitDefaultValue = false)]
        public string AccessToken { get; set; }
    }
}
