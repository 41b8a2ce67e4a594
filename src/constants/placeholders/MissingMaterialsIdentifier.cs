namespace DraroZo.Avatar
{
    /// <summary>
    /// Describes a respective case for missing resources so the panel can be adapted properly. 
    /// </summary>
    public enum MissingMaterialsIdentifier
    {
        CONSTRUCT,
        UPGRADE,
        PRODUCTION,
        REPAIR,
        ANIMALS,
        AREA,
        MARKET_SHOP_PURCHASE,
        COMMON_AREA_ITEM_PURCHASE
    }
}
