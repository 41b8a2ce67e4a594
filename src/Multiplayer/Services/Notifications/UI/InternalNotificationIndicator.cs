using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
	using DraroZo.Avatar.Utils;
	using DraroZo.Services;

	public class InternalNotificationIndicator : AvatarMonoBehaviour
	{		
		[SerializeField]
		private NotificationContentIdentifier	_notificationType;

		[SerializeField]
		private GameObject						_indicatorGroup;
		[SerializeField]
		private TextMeshProUGUI                 _indicatorLabel;
		[SerializeField]
		private string                          _indicatorLabelFormat = "{0}";
		
		private List<NotificationDataTuple>		_trackedNotifications;

		/// <summary>
		/// Called by Unity on mono behaviour creation. Verify required data and
		/// create any internal data.
		/// </summary>
		protected virtual void Start()
		{
			// HACK: we don't use this system for friend requests so just disable it
			// if configured to our notification content identifiers.
			if (_notificationType == NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED ||
				_notificationType == NotificationContentIdentifier.FRIEND_REQUEST_ACCEPTED)
			{
				GameObjectUtils.SetGameObjectActive(_indicatorGroup, false);
				return;
			}

            if (_notificationService == null)
            {
				Debug.LogWarning("InternalNotificationIndicator -- Unable to access Notification Service. If this keeps happening multiple times, we might have a problem");
				GameObjectUtils.SetGameObjectActive(_indicatorGroup, false);
				return;
			}

			SetupTrackedNotifications();
			SetupEventListeners();
		}

		/// <summary>
		/// Called by Unity on mono behaviour destruction. Cleanup any required
		/// data structures.
		/// </summary>
		protected virtual void OnDestroy()
		{
			CleanupEventListeners();
		}

		/// <summary>
		/// Clears all tracked notifications from the internal queue and the notification service.
		/// </summary>
		private void ClearTrackedNotifications()
		{
			if (_trackedNotifications == null)
			{
				Debug.LogError("InternalNotificationIndicator -- Tried to clear _trackedNotifications which was null");
				return;
			}

			if (_notificationService == null)
			{
				Debug.LogError("InternalNotificationIndicator -- Unable to clear tracked notificaations, no access to Notification Service");
				return;
			}

			foreach (NotificationDataTuple notification in _trackedNotifications)
			{
				_notificationService.RemoveNotification(notification.UniqueId);
			}

			_trackedNotifications.Clear();
			UpdateIndicators();
		}

		/// <summary>
		/// Updates all the indicators updated, handlse indicator activation and
		/// label updates.
		/// </summary>
		private void UpdateIndicators()
		{
			if (_trackedNotifications == null)
			{
				Debug.LogError("InternalNotificationIndicator -- Unable to Update Indicators because _trackedNotifications is null");
				return;
			}

			int notificationCount = _trackedNotifications.Count;
			GameObjectUtils.SetGameObjectActive(_indicatorGroup, notificationCount > 0);
			UIUtils.SetText(_indicatorLabel, string.Format(_indicatorLabelFormat, notificationCount));
		}

		/// <summary>
		/// Sets up the serialized tracked notifications, clearing the existing ones first and using
		/// the ones tracked by the notification service instead.
		/// </summary>
		protected void SetupTrackedNotifications()
		{
			List<NotificationDataTuple> receivedNotifications = _notificationService.GetReceivedNotifications(NotificationCategory.INTERNAL);
			if (_trackedNotifications == null)
				_trackedNotifications = new List<NotificationDataTuple>();
			_trackedNotifications.Clear();
			foreach (NotificationDataTuple notification in receivedNotifications)
			{
				OnNotificationReceived(notification);
			}
			UpdateIndicators();
		}

		/// <summary>
		/// Sets up the event listeners used to populate and clear notifications from the
		/// internal queue.
		/// </summary>
		private void SetupEventListeners()
		{
			_notificationService.NotificationReceived += OnNotificationReceived;
			_notificationService.NotificationRemoved += OnNotificationRemoved;
		}

		/// <summary>
		/// Cleans up any event listeners setup by the component.
		/// </summary>
		private void CleanupEventListeners()
		{
			if (_notificationService != null)
			{
				_notificationService.NotificationReceived -= OnNotificationReceived;
				_notificationService.NotificationRemoved -= OnNotificationRemoved;
			}
		}

		/// <summary>
		/// Called when a new ntoification is received, will handle adding the notification
		/// to the tracked notification list.
		/// </summary>
		/// <param name="notification">The received notification.</param>
		private void OnNotificationReceived(NotificationDataTuple notification)
		{
			if (!ProcessNotification(notification))
			{
				return;
			}

			if (_trackedNotifications == null)
				_trackedNotifications = new List<NotificationDataTuple>();
			_trackedNotifications.Add(notification);
			UpdateIndicators();
		}

		/// <summary>
		/// Called when a notification is removed from the notification service,
		/// will attempt to remove any notification that matches from the tracked notification list.
		/// </summary>
		/// <param name="notification">The notification that was removed.</param>
		private void OnNotificationRemoved(NotificationDataTuple notification)
		{
			if (_trackedNotifications == null)
			{
				Debug.LogError("InternalNotificationIndicator -- Unable to Remove Tracked notification because _trackedNotifications is null");
				return;
			}

			for (int i = 0; i < _trackedNotifications.Count; ++i)
			{
				if (_trackedNotifications[i].UniqueId == notification.UniqueId)
				{
					_trackedNotifications.RemoveAt(i);
					break;
				}
			}

			UpdateIndicators();
		}

		/// <summary>
		/// Processes the given notification from the notification service, virtual to allow for
		/// custom filtering.
		/// </summary>
		/// <param name="notification">The notification to process.</param>
		/// <returns>If this component will track this notification.</returns>
		protected virtual bool ProcessNotification(NotificationDataTuple notification)
		{
			if (notification.ContentId != _notificationType)
			{
				return false;
			}

			return true;
		}
	}
}
