/*
 * Sound effect identifiers, with NONE at zero as the default.
 */
namespace DraroZo.Avatar
{
    public enum SoundEffectIdentifier
    {
        NONE,
        ITEM_COLLECTION,
    }
}
