using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// Wrapper přes okno, je potřeba pro IWin32Window interface.
    /// </summary>
    [ComVisible(false)]
    class ParentWin32Window : IWin32Window
    {
        private IntPtr hwnd;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="dlgOwner">Rodič.</param>
        public ParentWin32Window(int dlgOwner)
        {
            // The int handle is widened to IntPtr as-is; on 64-bit the caller must pass a value
            // that fits in 32 bits.
            hwnd = new IntPtr(dlgOwner);
        }

        /// <summary>
        /// Handle okna.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return hwnd;
            }
        }
    }

}
