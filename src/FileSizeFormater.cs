/*
 * Formats a byte count as a one-decimal number with a unit suffix.
 */
using System;

namespace EldaBex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    static class FileSizeFormater
    {
        static readonly string[] suffixes = { "Bytes", "KB", "MB", "GB", "TB", "PB" };

        public static string FormatSize(long bytes)
        {
            int counter = 0;
            decimal number = bytes;
            // Divides while the rounded quotient is at least 1, so 1536 becomes 1.5 with KB, and
            // 600 rounds up and becomes 0.6 with KB.
            while (Math.Round(number / 1024) >= 1)
            {
                number = number / 1024;
                counter++;
            }
            return string.Format("{0:n1}{1}", number, suffixes[counter]);
        }
    }
}
