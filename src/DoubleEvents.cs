using System;
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// Argumenty události nesoucí hodnotu typu double.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DoubleEvents : EventArgs
    {
        public DoubleEvents(double value)
        {
            Value = value;
        }

        /// <summary>
        /// The value is read-only and is set once by the constructor.
        /// </summary>
        public double Value { get; }
    }
}
