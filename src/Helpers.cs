using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// Helpers
    /// </summary>
	[ComVisible(false)]
	public static class Helpers
    {
        /// <summary>
        /// SafeCall
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        public static void SafeCall(this Control control, Action action)
        {
            // Off the UI thread the action is queued with BeginInvoke and runs later; on it, the
            // action runs at once.
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// IsNullOrEmpty
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// IsNotNullOrEmpty
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsNotNullOrEmpty(this string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// IsNull
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public static bool IsNull(this object sender)
        {
            return sender == null;
        }

        /// <summary>
        /// IsNotNull
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public static bool IsNotNull(this object sender)
        {
            return sender != null;
        }
    }
}
