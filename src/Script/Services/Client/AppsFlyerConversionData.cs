using System;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// The install attribution that AppsFlyer reports to the conversion data callback (its JSON, field by field).
    /// </summary>
    [Serializable]
    public class AppsFlyerConversionData
    {
        public string af_status;
        public string af_message;
        public string media_source;
        public string campaign;
        public string campaign_id;
        public string agency;
        public string af_siteid;
        public string af_sub1;
        public string af_sub2;
        public string af_sub3;
        public string af_sub4;
        public string af_sub5;
        public string adgroup;
        public string adgroup_id;
        public string adset;
        public string adset_id;
        public string ad_id;
    }
}
