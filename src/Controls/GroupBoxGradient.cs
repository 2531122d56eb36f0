/*
 * GroupBox that paints a FromColor-to-BackColor linear gradient before base painting draws its
 * frame and caption.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace EldaBex.Controls {
    [ComVisible(false)]
    public class GroupBoxGradient : GroupBox {
        protected override void OnPaint(PaintEventArgs e) {
            using (var brush = new LinearGradientBrush(ClientRectangle, FromColor, BackColor, Angle))
                e.Graphics.FillRectangle(brush, ClientRectangle);
            base.OnPaint(e);
        }

        /// <summary>
        /// These setters do not invalidate, so a change appears only on the next repaint. Angle
        /// defaults to 0, which gives a left-to-right gradient.
        /// </summary>
        public Color FromColor { get; set; } = Color.Empty;
        public float Angle { get; set; }
    }
}
