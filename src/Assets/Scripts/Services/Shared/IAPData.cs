/*
 * Holds a store product's identifier together with its store-localized price text, numeric price,
 * name, description and ISO currency code.
 */
namespace DraroZo.Services
{
    public class IAPData
    {
        public string ProductId { set; get; }

        public string LocalizedPriceString { set; get; }
        public string LocalizedName { set; get; }
        public string LocalizedDescription { set; get; }
        public decimal LocalizedPrice { set; get; }
        public string ISOCurrencyCode { set; get; }
    }
}
