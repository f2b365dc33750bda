using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using Common.Define;

namespace WxPayAPI
{
    /// <summary>Text messages through the SMS service at appSetting SmsApiUrl.</summary>
    public static class SendSmsHelper
    {
        /// <summary>
        /// Posts the form fields SignName, TemplateCode, PhoneNumbers, TemplateParam; returns the answer, or "" on error.
        /// </summary>
        public static string sendSms(string signName, string templateCode, string phoneNumbers, string templateParamJson)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var form = new NameValueCollection
                    {
                        { "SignName", signName },
                        { "TemplateCode", templateCode },
                        { "PhoneNumbers", phoneNumbers },
                        { "TemplateParam", templateParamJson }
                    };
                    return Encoding.UTF8.GetString(client.UploadValues(ConfigurationManager.AppSettings["SmsApiUrl"], "POST", form));
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(SendSmsHelper), ex);
                return "";
            }
        }
    }
}
