using System.Configuration;
using System.Runtime.InteropServices;
using valvivex.logger;

namespace EldaBex
{
	#region Class ConfigHelper

	/// <summary>
	/// Wrapper around ConfigurationManager.AppSettings[] which
	/// provides type conversion of app setting value.
	/// </summary>
	[ComVisible(false)]
	class ConfigHelper
	{
		/// <summary>
		/// LoadString
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static string LoadString(string fieldName, string defaultValue = null)
		{
			// Returns the default when the key is missing; an empty value is returned as empty.
			return ConfigurationManager.AppSettings[fieldName] ?? defaultValue;
		}
	}
	#endregion
}
