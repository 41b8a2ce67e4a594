/*
 * Service groups; CORE is zero and therefore the default value.
 */
namespace DraroZo.Avatar
{
    public enum ServiceGroupIdentifier : int
    {
        CORE,
        INTERNAL,
        GAME
    }
}
