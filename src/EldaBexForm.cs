/*
 * Hosts a ValvivexWebBrowserControl in a form configured from an XML parameter document. The
 * default constructor picks the product icon, creates the native handle and adds About, developer
 * tools and delete-preferences items to the window's system menu. WndProc turns clicks on those
 * items into actions on web. The XML constructor chains to the default one and then overrides
 * name, caption, window state, start position, size and caption buttons. Closing is refused while
 * Chromium is still loading, and web is disposed once a close goes through.
 */
using valvivex.logger;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using CefSharp.WinForms;

namespace EldaBex
{
    [Guid("0FAD9B4D-995B-3746-B17A-77A5D55B5CE8")]
    [ComVisible(false)]
    public partial class EldaBexForm : FormCustom
    {
        public bool CloseOnEscape { get; private set; }
        private FormPreferencesWrapper browserPreferences { get; set; }
        public ValvivexWebBrowserControl web { get; set; }
        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// GetSystemMenu with bRevert false returns the window menu so that items can be added to
        /// it; InsertMenu places each item by zero-based index because MF_BYPOSITION is set.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);
        public const int WM_SYSCOMMAND = 0x0112;
        public const int MF_SEPARATOR = 0x00000800;
        public const int MF_BYPOSITION = 0x400;
        public const int MF_STRING = 0x0;
        /// <summary>
        /// WndProc matches the WParam of WM_SYSCOMMAND against these IDs; they stay below 0xF000,
        /// where the standard SC_ system commands live.
        /// </summary>
        public const int _DeleteSettingsSysMenuID = 1000;
        public const int _ShowDevToolsSysMenuID = 1001;
        public const int _ShowAboutSysMenuID = 1002;
        public const int _TestMenuID = 1003;
        public EldaBexForm()
        {
            Logger.MethodAndTrace();
            // Globals.HostProduct must already be set, since the icon is chosen from it here.
            this.Icon = Globals.GetDefaultIcon();
            InitializeComponent();
            this.TopMost = false;
            // Reading Handle creates the native window inside the constructor, which GetSystemMenu
            // needs. The four inserts at positions 5 to 8 add a separator, then About, developer
            // tools and delete preferences, in that order.
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            InsertMenu(hMenu, 5, MF_SEPARATOR | MF_BYPOSITION, 0, string.Empty);
            InsertMenu(hMenu, 6, MF_BYPOSITION, _ShowAboutSysMenuID, BrowserResources.MenuAbout);
            InsertMenu(hMenu, 7, MF_BYPOSITION, _ShowDevToolsSysMenuID, BrowserResources.MenuDevTools);
            InsertMenu(hMenu, 8, MF_BYPOSITION, _DeleteSettingsSysMenuID, BrowserResources.MenuDeleteUserPreferences);
            Logger.ResultAndTrace();
        }
        /// <summary>
        /// Runs the parameterless constructor first, so the icon and the menu exist before XML
        /// values are applied; any element missing under browser_param/form leaves the designer
        /// default.
        /// </summary>
        public EldaBexForm(XmlDocument xmlParam) : this()
        {
            Logger.MethodAndTrace(new LoggerParams("xmlParam", xmlParam.OuterXml));
            try
            {
                int? val;
                int minWidth = 0, minHeight = 0;
                bool? value;
                string text = string.Empty;
                if (XmlTool.SelectValue(xmlParam, "browser_param/form/moduleName", out text))
                {
                    this.Name = "form" + text;
                }
                XmlTool.SelectValue(xmlParam, "browser_param/form/parent", out val);
                if (XmlTool.SelectValue(xmlParam, "browser_param/form/caption", out text))
                {
                    this.Caption = text;
                }
                // windowsState 1 minimizes and 2 maximizes; 0 and any other number give Normal.
                if (XmlTool.SelectValue(xmlParam, "browser_param/form/windowsState", out val))
                {
                    switch (val)
                    {
                        case 0:
                            this.WindowState = FormWindowState.Normal;
                            break;
                        case 1:
                            this.WindowState = FormWindowState.Minimized;
                            break;
                        case 2:
                            this.WindowState = FormWindowState.Maximized;
                            break;
                        default:
                            this.WindowState = FormWindowState.Normal;
                            break;
                    }
                }
                // Values 1 to 4 map to CenterScreen, WindowsDefaultLocation, WindowsDefaultBounds
                // and CenterParent. 0 or any other value gives Manual, so Top and Left from
                // formSize take effect.
                if (XmlTool.SelectValue(xmlParam, "browser_param/form/startPosition", out val))
                {
                    switch (val)
                    {
                        case 1:
                            this.StartPosition = FormStartPosition.CenterScreen;
                            break;
                        case 2:
                            this.StartPosition = FormStartPosition.WindowsDefaultLocation;
                            break;
                        case 3:
                            this.StartPosition = FormStartPosition.WindowsDefaultBounds;
                            break;
                        case 4:
                            this.StartPosition = FormStartPosition.CenterParent;
                            break;
                        default:
                            this.StartPosition = FormStartPosition.Manual;
                            break;
                    }
                }
                // The formSize attributes are read only when that element exists, and each one is
                // applied independently of the others.
                if (Helpers.IsNotNull(xmlParam.SelectSingleNode("browser_param/form/formSize")))
                {
  
                    if (XmlTool.SelectAttribute(xmlParam, "browser_param/form/formSize", "top", out val))
                    {
                        this.Top = (int)val;
                    }
                    if (XmlTool.SelectAttribute(xmlParam, "browser_param/form/formSize", "left", out val))
                    {
                        this.Left = (int)val;
                    }
                    if (XmlTool.SelectAttribute(xmlParam, "browser_param/form/formSize", "width", out val))
                    {
                        this.Width = (int)val;
                    }
                    if (XmlTool.SelectAttribute(xmlParam, "browser_param/form/formSize", "height", out val))
                    {
                        this.Height = (int)val;
                    }
                    if (XmlTool.SelectAttribute(xmlParam, "browser_param/form/formSize", "minWidht", out val))
                    {
                        minWidth = (int)val;
                    }
                    if (XmlTool.SelectAttribute(xmlParam, "browser_param/form/formSize", "minHeight", out val))
                    {
                        minHeight = (int)val;
                    }
                    // A zero in MinimumSize means no limit on that side, so minHeight 300 alone
                    // gives Size(0, 300) and restricts only the height.
                    if (minWidth > 0 || minHeight > 0)
                    {
                        this.MinimumSize = new Size(minWidth, minHeight);
                    }
                }
                if (XmlTool.SelectValue(xmlParam, "browser_param/form/minimizeButton", out value))
                {
                    this.MinimizeBox = (bool)value;
                }
                if (XmlTool.SelectValue(xmlParam, "browser_param/form/maximizeButton", out value))
                {
                    this.MaximizeBox = (bool)value;
                }
            }
            catch (ApplicationException) { }
            catch (Exception ex)
            {
                // An ApplicationException is swallowed and keeps the values applied so far. Any
                // other exception shows the load-template message with ex.Message and then closes
                // the form.
                MessageBox.Show(BrowserResources.Dialog_NoLoadTemplete + ex.Message);
                this.Close();
            }
            Logger.ResultAndTrace();
        }
        /// <summary>
        /// Disposes the browser control first and clears the reference, so a later call does not
        /// touch it again, then disposes the form.
        /// </summary>
        public void Dispose()
        {
            if (web != null)
            {
                web.Dispose();
                web = null;
            }
            base.Dispose();
            Logger.ResultAndTrace();
        }

