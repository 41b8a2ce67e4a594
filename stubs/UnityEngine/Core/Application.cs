// Stand-in for Unity's Application: paths, platform, identity and settings of a desktop player that is playing.
// persistentDataPath (where PlayerPrefs are kept) is settable, so that tests can use a folder of their own.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_persistentDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create) is string home && home.Length > 0
                ? home
                : Path.GetTempPath(), "DraroZo", "Avatar");

        public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set => s_persistentDataPath = value;
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;

        public static string identifier { get; set; } = "com.drarozo.avatar";

        public static string version { get; set; } = "1.0.0";

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Debug.Log("Application -- OpenURL " + url);

        // A player would exit; here the scripts get OnApplicationQuit and the host decides when to stop.
        public static void Quit()
        {
            Debug.Log("Application -- Quit");
            PlayerLoop.SendToAll("OnApplicationQuit");
        }
    }
}
