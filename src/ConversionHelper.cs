using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// Converts stored preference values to and from text in the invariant culture.
    /// </summary>
    [ComVisible(false)]
    public static class ConversionHelper
    {
        public static string ToString(float value) => value.ToString("R", CultureInfo.InvariantCulture);

        public static float ToSingle(string value) => float.Parse(value, CultureInfo.InvariantCulture);

        public static string ToString(Rectangle value) => string.Join(",", value.X, value.Y, value.Width, value.Height);

        public static Rectangle ToRectangle(string value)
        {
            int[] p = value.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Rectangle(p[0], p[1], p[2], p[3]);
        }

        public static string ToString(FormWindowState value) => value.ToString();

        public static FormWindowState ToFormWindowState(string value) => (FormWindowState)Enum.Parse(typeof(FormWindowState), value);
    }
}
