/*
 * Request holding three strings for a session about to connect: the session id, the config version
 * and the analytics session id, written in that order after the base request fields.
 */
using UnityEngine.Networking;

namespace DraroZo.Server
{
    /// <summary>
    /// Message used to validate or send information about a game session that is about to connect.
    /// </summary>
    public class SessionInfoRequestMessage : BaseAvatarRequestMessage
    {
        /// <summary>
        /// Defaults every field to an empty string.
        /// </summary>
        public SessionInfoRequestMessage()
        {
            SessionId = string.Empty;
            ConfigVersion = string.Empty;
            AnalyticsSessionId = string.Empty;
        }

        public SessionInfoRequestMessage(string sessionId, string configVersion, string analyticsSessionId)
        {
            SessionId = sessionId;
            ConfigVersion = configVersion;
            AnalyticsSessionId = analyticsSessionId;
        }

        public string SessionId { get; private set; }

        public string ConfigVersion { get; private set; }
        
        public string AnalyticsSessionId { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            // Deserialize reads the three strings back in this order, so reordering one side alone
            // would swap the values.
            writer.Write(SessionId);
            writer.Write(ConfigVersion);
            writer.Write(AnalyticsSessionId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            SessionId = reader.ReadString();
            ConfigVersion = reader.ReadString();
            AnalyticsSessionId = reader.ReadString();
        }
    }
}
