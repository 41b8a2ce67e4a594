// Missing from the first commit (Swagger-generated model): UserProfiles, a list of profiles (the answer of GET /friends).
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class UserProfiles
    {
        public UserProfiles(List<UserProfile> _UserProfiles = default(List<UserProfile>))
        {
            this._UserProfiles = _UserProfiles;
        }

        [DataMember(Name = "userProfiles", EmitDefaultValue = false)]
        public List<UserProfile> _UserProfiles { get; set; }
    }
}
