// Part of the HTTP stand-ins (WWW and UnityWebRequest here, and RestSharp.Portable's RestClient, which compiles this file too):
// the setting AVATAR_ADDRESS_MAP (an environment variable, "prefix=address;prefix=address") sends an address that starts
// with a prefix to that address instead; without it the address is called as written.
using System;

namespace UnityEngine
{
    internal static class AddressMap
    {
        // The address as AVATAR_ADDRESS_MAP maps its prefix, or as written.
        public static string Mapped(string url)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("AVATAR_ADDRESS_MAP") ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair.Length == 2 && url.StartsWith(pair[0], StringComparison.Ordinal))
                {
                    return pair[1] + url.Substring(pair[0].Length);
                }
            }
            return url;
        }
    }
}
