using System;
using System.Runtime.InteropServices;

namespace valvivex.logger
{
    /// <summary>
    /// Objekt naplnujici promenné předávané pro log s názvem parametru a jeho hodnotou
    /// </summary>
    [ComVisible(false)]
    public class LoggerParams
    {
        /// <summary>
        /// Název parametru
        /// </summary>
        public String name { get; set; } = "";
        /// <summary>
        /// Hodnota libovolného objektu v parametru
        /// </summary>
        public Object value { get; set; }

        /// <summary>
        /// Konstruktor nastavený jménem parametru s hodnotou
        /// </summary>
        /// <param name="name">jméno parametru</param>
        /// <param name="o">hodnota parametru</param>
        public LoggerParams(String name, Object o)
        {
            // name may be null here, even though the property starts out as an empty string.
            this.name = name;
            value = o;
        }
    }
}
