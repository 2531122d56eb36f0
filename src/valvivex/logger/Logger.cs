using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EldaBex;

namespace valvivex.logger
{
    /// <summary>
    /// Each call writes one line through Trace naming the calling method and its parameters.
    /// </summary>
    [ComVisible(false)]
    public static class Logger
    {
        public static void Method(params LoggerParams[] p) => Write("Method", null, p);
        public static void MethodAndTrace(params LoggerParams[] p) => Write("MethodAndTrace", null, p);
        public static void Result(params LoggerParams[] p) => Write("Result", null, p);
        public static void ResultAndTrace(params LoggerParams[] p) => Write("ResultAndTrace", null, p);
        public static void BrowserMethod(params LoggerParams[] p) => Write("BrowserMethod", null, p);
        public static void Params(params LoggerParams[] p) => Write("Params", null, p);
        public static void Info(string message, params LoggerParams[] p) => Write("Info", message, p);
        public static void Warning(string message, params LoggerParams[] p) => Write("Warning", message, p);

        /// <summary>
        /// Writes the exception and its inner ones; shows its message when asked and allowed.
        /// </summary>
        public static void Exception(Exception exception, bool show = false)
        {
            for (var e = exception; e != null; e = e.InnerException)
                Write("Exception", e.GetType() + ": " + e.Message, new[] { new LoggerParams("StackTrace", e.StackTrace?.Trim()) });
            if (show && ComStarter.ShowErrorRequested)
                MessageBox.Show(exception.Message);
        }

        private static void Write(string kind, string message, LoggerParams[] p)
        {
            if (!TraceHelper.Zapisovat())
                return;
            var caller = new StackTrace().GetFrames()?.Select(f => f.GetMethod())
                .FirstOrDefault(m => m != null && m.DeclaringType != typeof(Logger));
            string data = string.Join("; ", (p ?? new LoggerParams[0]).Select(x => x?.name + "=" + x?.value));
            Trace.WriteLine($"[EldaBex]|{kind}|{DateTime.Now:s}|{caller?.DeclaringType?.Name}.{caller?.Name}|{message}|{data}");
        }
    }
}
