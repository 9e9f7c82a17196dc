using System;
using System.Security.Cryptography;
using System.Text;

namespace accelerlib
{
    public static class EncryptHelper
    {
        /// <summary>
        /// AES-ECB with PKCS7 padding, the key taken as its UTF-8 bytes (16, 24 or 32 of them), the
        /// result as Base64. The back end decrypts with the same key.
        /// </summary>
        public static string AesEncrypt(string plain, string key)
        {
            using Aes aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            return Convert.ToBase64String(aes.EncryptEcb(Encoding.UTF8.GetBytes(plain), PaddingMode.PKCS7));
        }

        /// <summary>
        /// MD5 of the UTF-8 text as lower-case hex.
        /// </summary>
        public static string GetMD5String(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower();
        }
    }
}
