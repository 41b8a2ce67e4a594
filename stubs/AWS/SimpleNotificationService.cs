// Stand-in for the AWS SDK for Unity's SNS client (Amazon.SimpleNotificationService): src only makes the client (its push
// registration goes through the game's own Social API), so the client holds its credentials and region and calls nothing.
using System;
using Amazon.CognitoIdentity;

namespace Amazon.SimpleNotificationService
{
    public interface IAmazonSimpleNotificationService : IDisposable
    {
    }

    public class AmazonSimpleNotificationServiceClient : IAmazonSimpleNotificationService
    {
        private readonly CognitoAWSCredentials _credentials;
        private readonly RegionEndpoint _region;

        public AmazonSimpleNotificationServiceClient(CognitoAWSCredentials credentials, RegionEndpoint region)
        {
            _credentials = credentials;
            _region = region;
        }

        public void Dispose()
        {
        }
    }
}
