/*
 * Works out proxy settings for the embedded Chromium browser and turns them into command-line
 * switches on CefSettings. SetProxy tries three sources in turn: the browser XML parameters, the
 * application configuration and the system default web proxy. It returns the first ProxyOptions it
 * gets, or null. FromProxyInformation then reads the WinINet proxy setting and, by its access
 * type, does one of three things: uses those options (only in the direct case), passes on the
 * WinINet proxy address, or asks Chromium to auto-detect. All members are static and the class
 * holds no state.
 */
using CefSharp.WinForms;
using valvivex.logger;
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;
using CefSharp;

namespace EldaBex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Proxy
    {
        // ReSharper disable once InconsistentNaming
        const uint internetOptionProxy = 38u;
        /// <summary>
        /// GetProxyInformation calls this twice. The first call passes a zero buffer only to learn
        /// the needed size, and the second fills a buffer of that size.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool InternetQueryOption(IntPtr hInternet, uint dwOption, IntPtr lpBuffer, ref int lpdwBufferLength);

        /// <summary>
        /// Načte nastavení proxy z WinINet.
        /// </summary>
        static InternetProxyInfo GetProxyInformation()
        {
            // The size query's return value is ignored; only the byte count it writes into
            // lpdwBufferLength is used.
            var lpdwBufferLength = 0;
            InternetQueryOption(IntPtr.Zero, internetOptionProxy, IntPtr.Zero, ref lpdwBufferLength);
            var lpBuffer = IntPtr.Zero;

            try
            {
                // The buffer is unmanaged because WinINet writes into it. The finally frees it
                // even when the second query fails and Win32Exception is thrown; that exception
                // picks up the last Win32 error, which SetLastError = true keeps.
                lpBuffer = Marshal.AllocHGlobal(lpdwBufferLength);
                if (InternetQueryOption(IntPtr.Zero, internetOptionProxy, lpBuffer, ref lpdwBufferLength))
                    return (InternetProxyInfo)Marshal.PtrToStructure(lpBuffer, typeof(InternetProxyInfo));
                throw new Win32Exception();
            }
            finally
            {
                if (lpBuffer != IntPtr.Zero) Marshal.FreeHGlobal(lpBuffer);
            }
        }

        /// <summary>
        /// Doplní do nastavení Chromia přepínače příkazové řádky pro proxy.
        /// </summary>
        /// <param name="settings">Nastavení Chromia</param>
        /// <param name="proxyOption">Nastavení proxy, může být null</param>
        internal static void FromProxyInformation(CefSettings settings, ProxyOptions proxyOption)
        {
            // WinINet is queried on every call, and a Win32Exception from it goes on to the
            // caller.
            var proxyinfo = GetProxyInformation();
            // An access type other than the three below adds no switch at all.
            switch (proxyinfo.AccessType)
            {
                case InternetOpenType.Direct:
                    {
                        if (proxyOption == null) settings.CefCommandLineArgs.Add("no-proxy-server");
                        else
                        {
                            var item = proxyOption.IP + ":" + proxyOption.Port;
                            settings.CefCommandLineArgs.Add("proxy-server", item);
                        }
                        break;
                    }
                case InternetOpenType.Proxy:
                    {
                        // The WinINet address string is passed as it is, and proxyOption is not
                        // consulted here.
                        settings.CefCommandLineArgs.Add("proxy-server", proxyinfo.ProxyAddress);
                        break;
                    }
                case InternetOpenType.PreConfig:
                    {
                        settings.CefCommandLineArgs.Add("proxy-auto-detect");
                        break;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns null unless the XML (which may be null) has a browser_param/browser/proxy node.
        /// Otherwise it reads the separate ip, port, user and pswd values and lets a non-empty url
        /// element override them. If url handling throws, the exception is logged and the options
        /// are built from whatever values are held at that point.
        /// </summary>
        private static ProxyOptions FromXml(XmlDocument xml)
        {
            Logger.Method();
            if (xml?.SelectSingleNode("browser_param/browser/proxy") != null)
            {
                Logger.Info("Set Chromium.Proxy by Xml");
                string ip = XmlTool.SelectInner(xml, "browser_param/browser/proxy/ip");
                string port = XmlTool.SelectInner(xml, "browser_param/browser/proxy/port");
                string user = XmlTool.SelectInner(xml, "browser_param/browser/user");
                string pswd = XmlTool.SelectInner(xml, "browser_param/browser/proxy/pswd");
                if (xml.SelectSingleNode("browser_param/browser/proxy/url") != null)
                    try
                    {
                        if (Helpers.IsNotNullOrEmpty(xml.SelectSingleNode("browser_param/browser/proxy/url").InnerText))
                        {
                            var uriProxy = new Uri(XmlTool.SelectInner(xml, "browser_param/browser/proxy/url"));
                            ip = $"{uriProxy.Scheme}://{uriProxy.Host}";
                            port = uriProxy.Port.ToString();
                            if (Helpers.IsNotNullOrEmpty(uriProxy.UserInfo))
                            {
                                user = uriProxy.UserInfo.Split(':')[0];
                                pswd = uriProxy.UserInfo.Split(':')[1];
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }

                // This is returned whenever the proxy node exists, even if every value is empty,
                // so SetProxy then skips the configuration and the system.
                return new ProxyOptions(ip, port, user, pswd);
            }

            return null;
        }

        /// <summary>
        /// Same URL handling as FromXml, but it reads the configuration keys. Unlike FromXml, it
        /// returns null when the final ip fails Helpers.IsNotNullOrEmpty, so an empty configuration
        /// falls through to FromSystem.
        /// </summary>
        private static ProxyOptions FromConfig()
        {
            Logger.Method();
            var ip = ConfigHelper.LoadString("proxyIP");
            var port = ConfigHelper.LoadString("proxyPort");
            var user = ConfigHelper.LoadString("proxyUser");
            var pswd = ConfigHelper.LoadString("proxyPswd");
            if (Helpers.IsNotNullOrEmpty(ConfigHelper.LoadString("proxyUrl")))
            {
                try
                {
                    var uriProxy = new Uri(ConfigHelper.LoadString("proxyUrl"));
                    ip = $"{uriProxy.Scheme}://{uriProxy.Host}";
                    port = uriProxy.Port.ToString();
                    if (Helpers.IsNotNullOrEmpty(uriProxy.UserInfo))
                    {
                        user = uriProxy.UserInfo.Split(':')[0];
                        pswd = uriProxy.UserInfo.Split(':')[1];
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            }

            return Helpers.IsNotNullOrEmpty(ip) ? new ProxyOptions(ip, port, user, pswd) : null;
        }

        /// <summary>
        /// Asks the default web proxy which proxy it would use for a fixed HTTPS test address. If
        /// that address comes back unchanged there is no proxy, and the result is null. Otherwise
        /// the options take the proxy host without its scheme, the port and the current default
        /// network credentials.
        /// </summary>
        private static ProxyOptions FromSystem()
        {
            Logger.Method();
            var credentials = CredentialCache.DefaultNetworkCredentials;
            var proxy = WebRequest.DefaultWebProxy;
            var testUri = new Uri(@"https://www.google.com");
            var proxyUri = proxy.GetProxy(testUri);
            if (testUri == proxyUri) return null;
            // This check only decides whether to log; the options are returned either way.
            if (Helpers.IsNotNullOrEmpty(proxyUri.Host + proxyUri.Port.ToString()))
                Logger.Info("Set Chromium.Proxy by DefaultWebProxy");
            return new ProxyOptions(proxyUri.Host, proxyUri.Port.ToString(), credentials.UserName, credentials.Password);
        }

        /// <summary>
        ///    Zjistí nastavení proxy postupně z XML, z konfigurace a ze systému.
        /// </summary>
        /// <param name="xml">
        ///    Parametry prohlížeče, může být null.
        /// </param>
        /// <returns>
        ///    Nastavení proxy nebo null.
        /// </returns>
        internal static ProxyOptions SetProxy(XmlDocument xml)
        {
            // The first source that gives a non-null result wins, and the later sources are not
            // queried.
            ProxyOptions result = FromXml(xml);
            if (result == null)
            {
                result = FromConfig();
                if (result == null)
                {
                    result = FromSystem();
                }
            }

            return result;
        }
    }
}
