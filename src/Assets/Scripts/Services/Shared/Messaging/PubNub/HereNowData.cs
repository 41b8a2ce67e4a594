using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class HereNowData
	{
		public string Status { get; set; }
		public string Message { get; set; }
		public string Service { get; set; }

		// Returns the total count of occupancy returned by here_now call
		public int Occupancy { get; set; }

		// property where list of uuid's returned by here_now call are stored
		public List<string> Uuids { get; set; }
	}
}
