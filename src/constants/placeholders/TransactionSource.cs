/*
 * Sources that a transaction can come from; STORE is zero and so the default value, and
 * REPAIR_BUILDING is last at twelve.
 */
namespace DraroZo.Avatar
{
    public enum TransactionSource
    {
        STORE,
        FLEA_MARKET_PLAYER,
        FLEA_MARKET_SARAH,
        DAILY_OFFER_STAND,
        MARKET_STAND,
        CONSTRUCT_BUILDING,
        UPGRADE_BUILDING,
        SPEED_UP,
        CHAT_ADVERTS, 
        MARKET_SHOP,
        UNLOCK,
        COMMON_AREA,
        REPAIR_BUILDING,
    }
}
