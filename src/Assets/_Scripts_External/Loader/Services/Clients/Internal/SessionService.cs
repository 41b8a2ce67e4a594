/*
 * Bundles what services receive about a session: a validity flag, the scene name, configuration
 * and saved town data, and the owner profile, instance type, permissions, player state and local
 * profile.
 */
using DraroZo.Avatar;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Shared;

namespace DraroZo.Services.Client.Internal
{
    /// <summary>
    /// Tuple class representing session info.
    /// </summary>
    public struct SessionInfo
    {
        /// <summary>
        /// As a struct field this defaults to false, so a default SessionInfo reads as invalid.
        /// </summary>
        public bool IsValid;

        //--- HEADER ---
        public string SceneName;
        public GameConfigurationWrapper Config;
        public SavedInstance TownData;

        //--- REST Data ---
        public PlayerProfile InstanceOwnerProfile;
        public InstanceType InstanceType;
        public PermissionsType Permissions;
        public PlayerStateData PlayerState;
        public PlayerProfile Profile;
    }
}
