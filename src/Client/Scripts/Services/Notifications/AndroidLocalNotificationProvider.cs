using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

namespace DraroZo.Services.Client
{
	namespace Internal
	{
		public class AndroidLocalNotificationProvider : ILocalNotificationProvider
		{
			//Minimum threshold for when a notification should fire to avoid spamming notifications immediately
			const int MIN_NOTIFICATION_THRESHOLD_SECONDS = 60;

			//Used to time space out our notifications so that if a push notification comes through it doesn't spam at the same time
			const int MIN_NOTIFICATION_INTERVAL_HOURS = 1;

			const int COME_BACK_MESSAGE_FIRE_TIME_SECONDS = 86400; //24 hours
			const string COME_BACK_MESSAGE_CONTENT = "Your town needs you!";
			const string SCHEDULED_NOTIFICATIONS = "ScheduledNotifications";

			const string UNITY_PLAYER_CLASS_NAME = "com.unity3d.player.UnityPlayer";
			const string ANDROID_ACTIVITY_NAME = "currentActivity";

			readonly AndroidJavaClass _unityPlayerClass;
			readonly AndroidJavaObject _activityObject;

			public AndroidLocalNotificationProvider()
			{
				_unityPlayerClass = new AndroidJavaClass(UNITY_PLAYER_CLASS_NAME);
				_activityObject = _unityPlayerClass.GetStatic<AndroidJavaObject>(ANDROID_ACTIVITY_NAME);
			}

			public void ClearNotifications()
			{
				if (!PlayerPrefs.HasKey(SCHEDULED_NOTIFICATIONS))
				{
					return;
				}

				List<int> notificationIds = JsonConvert.DeserializeObject<List<int>>(PlayerPrefs.GetString(SCHEDULED_NOTIFICATIONS));
				foreach (int id in notificationIds)
				{
					_activityObject.Call("cancelNotification", id);
				}

				PlayerPrefs.DeleteKey(SCHEDULED_NOTIFICATIONS);
			}

			public void ScheduleNotifications(List<LocalNotificationTuple> notifications)
			{
				ClearNotifications();

				//Sort the notifications based on their scheduled time
				notifications.Sort((notificationA, notificationB) => notificationA.SecondsToFiring.CompareTo(notificationB.SecondsToFiring));

				DateTime notificationTimeCutoff = DateTime.MinValue;
				DateTime notificationFireTimestamp;
				DateTime deviceNow = DateTime.UtcNow.ToLocalTime();

				//Keep track of when the last notification will fire, to make sure none of them are too close together
				List<int> validNotificationIndexes = new List<int>();

				//Schedule all our notifications
				for (int index = 0; index < notifications.Count; index++)
				{
					if (notifications[index].SecondsToFiring <= MIN_NOTIFICATION_THRESHOLD_SECONDS)
					{
						Debug.Log("Notification would be fired too soon, skipping");
						continue;
					}

					notificationFireTimestamp = deviceNow.AddSeconds(notifications[index].SecondsToFiring);

					Debug.Log(string.Format("Notification with message {0} is scheduled to fire {1}", notifications[index].NotificationMessage, notificationFireTimestamp));

					if (notificationFireTimestamp >= notificationTimeCutoff)
					{
						notificationTimeCutoff = notificationFireTimestamp.AddHours(MIN_NOTIFICATION_INTERVAL_HOURS);
						validNotificationIndexes.Add(index);

						//Call to our java plugin to schedule notifications
						_activityObject.Call("scheduleNotification", notifications[index].NotificationMessage, notifications[index].SecondsToFiring, index, Application.identifier);
						Debug.Log("Notification scheduled successfully");
					}
					else
					{
						Debug.Log("Not enough time has passed since previous notification, skipping");
						continue;
					}
				}

				PlayerPrefs.SetString(SCHEDULED_NOTIFICATIONS, JsonConvert.SerializeObject(validNotificationIndexes));
			}
		}
	}
}
