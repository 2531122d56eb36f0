/*
 * String extension methods that convert text to and from Base64 through UTF-8 bytes, so
 * FromBase64(ToBase64(s)) gives back s for any string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EldaBex
{
    /// <summary>
    /// Base64Helper
    /// </summary>
    /// 
    [ComVisible(false)]
    public static class Base64Helper
    {
        /// <summary>
        /// ToBase64
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string ToBase64(this string plainText)
        {
            // Example: "a:b" becomes the bytes 61 3A 62 and then "YTpi". A null input throws from
            // GetBytes.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// FromBase64
        /// </summary>
        /// <param name="base64EncodedData"></param>
        /// <returns></returns>
        public static string FromBase64(this string base64EncodedData)
        {
            // Input that is not valid Base64 throws FormatException, which callers must catch.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
