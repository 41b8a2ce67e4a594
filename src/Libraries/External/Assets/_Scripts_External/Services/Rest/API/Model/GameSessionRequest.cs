// Missing from the first commit (Swagger-generated model): GameSessionRequest, the body of POST /session: the session type ("" = the player's home town) and the game version.
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class GameSessionRequest
    {
        public GameSessionRequest(string Type = default(string), string Version = default(string))
        {
            this.Type = Type;
            this.Version = Version;
        }

        [DataMember(Name = "type", EmitDefaultValue = false)]
        public string Type { get; set; }

        [DataMember(Name = "version", EmitDefaultValue = false)]
        public string Version { get; set; }
    }
}
