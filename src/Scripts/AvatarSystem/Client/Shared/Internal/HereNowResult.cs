/*
 * Plain data holder for a here-now result: status, message, service, an occupancy count and user
 * ids.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public class HereNowResult
    {
        public HereNowResult() {}
        public string status { get; set; }
        public string message { get; set; }
        public string service { get; set; }
        public int occupancy { get; set; }
        public List<string> uuids { get; set; }
    }
}
