namespace DraroZo
{
    /// <summary>
    /// The build's settings: version, build type, the REST endpoints of the game server and the keys of the
    /// outside services. This is a local development build: the endpoints point at the game server on this
    /// machine and every key is a local placeholder.
    /// </summary>
    public static class GameConfig
    {
        #region Build

        /// <summary>product.major.minor; the ServiceManager compares the middle number between runs.</summary>
        public const string Version = "1.16.1";

        public static readonly BuildTypeIdentifier BuildType = BuildTypeIdentifier.DEV;

        /// <summary>Verbose service and messaging logs, on for branch and dev builds.</summary>
        public static readonly bool DebugAllFlag = (BuildType & (BuildTypeIdentifier.BRANCH | BuildTypeIdentifier.DEV)) != 0;

        /// <summary>Android package name, also the store id of the update dialog.</summary>
        public const string AppId = "com.drarozo.avatar";
        public const string BundleId = AppId;

        #endregion

        #region Configuration

        /// <summary>The configuration version bundled with the build.</summary>
        public const int DefaultConfigVersion = 1;
        public static readonly string ConfigVersion = DefaultConfigVersion.ToString();

        #endregion

        #region REST API

        /// <summary>Stored in PlayerPrefs: when it differs from the last run's stage the local caches are cleared.</summary>
        public const string CurrentApiEndpointStage = "local";

        private const string API_BASE_URL = "http://127.0.0.1:5080";

        public const string SessionApiEndpoint = API_BASE_URL + "/session";
        public const string TownApiEndpoint = API_BASE_URL + "/town";
        public const string FriendApiEndpoint = API_BASE_URL + "/friend";
        public const string BotApiEndpoint = API_BASE_URL + "/bot";
        public const string PurchaseApiEndpoint = API_BASE_URL + "/purchase";
        public const string SocialApiEndpoint = API_BASE_URL + "/social";
        public const string ConfigApiEndpoint = API_BASE_URL + "/config";

        #endregion

        #region Amazon

        public const string AmazonIdPool = "eu-west-1:local-dev-identity-pool";

        /// <summary>Set by the CognitoIDService when it goes online.</summary>
        public static Amazon.CognitoIdentity.CognitoAWSCredentials CognitoAWSCredentials;

        #endregion

        #region Messaging

        public const string PubnubPublishKey = "local-dev-pub-key";
        public const string PubnubSubscribeKey = "local-dev-sub-key";

        /// <summary>Display name of the public chat channel.</summary>
        public const string GeneralChatName = "General";

        #endregion

        #region Analytics

        public const string DeltaDNAEnvKey = "local-dev-ddna-env-key";
        public const string DeltaDNAHashSecret = "local-dev-ddna-hash-secret";
        public const string DeltaDNACollUrl = "https://collect.local-dev.invalid/collect/api";
        public const string DeltaDNAEngUrl = "https://engage.local-dev.invalid";
        public const string DeltaDNATransactionServer = "local-dev";

        public const string AppsFlyerDevKey = "local-dev-appsflyer-key";
        public const string AppsFlyerAndroidAppId = AppId;
        public static readonly bool AppsFlyerDebugMode = DebugAllFlag;
        public const bool AppsFlyerSandboxMode = true;

        #endregion

        #region Ads

        public const string UnityAdsGameId = "local-dev-unity-ads";
        public const bool UnityAdsTestMode = true;

        #endregion
    }
}
