using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
using System.Security.Permissions;

namespace EldaBex
{
    /// <summary>
    /// Represents XMLDOMDocument manipulator. It basically takes a COM object and sets the data as XML document
    /// using its native COM interface.
    /// </summary>
    [ComVisible(false)]
    class XMLDOMDocumentManipulator
    {
        /// <summary>
        /// The IID passed to QueryInterface in IsXMLDOMDocumentSupported; the object must answer it
        /// for the load call to be expected to work.
        /// </summary>
        private const string IXMLDOMDocument_IID = "2933BF81-7B36-11D2-B20E-00C04F983E60";
        private IStream outputXmlObject = null;
        private Type outputXmlObjectType = null;

        /// <summary>
        /// Creates instance of the XMLDOMDocumentManipulator class for a given output data object.
        /// </summary>
        /// <param name="outputXmlObject">COM object that should hold the output data. It must implement a known
        /// native IXMLDOMDocument COM interface.
        /// </param>
        public XMLDOMDocumentManipulator(IStream outputXmlObject)
        {
            this.outputXmlObject = outputXmlObject;
            // The runtime type is cached so SaveToXMLDOMDocument can late-bind "load" through
            // reflection without a typed interop interface.
            this.outputXmlObjectType = outputXmlObject.GetType();
        }

        /// <summary>
        /// Checks whether an instance of the XMLDOMDocumentManipulator class can work with a given output
        /// COM data object.
        /// </summary>
        /// <returns>Returns <c>false</c> when the given output data object does not support IXMLDOMDocument
        /// interface. Such an object cannot be populated from an instance of the XMLDOMDocumentManipulator class.
        /// Returns <c>true</c> otherwise.
        /// </returns>
        public bool IsXMLDOMDocumentSupported()
        {
            bool supported = false;
            // COM Interop magic
            IntPtr ptrToObject = Marshal.GetIUnknownForObject(this.outputXmlObject);

            try
            {
                Guid guid = new Guid(IXMLDOMDocument_IID);
                IntPtr ptrToSpecificInterface;
                // QueryInterface adds a reference only on success; the object's pointer is released
                // in the outer finally, the interface's only when one was returned.
                int hr = Marshal.QueryInterface(ptrToObject, ref guid, out ptrToSpecificInterface);

                try
                {
                    // A non-negative HRESULT means success, so S_OK and S_FALSE both count as
                    // supported.
                    supported = hr >= 0;
                }
                finally
                {
                    // release out ptrToSpecificInterface first
                    if (ptrToSpecificInterface != IntPtr.Zero)
                        Marshal.Release(ptrToSpecificInterface);
                }
            }
            finally
            {
                // release out ptrToObject first
                Marshal.Release(ptrToObject);
            }
            return supported;
        }

        /// <summary>
        /// Sets the given data as the output object XML document.
        /// </summary>
        /// <param name="data">XML data to be assigned to the current manipulator output object.</param>
        public void SaveToXMLDOMDocument(byte[] data)
        {
            // Late-bound call to the COM object's "load" method with the raw bytes as its only
            // argument; a missing member or a COM failure surfaces as an exception here.
            outputXmlObjectType.InvokeMember("load", BindingFlags.InvokeMethod, null, outputXmlObject, new object[] { data });
        }
    }
}
