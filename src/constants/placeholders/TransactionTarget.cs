/*
 * What a transaction pays for; NONE comes last, so the default zero is ITEM.
 */
namespace DraroZo.Avatar
{
    public enum TransactionTarget
    {
        ITEM,
        BUILDING_CONSTRUCTION,
        BUILDING_UPGRADING,
        AREA,
        PRODUCTION,
        FREE_BUILDER,
        FLEA_MARKET_POST_AD,
        BUILDING_REPAIRING,
        NONE
    }
}
