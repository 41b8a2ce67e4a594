// Missing from the first commit (Swagger-generated model): UserProfile, a player's public profile, as the friend calls list them.
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    /// <summary>
    /// With DataContract, Newtonsoft.Json reads and writes only the DataMember properties, matching
    /// the JSON keys by their Name values.
    /// </summary>
    [DataContract]
    public class UserProfile
    {
        /// <summary>
        /// The class has no parameterless constructor, so Newtonsoft.Json builds it through this
        /// one. It matches JSON keys to the parameter names without regard to case and leaves an
        /// absent key at its default of null.
        /// </summary>
        public UserProfile(string UserId = default(string), string DisplayName = default(string), int? AvatarId = default(int?), int? CustomizationId = default(int?), int? PlayerLevel = default(int?), string Quote = default(string))
        {
            this.UserId = UserId;
            this.DisplayName = DisplayName;
            this.AvatarId = AvatarId;
            this.CustomizationId = CustomizationId;
            this.PlayerLevel = PlayerLevel;
            this.Quote = Quote;
        }

        [DataMember(Name = "userId", EmitDefaultValue = false)]
        public string UserId { get; set; }

        [DataMember(Name = "displayName", EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        /// <summary>
        /// A number missing from the JSON stays null rather than becoming 0, so callers can tell
        /// "not sent" apart from a real 0.
        /// </summary>
        [DataMember(Name = "avatarId", EmitDefaultValue = false)]
        public int? AvatarId { get; set; }

        [DataMember(Name = "customizationId", EmitDefaultValue = false)]
        public int? CustomizationId { get; set; }

        [DataMember(Name = "playerLevel", EmitDefaultValue = false)]
        public int? PlayerLevel { get; set; }

        [DataMember(Name = "quote", EmitDefaultValue = false)]
        public string Quote { get; set; }
    }
}
