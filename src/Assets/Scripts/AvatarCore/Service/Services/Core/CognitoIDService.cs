/*
 * Wraps Amazon Cognito identity credentials and keeps the current identity id in Identifier.
 * Initialize must run first: it builds the credentials for the configured pool in the EU West 1
 * region, subscribes to identity changes and loads the cached id, and the status stays offline.
 * GoOnline puts the credentials in GameConfig and requests the id asynchronously. The callback
 * sets Identifier and the status to online, or sets the status to offline on error. Later identity
 * changes update Identifier and raise IdChanged. The social connect and disconnect methods do
 * nothing.
 */
using UnityEngine;
using System;


using Amazon;
using Amazon.CognitoIdentity;

namespace DraroZo.Services.Shared.Core
{
    public class CognitoIDService : BaseService, IIdentityService
    {

        private CognitoAWSCredentials _credentials;

        public CognitoIDService()
        {
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool IsRequired
        {
            get
            {
                return true;
            }
        }
        public string Identifier { get; private set; }

        public event IdentityUpdateEventHandler IdChanged;

        /// <summary>
        /// Gets the credentials built from the CognitoIdentityPool.
        /// </summary>
        public Amazon.CognitoIdentity.CognitoAWSCredentials Credentials
        {
            get
            {
                return _credentials;
            }
        }

        public override void Initialize()
        {
            _credentials = new CognitoAWSCredentials(GameConfig.AmazonIdPool, RegionEndpoint.EUWest1);

            _credentials.IdentityChangedEvent += ChangedIdentity;

            _status = ServiceStatus.OFFLINE;

            // The cached id can be absent, so Identifier may be empty until GoOnline completes.
            Identifier = _credentials.GetCachedIdentityId();
            Debug.Log("Cognito Identifier: " + Identifier);
        }

        

        public override void GoOnline()
        {
            // Skips the request once online. The status changes only in the callback, so calling
            // this again while a request is pending starts another request.
            if (_status != ServiceStatus.ONLINE)
            {
                GameConfig.CognitoAWSCredentials = _credentials;

                // The callback runs when Cognito answers, which can be after GoOnline has
                // returned. Until then the status stays as it was.
                _credentials.GetIdentityIdAsync((result) =>
                {
                    if (result.Exception != null)
                    {
                        Debug.LogError("COGNITO ERROR: " + result.Exception.ToString());
                        ChangeStatus(ServiceStatus.OFFLINE);
                    }
                    else
                    {
                        Identifier = result.Response;
                        Debug.Log("Cognito is Online, Identifier: " + Identifier);
                        ChangeStatus(ServiceStatus.ONLINE);
                    }
                });
            }
            
        }

        public override void GoOffline()
        {
        }

        private void ChangedIdentity(object sender, CognitoAWSCredentials.IdentityChangedArgs e)
        {
            // A null or empty new id is ignored, so Identifier keeps its last value and IdChanged
            // is not raised.
            if (!String.IsNullOrEmpty(e.NewIdentityId))
            {
                Identifier = e.NewIdentityId;
                if (GameConfig.DebugAllFlag)
                {
                    Debug.Log("Cognito Identifier: " + Identifier);
                }
                if (IdChanged != null)
                {
                    IdChanged(Identifier);
                }
            }
        }

        public void ConnectFacebook(string token, string facebookId)
        {
        }

        public void DisconnectFacebook()
        {
        }

        public void ConnectGameCenter(string userid, string username, bool isUnderage)
        {
        }

        public void DisconnectGameCenter()
        {
        }

        public void ConnectGooglePlay()
        {
        }

        public void DisconnectGooglePlay()
        {
        }

        public override Type GetIType()
        {
            return typeof(CognitoIDService);
        }
    }
}
