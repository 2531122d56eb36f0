/*
 * Parses a string into a Uri and, if direct parsing throws, retries with a scheme prefixed. The
 * raw input string is kept privately alongside it.
 */
using System;

namespace EldaBex
{
    public class Url
    {
        public Uri Uri { get; set; }

        private string url { get; set; } = string.Empty;

        public Url(string uriString)
        {
            url = uriString;

            try
            {
                Uri = new Uri(uriString);
            }
            catch
            {
                if (uriString.Length >= 7 && uriString.Substring(0, 7) == $"https://")
                    Uri = new Uri($@"https://{uriString}");
                else if (uriString.Length >= 6 && uriString.Substring(0, 6) == $"http://")
                    Uri = new Uri($@"http://{uriString}");
                else 
                    Uri = new Uri($@"http://{uriString}");
            }
        }
    }
}
