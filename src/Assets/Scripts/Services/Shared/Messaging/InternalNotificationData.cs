/*
 * A message carrying a serialized notification string. It orders by Timestamp, and a null other
 * compares as equal.
 */
using UnityEngine;
using System;

namespace DraroZo.Avatar
{
	public class InternalNotificationData : BaseMessageData, IComparable<InternalNotificationData>
	{
		public string SerializedNotification;

		public int CompareTo(InternalNotificationData other)
		{
			if (other == null)
			{
				return 0;
			}

			return Timestamp.CompareTo(other.Timestamp);
		}
	}
}
