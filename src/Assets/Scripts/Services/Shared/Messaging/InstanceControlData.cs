/*
 * A message asking for the action given by InstanceActionId, with a payload string. It orders by
 * Timestamp, and a null other compares as equal.
 */
using UnityEngine;

using System;

namespace DraroZo.Avatar
{
	public class InstanceControlData : BaseMessageData, IComparable<InstanceControlData>
	{
		public int InstanceActionId;
		public string ControlDataPayload;

		public int CompareTo(InstanceControlData other)
		{
			if (other == null)
			{
				return 0;
			}

			return Timestamp.CompareTo(other.Timestamp);
		}

		/// <summary>
		/// Builds a multi-line summary, printing "null" when no sender profile is set and the
		/// action id as its enum name.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				"Sent By:{0}\nAction ID: {1}\nControl Data Payload: {2}\nUnread: {3}\nDeleted: {4}",
				PlayerProfile != null ? PlayerProfile.LanroraTag : "null",
				((InstanceActionIdentifier)InstanceActionId).ToString(),
				ControlDataPayload,
				Unread,
				Deleted);
		}
	}
}
