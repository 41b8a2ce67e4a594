/*
 * Plain struct of a player's profile fields: name, tag, quote, avatar, customization, level,
 * status and location.
 */
namespace DraroZo.Avatar
{
    public struct SyncedPlayerProfile
    {
        public string Name;
        public string LanroraTag;
        public string PersonalQuote;
        public int AvatarId;
        public int CustomizationId;
        public int PlayerLevel;
        public string Status;
        public string LocationId;
    }
}
