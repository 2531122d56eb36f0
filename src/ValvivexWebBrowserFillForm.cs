using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// ValvivexWebBrowserFillForm
    /// </summary>
    [ComVisible(false)]
    public class ValvivexWebBrowserFillForm : IDisposable
    {
        /// <summary>
        /// Url to fill
        /// </summary>
        public string Url { get; set; } = string.Empty;
        /// <summary>
        /// Fields with values
        /// </summary>
        public Dictionary<string, string> Fields { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// AddField
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="hodnota"></param>
        public void AddField(string fieldName, string hodnota)
        {
            // Empty names or values are ignored; a duplicate name throws ArgumentException from
            // Dictionary.Add.
            if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(hodnota))
            {
                return;
            }
            Fields.Add(fieldName, hodnota);
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            Url = string.Empty;
            Fields.Clear();
        }

        /// <summary>
        /// Dispose only clears the URL and fields, so the object stays usable afterwards.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
