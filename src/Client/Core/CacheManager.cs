/*
 * Holds the names of locally cached data files and their folder, an "AvatarData" directory under
 * Unity's persistent data path, joined with the platform's path separator.
 */
using System.IO;
using DraroZo.Services;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraroZo.Services.Utils
{
    public struct CacheFileNames
    {
        /// <summary>
        /// The only computed member; it is resolved once, when the struct's static fields are first
        /// initialized, while the file names are compile-time constants.
        /// </summary>
        public static readonly string CachePath = System.IO.Path.Combine (UnityEngine.Application.persistentDataPath, "AvatarData");
        public const string HomeTown = "HomeTown";
        public const string PlayerStateData = "PlayerData";
        public const string PlayerProfileData = "PlayerProfile";
        public const string BotMessages = "BotMessages";
        public const string Store = "Store";
        public const string Notifications = "Notifications";
        public const string Config = "Config";
    }
}
