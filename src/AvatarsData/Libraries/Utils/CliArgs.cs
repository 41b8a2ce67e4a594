/*
 * Reads this process's command-line arguments once, at construction, into settings such as server
 * address and port, log file paths, storage names and signing values. Each setting is given as a
 * flag followed by its value in the next argument. GetString finds the flag and returns the
 * element after it, and GetInt parses that string. A missing flag, a flag in last position, or an
 * unparsable number all yield the per-setting default passed in the constructor. The setters are
 * private, so the values are fixed once the object exists.
 */
using System;
using System.Linq;

namespace DraroZo.Services.Utils {
    public class CliArgs {
        private readonly string[] _args;

        public CliArgs() {
            // The first element is the executable path, so flags and values follow it. The array
            // is assigned before any GetString call below because every lookup reads it.
            _args = Environment.GetCommandLineArgs();

            // This check keeps the lookups below from throwing on a null array; with an empty
            // array every setting takes its default.
            if( _args == null )
                _args = new string[0];

            // Defaults apply per setting: with no -port flag ServerPort is 7777, and with no
            // -session flag Session is the empty string.
            ServerAddress = GetString( CliConstants.ServerAddress, "localhost" );
            ServerPort = GetInt( CliConstants.ServerPort, 7777 );
            Session = GetString( CliConstants.Session, string.Empty );
            UnityLogFile = GetString( CliConstants.UnityLogFile, "log.txt" );
            Log4NetLogFile = GetString( CliConstants.Log4NetLogFile, "log4.txt" );
            // ServerScene is read through GetInt, so its value must be an integer; a non-numeric
            // value leaves it at 1.
            ServerScene = GetInt( CliConstants.ServerScene, 1 );
            TownId = GetString( CliConstants.TownId, "player-123" );
            AWSAccessKey = GetString( CliConstants.AWSAccesKey, string.Empty );
            AWSSecretKey = GetString( CliConstants.AWSSecretKey, string.Empty );
            S3ConfigBucket = GetString( CliConstants.S3ConfigBucket, string.Empty );
            S3UserBucket = GetString( CliConstants.S3UserBucket, string.Empty );
            DDBPlayerGameStateTable = GetString( CliConstants.DDBPlayerGameStateTable, string.Empty );
            DDBPlayerPresenceTable = GetString( CliConstants.DDBPlayerPresenceTable, string.Empty );
            DDBUserCountTable = GetString( CliConstants.DDBUserCountTable, string.Empty );
            DDBPlayerRelationshipTable = GetString( CliConstants.DDBPlayerRelationshipTable, string.Empty );
            AndroidKeystoreName = GetString( CliConstants.AndroidKeystoreName, string.Empty );
            AndroidKeystorePass = GetString( CliConstants.AndroidKeystorePass, string.Empty );
            AndroidKeyAliasName = GetString( CliConstants.AndroidKeyAliasName, string.Empty );
            AndroidKeyAliasPass = GetString( CliConstants.AndroidKeyAliasPass, string.Empty );
        }

        public string ServerAddress {
            get;
            private set;
        }

        public int ServerPort {
            get;
            private set;
        }

        public string Session {
            get;
            private set;
        }

        public string UnityLogFile {
            get;
            private set;
        }

        public string Log4NetLogFile {
            get;
            private set;
        }

        public int ServerScene {
            get;
            private set;
        }

        public string TownId {
            get;
            private set;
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

        public string AndroidKeystoreName {
            get;
            private set;
        }

        public string AndroidKeystorePass {
            get;
            private set;
        }

        public string AndroidKeyAliasName {
            get;
            private set;
        }

        public string AndroidKeyAliasPass {
            get;
            private set;
        }

        /// <summary>
        /// The whole argument must match exactly and case-sensitively, so "-Port" or "-port=9000"
        /// is not recognized as the flag.
        /// </summary>
        private bool IsProvided( string arg ) {
            return _args.Contains( arg );
        }

        /// <summary>
        /// Only the first occurrence of the flag counts, and the element right after it is the
        /// value. With args ["app", "-townId", "t7"], the flag is at index 1, plus one gives 2, so
        /// the result is "t7". With ["app", "-townId"], argIndex is 2 and Length is 2, so the
        /// bounds check returns the default instead of reading past the end.
        /// </summary>
        private string GetString( string arg, string defaultValue = "" ) {
            if( !_args.Contains( arg ) )
                return defaultValue;

            int argIndex = Array.FindIndex( _args, a => a.Equals( arg ) ) + 1;

            if( _args.Length <= argIndex )
                return defaultValue;

            return _args[ argIndex ];
        }

        /// <summary>
        /// GetString is called with an empty default, so a missing flag gives an empty string that
        /// TryParse rejects. Absent and malformed values both end at defaultValue; for example,
        /// "-port abc" leaves ServerPort at 7777.
        /// </summary>
        private int GetInt( string arg, int defaultValue = 0 ) {
            int value;

            // TryParse sets value = 0 on failure, so we need to create a temp
            // value and only write to the original value when successful
            if( int.TryParse( GetString( arg, string.Empty ), out value ) )
                return value;

            return defaultValue;
        }

        /// <summary>
        /// Each flag spelling is a getter property here, and the property name and flag text differ
        /// in places (ServerScene reads "-sceneName"), so look up the actual flag here.
        /// </summary>
        private static class CliConstants {
            public static string Session { get { return "-session"; } }
            public static string ServerAddress { get { return "-address"; } }
            public static string ServerPort { get { return "-port"; } }
            public static string UnityLogFile { get { return "-logFile"; } }
            public static string Log4NetLogFile { get { return "-l4nLogFile"; } }
            public static string ServerScene { get { return "-sceneName"; } }
            public static string TownId { get { return "-townId"; } }
            public static string AWSAccesKey { get { return "-awsAccessKey"; } }
            public static string AWSSecretKey { get { return "-awsSecretKey"; } }
            public static string S3ConfigBucket { get { return "-s3ConfigBucket"; } }
            public static string S3UserBucket { get { return "-s3UserBucket"; } }
            public static string DDBPlayerGameStateTable { get { return "-ddbPlayerGameState"; } }
            public static string DDBPlayerPresenceTable { get { return "-ddbPlayerPresence"; } }
            public static string DDBUserCountTable { get { return "-ddbUserCount"; } }
            public static string DDBPlayerRelationshipTable { get { return "-ddbPlayerRelationship"; } }
            public static string AndroidKeystoreName { get { return "-androidKeystoreName"; } }
            public static string AndroidKeystorePass { get { return "-androidKeystorePass"; } }
            public static string AndroidKeyAliasName { get { return "-androidKeyAliasName"; } }
            public static string AndroidKeyAliasPass { get { return "-androidKeyAliasPass"; } }
        }
    }
}
