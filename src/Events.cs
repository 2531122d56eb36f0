/*
 * Declares the proxy settings types, which are hidden from COM, and four callback delegates. The
 * delegates are COM-visible and carry fixed GUIDs.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaBex {
    [ComVisible(false)]
    public enum InternetOpenType {
        PreConfig = 0,
        Direct = 1,
        Proxy = 3,
        PreConfigWithNoAutoProxy = 4
    }

    [ComVisible(false)]
    public struct InternetProxyInfo {
        public InternetOpenType AccessType;
        public string ProxyAddress;
        public string ProxyBypass;
    }

    [ComVisible(true)]
    [Guid("33DA3963-6553-439D-9416-7A7832E0AEA9")]
    public delegate void EventClickCallback(string pressBt);

    /// <summary>
    /// The ref bool accepted gives the handler a way to write a decision back to whoever raised the
    /// callback.
    /// </summary>
    [ComVisible(true)]
    [Guid("6809C8DD-9231-4F10-B356-EBBB84844EDB")]
    public delegate void EventGoClickButton(string url, ref bool accepted);

    [ComVisible(true)]
    [Guid("3B60A73D-9EFE-458D-87C9-EDEC92A690D3")]
    public delegate void EventZoomChanged(double newZoomValue);

    /// <summary>
    /// This has the same shape as EventGoClickButton, with a url and a by-reference accepted flag.
    /// </summary>
    [ComVisible(true)]
    [Guid("8EA2298B-D1D5-4CEA-9E82-BF1B58C8C363")]
    public delegate void EventClickAcceptedCallback(string url, ref bool accepted);
}
