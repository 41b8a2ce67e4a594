/*
 * Holds one presence event's action, timestamp, uuid and occupancy count.
 */
namespace DraroZo.Avatar
{
	public class PresenceData
	{
		public string Action { get; set; }

		public string Timestamp { get; set; }

		public string Uuid { get; set; }

		public int Occupancy { get; set; }
	}
}
