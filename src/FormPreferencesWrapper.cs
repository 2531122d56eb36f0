using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// The settings stored under one key of a user preferences persistor.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B0C2D3E-6F1A-4E27-9C4B-8D2E7A1F3C60")]
    public class FormPreferencesWrapper : IDisposable
    {
        private readonly string key;
        private IUserPreferencesPersistor persistor;

        public FormPreferencesWrapper(string key, IUserPreferencesPersistor persistor)
        {
            this.key = key;
            this.persistor = persistor;
        }

        public string this[string name]
        {
            get { return persistor[key, name]; }
            set { persistor[key, name] = value; }
        }

        public void Save()
        {
            persistor.Save();
        }

        public void Dispose()
        {
            persistor = null;
        }

        /// <summary>
        /// Stores the value in the BrowserPreferences under the key OnFrameLoadStart restores from:
        /// the file name for a file URL or path, host[:port] otherwise. No url, nothing stored.
        /// </summary>
        public static void BrowserReferenceSetAndSave(string url, string name, string value)
        {
            if (string.IsNullOrEmpty(url))
                return;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                uri = new Uri(Path.GetFullPath(url));
            var wrapper = ManagePreferences.RestoreBrowserPreferences(uri.IsFile ? Path.GetFileName(uri.AbsolutePath) : uri.Authority);
            if (wrapper == null)
                return;
            wrapper[name] = value;
            wrapper.Save();
        }
    }
}
