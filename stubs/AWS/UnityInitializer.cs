// Stand-in for the AWS SDK for Unity's start-up: Amazon.UnityInitializer and the Unity-only AWSConfigs.HttpClient setting.
// The real AWSSDK.Core package owns the static class Amazon.AWSConfigs, so the Unity setting is added to it as C# 14 static
// extension members (global namespace, so that both `AWSConfigs.HttpClient` and `Amazon.AWSConfigs.HttpClient` find it).
using Amazon;
using UnityEngine;

namespace Amazon
{
    // The HTTP transport that the Unity SDK would use (AWSConfigs.HttpClientOption in the real Unity SDK).
    public enum UnityHttpClient
    {
        UnityWWW,
        UnityWebRequest
    }

    // The values reached as AWSConfigs.HttpClientOption.X.
    public sealed class UnityHttpClientOptions
    {
        public UnityHttpClient UnityWWW => UnityHttpClient.UnityWWW;

        public UnityHttpClient UnityWebRequest => UnityHttpClient.UnityWebRequest;
    }

    public static class UnityInitializer
    {
        // The real SDK adds its main-thread dispatcher to the object; here callbacks go through the engine's frame loop.
        public static void AttachToGameObject(GameObject gameObject)
        {
            Debug.Log("UnityInitializer -- AWS SDK attached to " + (gameObject != null ? gameObject.name : "nothing"));
        }
    }
}

public static class AWSConfigsUnityExtensions
{
    private static readonly UnityHttpClientOptions s_options = new UnityHttpClientOptions();
    private static UnityHttpClient s_httpClient = UnityHttpClient.UnityWWW;

    extension(AWSConfigs)
    {
        public static UnityHttpClient HttpClient
        {
            get => s_httpClient;
            // This stub only stores the value. The Unity SDK uses it to choose its HTTP transport.
            set => s_httpClient = value;
        }

        public static UnityHttpClientOptions HttpClientOption => s_options;
    }
}
