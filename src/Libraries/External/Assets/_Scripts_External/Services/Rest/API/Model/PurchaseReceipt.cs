// Missing from the first commit (Swagger-generated model): PurchaseReceipt, the body of POST /purchase/validate: the store receipt (base64) of an in-app purchase.
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class PurchaseReceipt
    {
        /// <summary>
        /// Every parameter is optional, so new PurchaseReceipt() gives all fields null and
        /// serializes as an empty JSON object.
        /// </summary>
        public PurchaseReceipt(string ProductId = default(string), string Receipt = default(string), decimal? Amount = default(decimal?), string Currency = default(string), string Signature = default(string))
        {
            this.ProductId = ProductId;
            this.Receipt = Receipt;
            this.Amount = Amount;
            this.Currency = Currency;
            this.Signature = Signature;
        }

        /// <summary>
        /// Newtonsoft.Json follows DataContract and DataMember, so only these members are written,
        /// under the given names. With EmitDefaultValue false, a null field is left out of the
        /// JSON.
        /// </summary>
        [DataMember(Name = "productId", EmitDefaultValue = false)]
        public string ProductId { get; set; }

        [DataMember(Name = "receipt", EmitDefaultValue = false)]
        public string Receipt { get; set; }

        /// <summary>
        /// The default of decimal? is null, so only null is left out. An amount of 0 is still sent
        /// as 0.
        /// </summary>
        [DataMember(Name = "amount", EmitDefaultValue = false)]
        public decimal? Amount { get; set; }

        [DataMember(Name = "currency", EmitDefaultValue = false)]
        public string Currency { get; set; }

        [DataMember(Name = "signature", EmitDefaultValue = false)]
        public string Signature { get; set; }
    }
}
