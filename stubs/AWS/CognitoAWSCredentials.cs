// Stand-in for the AWS SDK for Unity's Cognito credentials (Amazon.CognitoIdentity.CognitoAWSCredentials): no Cognito here, so the
// identity id is made on this machine once ("<region>:<guid>") and kept in a file under Application.persistentDataPath.
using System;
using System.IO;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon.CognitoIdentity
{
    public delegate void AmazonCognitoIdentityCallback<TResult>(AmazonCognitoIdentityResult<TResult> result);

    public class AmazonCognitoIdentityResult<TResult>
    {
        public AmazonCognitoIdentityResult(TResult response, Exception exception, object state)
        {
            Response = response;
            Exception = exception;
            State = state;
        }

        public TResult Response { get; }

        public Exception Exception { get; }

        public object State { get; }
    }

    public class CognitoAWSCredentials
    {
        private readonly RegionEndpoint _region;
        private string _identityId;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            IdentityPoolId = identityPoolId;
            _region = region ?? RegionEndpoint.USEast1;
            _identityId = ReadCachedId();
        }

        public event EventHandler<IdentityChangedArgs> IdentityChangedEvent;

        public string IdentityPoolId { get; }

        // The identity id kept on this machine, or null before GetIdentityIdAsync first made one.
        public string GetCachedIdentityId()
        {
            return _identityId;
        }

        /// <summary>
        /// The SDK asks the Cognito service for this id. This stub makes it locally, and only when
        /// none is stored, so the id never changes afterwards and IdentityChangedEvent fires at
        /// most once per instance. The only failures it reports are file errors.
        /// </summary>
        public void GetIdentityIdAsync(AmazonCognitoIdentityCallback<string> callback, AsyncOptions options = null)
        {
            string oldId = _identityId;
            Exception error = null;
            if (string.IsNullOrEmpty(_identityId))
            {
                try
                {
                    string newId = _region.SystemName + ":" + Guid.NewGuid().ToString("D");
                    string path = CachePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, newId);
                    _identityId = newId;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    error = e;
                }
            }
            string identityId = _identityId;
            object state = options != null ? options.State : null;
            MainThreadDispatcher.Post(() =>
            {
                if (error == null && oldId != identityId && IdentityChangedEvent != null)
                {
                    IdentityChangedEvent(this, new IdentityChangedArgs(oldId, identityId));
                }
                if (callback != null)
                {
                    callback(new AmazonCognitoIdentityResult<string>(error == null ? identityId : null, error, state));
                }
            }, options);
        }

        private string CachePath
        {
            get
            {
                string pool = string.IsNullOrEmpty(IdentityPoolId) ? "default" : IdentityPoolId;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    pool = pool.Replace(c, '_');
                }
                return Path.Combine(Application.persistentDataPath, "AWS", "cognito-" + pool.Replace(':', '_') + ".id");
            }
        }

        private string ReadCachedId()
        {
            string path = CachePath;
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        public class IdentityChangedArgs : EventArgs
        {
            public IdentityChangedArgs(string oldIdentityId, string newIdentityId)
            {
                OldIdentityId = oldIdentityId;
                NewIdentityId = newIdentityId;
            }

            public string OldIdentityId { get; }

            public string NewIdentityId { get; }
        }
    }
}
