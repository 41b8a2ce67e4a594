// Missing from the first commit (Swagger-generated model): PurchaseResponse, the answer of POST /purchase/validate: Result 0 = valid.
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class PurchaseResponse
    {
        public PurchaseResponse(string ProductId = default(string), int? Result = default(int?))
        {
            this.ProductId = ProductId;
            this.Result = Result;
        }

        [DataMember(Name = "productId", EmitDefaultValue = false)]
        public string ProductId { get; set; }

        [DataMember(Name = "result", EmitDefaultValue = false)]
        public int? Result { get; set; }

        // StoreService logs a response it cannot use.
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
