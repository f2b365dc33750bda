using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Common.API
{
    public static class EnumExtension
    {
        /// <summary>The [Description] text of the enum member, or its name.</summary>
        public static string GetEnumText(this Enum e)
        {
            var name = e.ToString();
            var field = e.GetType().GetField(name);
            var desc = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return desc == null ? name : desc.Description;
        }

        public static int GetEnumValue(this Enum e)
        {
            return Convert.ToInt32(e);
        }

        /// <summary>A 200 response whose body is the given JSON text.</summary>
        public static HttpResponseMessage toJson(this string json)
        {
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }
}
