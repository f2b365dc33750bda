using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.API
{
    public static class SignExtension
    {
        /// <summary>
        /// signature = upper-case hex MD5 (UTF-8) of timeStamp + nonce + staffId + signToken + data, where data is
        /// the raw body of a POST or the sorted key+value pairs of a GET query (see the API filters).
        /// </summary>
        public static bool Validate(string timeStamp, string nonce, int staffId, string signToken, string data, string signature)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(timeStamp + nonce + staffId + signToken + data));
                var sign = BitConverter.ToString(hash).Replace("-", "");
                return string.Equals(sign, signature, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
