/*
 * Panel that fills its client area with a linear gradient from FromColor to BackColor at Angle
 * degrees. Changing either gradient property triggers a repaint.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace EldaBex.Controls {
    [ComVisible(false)]
    public class GradientPanel : Panel {
        protected override void OnPaint(PaintEventArgs e) {
            // The gradient is drawn before base.OnPaint, so handlers of the base Paint event draw
            // on top of it. The default angle of 90 runs from FromColor at the top to BackColor at
            // the bottom.
            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, FromColor, BackColor, Angle))
                e.Graphics.FillRectangle(brush, ClientRectangle);
            base.OnPaint(e);
        }

        private Color _fromColor = Color.Transparent;
        public Color FromColor {
            get { return _fromColor; }
            set {
                _fromColor = value;
                // Invalidate queues a repaint, so the new color shows at once.
                Invalidate();
            }
        }

        private float _angle = 90;
        public float Angle {
            get { return _angle; }
            set {
                _angle = value;
                Invalidate();
            }
        }
    }
}
