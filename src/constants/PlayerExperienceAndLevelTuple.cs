/*
 * Pairs a player's level with an experience amount in one plain value type.
 */
namespace DraroZo.Avatar
{
    public struct PlayerExperienceAndLevelTuple
    {
        public int Level;
        public int Experience;
    }
}
