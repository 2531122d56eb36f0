using System;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// Class helps invoke events in the Control.
    /// </summary>
#pragma warning disable CC0022 // Should dispose object
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Synchronizer
    {
        #region Methods

        /// <summary>
        /// The action runs only when called off the control's thread; on the owning thread, or with
        /// a null or disposed control, nothing is called.
        /// </summary>
        public static void Synchronize(Control parentControl, Action runMethod)
        {
            // Invoke blocks the caller until the action has finished on the control's thread.
            if (parentControl != null && runMethod != null && !parentControl.IsDisposed && parentControl.InvokeRequired)
                parentControl.Invoke(new MethodInvoker(() => runMethod()));
        }

        /// <summary>
        /// event invocation
        /// </summary>
        /// <param name="parentControl">control to invoke on</param>
        /// <param name="runMethod">method that run</param>
        /// <param name="arg">parameter for transfer</param>
        public static void Synchronize(Control parentControl, Action<object> runMethod, object arg = null)
        {
            // The argument is captured by the lambda and passed unchanged, null by default.
            if (parentControl != null && runMethod != null && !parentControl.IsDisposed && parentControl.InvokeRequired)
                parentControl.Invoke(new MethodInvoker(() => runMethod(arg)));
        }

        /// <summary>
        /// event invocation
        /// </summary>
        /// <param name="parentControl">control to invoke on</param>
        /// <param name="runMethod">method that run</param>
        /// <param name="args">parameters</param>
        public static void Synchronize(Control parentControl, Action<object> runMethod, params object[] args)
        {
            // The whole args array goes to runMethod as one object, not spread into separate
            // values.
            if (parentControl != null && runMethod != null && !parentControl.IsDisposed && parentControl.InvokeRequired)
                parentControl.Invoke(new MethodInvoker(() => runMethod(args)));
        }


        #endregion Methods
    }
#pragma warning restore CC0022 // Should dispose object
}
