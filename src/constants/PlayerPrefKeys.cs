namespace DraroZo.Avatar
{
    /// <summary>
    /// A class that contains only Strings, used for PlayerPrefs and its keys. Using const for safety reasons, since
    /// const(s) cannot be modified.
    /// </summary>
    public static class PlayerPrefKeys
    {
        public const string MusicOn = "MusicOn";
        public const string SoundOn = "SoundOn";
        public const string KeyboardHeight = "CachedKeyboardHeight";
        public const string LastApiEndpointStage = "ApiEndpointStage";
        public const string LastConfigVersion = "ConfigVersion";
        public const string LastGameVersion = "GameVersion";
        public const string GraphicsQuality = "GraphicsQuality";
        public const string ItemWarning = "ItemWarning";
        public const string DebugHUD = "DebugHUD";
        public const string EventData = "StoredEventData";
        public const string ShowRefundInfo = "ShowRefundInfo";
        public const string FishingTutorialSeen = "FishingMinigameTutorialSeen";
    }
}
