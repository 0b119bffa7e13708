using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.WinInterop.Cryptography
{
    public static class HashesEvaluator
    {
        /// <summary>MD5 of the text's UTF-8 bytes, as 32 lower-case hex digits.</summary>
        public static string GetMD5HashString(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
        }
    }
}
