/*
 * An activity feed entry whose type and owner id are set once by the constructor; both have
 * private setters.
 */
using System;


namespace DraroZo.Avatar
{
	[Serializable]
	public class ActivityFeedData
	{
		public ActivityFeedData(long ownerId, ActivityFeedDataTypeIdentifier type)
		{
			Type = type;
			OwnerId = ownerId;
		}

		public ActivityFeedDataTypeIdentifier Type { get; private set; }
		public long OwnerId { get; private set; }
	}
}
