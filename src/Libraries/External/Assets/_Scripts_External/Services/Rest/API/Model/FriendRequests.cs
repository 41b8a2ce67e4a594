// Missing from the first commit (Swagger-generated model): FriendRequests, the answer of GET /friends/requests: the requests sent to the player and those he sent.
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class FriendRequests
    {
        public FriendRequests(List<UserProfile> Incoming = default(List<UserProfile>), List<UserProfile> Outgoing = default(List<UserProfile>))
        {
            this.Incoming = Incoming;
            this.Outgoing = Outgoing;
        }

        [DataMember(Name = "incoming", EmitDefaultValue = false)]
        public List<UserProfile> Incoming { get; set; }

        [DataMember(Name = "outgoing", EmitDefaultValue = false)]
        public List<UserProfile> Outgoing { get; set; }
    }
}
