// Missing from the first commit (Swagger-generated model): GameSession, the answer to POST /session: the town server to connect to and the session id.
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class GameSession
    {
        public GameSession(string Server = default(string), int? Port = default(int?), string Session = default(string))
        {
            this.Server = Server;
            this.Port = Port;
            this.Session = Session;
        }

        [DataMember(Name = "server", EmitDefaultValue = false)]
        public string Server { get; set; }

        [DataMember(Name = "port", EmitDefaultValue = false)]
        public int? Port { get; set; }

        [DataMember(Name = "session", EmitDefaultValue = false)]
        public string Session { get; set; }
    }
}
