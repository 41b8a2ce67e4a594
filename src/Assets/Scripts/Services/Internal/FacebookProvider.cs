/*
 * Connects the game to Facebook as a social platform provider and reports status changes through
 * SocialPlatformStatusChanged. Initialize starts FB.Init on the main thread, and OnInitComplete
 * and HandleLoginResult record the access token and status before raising the event. Each token
 * change goes through SendToken: after init finds a logged-in user, after a successful login, and
 * after logout with a null token. SendToken posts the token to the social REST API through the
 * thread dispatcher and then asks the friends service to refetch friends if that service is
 * online.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using DraroZo.Avatar;

namespace DraroZo.Services.Client.Internal
{
    public class FacebookProvider : ISocialPlatformProvider
    {
        /// <summary>
        /// Written only by TogglePlatform and exposed through IsPlatformAvailable; the login and
        /// logout paths do not read it.
        /// </summary>
        private bool _isPlatformAvailable;

        public bool IsPlatformAvailable { get { return _isPlatformAvailable; } }
        /// <summary>
        /// Read live from the SDK rather than from _status, so it can differ from _status.
        /// </summary>
        public bool IsConnected { get { return FB.IsInitialized && FB.IsLoggedIn; } }

        #region Events

        public event SocialPlatformEventHandler SocialPlatformStatusChanged;

        #endregion

        /// <summary>
        /// Static, so every instance asks for the same read permissions at login.
        /// </summary>
        private static List<string> _facebookPermissions = new List<string>()
        {
            "public_profile",
            "user_friends"
        };

        private IFriendsService _friendsService;

        /// <summary>
        /// Starts as NOT_INITIALIZED so OnInitComplete can tell a first init completion from a
        /// repeated one. Only OnInitComplete and HandleLoginResult change it; Disconnect raises
        /// DISCONNECTED without touching it.
        /// </summary>
        private SocialPlatformStatus _status;
        /// <summary>
        /// Null while logged out; SendToken then sends a null token string.
        /// </summary>
        private AccessToken _accessToken;

        public FacebookProvider(IFriendsService friendsService)
        {
            _friendsService = friendsService;
            _status = SocialPlatformStatus.NOT_INITIALIZED;
        }

        public void Initialize()
        {
            Utils.ThreadDispatcher.ExecuteCoroutineOnMainThread(InitRoutine());
        }

        IEnumerator InitRoutine()
        {
            // Waits one frame inside the main-thread coroutine before FB.Init runs.
            yield return null;
            FB.Init(OnInitComplete, null);
        }

        public void Connect()
        {
            if (IsConnected)
            {
                UnityEngine.Debug.LogError("FacebookProvider -- Trying to Connect even though we're already connected");
                return;
            }

            FB.LogInWithReadPermissions(_facebookPermissions, HandleLoginResult);
        }

        public void Disconnect()
        {
            if (!IsConnected)
            {
                UnityEngine.Debug.LogError("FacebookProvider -- Trying to Disconnect before being actually connected");
                return;
            }

            FB.LogOut();

            // Cleared before SendToken so the server is sent a null token for the logged-out user.
            _accessToken = null;

            SendToken();

			if(SocialPlatformStatusChanged != null)
			{
				SocialPlatformStatusChanged(SocialPlatformIdentifier.FACEBOOK, SocialPlatformStatus.DISCONNECTED);
			}
        }

        public void TogglePlatform(bool isAvailable)
        {
            _isPlatformAvailable = isAvailable;
        }

        #region Facebook Events Handling

        private void OnInitComplete()
        {
            // Once the status has left NOT_INITIALIZED, a repeated init callback is logged and
            // ignored, so no second token send or event happens.
            if (_status != SocialPlatformStatus.NOT_INITIALIZED)
            {
                UnityEngine.Debug.LogError("FacebookProvider -- OnInitComplete is called when we've already changed our status away from NOT_INITIALIZED. Things might break");
                return;
            }

            _status = (IsConnected) ? SocialPlatformStatus.CONNECTED : SocialPlatformStatus.DISCONNECTED;

            // A session already logged in from earlier is picked up here, so the server gets the
            // token without a new login.
            if (IsConnected)
            {
                _accessToken = AccessToken.CurrentAccessToken;
                SendToken();
            }

            if (SocialPlatformStatusChanged != null)
            {
                SocialPlatformStatusChanged(SocialPlatformIdentifier.FACEBOOK, _status);
            }
        }

        private void HandleLoginResult(ILoginResult result)
        {
            if (result.Error != null)
            {
                UnityEngine.Debug.LogError(string.Format("FacebookProvider -- Failed to Login: {0}", result.Error.ToString()));
                return;
            }

            // A cancelled login keeps the old token and status and raises no event.
            if (result.Cancelled)
            {
                return;
            }

            // The token is stored and sent before the status and event change, so SendToken
            // already sees the new token.
            _accessToken = result.AccessToken;

            SendToken();

            _status = SocialPlatformStatus.CONNECTED;
            if (SocialPlatformStatusChanged != null)
            {
                SocialPlatformStatusChanged(SocialPlatformIdentifier.FACEBOOK, SocialPlatformStatus.CONNECTED);
            }
        }

        private void SendToken()
        {
            // Built on the calling thread and captured by both actions below; the second action
            // drops the reference.
            DraroZo.Services.Rest.API.Api.SocialApi socialApi = new DraroZo.Services.Rest.API.Api.SocialApi(GameConfig.SocialApiEndpoint);

            Utils.ThreadDispatcher.ExecuteThreadedAction(() => 
            {
                // Reads _accessToken when this action runs rather than when SendToken was called.
                DraroZo.Services.Rest.API.Model.FBLogin req = new DraroZo.Services.Rest.API.Model.FBLogin(_accessToken != null ? _accessToken.TokenString : null);
                socialApi.FacebookPost(req);
            },
            () => 
            {
                socialApi = null;

                // Friends are refreshed only when a friends service was given and reports ONLINE;
                // otherwise the refresh is skipped, with a warning only when
                // GameConfig.DebugAllFlag is set.
                if (_friendsService == null || _friendsService.Status != ServiceStatus.ONLINE)
                {
                    if (GameConfig.DebugAllFlag)
                    {
                        UnityEngine.Debug.LogWarning("FacebookProvider -- Unable to refresh Friends, no access to Friends Service or the service is not Online");
                    }

                    return;
                }

                _friendsService.FetchFriends();
            });
        }

        #endregion
    }
}
