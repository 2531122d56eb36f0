using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Diagnostics;
using valvivex.logger;

namespace EldaBex
{
    // Interface objektu

#pragma warning disable CA1061 // Nepředefinovávat metody s podobným názvem (metoda Login).

    [ComVisible(false)]
    public class ModulCore : IServerIDInitializeDoc
    {
        #region commom

        /// <summary>
        /// Uploezne data uzivatele
        /// </summary>
        public InitializeDocW initializeXml { get; set; }

        /// <summary>
        /// Inicializacni dokument
        /// </summary>
        public System.Xml.XmlElement initializeDoc { get; set; }
        /// <summary>
        /// The switch is keyed by the lower-cased class name and defaults to "1", so it is on
        /// unless configuration turns it off.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(
            typeof(ModulCore).Name.ToLowerInvariant(),
            $"Protokoluje rozhranni {typeof(ModulCore)}", "1");

        /// <summary>
        /// Ziskame verozi klienta
        /// </summary>
        private string _clientVer { get; set; }

        /// <summary>
        /// unikatni id klienta
        /// </summary>
        private string clientId { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// jmeno uzivatele, kterym prihlasen v AIS aplikaci
        /// </summary>
        private string _authUserId { get; set; } = String.Empty;

        /// <summary>
        /// Konstanty
        /// </summary>
        public static class LoginInfoConstants
        {
            /// <summary>
            /// Konstanta označující nepřihlášeného uživatele.
            /// </summary>
            public const int USERNOTLOGGED = -1;
        }

        /// <summary>
        /// Interni  ID Uzivatele z aisu kterym prihlasen
        /// </summary>
        private int _userId { get; set; } = LoginInfoConstants.USERNOTLOGGED;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="clientVer">verze klienta</param>
        public ModulCore(string clientVer)
        {
            _clientVer = clientVer;
        }

        /// <summary>
        /// Jméno serveru odkud je tento control načten
        /// </summary>
        public string ServerName
        {
            get
            {
                // Before Initialize has run there is no document, so the server name is null
                // rather than an exception.
                if (initializeXml == null)
                {
                    return null;
                }
                return initializeXml.ServerName;
            }
        }
        /// <summary>
        /// Server port
        /// </summary>
        public string ServerPort
        {
            get
            {
                // Same guard as ServerName; with no document the port is null.
                if (initializeXml == null)
                {
                    return null;
                }
                return initializeXml.ServerPort;
            }
        }
        /// <summary>
        /// Vrací URL iSignu na kterém běží.
        /// </summary>
        public string ServerUrl
        {
            get
            {
                string sUrl = "";
                if (ServerPort == "8080")//http
                {
                    sUrl = string.Format("http://{0}:{1}/", ServerName, ServerPort);
                }
                else
                {
                    sUrl = string.Format("https://{0}:{1}/", ServerName, ServerPort);
                }
                return sUrl;
            }
        }

        /// <summary>
        /// Jméno uživatele, kterým je připojena AIS.
        /// </summary>
        public string AisAuthUserId => _authUserId;

        /// <summary>
        /// Typ AIS
        /// </summary>
        public string AisType
        {
            get
            {
                // The AIS properties fall back to an empty string or Guid.Empty rather than null,
                // unlike ServerName and ServerPort.
                if (initializeXml == null)
                {
                    return string.Empty;
                }
                return initializeXml.AisType;
            }
        }

        /// <summary>
        /// ULR AIS
        /// </summary>
        public string AisUrl
        {
            get
            {
                if (initializeXml == null)
                {
                    return string.Empty;
                }
                return initializeXml.AisUrl;
            }
        }

        /// <summary>
        /// GUID AIS DB ( pro portal, lbbidesk, eos ) 
        /// </summary>
        public Guid AisDbId
        {
            get
            {
                if (initializeXml == null)
                {
                    return Guid.Empty;
                }
                return initializeXml.AisDbid;
            }
        }

        /// <summary>
        /// ID uzivatele AIS kterym prilhasen
        /// </summary>
        public int AisUserId => _userId;

        /// <summary>
        /// Unikatni ID clienta
        /// </summary>
        public string ClientId => clientId;

        /// <summary>
        /// Ziskam verez clienta
        /// </summary>
        public string ClientVer => _clientVer;

        /// <summary>
        /// Jmeno pocitace
        /// </summary>
        public string CompName => Environment.MachineName;

        /// <summary>
        /// Ziskame predatne G2ExtendedInfo
        /// </summary>
        public string G2ExtendedInfo => String.Empty;

        /// <summary>
        /// Nastaveni AIS v pripade ze je redefinovan serverID
        /// </summary>
        /// <param name="initializeDoc">XML s nastavenim</param>
        internal void Initialize(System.Xml.XmlElement initializeDoc)
        {
            // The wrapper and the raw element are both replaced, so values from any earlier
            // document are dropped.
            initializeXml = new InitializeDocW(initializeDoc);
            this.initializeDoc = initializeDoc;
        }

        #endregion

#pragma warning restore CA1061 // Nepředefinovávat metody s podobným názvem (metoda Login).
        /// <summary>
        /// Nastavení informací o aktuálním přihlášením uživateli.
        /// př. 4015|asdf|45
        /// </summary>
        /// <param name="userId">Aktuální přihlášený uživatel</param>
        /// <remarks>Uživatel ID a může následovat uživatel pro external provider oddelovany znaky '|'. </remarks>
        public void Login(string userId)
        {
            Logger.MethodAndTrace(new LoggerParams("userId", userId));
            // The value stays at 0 only until TryParse overwrites it; the empty branch sets it to
            // USERNOTLOGGED.
            int intUserId = 0;

            // A null, empty or whitespace id means logout: USERNOTLOGGED (-1), and the auth id is
            // cleared so that it falls back to "-1" below.
            if (string.IsNullOrWhiteSpace(userId))
            {
                intUserId = LoginInfoConstants.USERNOTLOGGED;
                _authUserId = string.Empty;
            }
            else
            {
                var partUserId = userId;
                var externalProviderUserKey = string.Empty;
                // Mohlo by se pak předpokládat že string je ve formátu intUserIDAIS|něcoJakoNazevProvideru|JeToAuthUserID.
                // To je rozdelení "přirozeně", i takto lze v AIS uživatele rozlišovat.
                if (userId.Contains("|"))
                {
                    // The split is limited to two parts, so later '|' characters stay in the key.
                    // Example: "4015|asdf|45" gives user 4015 and key "asdf|45".
                    var strings = userId.Split(new[] { '|' }, 2);
                    partUserId = strings[0];
                    externalProviderUserKey = strings[1];
                }
                // A non-numeric first part throws before any field changes, so the previous login
                // state is kept.
                if (!Int32.TryParse(partUserId, out intUserId))
                {
                    throw new ArgumentException("Očekáváno číslo uživatele.", nameof(userId));
                }

                // Without '|' this assigns an empty string, which then falls back to the numeric
                // id below.
                _authUserId = externalProviderUserKey;
            }

            _userId = intUserId;

            // The auth id is never left blank after login: it falls back to the numeric id, for
            // example "4015", or "-1" when no user is logged in.
            if (string.IsNullOrWhiteSpace(_authUserId))
            {
                _authUserId = _userId.ToString();
            }

            Logger.ResultAndTrace();
        }
    }
}
