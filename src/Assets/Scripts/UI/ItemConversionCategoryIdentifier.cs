namespace DraroZo.Avatar
{
    /// <summary>
    /// Conversion categories of the item conversion data (ItemConversionCategoryTuple.Category): the default one that buys
    /// missing items with gems, and the premium shop's price of the daily offer.
    /// </summary>
    public static class ItemConversionCategoryIdentifier
    {
        public const int DEFAULT = 4;
        public const int PREMIUM_SHOP = 5;
    }
}
