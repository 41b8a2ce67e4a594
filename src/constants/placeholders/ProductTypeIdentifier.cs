/*
 * Product types; ITEM is zero, so it is the default value.
 */
namespace DraroZo.Avatar
{
    public enum ProductTypeIdentifier
    {
        ITEM,
        GACHA_BOX
    }
}
