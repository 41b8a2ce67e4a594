namespace DraroZo.Avatar
{
    /// <summary>
    /// Conversion categories of the item conversion data (ItemConversionCategoryTuple.Category) that a market stall reads:
    /// the price of an item in coins.
    /// </summary>
    public static class ConversionCategory
    {
        public const int COINS = 3;
    }
}
