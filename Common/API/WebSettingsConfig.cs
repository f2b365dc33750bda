using System.Configuration;

namespace Common.API
{
    public static class WebSettingsConfig
    {
        /// <summary>Seconds a signed API request stays valid (appSetting UrlExpireTime).</summary>
        public static string UrlExpireTime
        {
            get { return ConfigurationManager.AppSettings["UrlExpireTime"]; }
        }
    }
}
