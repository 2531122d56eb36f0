/*
 * Defines the COM contract of the browser control. It covers toolbar visibility flags, navigation,
 * zoom, localStorage loading, XSL transformation and closing. It also defines interfaces that stay
 * in .NET: one for preference persistence, one for startup initialization and one for server
 * identification. Through this interface only AcceptedCookies and BrowserPreferences can be set;
 * every other property is read-only to COM clients.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using EldaBex.Controls;

namespace EldaBex {
    #region COM mostové interfaces

    /// <summary>
    /// The interface has no InterfaceType attribute, so it is exposed as dual. Member order
    /// therefore defines the vtable that early-bound COM clients compile against, and reordering or
    /// inserting members means they no longer match.
    /// </summary>
    [ComVisible(true)]
    [Guid("D6089895-7263-43ED-8908-BD5C380D448C")]
    [Description("Interface k povinným fieldům a metodám EldaBex")]
    public interface IValvivexWebBrowserControl {
        // COM časť
        [Description("Třída pro uložení parametrů pro LocalStorage")]
        LocalStorageBuilder LocalStorage { get; }

        [Description("Zobrazení/skrytí toolbaru pro zadávání adresy")]
        bool NavigateBarVisible { get; }

        [Description("Zobrazení/skrytí adresního řádku pro zadávání adresy")]
        bool AddressBoxVisible { get; }
        
        [Description("Zobrazení/skrytí tlačítka Zpět")]
        bool BackButtonVisible { get; }
        
        [Description("Zobrazení/skrytí tlačítka Vpřed")]
        bool ForwardButtonVisible { get; }

        [Description("Zobrazení/skrytí tlačítka refresh.")]
        bool RefreshButtonVisible { get; }

        [Description("Nastavení Enabled/Disabled tlačítka Refresh")]
        bool RefreshButtonEnabled { get; }

        [Description("Zobrazení/skrytí tlačítka Home/Domů")]
        bool HomeButtonVisible { get; }
        
        [Description("Zobrazení/skrytí tlačítka Go/Přejdi")]
        bool GoButtonVisible { get; }

        [Description("Nastavení výchozí adresy pro tlačítko Home.")]
        string HomeAddress { get; }

        [Description("Vrací verzi chromia")]
        string ChromiumVersion();

        [Description("Načtení zadané url do prohlížeče")]
        void Navigate(string url);
        
        [Description("Zobrazí v separátním okně nástroj Chromia - DevTools")]
        void ShowDevTools();

        /// <summary>
        /// ChangeZoom adds a relative step to the current zoom, while SetZoom sets an absolute
        /// level in the range its description gives.
        /// </summary>
        [Description("Změní nastavení stránky o velikost definovanou v parametru")]
        void ChangeZoom(double step);

        [Description("Nastaví stránky na velikost definovanou v parametru (-10 až 10)")]
        void SetZoom(double value);
        
        [Description("Nastavení povolení pro ukládaní cookies.")]
        bool AcceptedCookies { get; set; }

        /// <summary>
        /// The two localStorage loaders differ only in how the XML arrives: as a COM IStream or as
        /// a ready string.
        /// </summary>
        [Description("Přidání záznamů do localStorage z xml dokumentu předaného jako IStream")]
        void LocalStorageFromXml(IStream xmlAsIStream);

        [Description("Přidání záznamů do localStorage z xml dokumentu předaného jako string")]
        void LocalStorageFromStr(string xmlAsString);
        
        [Description("Bezpečně uvolní control")]
        void Close();

        [Description("Uživatelské preference v zobrazení browseru.")]
        FormPreferencesWrapper BrowserPreferences { get; set; }

        /// <summary>
        /// XslTransform only returns the path of the generated temp file. XslTransformNavigate also
        /// displays that file and reports the outcome as a bool.
        /// </summary>
        [Description("Provede XslTransformaci do souboru v tempu. Vrací cestu k vygenerovanému souboru.")]
        string XslTransform(string xmlPath, string xslPath);
        
        [Description("Provede XslTransformaci do souboru v tempu a tento soubor zobrazí.")]
        bool XslTransformNavigate(string xmlPath, string xslPath);
    }

    #endregion

    #region .NET rozhraní

    [ComVisible(false)]
    public interface IUserPreferencesPersistor {
        /// <summary>
        /// Values are addressed by a key and name pair. Save and DeleteAll act on the store as a
        /// whole.
        /// </summary>
        string this[string key, string name] { get; set; }
        void Save();
        void DeleteAll();
    }

    [ComVisible(false)]
    internal interface InitializeStarter {
        void Login(string userId);
        void SetAlcatrazService(object alcatrazService);
        void Initialize(System.Xml.XmlElement initializeDoc);
    }

    [ComVisible(false)]
    public interface IServerIDInitializeDoc {
        string ServerName { get; }
        string ServerPort { get; }
    }

    #endregion
}
