/*
 * Extension helpers that read typed values from an XmlDocument by XPath and convert between
 * XmlDocument and LINQ to XML. The SelectValue overloads build on SelectInner, which turns a
 * missing node or a bad path into null, then parse the text into int? or bool? and report success
 * through the return value. The SelectAttribute family does the same for attributes but lets XPath
 * errors propagate. RemoveNamespace round-trips a string through ToXDocument, RemoveAllNamespaces
 * and ToXmlDocument; the rest search, remove or re-indent nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EldaBex
{
    [ComVisible(false)]
    public static class XmlTool
    {
        /// <summary>
        /// Renames every element, the root included, to its local name and drops xmlns
        /// declarations; prefixed attributes that are not declarations keep their namespace.
        /// Declarations are copied to a list first so removing them does not disturb the
        /// Attributes() enumeration.
        /// </summary>
        internal static void RemoveAllNamespaces(XElement xEl)
        {
            foreach (XElement el in xEl.DescendantsAndSelf())
            {
                el.Name = el.Name.LocalName;
                if (el.HasAttributes)
                {
                    foreach (XAttribute attr in el.Attributes().Where(n => n.IsNamespaceDeclaration).ToList())
                    {
                        attr.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Malformed input throws XmlException because LoadXml is not guarded; for example &lt;a:x
        /// xmlns:a="u"/&gt; comes back as &lt;x/&gt; preceded by a UTF-8 declaration.
        /// </summary>
        public static XmlDocument RemoveNamespace(string xmlString)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);
            var result = doc.ToXDocument();
            XmlTool.RemoveAllNamespaces(result.Root);
            return result.ToXmlDocument();
        }

        /// <summary>
        /// A null XmlResolver means loading resolves no external resources; the declaration is
        /// inserted after Load because Load clears any nodes already in the document.
        /// </summary>
        public static XmlDocument ToXmlDocument(this XDocument xDocument)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            using (var xmlReader = xDocument.CreateReader())
            {
                xmlDocument.Load(xmlReader);
                XmlElement root = xmlDocument.DocumentElement;
                xmlDocument.InsertBefore(xmldecl, root);
            }
            return xmlDocument;
        }

        /// <summary>
        /// MoveToContent skips the prolog, so the XDocument starts at the root element and
        /// declarations or comments before it are not carried over.
        /// </summary>
        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            using (var nodeReader = new XmlNodeReader(xmlDocument))
            {
                nodeReader.MoveToContent();
                return System.Xml.Linq.XDocument.Load(nodeReader);
            }
        }
        /// <summary>
        /// XmlNode's instance SelectSingleNode(string) wins over this extension, so extension
        /// syntax never reaches it and the call inside is not recursive; only
        /// XmlTool.SelectSingleNode(node, path) runs it, giving InnerText or an empty string for no
        /// match or an invalid XPath.
        /// </summary>
        public static string SelectSingleNode(this XmlNode xml, string nodeName)
        {
            string inner = "";
            try
            {
                var node = xml.SelectSingleNode(nodeName);
                if (node != null)
                {
                    inner = node.InnerText;
                }
            }
            catch
            {
                // ignored
            }
            return inner;
        }

        /// <summary>
        /// The same shadowing applies here; called statically, it returns null instead of throwing
        /// for an invalid path.
        /// </summary>
        public static XmlNode SelectSingleNode(this XmlDocument xml, string nodeName)
        {
            XmlNode node = null;
            try
            {
                node = xml.SelectSingleNode(nodeName);
            }
            catch
            {
                // ignored
            }
            return node;
        }

        /// <summary>
        /// True whenever the node exists, even when empty: &lt;a/&gt; gives "" and true.
        /// </summary>
        public static bool SelectValue(this XmlDocument xml, string nodePath, out string returnValue)
        {
            returnValue = XmlTool.SelectInner(xml, nodePath);
            return returnValue != null;
        }

        /// <summary>
        /// The XPath is evaluated twice, once for the check and once for the text; a missing node
        /// or any exception leaves null.
        /// </summary>
        public static string SelectInner(this XmlDocument xml, string nodePath)
        {
            string returnValue = null;
            try
            {
                if (Helpers.IsNotNull(xml.SelectSingleNode(nodePath)))
                {
                    returnValue = xml.SelectSingleNode(nodePath).InnerText;
                }
            }
            catch 
            {
                // ignored
            }
            return returnValue;
        }

        /// <summary>
        /// "42" gives 42 and true, while "4.2", "abc", an empty element or a missing node give null
        /// and false.
        /// </summary>
        public static bool SelectValue(this XmlDocument xml, string nodePath, out int? returnValue)
        {
            returnValue = null;
            try
            {
                if (XmlTool.SelectValue(xml, nodePath, out string val) && int.TryParse(val, out int ri))
                {
                    returnValue = ri;
                }
            }
            catch 
            {
                // ignored
            }
            return returnValue.HasValue;
        }

        /// <summary>
        /// Exactly 1, -1 and true in any case mean true, 0 and false mean false; anything else,
        /// such as "yes", "2" or " 1" with a space, gives null and false.
        /// </summary>
        public static bool SelectValue(this XmlDocument xml, string nodePath, out bool? returnValue)
        {
            returnValue = null;
            try
            {
                if (XmlTool.SelectValue(xml, nodePath, out string val))
                {
                    if (val == "1")
                    { returnValue = true; }
                    else if (val == "-1")
                    { returnValue = true; }
                    else if (string.Equals(val, "true", StringComparison.OrdinalIgnoreCase))
                    { returnValue = true; }
                    else if (val == "0")
                    { returnValue = false; }
                    else if (string.Equals(val, "false", StringComparison.OrdinalIgnoreCase))
                    { returnValue = false; }
                }
            }
            catch { }
            return returnValue.HasValue;
        }

        /// <summary>
        /// The call below binds to the int? overload through the type of the out variable; a
        /// missing or unparsable attribute gives null.
        /// </summary>
        public static int? SelectAttributeInt(this XmlDocument xml, string nodePath, string attributeName)
        {
            int? returnValue = null;
            XmlTool.SelectAttribute(xml, nodePath, attributeName, out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Nothing is caught here, so an invalid XPath throws; the path is evaluated up to three
        /// times.
        /// </summary>
        public static bool SelectAttribute(this XmlDocument xml, string nodePath, string attributeName, out string returnValue)
        {
            returnValue = null;
            if ((xml.SelectSingleNode(nodePath) != null) && (xml.SelectSingleNode(nodePath).Attributes[attributeName] != null))
            {
                returnValue = xml.SelectSingleNode(nodePath).Attributes[attributeName].Value;
            }
            return returnValue != null;
        }

        /// <summary>
        /// Returns null when the attribute is missing or holds none of the recognised boolean
        /// spellings.
        /// </summary>
        public static bool? SelectAttribute(this XmlDocument xml, string nodePath, string attributeName)
        {
            bool? returnValue = null;
            XmlTool.SelectAttribute(xml, nodePath, attributeName, out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Uses the same spellings as the bool? SelectValue overload: 1, -1 and true in any case
        /// are true, 0 and false are false.
        /// </summary>
        public static bool SelectAttribute(this XmlDocument xml, string nodePath, string attributeName, out bool? returnValue)
        {
            returnValue = null;
            if ((xml.SelectSingleNode(nodePath) != null) && (xml.SelectSingleNode(nodePath).Attributes[attributeName] != null))
            {
                string val = xml.SelectSingleNode(nodePath).Attributes[attributeName].Value;
                if (val == "1")
                { returnValue = true; }
                else if (val == "-1")
                { returnValue = true; }
                else if (string.Equals(val, "true", StringComparison.OrdinalIgnoreCase))
                { returnValue = true; }
                else if (val == "0")
                { returnValue = false; }
                else if (string.Equals(val, "false", StringComparison.OrdinalIgnoreCase))
                { returnValue = false; }
            }
            return returnValue.HasValue;
        }

        /// <summary>
        /// Parses like the int? SelectValue overload; a value such as "x" leaves null and false.
        /// </summary>
        public static bool SelectAttribute(this XmlDocument xml, string nodePath, string attributeName, out int? returnValue)
        {
            returnValue = null;
            int val;
            if ((xml.SelectSingleNode(nodePath) != null) && (xml.SelectSingleNode(nodePath).Attributes[attributeName] != null) && int.TryParse(xml.SelectSingleNode(nodePath).Attributes[attributeName].Value, out val))
            {
                returnValue = val;
            }
            return returnValue.HasValue;
        }

        /// <summary>
        /// Depth-first pre-order search: each element is tested before its children, so the first
        /// match in document order wins. GetAttribute gives an empty string for a missing
        /// attribute, so an empty attrValue matches elements lacking it; attrValue must not be null
        /// once an element is visited.
        /// </summary>
        public static XmlElement FindNodeWithAttributeValueIn(XmlNodeList data, string attrName, string attrValue)
        {
            if ((data != null) && (data.Count > 0))
            {
                foreach (XmlNode nde in data)
                {
                    var ele = nde as XmlElement;
                    if ((ele != null) && attrValue.Equals(ele.GetAttribute(attrName)))
                    {
                        return ele;
                    }
                    ele = XmlTool.FindNodeWithAttributeValueIn(nde.ChildNodes, attrName, attrValue);
                    if (ele != null)
                    {
                        return ele;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the first node matching path; no match leaves the document unchanged, and
        /// an invalid path throws because the lookup sits before the try.
        /// </summary>
        public static void RemoveElementFromXml(XmlDocument xmlRemoved, String path)
        {
            var elementNodeRemoved = xmlRemoved.SelectSingleNode(path);
            try
            {
                if (elementNodeRemoved != null)
                {
                    elementNodeRemoved.ParentNode.RemoveChild(elementNodeRemoved);
                }
            }
            finally { }
            return;
        }

        /// <summary>
        /// The document is reloaded from its own serialized text and then edited, so the caller's
        /// instance is changed in place and returned, not a copy.
        /// </summary>
        public static XmlDocument RemoveElement(XmlDocument sourceXml, String path)
        {
            sourceXml.LoadXml(sourceXml.OuterXml);

            XmlTool.RemoveElementFromXml(sourceXml, path);

            return sourceXml;
        }

        /// <summary>
        /// Reparsing OuterXml gives a standalone document; edits to it do not reach the tree ele
        /// belongs to.
        /// </summary>
        public static XmlDocument XmlNodeToDocument(XmlNode ele)
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(ele.OuterXml);
            return xDoc;
        }

        /// <summary>
        /// Returns the XML re-indented, or an empty string when the input is not well-formed;
        /// exceptions other than XmlException are not caught.
        /// </summary>
        public static string formatXML(string xml)
        {
            string result = "";

            MemoryStream mStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(mStream, Encoding.Unicode);
            XmlDocument document = new XmlDocument();

            try
            {
                // Load the XmlDocument with the XML.
                document.LoadXml(xml);

                // Indented formatting puts each element on its own line, nested children indented
                // under their parent.
                writer.Formatting = Formatting.Indented;

                // Write the XML into a formatting XmlTextWriter
                document.WriteContentTo(writer);
                writer.Flush();
                mStream.Flush();

                // Have to rewind the MemoryStream in order to read
                // its contents.
                mStream.Position = 0;

                // Read MemoryStream contents into a StreamReader.
                StreamReader sReader = new StreamReader(mStream);

                // Extract the text from the StreamReader.
                string formattedXml = sReader.ReadToEnd();

                result = formattedXml;
                mStream.Close();
                writer.Close();
            }
            catch (XmlException)
            {
            }

            return result;
        }
    }
}
