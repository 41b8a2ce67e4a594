/*
 * Wraps two S3 clients, one built for EUCentral1 and one for EUWest1, to read objects as text and
 * upload streams asynchronously, with results reported through callbacks. GoOnline builds both
 * clients from the CLI credentials and marks the service online, and GetData and PutData need it
 * to have run first. GoOffline clears the primary client, after which GetData returns false
 * without sending a request. Each request times itself with a stopwatch started before the async
 * call and stopped inside its completion callback.
 */
using System;
using System.Diagnostics;
using System.IO;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using DraroZo.Services;
using DraroZo.Services.Server.CoreServices;
using DraroZo.Services.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Server.CoreServices
{
    public class S3Service : BaseService, ICoreService
    {
        private static LanroraLogger _logger = new LanroraLogger(typeof(S3Service));

        private AmazonS3Client _s3Client;
        private AmazonS3Client _s3Client2;
        private readonly EnvArgs _envArgs;
        private readonly CliArgs _cliArgs;

        public S3Service(EnvArgs args, CliArgs cliArgs)
        {
            _envArgs = args;
            _cliArgs = cliArgs;
        }

        /// <summary>
        /// Returns true only when the request was issued; the result arrives later through the
        /// callback as the object body, or null on any failure.
        /// </summary>
        public bool GetData(string bucket, string key, Action<string> onDataReceivedCallback, bool altRegion = false)
        {
            if (_s3Client == null)
            {
                _logger.Error("S3Service Not Online");
                return false;
            }

            // altRegion selects the second client, which GoOnline builds for EUWest1.
            var client = altRegion ? _s3Client2 : _s3Client;
            _logger.InfoFormat("S3Service -- Getting Data (Bucket {0}, Key {1}", bucket, key);

            var sw = new Stopwatch();
            sw.Start();

            client.GetObjectAsync(bucket, key, (AmazonServiceResult<GetObjectRequest, GetObjectResponse> responseObject) =>
            {
                string data = null;

                // Each failure branch leaves data null, so the callback still runs and must handle
                // null.
                if (responseObject == null)
                {
                    _logger.Warn("S3Service -- ResponseObject is null");
                }
                else if (responseObject.Exception != null)
                {
                    _logger.ErrorFormat("S3Service -- An error occured: {0}", responseObject.Exception);
                }
                else if (responseObject.Response == null || responseObject.Response.ResponseStream == null)
                {
                    _logger.Error("S3Service -- ResponseObject doesn't contain response or data");
                }
                else
                {
                    // Disposing the reader also closes the response stream.
                    using (var reader = new StreamReader(responseObject.Response.ResponseStream)) {
                        data = reader.ReadToEnd();
                    }
                }

                sw.Stop();
                _logger.InfoFormat("S3Service -- GetData complete, elapsed time: {0}", sw.Elapsed);

                if (onDataReceivedCallback != null)
                {
                    onDataReceivedCallback(data);
                }
            });

            return true;
        }

        /// <summary>
        /// Uses the primary client only; onCompleteCallback runs after both success and failure and
        /// receives no result, so callers cannot tell the outcome from it.
        /// </summary>
        public void PutData(string bucket, string key, Stream dataStream, Action onCompleteCallback)
        {
            _logger.InfoFormat("S3Service -- Putting Data (Bucket {0}, Key {1}", bucket, key);

            var sw = new Stopwatch();
            sw.Start();

            var request = new PutObjectRequest()
            {
                BucketName = bucket,
                Key = key,
                InputStream = dataStream
            };

            _s3Client.PutObjectAsync(request, (responseObj) =>
            {
                if (responseObj.Exception == null)
                {
                    _logger.InfoFormat("object {0} posted to bucket {1}", responseObj.Request.Key, responseObj.Request.BucketName);
                }
                else
                {
                    // Logs the HTTP status when a response exists, otherwise the exception
                    // message.
                    _logger.ErrorFormat("receieved error {0}", responseObj.Response != null ? responseObj.Response.HttpStatusCode.ToString() : responseObj.Exception.Message);
                }

                sw.Stop();
                _logger.InfoFormat("S3Service -- PutData complete, elapsed time: {0}", sw.Elapsed);

                if (onCompleteCallback != null)
                {
                    onCompleteCallback();
                }
            });
        }

        public override void Initialize()
        {
        }

        public override void GoOnline()
        {
            // Repeat calls while online with a live client do nothing; after GoOffline clears the
            // primary client, both clients are rebuilt.
            if (_status == ServiceStatus.ONLINE && _s3Client != null)
            {
                return;
            }
            _s3Client = new AmazonS3Client(_cliArgs.AWSAccessKey, _cliArgs.AWSSecretKey, RegionEndpoint.EUCentral1);
            _s3Client2 = new AmazonS3Client(_cliArgs.AWSAccessKey, _cliArgs.AWSSecretKey, RegionEndpoint.EUWest1);
            ChangeStatus(ServiceStatus.ONLINE);

        }

        public override void GoOffline()
        {
            _s3Client = null;
        }

        /// <summary>
        /// ServiceContainer.AddService uses this type as the dictionary key, so a second S3Service
        /// added to the same container would collide with the first.
        /// </summary>
        public override System.Type GetIType()
        {
            return typeof(S3Service);
        }
    }
}
