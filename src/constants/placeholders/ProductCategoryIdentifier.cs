/*
 * NONE is -1, so COINS is zero and the default value.
 */
namespace DraroZo.Avatar
{
    public enum ProductCategoryIdentifier
    {
        NONE = -1,
        COINS,
        GEMS
    }
}
