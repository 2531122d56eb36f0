using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Configuration;
using System.Xml;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;
using valvivex.logger;

namespace EldaBex
{
    [ComVisible(true)]
    [Guid("E24FC67D-68E6-4C8C-8EAF-F8A67FA722ED")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ComStarter : IDisposable
    {
        [ComVisible(false)]
        public ModulCore core { get; set; }


        [ComVisible(false)]
        private EldaBexForm browserForm { get; set; }
        
        /// <summary>
        /// Vyvolání akce Login
        /// </summary>
        [ComVisible(true)]
        public void Login(string userId)
        {
#if TRACE
            Logger.MethodAndTrace();
#endif 
            try
            {
                this.core.Login(userId);
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, false);
            }
#if TRACE
            Logger.ResultAndTrace();
#endif
        }

        /// <summary>
        /// Setting the value of the AlcatrazService property.
        /// </summary>
        /// <param name="alcatrazService"></param>
        [ComVisible(true)]
        public void SetAlcatrazService(object alcatrazService)
        {
        }

        /// <summary>
        /// Initializes the AIS core infrastructure.
        /// </summary>
        /// <param name="initializeDoc">The AIS core configuration XML document element.</param>
        [ComVisible(false)]
        public void Initialize(XmlElement initializeDoc)
        {
#if TRACE
            Logger.MethodAndTrace();
#endif
            try
            {
                Logger.Params(new LoggerParams("initializeDoc", (initializeDoc != null ? initializeDoc.OuterXml : String.Empty)));
                core.Initialize(initializeDoc);

                Globals.HostProduct = this.core.AisType;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
#if TRACE
            Logger.ResultAndTrace();
#endif
        }

        /// <summary>
        /// Setting the value of the TokenService property.
        /// </summary>
        /// <param name="tokenService">An ITokenService object to be set to the property.</param>
        [ComVisible(false)]
        public void SetTokenService(object tokenService)
        {
        }

        /// <summary>
        /// Initializes the AIS core infrastructure.
        /// </summary>
        /// <param name="initializeDoc">XML of the initialization document as a string</param>
        [ComVisible(true)]
        public void Init(string initializeDoc)
        {
#if TRACE
            Logger.Method();
#endif
            try
            {
                XmlDocument d = new XmlDocument();
                d.LoadXml(initializeDoc);
                Initialize(d.DocumentElement);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
#if TRACE
            Logger.Result();
#endif
        }

        /// <summary>
        /// ComStarter Constructor - Inicializace AIS Core.
        /// </summary>
        public ComStarter()
        {
#if TRACE
            Logger.MethodAndTrace();
#endif
            this.core = new ModulCore(Globals.GetVersion());
        }

        /// <summary>
        /// Uvolnění prohlížeče VALVIVEX.
        /// </summary>
        [ComVisible(true)]
        public void Dispose()
        {
            if (browserForm != null)
            {
                this.browserForm.Dispose();
            }

            this.core = null;
#if TRACE
            Logger.ResultAndTrace();
#endif
        }

        /// <summary>
        /// Vykreslení okna s prohlížečem
        ///  -parametry v xmlParam viz. ShowBrowserStr
        /// </summary>
        /// <param name="xmlParam"></param>
        /// <param name="xmlOutput"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public int ShowBrowserXml(IStream xmlParam, IStream xmlOutput)
        {
#if TRACE
            Logger.MethodAndTrace();
#endif
            
            string outputStr;
            var handle = ShowBrowserStr(StreamConventor.ToString(xmlParam), out outputStr);
            StreamConventor.ToIStream(outputStr, xmlOutput);

#if TRACE
            Logger.ResultAndTrace();
#endif
            return handle;
        }

        /// <summary>
        /// Funkce pro zobrazení VALVIVEX prohlížeče.
        /// <para name="xmlParam">ve formátu browser_param/ ... <br/></para>
        /// <para>browser_param/form/ <br/></para>
        /// <para>&lt;MdiFormParent&gt;1&lt;/MdiFormParent&gt; <br/></para>
        /// <para>&lt;SetBrowserDocProperties&gt;0&lt;/SetBrowserDocProperties&gt; <br/></para>
        /// <para>&lt;AddressBar&gt;1&lt;/AddressBar&gt; <br/></para>
        /// <para>&lt;NavigationBar&gt;1&lt;/NavigationBar&gt; <br/></para>
        /// <para>&lt;IsBrowserOffline&gt;0&lt;/IsBrowserOffline&gt; <br/></para>
        /// <para>&lt;MenuBar&gt;1&lt;/MenuBar&gt; <br/></para>
        /// <para>&lt;StatusBar&gt;1&lt;/StatusBar&gt; <br/></para>
        /// <para>&lt;Silent&gt;0&lt;/Silent&gt; <br/></para>
        /// <para>&lt;Resizable&gt;0&lt;/Resizable&gt; <br/></para>
        /// <para>&lt;EnableNetwork&gt;-1&lt;/EnableNetwork&gt; <br/></para>
        /// <para>&lt;ToolBar&gt;0&lt;/ToolBar&gt; <br/></para>
        /// <para>&lt;Fullscreen&gt;0&lt;/Fullscreen&gt; <br/></para>
        /// <para>&lt;Maximized&gt;0&lt;/Maximized&gt; <br/></para>
        /// <para>&lt;Minimized&gt;0&lt;/Minimized&gt; <br/></para>
        /// <para>&lt;Top&gt;-1&lt;/Top&gt; <br/></para>
        /// <para>&lt;Left&gt;-1&lt;/Left&gt; <br/></para>
        /// <para>&lt;Width&gt;950&lt;/Width&gt; <br/></para>
        /// <para>&lt;Height&gt;600&lt;/Height&gt; <br/></para>
        /// <para>&lt;window_list&gt; <br/></para>
        /// <para>  &lt;window&gt; <br/></para>
        /// <para>    &lt;url&gt;http://127.0.0.1/&lt;/url&gt; <br/></para>
        /// <para>    &lt;url_silent&gt;1&lt;/url_silent&gt; <br/></para>
        /// <para>    &lt;url_push_userdata&gt;1&lt;/url_push_userdata&gt; <br/></para>
        /// <para>    &lt;url_include_session_idx&gt;0&lt;/url_include_session_idx&gt; <br/></para>
        /// <para>    &lt;localstoragedata&gt;<br/> <br/></para>
        /// <para>    &lt;/localstoragedata&gt; <br/></para>
        /// <para>  &lt;/window&gt; <br/></para>
        /// <para>&lt;/window_list&gt; <br/></para>
        /// <para>&lt;/form&gt; <br/></para>
        /// <para>&lt;/browser_param&gt; <br/></para>
        /// </summary>
        /// <param name="xmlOutput"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public int ShowBrowserStr(string xmlParam, out string xmlOutput)
        {
            ShowBrowserStrWithHandle(xmlParam, out xmlOutput);
            return 1;
        }

        [ComVisible(true)]
        public int ShowBrowserStrWithHandle(string xmlParam, out string xmlOutput)
        {
#if TRACE
            Logger.MethodAndTrace();
#endif
            int result;
            xmlOutput = "<Result></Result>";
            if (string.IsNullOrEmpty(xmlParam))
            {
                throw new ArgumentNullException(nameof(xmlParam), "Parametr nemůže být prázdný");
            }

            XmlDocument xmlParamDoc = new XmlDocument();
            int? mdiFormParent;
            try
            {
                xmlParamDoc.LoadXml(xmlParam);
            }
            catch (Exception exc)
            {
                MessageBox.Show(BrowserResources.Dialog_NoLoadTemplete + exc.Message);
                throw new ApplicationException(BrowserResources.Dialog_NoLoadTemplete + exc.Message, exc);
            }

#if TRACE
            Logger.MethodAndTrace();
#endif
            if (!xmlParamDoc.SelectValue("browser_param/form/MdiFormParent", out mdiFormParent) || 
                mdiFormParent.HasValue && mdiFormParent.Value == 0)
            {
                this.browserForm = new EldaBexForm(xmlParamDoc);
            }
            else
                this.browserForm = null;    // the control goes into the host's window, not an earlier form
            Logger.Info("ValvivexWebBrowserFaktory.New()",
                    new LoggerParams("form", this.browserForm?.Name),
                    new LoggerParams("xml", xmlParamDoc.OuterXml));
            ValvivexWebBrowserFactory factory = new ValvivexWebBrowserFactory(xmlParamDoc, this.browserForm);
            factory.Build();
            result = factory.web.Handle.ToInt32();
#if TRACE
            Logger.Info("ValvivexWebBrowserFactory.Show()");
#endif
            factory.Show();
#if TRACE
            Logger.ResultAndTrace(new LoggerParams("xmlOutput", xmlOutput));
#endif
            return result;
        }

        [ComVisible(true)]
        [Obsolete("ShowBrowserModal is deprecated, please use ShowBrowserStr or ShowBrowserXml instead.", false)]
        public int ShowBrowserModal(int dlgOwner, string url, bool visibleAddressBar = false, string localStorageXml = "", string dialogCaption = "")
        {
            Logger.Exception(new MissingMethodException("ShowBrowserModal is deprecated, please use ShowBrowserStr or ShowBrowserXml instead."));
            return -1;
        }

        [ComVisible(true), Description("Zobrazení nemodálního okna s prohlížečem"), Obsolete("ShowBrowser is deprecated, please use ShowBrowserStr or ShowBrowserXml instead.", false)]
        public void ShowBrowser(long dlgParent, string url, bool visibleAddressBar = false, string localStorageXml = "", string dialogCaption = "")
        {
            Logger.Exception(new MissingMethodException("ShowBrowser is deprecated, please use ShowBrowserStr or ShowBrowserXml instead."));
        }

        [ComVisible(true), Description("Zobrazení modálního okna s prohlížečem"), Obsolete("ShowDialogBrowser is deprecated, please use ShowBrowserStr or ShowBrowserXml instead.", false)]
        public void ShowDialogBrowser(long dlgParent, string url, bool visibleAddressBar = false, string localStorageXml = "", string dialogCaption = "")
        {
            Logger.Exception(new MissingMethodException("ShowDialogBrowser is deprecated, please use ShowBrowserStr or ShowBrowserXml instead."));
        }

        [ComVisible(true)]
        public void MedicusInit()
        {
            EldaBexForm form = new EldaBexForm();
            form.Dispose();
        }

        [ComVisible(true)]
        public static bool ShowErrorRequested { get; set; } = true;
    }
}
