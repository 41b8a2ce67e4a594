/*
 * Handles push notification setup through Amazon SNS, using credentials from the Cognito service.
 * RegisterDevice runs at most once and starts a coroutine on the main thread that waits one
 * interval. UpdateSNSEndpoint posts a device endpoint token to the social API on a worker thread.
 * The check and clear methods do nothing.
 */
using Amazon;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using System.Collections;
using UnityEngine;
using DraroZo.Services.Utils;
using DraroZo.Services.Rest.API.Api;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Shared.Core;

namespace DraroZo.Services.Client
{
	namespace Internal
	{
		public class AmazonPushNotificationProvider : IPushNotificationProvider
		{
			private const float DEVICE_TOKEN_CHECK_INTERVAL = 2f;

			private CognitoIDService _cognito;
			/// <summary>
			/// Set on the first RegisterDevice call and never reset, so later calls return at once.
			/// </summary>
			private bool _deviceRegistrationHandled;

			private IAmazonSimpleNotificationService _snsClientReference;
			/// <summary>
			/// Created on first access from the current Cognito credentials in the EUCentral1
			/// region, then reused.
			/// </summary>
			private IAmazonSimpleNotificationService _snsClient
			{
				get
				{
					if (_snsClientReference == null)
					{
						//Because this contains an implicit reference to the _cognito service, it can't be a static reference
						_snsClientReference = new AmazonSimpleNotificationServiceClient(_cognito.Credentials, RegionEndpoint.EUCentral1);
					}

					return _snsClientReference;
				}
			}

			public AmazonPushNotificationProvider(CognitoIDService cognito)
			{
				_cognito = cognito;
				_deviceRegistrationHandled = false;
			}

			#region IPushNotificationProvider implementation

			public event PushNotificationEventHandler PushNotificationReceived;

			public void CheckForNotifications()
			{
			}

			public void ClearNotifications()
			{
			}

			public void RegisterDevice()
			{
				if (_deviceRegistrationHandled)
				{
					return;
				}

				_deviceRegistrationHandled = true;

				ThreadDispatcher.ExecuteCoroutineOnMainThread(CheckForDeviceToken());
			}

			/// <summary>
			/// Waits DEVICE_TOKEN_CHECK_INTERVAL (2 seconds) per pass; checkForToken is cleared
			/// after the first wait, so the loop runs once.
			/// </summary>
			IEnumerator CheckForDeviceToken()
			{
				WaitForSeconds interval = new WaitForSeconds(DEVICE_TOKEN_CHECK_INTERVAL);
				bool checkForToken = true;

				do
				{
					yield return interval;
					checkForToken = false;
				} while (checkForToken);
			}

			void UpdateSNSEndpoint(string endpointToken)
			{
				SocialApi api = new SocialApi(GameConfig.SocialApiEndpoint);
				// The POST runs on the worker action; the second action logs once the request has
				// been sent and then drops the api reference.
				ThreadDispatcher.ExecuteThreadedAction(() => {
					SNSEndpoint endpoint = new SNSEndpoint(endpointToken);
					api.PushRegisterPost(endpoint);
				}, () => {
					UnityEngine.Debug.Log("AmazonPushNotificationProvider -- SNS Endpoint Update sent");
					api = null;

				});
			}

			#endregion
		}
	}
}
