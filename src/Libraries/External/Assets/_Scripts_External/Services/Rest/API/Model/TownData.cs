// Missing from the first commit (Swagger-generated model): TownData, a stored town: Blob is the UTF-8 JSON of a SavedInstance (base64 in the JSON).
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class TownData
    {
        public TownData(byte[] Blob = default(byte[]))
        {
            this.Blob = Blob;
        }

        [DataMember(Name = "blob", EmitDefaultValue = false)]
        public byte[] Blob { get; set; }
    }
}
