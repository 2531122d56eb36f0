/*
 * Dispatch-only event interface that COM clients implement to receive Home and Go button events.
 * Calls are matched by DispId rather than by vtable order.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EldaBex {
    [ComVisible(true)]
    [Guid("45444591-2BDC-4876-9906-50E68B0E26BB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Description("Interface k poskytovaným událostem EldaBexu")]
    public interface IValvivexWebBrowserControlEvents {
        [DispId(1)]
        [Description("Pro obsloužení události stisku tlačítka Home")]
        void HomeButtonClick(string pressBt);

        /// <summary>
        /// Accepted is passed by reference so the client's handler can write its decision back.
        /// </summary>
        [DispId(2)]
        [Description("Pro obsloužení události stisku tlačítka Go")]
        void GoButtonClick(string url, ref bool Accepted);
    }
}
