/*
 * A base WinForms control that holds a browser view's state and owned objects. These are the
 * Chromium instance, toolbar settings, download handler, preferences, form-fill data and local
 * storage, plus URL and visibility properties derived from them. The page URL and title are
 * static, so all instances share them. Navigate and ToolButtonsVisible are virtual no-ops here,
 * reached through PageUrl and NavigateBarVisible. Dispose releases each owned member and raises a
 * flag read by IsDisposed, then hands over to the WinForms dispose chain.
 */
using valvivex.logger;
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// ValvivexWebBrowserFields
    /// </summary>
	[Guid("46F5F4D9-0A35-4E60-99A1-640039FAB3D5")]
	[ComVisible(true)]
    public class ValvivexWebBrowserFields : UserControl
    {
        protected const uint WM_CLOSE = 0x0010; // WinUser.h
        protected const string _sendMessageOnFocus = "{C95D5C9D-541D-4141-94E6-1D91F3784304}";
        private static string _pageUrl;
        protected uint messageOnFocus;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        protected static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        protected static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        protected static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// The flag is 0 while the control is alive and 1 once Dispose has started. It is written
        /// and read only through Interlocked.
        /// </summary>
        protected int disposeSignaled = 0;
        protected ProxyOptions ProxyOption { get; set; }
        protected ValvivexWebBrowserSettings ToolBarSettings { get; set; }
		public XsltTransform Xslt { get; set; } = new XsltTransform();
        protected ValvivexDownloadHandler DownloadHandler { get; set; }

        /// <summary>
        /// Chromium instance
        /// </summary>
        public ChromiumWebBrowser Chromium { get; set; }
        /// <summary>
        /// User preferences
        /// </summary>
        public FormPreferencesWrapper BrowserPreferences { get; set; }
        /// <summary>
        /// LoadUrl
        /// </summary>
        protected string LoadUrl
        {
            get
            {
                // Null or empty is returned unchanged.
                if (Helpers.IsNullOrEmpty(loadUrl))
                {
                    return loadUrl;
                }

                Uri uri = null;
                try
                {
                    uri = new Uri(loadUrl);
                }
                catch
                {
                    uri = new Uri("http://" + loadUrl);
                }

                if (!uri.IsFile)
                {
                    return uri.Authority;
                }

                // For a file path such as "C:\dir\a.html", this is "C:/dir/a.html".
                return uri.AbsolutePath;
            }
            set
            {
                loadUrl = value;
            }
        }
        /// <summary>
        /// Starts empty, so LoadUrl returns an empty string until a value is set.
        /// </summary>
        private string loadUrl { get; set; } = string.Empty;
        /// <summary>
        /// Close form on Escape keydown
        /// </summary>
        public bool CloseOnEscape { get; protected set; }
        /// <summary>
        /// Page Url
        /// </summary>
        public string PageUrl
        {
            get { return _pageUrl; }
            protected set
            {
                _pageUrl = value;
                // The value is stored before Navigate runs, so an override of Navigate already
                // sees it through PageUrl.
                this.Navigate(value);
            }
        }

		/// <summary>
		/// Actual page, static acces
		/// </summary>
		public static string Page
		{
			get { return _pageUrl; }
		}

		/// <summary>
		/// Window handle
		/// </summary>
		public IntPtr FormControlParent { get; set; } = IntPtr.Zero;

		public IntPtr DlgOwner { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Browser form IsDisposed
        /// </summary>
        public bool IsDisposed
        {
            // Comparing 1 with 1 never changes the field. The call is an atomic read that returns
            // 1 only after Dispose has set the flag.
            get { return Interlocked.CompareExchange(ref disposeSignaled, 1, 1) == 1; }
        }

        /// <summary>
        /// Enable High DPI Support
        /// </summary>
        public bool EnableHighDPISupport { get; set; }


        /// <summary>
        /// Navigate to url
        /// </summary>
        /// <param name="url"></param>
        public virtual void Navigate(string url)
        {
        }

        /// <summary>
        /// ToolButtonsVisible
        /// </summary>
        /// <param name="stav"></param>
        public virtual void ToolButtonsVisible(bool stav)
        {

        }

        protected string _homeAddress = "about:blank";
        /// <summary>
        /// NavigateBarVisible
        /// </summary>
        public bool NavigateBarVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.Visible : false; }
            // Without toolbar settings, any value turns into ToolButtonsVisible(false).
            set { ToolButtonsVisible((this.ToolBarSettings != null) && value); }
        }

        /// <summary>
        /// AddressBoxVisible
        /// </summary>
        public bool AddressBoxVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.AddressBoxVisible : false; }
        }

        /// <summary>
        /// AddressBoxEnabled
        /// </summary>
        public bool AddressBoxEnabled
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.AddressBoxEnabled : false; }
        }

        /// <summary>
        /// HomeButtonVisible
        /// </summary>
        public bool HomeButtonVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.ButtonHomeVisible : false; }
        }

        /// <summary>
        /// GoButtonVisible
        /// </summary>
        public bool GoButtonVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.ButtonGoVisible : false; }
        }

        /// <summary>
        /// BackButtonVisible
        /// </summary>
        public bool BackButtonVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.ButtonBackVisible : false; }
        }

        /// <summary>
        /// ForwardButtonVisible
        /// </summary>
        public bool ForwardButtonVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.ButtonForwardVisible : false; }
        }

        /// <summary>
        /// RefreshButtonVisible
        /// </summary>
        public bool RefreshButtonVisible
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.ButtonRefreshVisible : false; }
        }

        /// <summary>
        /// RefreshButtonEnabled
        /// </summary>
        public bool RefreshButtonEnabled
        {
            get { return this.ToolBarSettings != null ? this.ToolBarSettings.ButtonRefreshEnabled : false; }
            // With no toolbar settings the value is dropped, and the getter keeps returning false.
            set { if (this.ToolBarSettings != null) { this.ToolBarSettings.ButtonRefreshEnabled = value; } }
        }

        /// <summary>
        /// Home adress in Uri
        /// </summary>
        public string HomeAddress
        {
            get
            {
                // Relative values give null: "home.html" fails the absolute parse, while the
                // default "about:blank" passes and is returned as "about:blank".
                if (Uri.TryCreate(_homeAddress, UriKind.Absolute, out Uri uri))
                {
                    return uri.AbsoluteUri;
                }

                return null;
            }
            set
            {
                _homeAddress = value;
            }
        }

        protected bool _acceptedCookies = true;
        /// <summary>
        /// Enable/Disable cookies from form configuration
        /// </summary>
        public bool AcceptedCookies
        {
            get { return this._acceptedCookies; }
            set { this._acceptedCookies = value; }
        }

		private bool _muteAudio = true;

		public bool MuteAudio
		{
			get { return this._muteAudio; }
			set { this._muteAudio = value; }
		}

		public ValvivexWebBrowserFields()
		{
            // The control starts with no parent; ValvivexWebBrowserFactory.Build attaches it to a
            // form or a window handle.
            this.Parent = null;
        }

		/// <summary>
		/// Page title get/set
		/// </summary>
		public static string PageTitle { get; set; }

        /// <summary>
        /// FillForm
        /// </summary>
        public ValvivexWebBrowserFillForm FillForm { get; set; } = new ValvivexWebBrowserFillForm();
        /// <summary>
        /// LocalStorage
        /// </summary>
        public LocalStorageBuilder LocalStorage { get; set; } = new LocalStorageBuilder();

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Raising the flag first makes IsDisposed true before base.Dispose() calls back into
            // Dispose(bool). That call then goes to the base instead of re-entering here.
            Interlocked.Exchange(ref disposeSignaled, 1);
            // Each member is null-checked, disposed and then set to null, so later calls find
            // nothing left to release.
            ToolBarSettings?.Dispose();
            ToolBarSettings = null;
            Xslt?.Clear();
            Xslt = null;
            DownloadHandler?.Dispose();
            DownloadHandler = null;
            Chromium?.Dispose();
            Chromium = null;
            BrowserPreferences?.Dispose();
            BrowserPreferences = null;
            FillForm?.Dispose();
            FillForm = null;
            LocalStorage?.Dispose();
            LocalStorage = null;
            ProxyOption = null;

            // Called off the UI thread, this queues an empty action with BeginInvoke; on the UI
            // thread, the empty action runs at once.
            Helpers.SafeCall(this, ()=>
            {
            });

            base.Dispose();

            Logger.ResultAndTrace();
		}

        /// <summary>
        /// A host form disposes its child controls through Control.Dispose(), which reaches only
        /// this; the fields are then released by Dispose() above, which comes back here once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // With disposing false, only the base dispose runs and the owned members are left as
            // they are.
            if (disposing && !IsDisposed)
                Dispose();
            else
                base.Dispose(disposing);
        }
	}
}
