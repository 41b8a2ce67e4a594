/*
 * Sale slot states; LOCKED is zero, so a default-initialised value reads as locked.
 */
namespace DraroZo.Avatar
{
    public enum SaleSlotStateIdentifier
    {
        LOCKED,
        EMPTY,
        ON_SALE,
        WAITING_FOR_COLLECTION
    }
}
