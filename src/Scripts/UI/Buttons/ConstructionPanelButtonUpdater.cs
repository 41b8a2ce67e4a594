/*
 * Drives a construction button's look from two inputs: a running count of building-unlocked
 * notifications and an onboarding gate. Start subscribes to notification and onboarding events,
 * replays already received internal notifications through the same handler so the count starts
 * correct, and runs the onboarding check once; OnDestroy unsubscribes. The notification badge and
 * animator flag show only while the count is positive and the current instance is home.
 */
using UnityEngine;

using DraroZo.Avatar.Utils;
using DraroZo.Services;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	public class ConstructionPanelButtonUpdater : AvatarMonoBehaviour
	{
		[SerializeField]
		private GameObject _buttonAvailableGroup;

		[SerializeField]
		private GameObject _buttonUnavailableGroup;
		
		[SerializeField]
		private Animator _buttonEffectsAnimator;

		[SerializeField]
		private GameObject _notificationGroup;

		/// <summary>
		/// Rises on each building-unlocked notification received and falls on each one removed; for
		/// example, two received and one removed leaves 1, so the badge stays shown at home.
		/// </summary>
		private int _buildingNotificationAmount;
		
		#region OnboardingControls

		[Header("Onboarding Controls")]
		[SerializeField]
		private OnboardingQuestStageTuple _allowBuildingRequirement;
		
		/// <summary>
		/// Once true, onboarding updates stop re-checking, so those updates never switch the button
		/// back to unavailable.
		/// </summary>
		private bool _available;

		#endregion OnboardingControls

		private void Start()
		{
			_buildingNotificationAmount = 0;
			
			if (_notificationService != null)
			{
				_notificationService.NotificationReceived += OnNotificationReceived;
				_notificationService.NotificationRemoved += OnNotificationRemoved;
				
				var internalNotifications = _notificationService.GetReceivedNotifications(NotificationCategory.INTERNAL);
				for (int i = 0; i < internalNotifications.Count; i++)
				{
					OnNotificationReceived(internalNotifications[i]);
				}
			}
			
			PlayerDataService.OnboardingQuestUpdated += OnOnboardingQuestUpdated;
			// Passes null because the handler ignores its argument; this sets the initial
			// availability right away.
			OnOnboardingQuestUpdated(null);
		}

		private void OnDestroy()
		{
			PlayerDataService.OnboardingQuestUpdated -= OnOnboardingQuestUpdated;

			if (_notificationService != null)
			{
				_notificationService.NotificationReceived -= OnNotificationReceived;
				_notificationService.NotificationRemoved -= OnNotificationRemoved;
			}
		}

		private void HandleNotificationGroupVisibility()
		{
			var showNotification = _buildingNotificationAmount > 0 && (_levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME);
			GameObjectUtils.SetGameObjectActive(_notificationGroup, showNotification);
			
			AnimatorUtils.SetBool(_buttonEffectsAnimator, "NewBuildingAvailable", showNotification);
		}

		private void HandleOnboardingAvailability(bool available)
		{
			_available = available;
			
			GameObjectUtils.SetGameObjectActive(_buttonAvailableGroup, available);
			GameObjectUtils.SetGameObjectActive(_buttonUnavailableGroup, !available);
		}
		
		private void OnNotificationReceived(NotificationDataTuple notification)
		{
			if (notification.ContentId == NotificationContentIdentifier.BUILDING_UNLOCKED)
			{
				_buildingNotificationAmount++;
				HandleNotificationGroupVisibility();
			}
		}

		private void OnNotificationRemoved(NotificationDataTuple notification)
		{
			if (notification.ContentId == NotificationContentIdentifier.BUILDING_UNLOCKED)
			{
				_buildingNotificationAmount--;
				HandleNotificationGroupVisibility();
			}
		}

		private void OnOnboardingQuestUpdated(OnboardingQuestStateData stateData)
		{
			if (!_available)
			{
				// Outside the home instance the button is enabled without asking onboarding; if
				// neither service is present, nothing changes and the groups keep their previous
				// state.
				if (_levelInstanceService != null && _levelInstanceService.CurrentInstanceType != InstanceType.HOME)
				{
					HandleOnboardingAvailability(true);
				}
				else if (_onboardingManager != null)
				{
					HandleOnboardingAvailability(_onboardingManager.IsQuestStageValid(_allowBuildingRequirement));
				}
			}
		}
	}
}
