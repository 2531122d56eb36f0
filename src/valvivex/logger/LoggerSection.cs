/*
 * Defines an empty logger configuration section that declares no settings of its own.
 */
using System.Configuration;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace valvivex.logger
{
    [ComVisible(false)]
    public class LoggerSection : ConfigurationSection
    {
        /// <summary>
        /// The configuration system needs this parameterless constructor to create the section.
        /// </summary>
        public LoggerSection()
        {
        }
    }
}
