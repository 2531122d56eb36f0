using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace EldaBex
{
    /// <summary>
    /// Base of the library's own exceptions.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class VALVIVEXException : Exception
    {
        public VALVIVEXException(string message)
            : base(message)
        {
        }

        public VALVIVEXException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected VALVIVEXException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
