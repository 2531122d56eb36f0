/*
 * Reads settings from an initialization XML element through XPath paths relative to that element.
 * Each TryGet method looks up one node, trims its text where needed, and reports through its
 * return value whether a usable value was found; a missing node makes none of them throw. The
 * properties build on these: AisDbid, Manifest, NetType, AisType and AisUrl throw
 * ArgumentException when the value is missing or malformed, while ServerName and ServerPort return
 * null instead. Paths under aisDb read inside the element that Manifest returns.
 */
using System;
using System.Xml;

namespace EldaBex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class InitializeDocW : IServerIDInitializeDoc
    {
        /// <summary>
        /// The element that every XPath query starts from; the reference is stored as given, so
        /// later changes to the document show up in later reads.
        /// </summary>
        private XmlElement element { get; set; }
        public InitializeDocW(XmlElement initializeDoc)
        {
            element = initializeDoc;
        }

        /// <summary>
        /// Throws when AisDbid is absent, blank or not a GUID; surrounding whitespace is trimmed
        /// before parsing.
        /// </summary>
        public Guid AisDbid
        {
            get
            {
                Guid result;
                if (!TryGetAisDbid(out result))
                {
                    throw new ArgumentException(string.Format("V initializeDoc není uveden AisDbid nebo je špatně naformátovaný"));
                }
                return result;
            }


        }

        /// <summary>
        /// Returns the aisDb child node of the document itself; a missing aisDb throws.
        /// </summary>
        public XmlElement Manifest
        {
            get
            {
                XmlElement result = element.SelectSingleNode("aisDb") as XmlElement;
                if (result == null)
                {
                    throw new ArgumentException(string.Format("V initializeDoc není uveden Manifest, tedy element aisDb"));
                }
                return result;
            }
        }

        /// <summary>
        /// NetType must parse as an integer but is returned as trimmed text, so " 2 " gives "2" and
        /// "x" throws.
        /// </summary>
        public string NetType
        {
            get
            {
                string s;
                if (!TryGetNetType(out s))
                {
                    throw new ArgumentException(string.Format("V initializeDoc není uveden NetType nebo je špatně naformátovaný"));
                }
                return s;
            }
        }

        /// <summary>
        /// Optional, unlike the properties above: an absent or blank ServerName yields null without
        /// an exception, and ServerPort behaves the same way.
        /// </summary>
        public string ServerName
        {
            get
            {
                string s;
                TryGetServerName(out s);
                return s;
            }
        }

        public string ServerPort
        {
            get
            {
                string s;
                TryGetServerPort(out s);
                return s;
            }
        }

        public string AisType
        {
            get
            {
                string s;
                if (!TryGetAisType(out s))
                {
                    throw new ArgumentException(string.Format("V initializeDoc není uveden AisType"));
                }
                return s;
            }
        }

        public string AisUrl
        {
            get
            {
                string s;
                if (!TryGetAisUrl(out s))
                {
                    throw new ArgumentException(string.Format("V initializeDoc není uveden AisUrl"));
                }
                return s;
            }
        }

        /// <summary>
        /// Reads AisDbid, NetType and Manifest through their getters, so it throws
        /// ArgumentException whenever one of them is missing.
        /// </summary>
        public override string ToString()
        {
            return string.Format("InitializeDocW|{0}|{1}|{2}|{3}|{4}", AisDbid, NetType, ServerName, ServerPort, Manifest);
        }

        #region TryGet_operation

        public bool TryGetAisDbid(out Guid aisDbId)
        {
            bool result = true;
            XmlNode node = element.SelectSingleNode("AisDbid");
            // Short-circuiting keeps TryParse from running on a missing node; any failure leaves
            // aisDbId as Guid.Empty and returns false.
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText) || !Guid.TryParse(node.InnerText.Trim(), out aisDbId))
            {
                result = false;
                aisDbId = Guid.Empty;
            }

            return result;
        }


        /// <summary>
        /// Returns the trimmed text, or null with false when the element is absent or blank.
        /// </summary>
        public bool TryGetDentistConnectionString(out string result)
        {
            bool found;
            XmlNode node = element.SelectSingleNode("DentistConnectionString");
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                result = null;
                found = false;
            }
            else
            {
                result = node.InnerText.Trim();
                found = true;
            }
            return found;
        }

        public bool TryGetDentistGuidZZ(out Guid result)
        {
            bool found;
            XmlNode node = element.SelectSingleNode("DentistGuidZZ");
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                result = Guid.Empty;
                found = false;
            }
            else
            {
                // Found only when the text parses as a GUID.
                found = Guid.TryParse(node.InnerText, out result);
            }
            return found;
        }


        /// <summary>
        /// The result needs a product version above 20191101, taken from the first eight characters
        /// of the ls attribute of the product's s element, and an eneschopenka schema under
        /// aisDb/schemas.
        /// </summary>
        public bool TryGetEneschopenkaEnable()
        {
            bool result = false;
            string xpath, ls;
            int productVersion = 0;
            xpath = "aisDb/deploy/product[@productCode='{8FE2C676-72E8-4024-9066-710FE32112E8}']/s/@ls";
            XmlNode node = element.SelectSingleNode(xpath);
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                ls = "";
            }
            else
            {
                ls = node.InnerText;
                // ls must have at least eight characters or Substring throws; if those characters
                // are not numeric, productVersion stays 0. For example, ls "20200115x" gives
                // 20200115.
                int.TryParse(ls.Substring(0, 8), out productVersion);
            }

            // Without ls, result is set to true but productVersion stays 0, so the final test
            // returns false. With ls "20200115x" and the schema present, the method returns true.
            if (ls != "")
            {
                xpath = "aisDb/schemas/schema[@name='eneschopenka']";
                node = element.SelectSingleNode(xpath);
                if (node == null)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }

            return result && productVersion > 20191101;
        }

        /// <summary>
        /// Parses the value attribute of the eneschopenka schema's manifestEntry; version stays 0
        /// when that attribute is missing or is not an integer.
        /// </summary>
        public bool TryGetEneschopenkaVersion(out int version)
        {
            version = 0;
            bool found;
            String xpath = "aisDb/schemas/schema[@name='eneschopenka']/manifestEntry/@value";
            XmlNode node = element.SelectSingleNode(xpath);
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                found = false;
            }
            else
            {
                found = int.TryParse(node.InnerText, out version);
            }
            return found;
        }

        /// <summary>
        /// A missing or blank aisType gives string.Empty and false, unlike the null that
        /// TryGetServerName and TryGetNetType report.
        /// </summary>
        public bool TryGetAisType(out string result)
        {
            bool found = true;
            XmlNode node = element.SelectSingleNode("aisDb/aisType");
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                found = false;
                result = string.Empty;
            }
            else
            {
                result = node.InnerText.Trim();
            }
            return found;
        }
        /// <summary>
        /// Follows the same rules as TryGetAisType, for aisDb/aisUrl.
        /// </summary>
        public bool TryGetAisUrl(out string result)
        {
            bool found = true;
            XmlNode node = element.SelectSingleNode("aisDb/aisUrl");
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                found = false;
                result = string.Empty;
            }
            else
            {
                result = node.InnerText.Trim();
            }
            return found;
        }

        public bool TryGetNetType(out string result)
        {
            bool found;
            XmlNode node = element.SelectSingleNode("NetType");
            // The discard only checks that the trimmed text is an integer; the text itself is what
            // gets returned.
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText) || !int.TryParse(node.InnerText.Trim(), out _))
            {
                found = false;
                result = null;
            }
            else
            {
                result = node.InnerText.Trim();
                found = true;
            }
            return found;
        }

        public bool TryGetServerName(out string serverName)
        {
            bool found;
            XmlNode node = element.SelectSingleNode("ServerName");
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                found = false;
                serverName = null;
            }
            else
            {
                found = true;
                serverName = node.InnerText.Trim();
            }
            return found;
        }

        /// <summary>
        /// The port is kept as text and is not checked as a number.
        /// </summary>
        public bool TryGetServerPort(out string result)
        {
            bool found;
            XmlNode node = element.SelectSingleNode("ServerPort");
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                result = null;
                found = false;
            }
            else
            {
                result = node.InnerText.Trim();
                found = true;
            }
            return found;
        }

        /// <param name="serverModulProductCode">PRODUCT_CODE serveru webWindows</param>
        private bool TryGetServerVersion(string serverModulProductCode, out Version serverVersion)
        {
            string xpath = string.Format("aisDb/deploy/product[@productCode='{0}']/s[@pc='{0}']/@pv", serverModulProductCode);
            XmlNode xmlNode = element.SelectSingleNode(xpath);
            if (xmlNode == null || string.IsNullOrWhiteSpace(xmlNode.InnerText))
            {
                serverVersion = null;
                return false;
            }
            return Version.TryParse(xmlNode.InnerText, out serverVersion);
        }
        #endregion

    }
}
