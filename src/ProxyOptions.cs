using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// A proxy's address and credentials, as found by Proxy.SetProxy.
    /// </summary>
    [ComVisible(false)]
    public class ProxyOptions
    {
        public ProxyOptions(string ip, string port, string user, string pswd)
        {
            IP = ip;
            Port = port;
            User = user;
            Pswd = pswd;
        }

        public string IP { get; }
        public string Port { get; }
        public string User { get; }
        public string Pswd { get; }
    }
}
