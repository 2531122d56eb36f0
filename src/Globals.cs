using EldaBex.Properties;
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;

namespace EldaBex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Globals
    {
        public static IntPtr DlgOwner { get; set; } = IntPtr.Zero;
        public static SynchronizationContext SynchronizationContext { get; set; } = null;
        public static int LogLevel { get; set; } = -1;
        public static String HostProduct { get; set; } = "";

        /// <summary>
        /// Builds a new switch on every read. Its name is the lowercased class name, "globals". The
        /// default value "1" leaves it enabled unless configuration says otherwise.
        /// </summary>
        public static System.Diagnostics.BooleanSwitch ssIntf =>
            new System.Diagnostics.BooleanSwitch(typeof(Globals).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(Globals).ToString(), "1");
        /// <summary>
        /// Vraci ciste verzi assembly
        /// </summary>
        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        /// <summary>
        /// Vraci verzi ziskanou z full jmena assembly
        /// </summary>
        public string getAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().FullName.Split(',')[1].Split('=')[1];
        }
        /// <summary>
        /// HostProduct must be set before a EldaBexForm is built, because its constructor takes
        /// the icon from here. No match, the empty default included, gives the VALVIVEX icon.
        /// </summary>
        public static Icon GetDefaultIcon()
        {
            Icon result;
            if (HostProduct == Resources.PRODUCT_NAME_FOR_AMICUS)
            {
                result = Resources.Amicus;
            }
            else if (HostProduct == Resources.PRODUCT_NAME_FOR_PCDOKTOR)
            {
                result = Resources.Pcdoktor;
            }
            else if (HostProduct == Resources.PRODUCT_NAME_FOR_PCDENT)
            {
                result = Resources.Pcdent;
            }
            else if (HostProduct == Resources.PRODUCT_NAME_FOR_DENTIST)
            {
                result = Resources.Dentist;
            }
            else if (HostProduct == Resources.PRODUCT_NAME_FOR_MEDICUS)
            {
                result = Resources.Medicus;
            }
            else
            {
                result = Resources.VALVIVEX;
            }
            return result;
        }
    }
}
