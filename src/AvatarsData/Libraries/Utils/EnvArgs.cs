/*
 * Reads the cloud credential, bucket and table settings from environment variables once, at
 * construction, into properties that are fixed afterwards. It covers part of what CliArgs reads,
 * under the variable names listed in EnvConstants.
 */
using System;

namespace DraroZo.Services.Utils {
    public class EnvArgs {
        /// <summary>
        /// No defaults are applied. GetEnvironmentVariable returns null for an unset variable, so
        /// any of these properties can be null, while the matching CliArgs setting defaults to an
        /// empty string; code that combines the two should test for both.
        /// </summary>
        public EnvArgs() {
            AWSAccessKey = Environment.GetEnvironmentVariable(EnvConstants.AWSAccessKey);
            AWSSecretKey = Environment.GetEnvironmentVariable(EnvConstants.AWSSecretKey);
            S3ConfigBucket = Environment.GetEnvironmentVariable(EnvConstants.S3ConfigBucket);
            S3UserBucket = Environment.GetEnvironmentVariable(EnvConstants.S3UserBucket);
            DDBPlayerGameStateTable = Environment.GetEnvironmentVariable(EnvConstants.DDBPlayerGameStateTable);
            DDBPlayerPresenceTable = Environment.GetEnvironmentVariable(EnvConstants.DDBPlayerPresenceTable);
            DDBUserCountTable = Environment.GetEnvironmentVariable(EnvConstants.DDBUserCountTable);
            DDBPlayerRelationshipTable = Environment.GetEnvironmentVariable(EnvConstants.DDBPlayerRelationshipTable);
        }

        public string AWSAccessKey {
            get;
            private set;
        }

        public string AWSSecretKey {
            get;
            private set;
        }

        public string S3ConfigBucket {
            get;
            private set;
        }

        public string S3UserBucket {
            get;
            private set;
        }

        public string DDBPlayerGameStateTable {
            get;
            private set;
        }

        public string DDBPlayerPresenceTable {
            get;
            private set;
        }

        public string DDBUserCountTable {
            get;
            private set;
        }

        public string DDBPlayerRelationshipTable {
            get;
            private set;
        }

        /// <summary>
        /// Variable names are matched as written here; on Windows they are case-insensitive, and on
        /// other platforms they are case-sensitive.
        /// </summary>
        private static class EnvConstants {
            public static string AWSAccessKey { get { return "AWS_ACCESS_KEY"; } }
            public static string AWSSecretKey { get { return "AWS_SECRET_ACCESS_KEY"; } }
            public static string S3ConfigBucket { get { return "AV_CONFIG_S3_BUCKET"; } }
            public static string S3UserBucket { get { return "AV_USER_S3_BUCKET"; } }
            public static string DDBPlayerGameStateTable { get { return "AV_PLAYERGAMESTATE_DDBTABLE"; } }
            public static string DDBPlayerPresenceTable { get { return "AV_PLAYERPRESENCE_DDBTABLE"; } }
            public static string DDBUserCountTable { get { return "AV_USERCOUNT_DDBTABLE"; } }
            public static string DDBPlayerRelationshipTable { get { return "AV_PLAYERRELATIONSHIP_DDBTABLE"; } }
        }
    }
}
