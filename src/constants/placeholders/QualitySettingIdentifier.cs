/*
 * Quality setting levels: NONE at zero, then the low-spec and high-spec tiers.
 */
namespace DraroZo.Avatar
{
    public enum QualitySettingIdentifier
    {
        NONE,
        LOW_SPEC,
        HIGH_SPEC, 
    }
}
