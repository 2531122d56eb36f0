using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

using valvivex.logger;

namespace EldaBex
{
    /// <summary>
    /// Třída pro uchování seznamu klíčů předávaných do LocalStorage browseru.
    /// </summary>
    [
        ComVisible(true),
        Guid("C2C69DB8-7AEC-4F76-B87F-2E81C9DAFCD6"),
        ClassInterface(ClassInterfaceType.None),
        Description("Třída pro uchování seznamu klíčů předávaných do LocalStorage browseru.")
    ]
    public class LocalStorageBuilder : IDisposable
    {
        /// <summary>
        /// Obsah seznamu.
        /// </summary>
        [ComVisible(false)]
        public Dictionary<string, string> Collection { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Aplikuj JS pouze ma url. Připraveno pro další použití.
        /// </summary>
        public string ApplyOnUrl { get; set; } = String.Empty;

        /// <summary>
        /// Vyprázdní seznam klíčů.
        /// </summary>
        public void Clear()
        {
            Collection.Clear();
        }

        /// <summary>
        /// Přidat klíč do seznamu.
        /// </summary>
        /// <param name="key">Klíč.</param>
        /// <param name="value">Hodnota.</param>
        public void Add(string key, string value)
        {
            // IsNullOrWhiteSpace already covers null and empty, so keys made only of spaces are
            // rejected too.
            if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Key cannot be null or empty.");
            }

            // Dictionary.Add throws on a duplicate key, so an XML input that repeats a key fails
            // partway through loading.
            Collection.Add(key, value);
        }

        /// <summary>
        /// Odebrat klíč ze seznamu.
        /// </summary>
        /// <param name="key">Klíč.</param>
        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Key cannot be null or empty.");
            }

            // Removing a key that is not present does nothing and does not throw.
            Collection.Remove(key);
        }

        /// <summary>
        /// Obsahuje seznam konkrétní klíč?
        /// </summary>
        /// <param name="key">Klíč.</param>
        /// <returns>Pokud obsahuje klíč - vrací True.</returns>
        public bool ContainsKey(string key)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Key cannot be null or empty.");
            }

            return Collection.ContainsKey(key);
        }

        /// <summary>
        /// Počet klíčů v seznamu.
        /// </summary>
        /// <returns>Počet klíčů.</returns>
        public int Count()
        {
            return Collection.Count();
        }

        /// <summary>
        /// Nastav hodnoty seznamu z dodaného XML stringu.
        /// </summary>
        /// <param name="xmlToString">XML</param>
        /// <example>
        /// Vstupní XML:
        /// <valvivex2isign method="openBrowserWindow"><localStorage>
        /// <add><key>ISignSSOVerificationToken</key><value>TOKEN_PLACEHOLDER</value></add>
        /// <add><key>CLIENTPRODUCT</key><value>VALVIVEX</value></add>
        /// </localStorage></valvivex2isign>
        /// </example>
        public void LoadFromStr(string xmlToString)
        {
            // Blank input returns without clearing, so the keys already loaded are kept.
            if (String.IsNullOrEmpty(xmlToString) || String.IsNullOrWhiteSpace(xmlToString))
            {
                return;
            }

            var xmlDoc = new XmlDocument();
            // Malformed XML throws from LoadXml before the list is cleared.
            xmlDoc.LoadXml(xmlToString);
            LoadFromXmlDoc(xmlDoc);
        }

        /// <summary>
        /// Nastav hodnoty seznamu z dodaného XML dokumentu.
        /// </summary>
        /// <param name="xml">XML.</param>
        public void LoadFromXmlDoc(XmlDocument xml)
        {
            // The values are secrets (a sign-on token, a password), so the XML is not logged.
            Logger.Method();

            // The list is cleared before parsing, so a failure later in this method leaves it
            // partly filled.
            Clear();
            // ApplyOnUrl is only changed when a <uri> element exists; otherwise the previous value
            // stays.
            if (xml.DocumentElement.SelectSingleNode("uri") != null)
            {
                var uriObj = new System.Uri(System.Net.WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("uri").InnerText));
                ApplyOnUrl = uriObj.GetLeftPart(UriPartial.Authority);
            }

            foreach (XmlNode xmlItem in xml.DocumentElement.SelectNodes("localStorage/add"))
            {
                // Items missing either <key> or <value> are skipped silently; an empty <key> still
                // throws in Add.
                if (
                    String.Equals(xmlItem.Name, "add", StringComparison.CurrentCultureIgnoreCase)
                    && xmlItem.SelectSingleNode("key") != null
                    && xmlItem.SelectSingleNode("value") != null
                )
                {
                    Add(xmlItem.SelectSingleNode("key").InnerText, xmlItem.SelectSingleNode("value").InnerText);
                }
            }
            Logger.Result();
        }

        /// <summary>
        /// Nastav hodnoty seznamu z dodaného XML streamu.
        /// </summary>
        /// <param name="xml">XML.</param>
        public void LoadFromXml(System.Runtime.InteropServices.ComTypes.IStream xml)
        {
            LoadFromXmlDoc(StreamConventor.ToXmlDocument(xml));
        }

        /// <summary>
        /// Implementace Dispose.
        /// </summary>
        public void Dispose()
        {
            Collection.Clear();
            // After Dispose the collection is null, so any further call to Add, Count or a load
            // method throws.
            Collection = null;
            Logger.Result();
        }
    }
}
