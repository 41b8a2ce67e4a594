namespace DraroZo.Services.Client
{
    /// <summary>
    /// The app's native build number (the Android version code), made from GameConfig.Version
    /// as major * 10000 + minor * 100 + patch, so "1.16.1" is build 11601.
    /// </summary>
    public static class NativeVersion
    {
        public static string GetBuildNumber()
        {
            string[] parts = GameConfig.Version.Split('.');
            int buildNumber = 0;
            for (int i = 0; i < 3; i++)
            {
                int part = 0;
                if (i < parts.Length)
                {
                    int.TryParse(parts[i], out part);
                }
                buildNumber = buildNumber * 100 + part;
            }
            return buildNumber.ToString();
        }
    }
}
