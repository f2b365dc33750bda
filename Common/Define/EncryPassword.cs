/*
 * Turns stored passwords into Base64 DES text and back, with both directions built from the same
 * Create settings and one fixed byte key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Define
{
    /// <summary>Stored passwords: Base64 of DES-CBC/PKCS7 with key = IV = ASCII "quaveria" over the UTF-8 text.</summary>
    public static class EncryPassword
    {
        /// <summary>
        /// DES takes exactly 8 bytes for key and IV, so this ASCII text must stay eight characters
        /// long.
        /// </summary>
        private static readonly byte[] key = Encoding.ASCII.GetBytes("quaveria");

        private static DES Create()
        {
            var des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }

        public static string Encrypt(string plain)
        {
            using (var des = Create())
            using (var enc = des.CreateEncryptor(key, key))
            {
                // Null encrypts like the empty string; PKCS7 pads it to one full 8-byte block,
                // giving 12 Base64 characters.
                var bytes = Encoding.UTF8.GetBytes(plain ?? "");
                return Convert.ToBase64String(enc.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>The plain text, or "" when the input is not a valid cipher text.</summary>
        public static string Decrypt(string cipher)
        {
            try
            {
                using (var des = Create())
                using (var dec = des.CreateDecryptor(key, key))
                {
                    var bytes = Convert.FromBase64String(cipher);
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception)
            {
                // Bad Base64, null input and wrong padding all land here, so a failure looks like
                // an empty password.
                return "";
            }
        }
    }
}
