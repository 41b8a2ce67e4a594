/*
 * Plain data holder for the answer to a session info request. It holds a validity flag, scene
 * name, game configuration, town data, owner and player profiles, instance type, permissions as an
 * int, and player state. It does not derive from BaseAvatarMessage.
 */
using DraroZo.Avatar;
using DraroZo.Services.Shared;

namespace DraroZo.Server
{
    public class SessionInfoResponseMessage
    {
        public bool IsValid;
        public string SceneName;
        public GameConfigurationWrapper Config;
        public SavedInstance TownData;
        public PlayerProfile InstanceOwnerProfile;
        public int InstanceType;
        public int PlayerPermissions;
        public PlayerStateData PlayerState;
        public PlayerProfile Profile;

        /// <summary>
        /// The only constructor takes all nine values, so each field is supplied when the object is
        /// built.
        /// </summary>
        public SessionInfoResponseMessage(bool isValid, string sceneName, GameConfigurationWrapper config, SavedInstance townData,
            PlayerProfile instanceOwnerProfile, int instanceType, int playerPermissions, PlayerStateData playerState, PlayerProfile profile)
        {
            IsValid = isValid;
            SceneName = sceneName;
            Config = config;
            TownData = townData;
            InstanceOwnerProfile = instanceOwnerProfile;
            InstanceType = instanceType;
            PlayerPermissions = playerPermissions;
            PlayerState = playerState;
            Profile = profile;
        }
    }
}
