using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

using System.Runtime.InteropServices.ComTypes;

namespace EldaBex.Tools {
	/// <summary>
	/// Subclass of XmlDocument whose Dispose only clears the nodes. Every constructor nulls
	/// XmlResolver so external DTDs and entities are not fetched.
	/// </summary>
	[ComVisible(false)]
	public class Xml : XmlDocument, IDisposable {
		// Public fieldy, vlastnosti a události
		public bool IsEmpty { get { return (ChildNodes.Count == 0); } }

		// Konstruktory
		public Xml() {
			XmlResolver = null; // Kvuli vazbám na externí DTD
		}

		/// <summary>
		/// Null or empty input leaves an empty document. Text with no invalid path chars that is
		/// rooted is loaded as a file, e.g. "C:\a.xml". Anything else is parsed as markup, so a
		/// relative path like "data\a.xml" fails in LoadXml.
		/// </summary>
		public Xml(string xml) {
			XmlResolver = null; // Kvuli vazbám na externí DTD

			// Hledani, zda zadĺny řethezec neni i cesta k souboru
			if (string.IsNullOrEmpty(xml)) {
				return;
			}

			// Pokud neobsahuje invalidni znaky, tak muzeme by cestou
			var isPath = xml.IndexOfAny(Path.GetInvalidPathChars()) == -1;
			if (isPath) {
				isPath = Path.IsPathRooted(xml);
			}
			if (isPath) { // Ano je to soubor
				Load(xml);
				return;
			}

			// Jinak je to řetezec s daty XML
			LoadXml(xml);
		}


		/// <summary>
		/// An empty stream leaves the document empty instead of throwing.
		/// </summary>
		public Xml(IStream xml) {
			XmlResolver = null; // Kvuli vazbám na externí DTD

			var ldata = StreamConventor.ToString(xml);
			if (string.IsNullOrEmpty(ldata)) {
				return;
			}
			LoadXml(ldata);
		}

		/// <summary>
		/// Copies through OuterXml. A null source or one without a root element leaves this
		/// document empty.
		/// </summary>
		public Xml(XmlDocument xml) {
			XmlResolver = null; // Kvuli vazbám na externí DTD

			if (xml == null) {
				return;
			}
			if (xml.DocumentElement == null) {
				return;
			}
			LoadXml(xml.OuterXml);
		}


		// Implementace IDisposable
		public void Dispose() {
			this.RemoveAll();
		}

		/// <summary>
		/// Hides rather than overrides, so a call through an XmlDocument or object reference gets
		/// the base ToString.
		/// </summary>
		new public string ToString() {
			return OuterXml;
		}

		public void Assign(XmlDocument newXml) {
			Assign(newXml.OuterXml);
		}

		public void Assign(string newXml) {
			// Content is cleared first, so a parse error leaves the previous content gone.
			RemoveAll();
			LoadXml(newXml);
		}

		// Pridavaci funkce
		public string SelectSingleValue(string xpath) {
			return (DocumentElement?.SelectSingleNode(xpath))?.InnerText;
		}

		public int? SelectSingleInt(string xpath, int? defaultValue = null) {
			if (int.TryParse(SelectSingleValue(xpath), out var number)) {
				return number;
			}
			return defaultValue;
		}

		/// <summary>
		/// Unlike the overload above, this throws when there is no root element.
		/// </summary>
		public string SelectSingleValue(string xpath, XmlNamespaceManager nsp) {
			return (DocumentElement.SelectSingleNode(xpath, nsp))?.InnerText;
		}

		// Ostatni funkce
		public XmlNode InsertChild(string xpath, object value) {
			XmlNode ret = null;

			try {
				// An existing element is returned as it is, empty or not.
				ret = DocumentElement.SelectSingleNode(xpath); // nalezení existujícího elementu
				if (ret == null) { // neexistuje, tak se přidá
					var nmPos = xpath.LastIndexOf('/');
					if (nmPos < 0) {
						nmPos = 0;
					} else {
						nmPos++;
					}
					// Only the text after the last '/' is used: "/root/a/b" appends "b" directly
					// under the root element.
					var nodeName = xpath.Substring(nmPos, xpath.Length - nmPos); // získání pouze jména elementu bez cesty k němu
					ret = CreateElement(nodeName);
					ret.InnerText = value.ToString();
					DocumentElement.AppendChild(ret);
				}
			} catch {
				// Any failure returns null, e.g. no root element or a name like "b[1]".
				return null;
			}
			return ret;
		}

		public static string InsertChild(string xmlOuter, string xpath, object value) {
			try {
				using (var xmlDoc = new Xml(xmlOuter)) {
					xmlDoc.InsertChild(xpath, value);

					return xmlDoc.ToString();
				}
			} catch {
				// On failure the input markup is returned unchanged.
				return xmlOuter;
			}
		}

		public XmlNode InsertUpdateChild(string xpath, object value) {
			XmlNode ret = null;

			try {
				ret = DocumentElement.SelectSingleNode(xpath); // nalezení existujícího elementu
				if (ret == null) { // neexistuje, tak se přidá
					ret = InsertChild(xpath, value);
				}

				// Overwrites an existing value. A newly created element gets the same text twice.
				ret.InnerText = value.ToString();
			} catch {
				return null;
			}
			return ret;
		}

		public static string InsertUpdateChild(string xmlOuter, string xpath, object value) {
			try {
				using (var xmlDoc = new Xml(xmlOuter)) {
					xmlDoc.InsertUpdateChild(xpath, value);
					return xmlDoc.ToString();
				}
			} catch {
				return xmlOuter;
			}
		}
	}
}
