// Stand-in for the AppsFlyer Unity SDK (global class AppsFlyer): no attribution service here, so the settings are kept and every
// call is logged. Conversion data and receipt validation come from AppsFlyer's servers, so their callbacks never arrive.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class AppsFlyer
{
    private static string s_appId;
    private static string s_customerUserId;
    private static bool s_isSandbox;

    public static void setAppsFlyerKey(string key)
    {
        // The key itself is not kept in this stub, which logs only whether one was given.
        Log("setAppsFlyerKey " + (string.IsNullOrEmpty(key) ? "(none)" : "(set)"));
    }

    public static void setAppID(string appID)
    {
        s_appId = appID;
        Log("setAppID " + appID);
    }

    public static void setCustomerUserID(string id)
    {
        s_customerUserId = id;
        Log("setCustomerUserID " + id);
    }

    public static void setIsDebug(bool shouldEnable)
    {
        // The flag only shows up in this log line, where the real SDK turns on its own debug
        // output.
        Log("setIsDebug " + shouldEnable);
    }

    public static void setIsSandbox(bool isSandbox)
    {
        s_isSandbox = isSandbox;
        Log("setIsSandbox " + isSandbox);
    }

    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        Log(string.Format("loadConversionData for {0} (no attribution service here: {1} is not called)", callbackObject, callbackMethod));
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Log(string.Format("trackRichEvent {0} {1} (app {2}, user {3})", eventName, JsonConvert.SerializeObject(eventValues), s_appId, s_customerUserId));
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency,
        Dictionary<string, string> extraParams)
    {
        Log(string.Format("validateReceipt {0} {1} {2} (not validated: no AppsFlyer service here)", purchaseData, price, currency));
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
        Log(string.Format("createValidateInAppListener for {0}", aObject));
    }

    private static void Log(string message)
    {
        Debug.Log("AppsFlyer -- " + message + (s_isSandbox ? " [sandbox]" : string.Empty));
    }
}
