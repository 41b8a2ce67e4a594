// Stand-in for the Google Play APK-expansion downloader plugin (global class GooglePlayDownloader): expansion (OBB) files live
// only on an Android device's shared storage, and this machine is not one, so there is no expansion path and nothing to fetch.
using System.IO;
using UnityEngine;

public class GooglePlayDownloader
{
    // The folder that holds the expansion files, or null where there is none (anywhere but an Android device).
    public static string GetExpansionFilePath()
    {
        return null;
    }

    // The main expansion file (main.<version code>.<package>.obb) in that folder, or null when it is not there.
    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath))
        {
            return null;
        }
        string[] files = Directory.GetFiles(expansionFilePath, "main.*." + Application.identifier + ".obb");
        return files.Length > 0 ? files[0] : null;
    }

    public static void FetchOBB()
    {
        Debug.Log("GooglePlayDownloader -- no expansion file can be fetched on this machine");
    }
}
