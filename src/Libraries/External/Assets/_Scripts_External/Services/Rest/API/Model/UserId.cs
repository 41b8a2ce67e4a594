// Missing from the first commit (Swagger-generated model): UserId, the body of the friend calls: the other player's id (his LanroraTag).
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class UserId
    {
        public UserId(string _UserId = default(string))
        {
            this._UserId = _UserId;
        }

        [DataMember(Name = "userId", EmitDefaultValue = false)]
        public string _UserId { get; set; }
    }
}
