/*
 * Base for stored messages. Construction stamps the current UTC time as a binary long, reuses its
 * text as MessageId, and marks the message unread and not deleted. Equality compares MessageId and
 * ordering compares Timestamp.
 */
using System;

namespace DraroZo.Avatar
{
	public class BaseMessageData : IComparable<BaseMessageData>
	{
		public BaseMessageData()
		{
			Timestamp = DateTime.UtcNow.ToBinary();
			Deleted = false;
			Unread = true;

			MessageId = Timestamp.ToString();
		}

		public override bool Equals(object obj)
		{
			if (obj is BaseMessageData)
				return MessageId == (obj as BaseMessageData).MessageId;
			else
				return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public int CompareTo(BaseMessageData other)
		{
			if (other == null)
			{
				return 0;
			}

			return Timestamp.CompareTo(other.Timestamp);
		}

		public string MessageId;
		public long Timestamp;
		public PlayerProfile PlayerProfile;
		public bool Deleted;
		public bool Unread;
	}
}
