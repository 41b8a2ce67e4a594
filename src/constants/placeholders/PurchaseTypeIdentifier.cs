/*
 * Purchase types, with VIRTUAL at zero as the default value.
 */
namespace DraroZo.Avatar
{
    public enum PurchaseTypeIdentifier
    {
        VIRTUAL,
        IAP,
        AD
    }
}
