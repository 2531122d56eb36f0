using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;
using System.Runtime.InteropServices;
using valvivex.logger;

namespace EldaBex
{
    /// <summary>
    ///    Převody dat mezi IStream/Stream a XML/String
    /// </summary>
    [ComVisible(false)]
    [ClassInterface(ClassInterfaceType.None)]
    [Description("Statická třída pro převody IStream (XMLDOMDocument 2.0)")]
    public static class StreamConventor
    {
        /// <summary>
        ///    Převod z XML (String) do IStream (obecně void)
        /// </summary>
        /// <param name="value">
        ///    Vstupní hodnota, která se má převést.
        /// </param>
        /// <param name="outStream">
        ///    Výstupní tok dat, nesmí být null.
        /// </param>
        public static void ToIStream(this string value, IStream outStream)
        {
            // Null or empty text is written as zero bytes rather than skipped.
            var data = new byte[0];
            if (Helpers.IsNotNullOrEmpty(value))
                data = System.Text.Encoding.UTF8.GetBytes(value);

            ToIStream(outStream, data);
        }

        /// <summary>
        ///    Převod z Byte Stream do IStream (obecně void)
        /// </summary>
        /// <param name="outStream">
        ///    Výstupní tok dat, nesmí být null.
        /// </param>
        /// <param name="data">
        ///    Vstupní hodnota, která se má převést, nesmí být null.
        /// </param>
        public static void ToIStream(IStream outStream, byte[] data)
        {
            // When the manipulator reports XML DOM document support, the data go through it.
            // Otherwise the raw bytes are written straight to the IStream.
            var manipulator = new XMLDOMDocumentManipulator(outStream);
            if (manipulator.IsXMLDOMDocumentSupported())
                manipulator.SaveToXMLDOMDocument(data);
            else
                outStream.Write(data, data.Length, IntPtr.Zero);
        }

        /// <summary>
        ///    Převod z IStream do textu XML.
        /// </summary>
        /// <param name="inStream">
        ///    Vstupní hodnota, která se má převést.
        /// </param>
        /// <returns>
        ///    Vrací XML jako řetězec nebo null.
        /// </returns>
        public static string ToString(IStream inStream)
        {
            // This is null whenever ToXmlDocument gives null.
            return ToXmlDocument(inStream)?.OuterXml;
        }

        /// <summary>
        ///    Načtení XML dokumentu z IStream.
        /// </summary>
        /// <param name="inStream">
        ///    Vstupní hodnota, která se má převést.
        /// </param>
        /// <returns>
        ///    Vrací převedený <see cref="System.Xml.XmlDocument"/>.
        /// </returns>
        public static XmlDocument ToXmlDocument(IStream inStream)
        {
            XmlDocument inXmlDoc = null;

            try
            {
                // A null stream gives a null document.
                if (inStream != null)
                {
                    // The adaptor feeds the IStream to XmlReader, and because it reports itself as
                    // not seekable the reader only reads forward.
                    using (var reader = XmlReader.Create(new StreamAdaptor(inStream)))
                    {
                        inXmlDoc = new XmlDocument();
                        // Ochrana proti XML External Entity (CA3075)
                        inXmlDoc.XmlResolver = null;

                        inXmlDoc.Load(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                // Load errors are logged and not rethrown.
                Logger.Exception(ex, true);
            }

            return inXmlDoc;
        }
    }
}
