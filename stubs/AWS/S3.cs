// Stand-in for the AWS SDK for Unity's S3 client (Amazon.S3.AmazonS3Client with its callback API): no S3 here, so each bucket is a
// folder under Application.persistentDataPath/S3 and each object a file in it; callbacks run on the main thread.
using System;
using System.IO;
using System.Net;
using Amazon.Runtime;
using Amazon.S3.Model;
using UnityEngine;

namespace Amazon.S3
{
    public class AmazonS3Exception : AmazonServiceException
    {
        public AmazonS3Exception(string message, string errorCode, HttpStatusCode statusCode) : base(message)
        {
            ErrorCode = errorCode;
            StatusCode = statusCode;
        }
    }

    public class AmazonS3Client : IDisposable
    {
        /// <summary>
        /// Both credentials and the region are ignored in this stub, whereas the real client signs
        /// each request with the credentials and sends it to the region's S3 endpoint.
        /// </summary>
        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }

        public void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback, AsyncOptions options = null)
        {
            var request = new GetObjectRequest { BucketName = bucketName, Key = key };
            GetObjectResponse response = null;
            Exception error = null;
            try
            {
                string path = ObjectPath(bucketName, key);
                // A bucket that does not exist also gives NoSuchKey here, where S3 answers
                // NoSuchBucket.
                if (!File.Exists(path))
                {
                    throw new AmazonS3Exception("The specified key does not exist.", "NoSuchKey", HttpStatusCode.NotFound);
                }
                byte[] data = File.ReadAllBytes(path);
                response = new GetObjectResponse
                {
                    BucketName = bucketName,
                    Key = key,
                    ResponseStream = new MemoryStream(data, false),
                    ContentLength = data.Length,
                    HttpStatusCode = HttpStatusCode.OK
                };
            }
            catch (Exception e) when (e is AmazonServiceException || e is IOException || e is UnauthorizedAccessException)
            {
                error = e;
            }
            Respond(request, response, error, callback, options);
        }

        public void PutObjectAsync(PutObjectRequest request, AmazonServiceCallback<PutObjectRequest, PutObjectResponse> callback, AsyncOptions options = null)
        {
            PutObjectResponse response = null;
            Exception error = null;
            try
            {
                string path = ObjectPath(request.BucketName, request.Key);
                // Because the folder is created here, a put into a bucket that does not exist
                // succeeds in this stub, where S3 answers NoSuchBucket.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = File.Create(path))
                {
                    request.InputStream?.CopyTo(file);
                }
                response = new PutObjectResponse { HttpStatusCode = HttpStatusCode.OK };
            }
            catch (Exception e) when (e is AmazonServiceException || e is IOException || e is UnauthorizedAccessException)
            {
                error = e;
            }
            Respond(request, response, error, callback, options);
        }

        public void Dispose()
        {
        }

        private static void Respond<TRequest, TResponse>(TRequest request, TResponse response, Exception error,
            AmazonServiceCallback<TRequest, TResponse> callback, AsyncOptions options)
            where TRequest : AmazonWebServiceRequest
            where TResponse : AmazonWebServiceResponse
        {
            if (callback == null)
            {
                return;
            }
            object state = options != null ? options.State : null;
            MainThreadDispatcher.Post(() => callback(new AmazonServiceResult<TRequest, TResponse>(request, response, error, state)), options);
        }

        // Buckets are global in S3, so the region does not take part in the path.
        private static string ObjectPath(string bucketName, string key)
        {
            if (string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(key))
            {
                throw new AmazonS3Exception("A bucket name and a key are required.", "InvalidRequest", HttpStatusCode.BadRequest);
            }
            string root = Path.GetFullPath(Path.Combine(Application.persistentDataPath, "S3"));
            string path = Path.GetFullPath(Path.Combine(root, bucketName, key));
            // A path that resolves outside the S3 folder, for example through ".." segments, is
            // rejected in this stub, while S3 treats a key as an opaque name.
            if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new AmazonS3Exception("The key leaves its bucket.", "InvalidRequest", HttpStatusCode.BadRequest);
            }
            return path;
        }
    }
}

namespace Amazon.S3.Model
{
    public class GetObjectRequest : AmazonWebServiceRequest
    {
        public string BucketName { get; set; }

        public string Key { get; set; }
    }

    public class GetObjectResponse : AmazonWebServiceResponse
    {
        public string BucketName { get; set; }

        public string Key { get; set; }

        public Stream ResponseStream { get; set; }
    }

    public class PutObjectRequest : AmazonWebServiceRequest
    {
        public string BucketName { get; set; }

        public string Key { get; set; }

        public Stream InputStream { get; set; }
    }

    public class PutObjectResponse : AmazonWebServiceResponse
    {
    }
}
