/*
 * Tracks whether the game is connected to social platforms and relays platform status changes to
 * listeners. The LinkService calls supply the friends and game event services. The first GoOnline
 * builds the single provider for the FACEBOOK platform, so the friends service should be linked
 * before that call. The query methods and Connect/Disconnect switch on SocialPlatformIdentifier,
 * and only FACEBOOK reaches the provider. Status changes from the provider come back through
 * OnSocialPlatformStatusChanged. It records successful connections with the event service and then
 * raises SocialPlatformStatusChanged.
 */
using System;
using UnityEngine;
using DraroZo.Avatar;
using DraroZo.Services.Client.Internal;

namespace DraroZo.Services.Client 
{
    public class SocialService : BaseService, IGameService, IRequireService<IFriendsService>, IRequireService<GameEventService>
    {
        /// <summary>
        /// Passed to the provider's constructor on the first GoOnline, so whatever this holds at
        /// that moment is what the provider receives.
        /// </summary>
        private IFriendsService _friendsService;
        /// <summary>
        /// May stay null; OnSocialPlatformStatusChanged then logs a warning instead of recording
        /// the connection.
        /// </summary>
        private GameEventService _events;

        /// <summary>
        /// Null until the first GoOnline, then kept for the service's lifetime, including across
        /// GoOffline. Every member that uses it checks for null first.
        /// </summary>
        private FacebookProvider _facebook;

        /// <summary>
        /// Raised after a CONNECTED status has been recorded, with the same platform and status the
        /// provider reported.
        /// </summary>
        public event SocialPlatformEventHandler SocialPlatformStatusChanged;

        public SocialService()
        {

        }

        public override Type GetIType()
        {
            return typeof(SocialService);
        }

        /// <summary>
        /// Only the service status changes; the provider is left as is, so its connection state
        /// stays as the provider keeps it.
        /// </summary>
        public override void GoOffline()
        {
            ChangeStatus(ServiceStatus.OFFLINE);
        }

        /// <summary>
        /// The null check means repeated GoOnline calls build and initialize the provider only
        /// once. The handler is subscribed before TogglePlatform and Initialize so that status
        /// changes raised during those calls are not lost.
        /// </summary>
        public override void GoOnline()
        {
            ChangeStatus(ServiceStatus.ONLINE);

            if (_facebook == null)
            {
                _facebook = new FacebookProvider(_friendsService);
                _facebook.SocialPlatformStatusChanged += OnSocialPlatformStatusChanged;
                _facebook.TogglePlatform(true);
                _facebook.Initialize();
            }
        }

        public override void Initialize()
        {
            // Nothing for Now
        }

        public void LinkService(GameEventService events)
        {
            _events = events;
        }

        public void LinkService(IFriendsService friendsService)
        {
            _friendsService = friendsService;
        }

        /// <summary>
        /// LINE and WE_CHAT return false without logging, and only values outside the enum's named
        /// cases log an error. FACEBOOK also returns false before the first GoOnline.
        /// </summary>
        public bool IsSocialPlatformConnected(SocialPlatformIdentifier platform)
        {
            switch (platform)
            {
                case SocialPlatformIdentifier.FACEBOOK:
                    return _facebook != null && _facebook.IsConnected;
                case SocialPlatformIdentifier.LINE:
                    break;
                case SocialPlatformIdentifier.WE_CHAT:
                    break;
                default:
                    Debug.LogError(string.Format("SocialService -- IsSocialPlatformConnected called for an unsupported Social Platform {0}", platform));
                    break;
            }

            return false;
        }

        public bool IsSocialPlatformAvailable(SocialPlatformIdentifier platform)
        {
            switch (platform)
            {
                case SocialPlatformIdentifier.FACEBOOK:
                    return _facebook != null && _facebook.IsPlatformAvailable;
                case SocialPlatformIdentifier.LINE:
                    break;
                case SocialPlatformIdentifier.WE_CHAT:
                    break;
                default:
                    Debug.LogError(string.Format("SocialService -- IsSocialPlatformAvailable called for an unsupported Social Platform {0}", platform));
                    break;
            }

            return false;
        }

        /// <summary>
        /// Unlike the query methods, LINE and WE_CHAT reach the default branch here and are logged
        /// as unsupported.
        /// </summary>
        public void Connect(SocialPlatformIdentifier platform)
        {
            switch (platform)
            {
                case SocialPlatformIdentifier.FACEBOOK:
                    if (_facebook != null)
                    {
                        _facebook.Connect();
                    } else {
                        Debug.LogError("SocialService -- FB is null when trying to Connect");
                    }
                    break;
                default:
                    Debug.LogError(string.Format("SocialService -- Trying to connect to an unsupported SocialPlatform {0}", platform));
                    break;
            }
        }

        public void Disconnect(SocialPlatformIdentifier platform)
        {
            switch (platform)
            {
                case SocialPlatformIdentifier.FACEBOOK:
                    if (_facebook != null)
                    {
                        _facebook.Disconnect();
                    } else {
                        Debug.LogError("SocialService -- FB is null when trying to Disconnect");
                    }
                    break;
                default:
                    Debug.LogError(string.Format("SocialService -- Trying to disconnect from an unsupported SocialPlatform {0}", platform));
                    break;
            }
        }

        /// <summary>
        /// Only CONNECTED is recorded, and it is recorded before listeners are told, so the event
        /// log sees the connection first.
        /// </summary>
        private void OnSocialPlatformStatusChanged(SocialPlatformIdentifier platform, SocialPlatformStatus status)
        {
			if (status == SocialPlatformStatus.CONNECTED)
			{
				if (_events == null)
				{
					Debug.LogWarning("SocialService -- Unable to Log Social Connect, no access to GameEventService");
				} else {
					_events.RecordSocialPlatformConnected(platform);
				}
			}
			
            if (SocialPlatformStatusChanged != null)
            {
                SocialPlatformStatusChanged.Invoke(platform, status);
            }
        }
    }
}
