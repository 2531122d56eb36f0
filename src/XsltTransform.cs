using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Xsl;
using valvivex.logger;

namespace EldaBex
{
    /// <summary>
    /// An XML source and an XSLT stylesheet (file paths or URLs) transformed into an HTML file.
    /// </summary>
    [ComVisible(false)]
    public class XsltTransform
    {
        private const string XslNamespace = "http://www.w3.org/1999/XSL/Transform";

        public string Xml { get; set; }

        /// <summary>
        /// Null until a stylesheet is given.
        /// </summary>
        public string Xslt { get; set; }

        /// <summary>
        /// A file whose root element is an XSLT stylesheet becomes Xslt, any other becomes Xml.
        /// </summary>
        public void AddFile(string path)
        {
            bool isXslt = false;
            try
            {
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    reader.MoveToContent();
                    isXslt = reader.NamespaceURI == XslNamespace;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            if (isXslt)
                Xslt = path;
            else
                Xml = path;
        }

        /// <summary>
        /// Transforms Xml through Xslt into the temp folder, named after the XSLT file; the path is
        /// empty on failure.
        /// </summary>
        public bool Transform(out string htmlPath)
        {
            htmlPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Xslt) + ".html");
            Transform(Xslt, Xml, htmlPath, out string error);
            if (error.Length > 0)
                htmlPath = string.Empty;
            return htmlPath.Length > 0;
        }

        public void Clear()
        {
            Xml = null;
            Xslt = null;
        }

        /// <summary>
        /// error is empty on success, else the failure's message.
        /// </summary>
        public static void Transform(string xslPath, string xmlPath, string outputPath, out string error)
        {
            error = string.Empty;
            try
            {
                var transform = new XslCompiledTransform();
                transform.Load(xslPath);
                transform.Transform(xmlPath, outputPath);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                Logger.Exception(ex);
            }
        }
    }
}
