using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// Pomocná třída pro trasování.
    /// </summary>
    [ComVisible(false)]
    public static class TraceHelper
    {
        /// <summary>
        /// The switch is named "EldaBex" and defaults to "1", so tracing is on unless
        /// configuration disables it.
        /// </summary>
        private static BooleanSwitch ssIntf { get; set; } = new BooleanSwitch("EldaBex", "Protokoluje VALVIVEX Browser", "1");

        /// <summary>
        /// Vrací, jestli se má zapisovat trasování.
        /// </summary>
        /// <returns>True/False.</returns>
        public static bool Zapisovat()
        {
            return ssIntf.Enabled;
        }

        /// <summary>
        /// Zapisuje informační hlášku do traceru.
        /// </summary>
        /// <param name="holder">Objekt který obsahuje hlášku.</param>
        /// <param name="sign">Označení vysloveně v tomto modulu (pochopitelné i pro programátora v AISu).</param>
        /// <param name="message">Zpráva.</param>
        /// <param name="data">Data, pokud existují.</param>
        public static void Loguj(Object holder, string sign, string message, string data)
        {
            if (Zapisovat())
            {
                var builder = new StringBuilder();
                builder.Append("[EldaBex]");
                builder.Append("|");
                // A null holder is written as "???" so the line layout stays the same.
                string holderType = "???";
                if (holder != null)
                {
                    holderType = holder.GetType().ToString();
                }
                builder.Append(holderType);
                builder.Append("|");
                // The "s" format gives a sortable local time without a time zone, for example
                // "2000-01-31T13:45:00".
                builder.Append(DateTime.Now.ToString("s"));
                builder.Append("|");
                builder.Append(sign);
                // The sign and the message are joined with no separator, so the sign should carry
                // its own delimiter.
                builder.Append(message);
                if (!string.IsNullOrEmpty(data))
                {
                    builder.Append("|");
                    builder.Append(data);
                }
                Trace.WriteLine(builder.ToString());
            }
        }

        /// <summary>
        /// Zpracovává chybové hlášky.
        /// </summary>
        /// <param name="holder">Objekt který obsahuje hlášku.</param>
        /// <param name="sign">Označení vysloveně v tomto modulu (pochopitelné i pro programátora v AISu).</param>
        /// <param name="message">Zpráva.</param>
        /// <param name="e">Exception.</param>
        public static void Loguj(Object holder, string sign, string message, Exception e)
        {
            // A null exception is still logged, with a note in its place, instead of throwing.
            if (e == null)
            {
                Loguj(holder, sign, message, "Není předána exception");
                return;
            }
            var builder = new StringBuilder();
            builder.Append(e.GetType().ToString());
            builder.Append("|");
            builder.Append(e.Message);
            builder.Append("|");
            if (e.StackTrace != null)
            {
                builder.Append(e.StackTrace.Trim());
            }
            Loguj(holder, sign, message, builder.ToString());
            if (e.InnerException != null)
            {
                // Inner exceptions are logged recursively, each one with "|InnerException" added
                // to the message again, so nesting depth shows in the text.
                Loguj(holder, sign, message + "|InnerException", e.InnerException);
            }
        }
    }
}