        /// <summary>
        /// base.WndProc runs for every message, the custom commands included, so the standard
        /// system-menu commands keep working.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                switch (m.WParam.ToInt32())
                {
                    case _DeleteSettingsSysMenuID:
                        OnSysMenuDeletePreference();
                        break;
                    case _ShowDevToolsSysMenuID:
                        web.ShowDevTools();
                        break;
                    case _ShowAboutSysMenuID:
                        // The About window gets the Chromium version from web and is shown
                        // modeless.
                        AboutWindow about = new AboutWindow(web.ChromiumVersion());
                        about.Show();
                        break;
                    case _TestMenuID:
                        break;
                }
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// Replaces the whole local-storage collection of web with the given dictionary, whereas
        /// LocalStorageAdd adds a single key.
        /// </summary>
        [ComVisible(true)]
        public void LocalStorage(Dictionary<string, string> localStorage)
        {
            web.LocalStorage.Collection = localStorage;
        }
        [ComVisible(true)]
        public void LocalStorageAdd(string key, string value)
        {
            web.LocalStorage.Add(key, value);
        }
        /// <summary>
        /// Restores the saved window state, size and location before it loads the browser
        /// preferences for url; a null url is looked up as an empty string.
        /// </summary>
        [ComVisible(false)]
        public FormPreferencesWrapper LoadPageUserPrefference(string url)
        {
            ManagePreferences.RestoreWindowStateSizeAndLocation(this);
            browserPreferences = ManagePreferences.RestoreBrowserPreferences(url ?? "");
            return browserPreferences;
        }
        [ComVisible(false)]
        public void SaveUserPrefference()
        {
            ManagePreferences.SaveWindowStateSizeAndLocation(this);
        }
        /// <summary>
        /// Only sets the deletedPreference flag; nothing is deleted at this point.
        /// </summary>
        private void OnSysMenuDeletePreference()
        {
            deletedPreference = true;
        }

        /// <summary>
        /// While Chromium is loading, the close is cancelled and the form stays open; web is
        /// disposed only when the close goes ahead.
        /// </summary>
        private void EldaBexForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Logger.Method();
            if (web?.Chromium != null)
            {
                Logger.Info("Chromium.IsLoading=" + web.Chromium.IsLoading);
                e.Cancel = web.Chromium.IsLoading;
            }
            if (!e.Cancel) web?.Dispose();
            Logger.Result();
        }
    }
}
