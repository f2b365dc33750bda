/*
 * Calls the WeChat HTTP API through WebClient with UTF-8 text, reading the base address from
 * configuration on every call. Get_Access_Token fetches a token using the app id and secret.
 * RequestPost sends JSON to a full WeChat url, first moving it onto the configured base. Both
 * catch every exception.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Common.Define;
using Newtonsoft.Json.Linq;

namespace WxPayAPI
{
    public class Access_Token
    {
        public string _access_token { get; set; }
    }

    /// <summary>
    /// WeChat API calls. https://api.weixin.qq.com is replaced by appSetting WxApiBase; errors are logged,
    /// never thrown.
    /// </summary>
    public static class GetWx
    {
        private const string WxHost = "https://api.weixin.qq.com";

        private static string Setting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        private static string ApiBase()
        {
            var apiBase = Setting("WxApiBase");
            // A missing WxApiBase throws here, inside the callers' try blocks, so it ends up as a
            // logged error and an empty result.
            if (string.IsNullOrEmpty(apiBase)) throw new ConfigurationErrorsException("appSetting WxApiBase is missing");
            return apiBase.TrimEnd('/');
        }

        /// <summary>The access token of the app (WxAppId/WxAppSecret); its _access_token is null on error.</summary>
        public static Access_Token Get_Access_Token()
        {
            var token = new Access_Token();
            try
            {
                // The id and secret are URL-escaped; a missing setting is sent as an empty value
                // rather than failing.
                var url = ApiBase() + "/cgi-bin/token?grant_type=client_credential&appid="
                    + Uri.EscapeDataString(Setting("WxAppId") ?? "") + "&secret=" + Uri.EscapeDataString(Setting("WxAppSecret") ?? "");
                // A reply without access_token, such as an error reply, leaves _access_token null.
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    token._access_token = (string)JObject.Parse(client.DownloadString(url))["access_token"];
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(GetWx), ex);
            }
            return token;
        }

        /// <summary>Posts JSON to the url and returns the answer, or "" on error.</summary>
        public static string RequestPost(string postData, string url)
        {
            try
            {
                // A url that starts with WxHost keeps its path and query but goes to the
                // configured base instead; any other url is used as given.
                if (url.StartsWith(WxHost, StringComparison.OrdinalIgnoreCase))
                    url = ApiBase() + url.Substring(WxHost.Length);
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    return client.UploadString(url, "POST", postData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(GetWx), ex);
                // An empty string stands for any failure, including a null url, whose StartsWith
                // call throws.
                return "";
            }
        }
    }
}
