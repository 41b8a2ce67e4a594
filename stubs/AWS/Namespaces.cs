// Stand-in for namespaces of the AWS SDK for Unity that src imports and takes nothing from: Amazon.CognitoIdentity.Model,
// Amazon.SimpleNotificationService.Model and the AWSLambda4Unity sample's AWSLambda4Unity.Lambda.PlayerData.
namespace Amazon.CognitoIdentity.Model
{
    internal static class NamespaceMarker
    {
    }
}

namespace Amazon.SimpleNotificationService.Model
{
    internal static class NamespaceMarker
    {
    }
}

namespace AWSLambda4Unity.Lambda.PlayerData
{
    internal static class NamespaceMarker
    {
    }
}
