/*
 * A COM-visible WinForms control that hosts a CefSharp Chromium browser and sets it up from an XML
 * parameter document. The XML constructor starts Chromium, which is initialised once per process,
 * and then reads form, storage, home, address-bar, navigate, zoom and data-form settings. From the
 * navigate entries it picks the page to show, either directly or through an XSLT transform.
 * Browser events then drive the rest: each frame load start writes localStorage and restores the
 * page's saved zoom, and each load end fills form fields. Zoom always passes through SetZoom,
 * which limits it to -10..10, applies it and stores it per page address. Keyboard shortcuts,
 * downloads, PDF export and focus messages to the host window are handled here as well.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;

using valvivex.logger;

using CefSharp;
using CefSharp.WinForms;
using EldaBex.Tools;
using ColorSlider;
using System.Runtime.InteropServices.ComTypes;

using XmlTool = EldaBex.Tools.Xml;

namespace EldaBex
{
    /// <summary>
    /// it is main component, it is an ActiveX
    /// </summary>
    [Guid("C95D5C9D-541D-4141-94E6-1D91F3784304")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IValvivexWebBrowserControlEvents))]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ComVisible(true)]
    public class ValvivexWebBrowserControl : ValvivexWebBrowserFields, IValvivexWebBrowserControl
    {
        #region variables
        /// <summary>
        /// version from chromium browser
        /// </summary>
        public static string ChromiumProductVersion { get; private set; }

        /// <summary>
        /// Zdroj dat dokumentu zadáváno v xml
        /// </summary>
        private XmlDocument xmlParam;

        //----------------------
        /// <summary>
        /// Třída pro obsluhu změny doc
        /// </summary>
        private PageZoom zoom;
        //----------------------

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlToolButtons;
        private System.Windows.Forms.Panel pnlDesk;
        private ValvivexWebBrowserSettings toolBarSettings;
        private System.Windows.Forms.Panel plnProgressBar;
        private System.Windows.Forms.ProgressBar pb;
        private System.Windows.Forms.Panel pnlChromium;
        private System.Windows.Forms.Panel pnlBottom;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label lblReset;
        /// <summary>
        /// Zoom slider in the bottom bar, kept in step with the browser by SetZoom whenever that
        /// bar is visible.
        /// </summary>
        private ColorSlider.ColorSlider tbZoom;
        private System.Windows.Forms.Label lblProcenta;
        #endregion variables

        #region public event definitions
        /// <summary>
        /// Raised after the control has already navigated to HomeAddress, with that address as the
        /// argument.
        /// </summary>
        public event EventClickCallback HomeButtonClick;
        /// <summary>
        /// Handlers receive the typed address and a ref flag, and whatever that flag ends up as
        /// decides whether OnGoButtonClick navigates.
        /// </summary>
        public event EventClickAcceptedCallback GoButtonClick;
        #endregion public event definitions

        #region public methods
        /// <summary>
        /// Builds the designer layout, makes the control fill its parent and routes PageZoom level
        /// changes to SetZoom. No Chromium browser exists after this constructor alone; it comes
        /// from the XML constructor or from the first Navigate.
        /// </summary>
        public ValvivexWebBrowserControl()
        {
            Logger.MethodAndTrace();

            InitializeComponent();

            this.Location = new Point(0, 0);
            this.Dock = DockStyle.Fill;

            // RegisterWindowMessage returns the same message number for the same string in every
            // process, so the host window can recognise the focus notification posted by
            // PostMessageToParent.
            messageOnFocus = RegisterWindowMessage(_sendMessageOnFocus);

            ToolBarSettings = toolBarSettings;

            zoom = new PageZoom();
            zoom.OnCurrentLevelChange += OnCurrentLevelChange;

            Logger.ResultAndTrace();
        }

        /// <summary>
        /// The order of the steps matters. Chromium is created first because the zoom and toolbar
        /// steps below pass it on. HomeAddress is read only after InitializeChromium, so the
        /// browser's first address is the earlier value. The control stays hidden unless a navigate
        /// element exists.
        /// </summary>
        public ValvivexWebBrowserControl(XmlDocument xmlParam, bool isEnableHighDPISupport, IntPtr formControlParent)
            : this()
        {
            Logger.MethodAndTrace();

            this.xmlParam = xmlParam;
            EnableHighDPISupport = isEnableHighDPISupport;
            FormControlParent = formControlParent;
            this.Location = new System.Drawing.Point(0, 0);

            // The zoom setting and toolBarSettings.InitBrowser further down use the Chromium
            // instance created here.
            if (!this.DesignMode)
                InitializeChromium(xmlParam);
            // Made visible again only inside the navigate block, after PageUrl has been set.
            this.Visible = false;

            // SelectValue reports whether the element exists, so a missing closeOnEscape leaves
            // CloseOnEscape as it was, while an empty value gives false through GetValueOrDefault.
            if (XmlTool.SelectValue(xmlParam, "browser_param/form/closeOnEscape", out bool? closeOnEscape))
                CloseOnEscape = closeOnEscape.GetValueOrDefault();

            String s;
            // The localStorage element holds Base64 text, and it is decoded before being loaded as
            // an XML string.
            if (XmlTool.SelectValue(xmlParam, "browser_param/browser/localStorage", out s))
                LocalStorageFromStr(Base64Helper.FromBase64(s));

            // Pokud je vyplněna hodnota v metodě Navigate, má nadřazenost nad příp.
            // hodnotou v engine/home.
            if (XmlTool.SelectValue(xmlParam, "browser_param/browser/home", out s))
                HomeAddress = s;

            // The bottom zoom bar appears only when addressBar has a pageSize attribute that reads
            // true; a missing attribute or element yields false.
            pnlBottom.Visible = XmlTool.SelectAttribute(
                xmlParam, "browser_param/browser/addressBar", "pageSize").GetValueOrDefault();

            if (!pnlBottom.Visible)
                pnlChromium.Dock = DockStyle.Fill;     // takže chromium dole uzavře


            // Inside this block the url element wins over file entries. A url is used as the page
            // directly when no stylesheet is set, and otherwise becomes the XML input for the
            // transform.
            if (Helpers.IsNotNull(xmlParam.SelectSingleNode("browser_param/browser/navigate")))
            {
                // Collects the page to show directly. If it is still empty at the end and a
                // stylesheet is known, the transform output fills it.
                string xmlAuto = string.Empty;

                // Je xml zadáno v parametru URL
                if (Helpers.IsNotNull(xmlParam.SelectSingleNode("browser_param/browser/navigate/url")))
                {
                    // podle docu je to formát URL a nelze předávat lokální
                    // cestu, například C:/dokument.xml
                    s = XmlTool.SelectInner(xmlParam, "browser_param/browser/navigate/url") ?? _homeAddress;

                    // HTML entities in the element are decoded, so "&amp;" in a query string
                    // becomes "&".
                    s = WebUtility.HtmlDecode(s.Trim());

                    if (Helpers.IsNotNullOrEmpty(s))
                    {
                        Xslt.Xml = s;

                        // With no stylesheet set yet, the url itself is the page to display.
                        if (Helpers.IsNullOrEmpty(Xslt.Xslt))
                            xmlAuto = s;
                    }
                }

                // NEJPRVE xml, THEN xslt
                if (Helpers.IsNotNull(xmlParam.SelectNodes("browser_param/browser/navigate/file"))
                    && Helpers.IsNullOrEmpty(Xslt.Xslt))
                {
                    foreach (XmlElement file in xmlParam.SelectNodes("browser_param/browser/navigate/file"))
                    {
                        // Se zadaným typem
                        if (file.Attributes["type"] != null)
                        {
                            // The type is lowercased, so "XSLT" and "xslt" select the same case.
                            switch (file.Attributes["type"].Value.ToLower())
                            {
                                case "xml":     // pokud není místo, kde by se tento soubor použil
                                    // An xml file is used as transform input only when no direct
                                    // page was chosen so far.
                                    if (Helpers.IsNullOrEmpty(xmlAuto))
                                        Xslt.Xml = file.InnerText.Trim();
                                    break;

                                case "xslt":
                                    Xslt.Xslt = file.InnerText.Trim();
                                    break;

                                // Any of these types makes the file the page shown directly, and a
                                // later such file replaces an earlier one.
                                case "html":
                                case "htm":
                                case "mht":
                                    xmlAuto = file.InnerText.Trim();
                                    break;

                                default:
                                    Xslt.AddFile(file.InnerText);
                                    break;
                            }
                        }
                        // Bez udaného typu, tak se musí rozeznat podle xml, html...
                        else
                        {
                            Xslt.AddFile(file.InnerText.Trim());
                        }
                    }
                }

                // Apply transformations
                if (Helpers.IsNotNull(Xslt.Xslt) && Helpers.IsNullOrEmpty(xmlAuto))
                    Xslt.Transform(out xmlAuto);

                // Whatever was chosen, including an empty string, becomes PageUrl, and the control
                // is shown.
                PageUrl = xmlAuto;
                this.Visible = true;
            }

            // The value is clamped like in SetZoom, so 12 becomes 10 and -15 becomes -10. It is
            // applied directly and not stored as a page preference.
            if (Helpers.IsNotNull(xmlParam.SelectSingleNode("browser_param/browser/zoom"))
                && Double.TryParse(XmlTool.SelectInner(xmlParam, "browser_param/browser/zoom"),
                    out double dblZoom))
            {
                if (dblZoom < -10d)
                    dblZoom = -10d;
                if (dblZoom > 10d)
                    dblZoom = 10d;

                PageZoomHelper.SetCurrentLevel(Chromium, dblZoom);
            }


            // The toolbar gets the browser before reading its settings, and its navigate-panel
            // answer then decides whether the button panel is visible.
            toolBarSettings.InitBrowser(Chromium);
            toolBarSettings.LoadSetting(xmlParam);

            pnlToolButtons.Visible = toolBarSettings.IsShowingNavigatePanel();

            // Stores the target URL and the name/value pairs that OnFrameLoadEnd writes into
            // inputs when a loaded frame's URL equals that URL. A field without a name or value
            // attribute passes null.
            if (Helpers.IsNotNull(xmlParam.SelectNodes("browser_param/browser/dataForm")))
            {
                string url;
                if (XmlTool.SelectAttribute(xmlParam, "browser_param/browser/dataForm", "url", out url))
                    FillForm.Url = url;

                foreach (XmlElement field
                    in xmlParam.SelectNodes("browser_param/browser/dataForm/field"))
                    FillForm.AddField(field.Attributes["name"]?.InnerText,
                        field.Attributes["value"]?.InnerText);
            }
        }
        #endregion public methods

        #region protected methods
        /// <summary>
        /// Declared with new, so only calls through this class's type reach it. It drops event
        /// subscribers and the parameter document before the base parameterless Dispose.
        /// </summary>
        protected new void Dispose()
        {
            HomeButtonClick = null;
            GoButtonClick = null;

            xmlParam?.RemoveAll();
            xmlParam = null;

            Logger.ResultAndTrace();


            base.Dispose();
        }

        /// <summary>
        /// Releases the designer-created components before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }
        #endregion protected methods

        #region private methods

        #region chromium
        /// <summary>
        /// Cef.Initialize runs only when Cef is not yet initialised in the process, so settings
        /// from later instances' XML (proxy, cookies) have no effect. The browser itself is created
        /// in finally, so an exception during setup is logged and a browser is still built unless
        /// the control is already disposed.
        /// </summary>
        private void InitializeChromium(XmlDocument xmlParam)
        {
            Logger.MethodAndTrace();

            using (var settings = new CefSettings())
            {
                try
                {
                    // Set before Cef.Initialize, which reads them.
                    Logger.Info("CefSharpSettings");

                    // These global CefSharpSettings values are assigned on every call, before the
                    // initialisation check.
                    CefSharpSettings.ConcurrentTaskExecution = false;
                    CefSharpSettings.SubprocessExitIfParentProcessClosed = true;
                    CefSharpSettings.ShutdownOnExit = false;

                    if (!Cef.IsInitialized)
                    {
                        Logger.Info(@"Cef.IsInitialized == false");

                        // The cache goes into a Temp folder under the local application data
                        // folder.
                        settings.CachePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp";

                        settings.MultiThreadedMessageLoop = true;
                        settings.IgnoreCertificateErrors = false;
                        settings.BackgroundColor = 255;

                        settings.LogSeverity = LogSeverity.Disable;

                        Logger.Info(String.Format("InitializeChromium.EnableHighDPISupport={0}", EnableHighDPISupport));

                        // When cookies are accepted the application cache stays enabled; otherwise it
                        // is disabled. Chromium reads the switch's presence, not its value.
                        if (!AcceptedCookies)
                            settings.CefCommandLineArgs.Add("disable-application-cache", "1");
                        settings.CefCommandLineArgs.Add("mute-audio", "1");

                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        // Chromium's user data is kept in an EldaBexData folder under the roaming
                        // application data folder.
                        settings.CefCommandLineArgs.Add("user-data-dir", $"{dataPath}/EldaBexData");

                        // The proxy is read from the XML, kept in ProxyOption and then written
                        // into the Cef settings before initialisation.
                        ProxyOption = Proxy.SetProxy(xmlParam);
                        Proxy.FromProxyInformation(settings, ProxyOption);

                        // The array is sized from the argument count, so every command-line
                        // switch, including the proxy ones, is logged as a key/value pair.
                        LoggerParams[] lp = new LoggerParams[settings.CefCommandLineArgs.Count];
                        var i = 0;
                        foreach (KeyValuePair<string, string> item in settings.CefCommandLineArgs)
                        {
                            lp[i] = new LoggerParams(item.Key, item.Value);
                            i++;
                        }
                        Logger.Info("CefCommandLineArgs", lp);

                        if (!Cef.IsInitialized)
                            Cef.Initialize(settings);
                    }
                }
                catch
                (Exception ex)
                {
                    Logger.Exception(ex);
                }
                finally
                {
                    if (!IsDisposed)
                    {
                        // The initial address is HomeAddress at this moment; in the XML
                        // constructor that is the value before browser/home is read.
                        Chromium = new ChromiumWebBrowser(HomeAddress);

                        if (Chromium is null)
                        {
                            Logger.Exception(new Exception("Chromium is null"), true);
                        }

                        Chromium.BackColor = Color.White;
                        Chromium.Dock = DockStyle.Fill;
                        pnlChromium.Controls.Add(Chromium);


                        if (Helpers.IsNotNull(Chromium.BrowserSettings))
                        {
                            Chromium.BrowserSettings.ImageLoading = CefState.Enabled;
                            Chromium.BrowserSettings.Javascript = CefState.Enabled;
                            Chromium.BrowserSettings.JavascriptAccessClipboard = CefState.Enabled;
                            Chromium.BrowserSettings.JavascriptCloseWindows = CefState.Enabled;
                            Chromium.BrowserSettings.JavascriptDomPaste = CefState.Enabled;
                            Chromium.BrowserSettings.LocalStorage = CefState.Enabled;
                            Chromium.BrowserSettings.RemoteFonts = CefState.Enabled;
                            Chromium.BrowserSettings.WebGl = CefState.Enabled;
                        }

                        Chromium.AddressChanged += OnAddressChanged;
                        Chromium.LoadingStateChanged += OnLoadingStateChange;
                        Chromium.LoadError += OnLoadError_Chromium;
                        Chromium.FrameLoadEnd += OnFrameLoadEnd;

                        // Focus entering the browser, the focus handler and a click on the control
                        // all post the registered focus message to the host window.
                        Chromium.Enter += PostMessageToParent;

                        // The download handler is stored so that the download event handlers can
                        // reach its progress window.
                        DownloadHandler = new ValvivexDownloadHandler();
                        Chromium.DownloadHandler = DownloadHandler;
                        DownloadHandler.OnBeforeDownloadFired += OnBeforeDownloadFired;
                        DownloadHandler.OnDownloadUpdatedFired += OnDownloadUpdatedFired;

                        Chromium.ConsoleMessage += OnConsoleMessage;

                        ValvivexMenuHandler menuHandler = new ValvivexMenuHandler();
                        menuHandler.OnUserChangeSize += OnUserChangeSize;
                        Chromium.MenuHandler = menuHandler;
                        Chromium.FocusHandler = new ValvivexFocusHandler(PostMessageToParent);
                        // The request handler receives its own wrapper around the same parameter
                        // document.
                        Chromium.RequestHandler = new ValvivexRequestHandler(new Tools.Xml(xmlParam));
                        Chromium.FrameLoadStart += OnFrameLoadStart;
                        Chromium.TitleChanged += OnTitleChanged_Chromium;

                        Logger.Info("Configure ToolBarSettings");
                        toolBarSettings.OnButtonHomeClick += OnHomeButtonClick;
                        toolBarSettings.OnButtonGoClick += OnGoButtonClick;
                        toolBarSettings.CurrentAddress = HomeAddress;

                        Logger.Info("InitializeChromium finished.");
                    }
                }
            }

            // The static version is refreshed after every initialisation attempt, read from the
            // instance just created.
            ChromiumProductVersion = ChromiumVersion();

            Logger.Result();
        }

        public string ChromiumVersion() => Chromium.ProductVersion;

        /// <summary>
        /// Nothing is returned. A new level reaches the browser and storage only if PageZoom raises
        /// OnCurrentLevelChange, which the constructor routes to SetZoom.
        /// </summary>
        public void ChangeZoom(double step)
        {
            if (this.DesignMode)
                return;

            zoom.GetCurrentLevel(Chromium, step);
        }

        /// <summary>
        /// událost když se mění velikost stránek (putem mouse)
        /// </summary>
        private void OnCurrentLevelChange(object sender, DoubleEvents e)
        {
            SetZoom(e.Value);
        }


        /// <summary>
        /// Změna velikost a uložení do profilu
        /// </summary>
        public void SetZoom(double value)
        {
            if (this.DesignMode)
                return;

            if (value < -10d)
                value = -10d;
            if (value > 10d)
                value = 10d;

            PageZoomHelper.SetCurrentLevel(Chromium, value);

            try
            {
                FormPreferencesWrapper.BrowserReferenceSetAndSave(Chromium.Address,
                     "browser_zoom", ConversionHelper.ToString((float)value));
            }
            finally
            {
                if (pnlBottom.Visible)
                    tbZoom.Value = (decimal)value;
            }
        }
        #endregion chromium

        #region public interface

        /// <summary>
        /// Opens a development tool.
        /// </summary>
        /// <remarks>
        /// Zobrazí v separátním okně nástroj Chromia - DevTools
        /// </remarks>
        [System.ComponentModel.Description("Zobrazí v separátním okně nástroj Chromia - DevTools")]
        public void ShowDevTools()
        {
            if (this.DesignMode)
                return;

            Chromium.ShowDevTools();            // from CefSharp
        }

        /// <summary>
        /// local storage from xml document as a istream
        /// </summary>
        [System.ComponentModel.Description("Přidání záznamů do localStorage z xml dokumentu předaného jako IStream")]
        public void LocalStorageFromXml(IStream xmlAsIStream) => LocalStorage.LoadFromXml(xmlAsIStream);

        /// <summary>
        /// Local storage from xml document as a string
        /// </summary>
        [System.ComponentModel.Description("Přidání záznamů do localStorage z xml dokumentu předaného jako string")]
        public void LocalStorageFromStr(string xmlAsString) => LocalStorage.LoadFromStr(xmlAsString);

        /// <summary>
        /// local storage from xml document as a XmlDocument
        /// </summary>
        [ComVisible(false)]
        public void LocalStorageFromXmlDoc(XmlDocument xml) => LocalStorage.LoadFromXmlDoc(xml);
        #endregion public interface

        #region class overrides

        /// <summary>
        /// The first non-empty URL becomes HomeAddress while it is "about:blank", even in design
        /// mode. LoadUrl is recorded because OnFrameLoadStart matches page domains against it. A
        /// missing browser is created on demand before loading.
        /// </summary>
        public override void Navigate(string url)
        {
            Logger.Method(new LoggerParams("url", url));

            if (HomeAddress == "about:blank" && !string.IsNullOrEmpty(url))
                HomeAddress = url;

            if (this.DesignMode)
            {
                Logger.Result();
                return;
            }

            if (string.IsNullOrEmpty(url))
            {
                Logger.Result();
                return;
            }

            LoadUrl = url;

            Cursor.Current = Cursors.WaitCursor;

            if (Helpers.IsNull(Chromium) && !IsDisposed)
            {
                Logger.Info("Go InitializeChromium");
                InitializeChromium(xmlParam);
            }

            if (!IsDisposed)
            {
                Logger.Info("Chromium.Load", new LoggerParams("url", url));
                Chromium.Load(url);
            }

            Cursor.Current = Cursors.Default;

            Logger.Result();
        }

        /// <summary>
        /// Lets the host show or hide the navigation button panel at any time.
        /// </summary>
        public override void ToolButtonsVisible(bool stav)
        {
            pnlToolButtons.Visible = stav;
        }
        #endregion class overrides

        /// <summary>
        /// base.Dispose() binds to the base parameterless method, not to the hiding Dispose above,
        /// so events and the parameter document are not cleared on this path.
        /// </summary>
        public void Close()
        {
            base.Dispose();
            Dispose(true);
            Logger.Result();
        }

        /// <summary>
        /// provádí xs transformaci
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="xslPath"></param>
        /// <returns></returns>
        public string XslTransform(string xmlPath, string xslPath)
        {
            if (Helpers.IsNullOrEmpty(xmlPath) || Helpers.IsNullOrEmpty(xslPath))
                return "";

            if (!File.Exists(xmlPath) || !File.Exists(xslPath))
                return "";

            string outputPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(xslPath) + ".html");
            File.Delete(outputPath);

            XsltTransform.Transform(xslPath, xmlPath, outputPath, out string error);
            if (Helpers.IsNotNullOrEmpty(error))
            {
                outputPath = string.Empty;
            }
            return outputPath;
        }

        /// <summary>
        /// documents was made with xslt transfomration and was showed in my browser
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="xslPath"></param>
        /// <returns></returns>
        public bool XslTransformNavigate(string xmlPath, string xslPath)
        {
            Logger.Method();

            string htmlUri = XslTransform(xmlPath, xslPath);

            if (Helpers.IsNotNullOrEmpty(htmlUri))
                Navigate(htmlUri);

            Logger.Result();
            return Helpers.IsNotNullOrEmpty(htmlUri);
        }

        #region local methods

        /// <summary>
        /// Runs the script only when ApplyOnUrl is empty or is a prefix of the main frame's URL.
        /// For example, ApplyOnUrl "abc" matches a URL "abcdef" but not "xabc". Being async void,
        /// callers do not wait for it to finish.
        /// </summary>
        private async void WriteLocalStorageInt(string script)
        {
            if (this.DesignMode)
                return;

            // The script carries the storage values, so it is not logged.
            Logger.BrowserMethod();

            IFrame frame = Chromium.GetMainFrame();
            Logger.Info("IFrame ok.");

            string actualUrl = frame.Browser.MainFrame.Url;

            string basicUrl = LocalStorage.ApplyOnUrl;

            if (Helpers.IsNullOrEmpty(basicUrl)
                || ((basicUrl != string.Empty && basicUrl.Length <= actualUrl.Length
                && basicUrl == actualUrl.Substring(0, basicUrl.Length))))
            {
                Logger.Info("Apply local storage.");
                // ApplyOnUrl is passed as the script URL. The method is async void, so a failed
                // evaluation is logged here instead of reaching the UI thread unhandled.
                try
                {
                    JavascriptResponse response = await frame.EvaluateScriptAsync(script, LocalStorage.ApplyOnUrl, 0);
                    if (response.Success == false)
                    {
                        throw new Exception(response.Message);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            }
            else
                Logger.Info("No compare urls", new LoggerParams("basicUrl", basicUrl), new LoggerParams("actualUrl", actualUrl));

        }

        private static string ToJsString(string value)
        {
            var sb = new StringBuilder("'");
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\' || c == '\'' || c == '"')
                    sb.Append('\\').Append(c);
                else if (c < ' ' || c == '<' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.Append('\'').ToString();
        }
        #endregion

        #region event, handlers

        /// <summary>
        /// Navigates before notifying subscribers, so handlers see the home page already requested.
        /// </summary>
        private void OnHomeButtonClick()
        {
            Navigate(HomeAddress);
            HomeButtonClick?.Invoke(HomeAddress);
        }

        /// <summary>
        /// On every frame load start it clears localStorage, writes every stored item and restores
        /// the saved zoom for the page. The domain is the file name for file URLs and host plus
        /// port otherwise. The saved zoom is used only when LoadUrl contains that text.
        /// </summary>
        private void OnFrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            Helpers.SafeCall(this, () =>
            {
                plnProgressBar.Visible = true;

                Logger.BrowserMethod();

                // The clear and the write are separate scripts, each started without waiting for
                // the other to finish.
                WriteLocalStorageInt("window.localStorage.clear();");

                if (LocalStorage?.Count() > 0)
                {
                    var script = "";
                    foreach (var item in LocalStorage.Collection)
                    {
                        script += "window.localStorage[" + ToJsString(item.Key) + "] = " + ToJsString(item.Value) + ";";
                    }
                    WriteLocalStorageInt(script);
                }

                var u = new Uri(e.Url);

                var domain = string.Empty;
                if (u.IsFile)
                    domain = Path.GetFileName(u.AbsolutePath);
                else
                    domain = u.Authority;


                if (LoadUrl.Contains(domain))
                {
                    var preferences = ManagePreferences.RestoreBrowserPreferences(domain);
                    // When no preferences are stored for the domain, returning here keeps the
                    // current zoom.
                    if (Helpers.IsNull(preferences))
                        return;

                    string sz = preferences["browser_zoom"];
                    // A missing browser_zoom entry resets the zoom to 0, which SetZoom then stores
                    // back for the page shown.
                    double dblZoom = sz != null ? ConversionHelper.ToSingle(sz) : 0;

                    SetZoom(dblZoom);
                }
            });
        }

        /// <summary>
        /// Form filling needs an exact match between the frame URL and FillForm.Url. Each field is
        /// set through the selector input#name, and these scripts are not awaited. The progress
        /// panel is hidden in all cases.
        /// </summary>
        private void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs frameLoadEndEventArgs)
        {
            Logger.BrowserMethod();

            var browser = sender as ChromiumWebBrowser;

            if (browser != null)
            {
                if (frameLoadEndEventArgs.Url.Equals(FillForm.Url))
                {
                    foreach (var fld in FillForm.Fields)
                    {
                        browser.EvaluateScriptAsync("document.querySelector(" + ToJsString("input#" + fld.Key) + ").value=" + ToJsString(fld.Value) + ";");
                    }
                }
            }

            Helpers.SafeCall(this, () =>
            {
                plnProgressBar.Visible = false;
            });
        }

        /// <summary>
        /// The progress window is created with the download's total size and suggested name, then
        /// shown through SafeCall with the control behind DlgOwner as its owner.
        /// </summary>
        private void OnBeforeDownloadFired(object sender, DownloadItem downloadItem)
        {
            Logger.Method();

            DownloadHandler.window = new DownloadWindow(downloadItem.TotalBytes, downloadItem.SuggestedFileName, DlgOwner);
            Helpers.SafeCall(this, () =>
            {
                Control wnd = Control.FromHandle(DlgOwner);
                DownloadHandler.window.Show(wnd);
            });
        }

        /// <summary>
        /// A completed or cancelled download closes the window and drops the reference. Any other
        /// update only reports bytes and percent to an existing window.
        /// </summary>
        private void OnDownloadUpdatedFired(object sender, DownloadItem downloadItem)
        {
            Logger.Method();

            if (downloadItem.IsComplete || downloadItem.IsCancelled)
            {
                Helpers.SafeCall(this, () =>
                {
                    DownloadHandler.window?.Close();
                    DownloadHandler.window = null;
                });
                return;
            }
            DownloadHandler.window?.UpdateProgress(downloadItem.ReceivedBytes, downloadItem.PercentComplete);
        }

        /// <summary>
        /// The ref flag passes through every subscriber, so any handler can veto navigation. With
        /// no subscribers, the toolbar's own value decides.
        /// </summary>
        void OnGoButtonClick(string url, ref bool accepted)
        {
            if (GoButtonClick != null)
                GoButtonClick(url, ref accepted);

            if (accepted)
            {
                Navigate(url);
            }
        }

        /// <summary>
        /// While loading, the progress bar shows and refresh is disabled. InvalidOperationException
        /// from the marshalled call or from inside it is only logged.
        /// </summary>
        private void OnLoadingStateChange(object sender, LoadingStateChangedEventArgs args)
        {
            Logger.BrowserMethod();

            try
            {
                Helpers.SafeCall(this, () =>
                {
                    try
                    {
                        pb.Visible = args.IsLoading;
                        RefreshButtonEnabled = !args.IsLoading;
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger.Exception(ex);
                    }
                });
            }
            catch (InvalidOperationException ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Keeps the toolbar's address box equal to the browser's current address.
        /// </summary>
        private void OnAddressChanged(object sender, AddressChangedEventArgs e)
        {
            if (toolBarSettings != null)
                toolBarSettings.CurrentAddress = e.Address;
        }

        /// <summary>
        /// Escape closes the host window with WM_CLOSE when CloseOnEscape is set. Ctrl+P prints and
        /// Ctrl+Shift+P saves a PDF. F5 reloads only when no load is running, and with Ctrl it
        /// ignores the cache. Ctrl with numpad 0, plus or minus resets the zoom or changes it by
        /// 0.25.
        /// </summary>
        public new void OnKeyDownPress(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && CloseOnEscape)
                SendMessage(FormControlParent, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

            if (e.KeyCode == Keys.P && e.Control)
            {
                if (!e.Shift)
                {
                    Chromium.Print();
                }
                else
                {
                    SaveAsPdf(this, EventArgs.Empty);
                }
            }

            if (e.KeyCode == Keys.F5 && !Chromium.IsLoading)
            {
                Chromium.Reload(e.Control);
            }

            if (e.Control && e.KeyCode == Keys.NumPad0)
            {
                SetZoom(0);
            }

            if (e.Control && e.KeyCode == Keys.Add)
            {
                ChangeZoom(0.25);
            }

            if (e.Control && e.KeyCode == Keys.Subtract)
            {
                ChangeZoom(-0.25);
            }
        }

        /// <summary>
        /// The page title is the suggested file name. In Chromium's PDF header and footer
        /// templates, elements with class title and url receive the page title and URL. The PDF is
        /// written asynchronously without waiting for the result.
        /// </summary>
        private void SaveAsPdf(object sender, EventArgs e)
        {
            Helpers.SafeCall(this, () =>
            {
                byte[] bytes = Encoding.UTF8.GetBytes(PageTitle);
                SaveFileDialog dlg = new SaveFileDialog
                {
                    FileName = Encoding.UTF8.GetString(bytes),
                    Title = BrowserResources.SaveDialogCaptionForPdf,
                    Filter = BrowserResources.SaveDialogFilterForPdf,      //browse only pdf data
                    DefaultExt = ".pdf",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var pdfSettings = new PdfPrintSettings
                    {
                        //Shows header and or footer con pdf
                        HeaderTemplate = "<div style=\"color: lightgray;width:100%;" +
                            "text-align: center;\">" +
                            "<span class=\"title\" style=\"font-size: 10px\" ></span></div>",
                        DisplayHeaderFooter = true,
                        FooterTemplate = "<div style=\"color: lightgray;width:100%;" +
                            "text-align: center;\">" +
                            "<span class=\"url\" style=\"font-size: 10px;\"></span></div>",
                        Landscape = false,
                    };

                    Chromium.PrintToPdfAsync(dlg.FileName, pdfSettings);
                }
            });
        }

        /// <summary>
        /// Reports every context menu command as handled.
        /// </summary>
        public bool OnContextMenuCommands(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return true;
        }

        /// <summary>
        /// The stored title is later the default file name in SaveAsPdf.
        /// </summary>
        private void OnTitleChanged_Chromium(object sender, TitleChangedEventArgs e)
        {
            PageTitle = e.Title;
        }

        /// <summary>
        /// A size change from the context menu goes through SetZoom, so it is clamped and saved.
        /// </summary>
        private void OnUserChangeSize(object sender, DoubleEvents e)
        {
            SetZoom(e.Value);
        }
        

        /// <summary>
        /// The reset label is enabled only when the slider is not at 0, and the percent label shows
        /// the percentage PageZoomHelper computes for the slider value.
        /// </summary>
        private void OnValueChange_tbZoom(object sender, EventArgs e)
        {
            Helpers.SafeCall(this, () =>
            {
                try
                {
                    lblReset.Enabled = tbZoom.Value != 0;
                    string percent = PageZoomHelper.GetCurrentProc((double)tbZoom.Value).ToString();
                    lblProcenta.Text = percent + "%";
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            });
        }

        /// <summary>
        /// Failures of about:blank, aborted loads and sub-frame errors are ignored. Other
        /// main-frame errors write the bundled error page to a fixed temp file, overwritten each
        /// time, and navigate to it.
        /// </summary>
        private void OnLoadError_Chromium(object sender, LoadErrorEventArgs e)
        {
            if (e.FailedUrl == "about:blank")
                return;
            // An aborted load (a download, or a load replaced by another) and an inner frame's
            // error leave the page shown.
            if (e.ErrorCode == CefErrorCode.Aborted || !e.Frame.IsMain)
                return;

            Logger.Warning("OnLoadError_Chromium",
                new LoggerParams("FailedUrl", e.FailedUrl), new LoggerParams("ErrorCode", e.ErrorCode),
                new LoggerParams("ErrorText", e.ErrorText));

            string path = Path.GetTempPath();
            path = Path.Combine(path, "valvivex.errorpage.html");

            File.WriteAllText(path, Properties.Resources.ErrorPage_html);

            Navigate(path);
        }

        /// <summary>
        /// Page console output goes only to the log, with its line number.
        /// </summary>
        private void OnConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            Logger.Info("ConsoleMessage", new LoggerParams("Line", e.Line), new LoggerParams("Message", e.Message));
        }

        /// <summary>
        /// Nothing is posted when no host window handle was given.
        /// </summary>
        private void PostMessageToParent(object sender, EventArgs e)
        {
            if (FormControlParent != IntPtr.Zero)
            {
                PostMessage(FormControlParent, messageOnFocus, IntPtr.Zero, IntPtr.Zero);
                Logger.Info("PostMesage");
            }
        }
        #endregion event handlers

        /// <summary>
        /// Clicking the reset label returns the zoom to 0 and saves that for the page.
        /// </summary>
        private void OnClick_lblReset(object sender, EventArgs e)
        {
            SetZoom(0);
        }

        /// <summary>
        /// Dragging the slider applies and saves its value through SetZoom.
        /// </summary>
        private void OnScroll_tbZoom(object sender, ScrollEventArgs e)
        {
            SetZoom((double)tbZoom.Value);
        }
        #endregion private methods

        #region Component Designer generated code
        /// <summary>
        /// Layout and sizes come from the resource file. The zoom slider's range of -10 to 10
        /// matches the clamp in SetZoom, and a click on the control itself posts the focus message.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValvivexWebBrowserControl));
            this.pnlToolButtons = new System.Windows.Forms.Panel();
            this.toolBarSettings = new ValvivexWebBrowserSettings();
            this.pnlDesk = new System.Windows.Forms.Panel();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.lblReset = new System.Windows.Forms.Label();
            this.tbZoom = new ColorSlider.ColorSlider();
            this.lblProcenta = new System.Windows.Forms.Label();
            this.plnProgressBar = new System.Windows.Forms.Panel();
            this.pb = new System.Windows.Forms.ProgressBar();
            this.pnlChromium = new System.Windows.Forms.Panel();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.pnlToolButtons.SuspendLayout();
            this.pnlDesk.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.plnProgressBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlToolButtons
            // 
            this.pnlToolButtons.BackColor = System.Drawing.Color.Red;
            this.pnlToolButtons.Controls.Add(this.toolBarSettings);
            resources.ApplyResources(this.pnlToolButtons, "pnlToolButtons");
            this.pnlToolButtons.Name = "pnlToolButtons";
            // 
            // toolBarSettings
            // 
            resources.ApplyResources(this.toolBarSettings, "toolBarSettings");
            this.toolBarSettings.BackColor = System.Drawing.SystemColors.Control;
            this.toolBarSettings.ButtonRefreshEnabled = true;
            this.toolBarSettings.CurrentAddress = "";
            this.toolBarSettings.Name = "toolBarSettings";
            // 
            // pnlDesk
            // 
            this.pnlDesk.Controls.Add(this.pnlBottom);
            this.pnlDesk.Controls.Add(this.plnProgressBar);
            this.pnlDesk.Controls.Add(this.pnlChromium);
            resources.ApplyResources(this.pnlDesk, "pnlDesk");
            this.pnlDesk.Name = "pnlDesk";
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.SystemColors.Control;
            this.pnlBottom.Controls.Add(this.lblReset);
            this.pnlBottom.Controls.Add(this.tbZoom);
            this.pnlBottom.Controls.Add(this.lblProcenta);
            resources.ApplyResources(this.pnlBottom, "pnlBottom");
            this.pnlBottom.Name = "pnlBottom";
            // 
            // lblReset
            // 
            resources.ApplyResources(this.lblReset, "lblReset");
            this.lblReset.Name = "lblReset";
            this.lblReset.Click += new System.EventHandler(this.OnClick_lblReset);
            // 
            // tbZoom
            // 
            this.tbZoom.BackColor = System.Drawing.SystemColors.Control;
            this.tbZoom.BarInnerColor = System.Drawing.Color.Silver;
            this.tbZoom.BarPenColorBottom = System.Drawing.Color.Gray;
            this.tbZoom.BarPenColorTop = System.Drawing.Color.Silver;
            this.tbZoom.BorderRoundRectSize = new System.Drawing.Size(8, 8);
            resources.ApplyResources(this.tbZoom, "tbZoom");
            this.tbZoom.ElapsedInnerColor = System.Drawing.Color.Gray;
            this.tbZoom.ElapsedPenColorBottom = System.Drawing.Color.Silver;
            this.tbZoom.ElapsedPenColorTop = System.Drawing.Color.Silver;
            this.tbZoom.ForeColor = System.Drawing.SystemColors.Control;
            this.tbZoom.LargeChange = new decimal(new int[] { 3, 0, 0, 0 });
            this.tbZoom.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.tbZoom.Minimum = new decimal(new int[] { 10, 0, 0, -2147483648 });
            this.tbZoom.Name = "tbZoom";
            this.tbZoom.ScaleDivisions = new decimal(new int[] { 10, 0, 0, 0 });
            this.tbZoom.ScaleSubDivisions = new decimal(new int[] { 5, 0, 0, 0 });
            this.tbZoom.ShowDivisionsText = true;
            this.tbZoom.ShowSmallScale = false;
            this.tbZoom.SmallChange = new decimal(new int[] { 1, 0, 0, 0 });
            this.tbZoom.ThumbInnerColor = System.Drawing.Color.Silver;
            this.tbZoom.ThumbPenColor = System.Drawing.Color.DimGray;
            this.tbZoom.ThumbRoundRectSize = new System.Drawing.Size(16, 16);
            this.tbZoom.ThumbSize = new System.Drawing.Size(16, 16);
            this.tbZoom.TickAdd = 1F;
            this.tbZoom.TickColor = System.Drawing.Color.White;
            this.tbZoom.TickDivide = 1F;
            this.tbZoom.Value = new decimal(new int[] { 3, 0, 0, -2147483648 });
            this.tbZoom.ValueChanged += new System.EventHandler(this.OnValueChange_tbZoom);
            this.tbZoom.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll_tbZoom);
            // 
            // lblProcenta
            // 
            resources.ApplyResources(this.lblProcenta, "lblProcenta");
            this.lblProcenta.Name = "lblProcenta";
            // 
            // plnProgressBar
            // 
            this.plnProgressBar.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.plnProgressBar.Controls.Add(this.pb);
            resources.ApplyResources(this.plnProgressBar, "plnProgressBar");
            this.plnProgressBar.Name = "plnProgressBar";
            // 
            // pb
            // 
            resources.ApplyResources(this.pb, "pb");
            this.pb.MarqueeAnimationSpeed = 10000;
            this.pb.Maximum = 1000;
            this.pb.Name = "pb";
            this.pb.Value = 999;
            // 
            // pnlChromium
            // 
            resources.ApplyResources(this.pnlChromium, "pnlChromium");
            this.pnlChromium.BackColor = System.Drawing.Color.White;
            this.pnlChromium.Name = "pnlChromium";
            // 
            // ValvivexWebBrowserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlDesk);
            this.Controls.Add(this.pnlToolButtons);
            this.Name = "ValvivexWebBrowserControl";
            this.Click += new System.EventHandler(this.PostMessageToParent);
            this.pnlToolButtons.ResumeLayout(false);
            this.pnlToolButtons.PerformLayout();
            this.pnlDesk.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.plnProgressBar.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion Component Designer generated code
    }
}
