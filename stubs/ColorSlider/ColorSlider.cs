// Stand-in for the ColorSlider control, which no registry here serves: a small working slider
// with only the members that EldaBex sets. See README.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ColorSlider
{
    public class ColorSlider : Control
    {
        private decimal minimum, maximum = 100, value;

        public ColorSlider()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public event EventHandler ValueChanged;
        public event ScrollEventHandler Scroll;

        public decimal Minimum { get => minimum; set { minimum = value; if (maximum < value) maximum = value; Value = this.value; Invalidate(); } }
        public decimal Maximum { get => maximum; set { maximum = value; if (minimum > value) minimum = value; Value = this.value; Invalidate(); } }

        /// <summary>Kept within Minimum and Maximum; a change raises ValueChanged.</summary>
        public decimal Value
        {
            get => value;
            set
            {
                // Out-of-range values are clamped here; the ColorSlider library throws
                // ArgumentOutOfRangeException for a value outside Minimum and Maximum.
                var v = Math.Max(minimum, Math.Min(maximum, value));
                if (v == this.value) return;
                this.value = v;
                Invalidate();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public decimal SmallChange { get; set; } = 1;
        public decimal LargeChange { get; set; } = 5;
        public decimal ScaleDivisions { get; set; } = 10;
        public decimal ScaleSubDivisions { get; set; } = 5;
        public bool ShowDivisionsText { get; set; }
        public bool ShowSmallScale { get; set; }
        /// <summary>
        /// TickAdd and TickDivide are only stored here and never change the drawn scale text; the
        /// library applies them to the division labels.
        /// </summary>
        public float TickAdd { get; set; }
        public float TickDivide { get; set; } = 1;
        public Color BarInnerColor { get; set; } = Color.Silver;
        public Color BarPenColorTop { get; set; } = Color.Silver;
        public Color BarPenColorBottom { get; set; } = Color.Gray;
        public Color ElapsedInnerColor { get; set; } = Color.Gray;
        public Color ElapsedPenColorTop { get; set; } = Color.Silver;
        public Color ElapsedPenColorBottom { get; set; } = Color.Silver;
        public Color ThumbInnerColor { get; set; } = Color.Silver;
        public Color ThumbPenColor { get; set; } = Color.DimGray;
        public Color TickColor { get; set; } = Color.White;
        public Size BorderRoundRectSize { get; set; } = new Size(8, 8);
        public Size ThumbRoundRectSize { get; set; } = new Size(16, 16);
        public Size ThumbSize { get; set; } = new Size(16, 16);

        private int Middle => ShowDivisionsText ? Height / 3 : Height / 2;

        private Rectangle Bar => new Rectangle(ThumbSize.Width / 2, Middle - 2, Math.Max(1, Width - ThumbSize.Width), 4);

        private int ThumbX => maximum == minimum ? Bar.Left : Bar.Left + (int)((value - minimum) * Bar.Width / (maximum - minimum));

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            var bar = Bar;
            using (var inner = new SolidBrush(BarInnerColor)) g.FillRectangle(inner, bar);
            using (var elapsed = new SolidBrush(ElapsedInnerColor)) g.FillRectangle(elapsed, bar.Left, bar.Top, ThumbX - bar.Left, bar.Height);
            using (var top = new Pen(BarPenColorTop)) g.DrawLine(top, bar.Left, bar.Top, bar.Right, bar.Top);
            using (var bottom = new Pen(BarPenColorBottom)) g.DrawLine(bottom, bar.Left, bar.Bottom, bar.Right, bar.Bottom);
            using (var tick = new Pen(TickColor))
            using (var text = new SolidBrush(ForeColor == BackColor ? Color.DimGray : ForeColor))
                for (int i = 0; ScaleDivisions > 0 && i <= ScaleDivisions; i++)
                {
                    int x = bar.Left + (int)(i * bar.Width / ScaleDivisions);
                    g.DrawLine(tick, x, bar.Bottom + 2, x, bar.Bottom + 5);
                    if (ShowDivisionsText)
                        g.DrawString((minimum + i * (maximum - minimum) / ScaleDivisions).ToString("0"), Font, text, x - 6, bar.Bottom + 4);
                }
            var thumb = new Rectangle(ThumbX - ThumbSize.Width / 2, Middle - ThumbSize.Height / 2, ThumbSize.Width - 1, ThumbSize.Height - 1);
            using (var fill = new SolidBrush(ThumbInnerColor)) g.FillEllipse(fill, thumb);
            using (var pen = new Pen(ThumbPenColor)) g.DrawEllipse(pen, thumb);
            base.OnPaint(e);
        }

        private void MoveTo(decimal v, ScrollEventType type)
        {
            Value = v;
            Scroll?.Invoke(this, new ScrollEventArgs(type, (int)value));
        }

        private decimal ValueAt(int x) =>
            Bar.Width <= 0 ? minimum : Math.Round(minimum + (maximum - minimum) * Math.Max(0, Math.Min(Bar.Width, x - Bar.Left)) / Bar.Width);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left) MoveTo(ValueAt(e.X), ScrollEventType.ThumbTrack);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left) MoveTo(ValueAt(e.X), ScrollEventType.ThumbTrack);
        }

        protected override bool IsInputKey(Keys keyData) =>
            keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left: case Keys.Down: MoveTo(value - SmallChange, ScrollEventType.SmallDecrement); break;
                case Keys.Right: case Keys.Up: MoveTo(value + SmallChange, ScrollEventType.SmallIncrement); break;
                case Keys.PageDown: MoveTo(value - LargeChange, ScrollEventType.LargeDecrement); break;
                case Keys.PageUp: MoveTo(value + LargeChange, ScrollEventType.LargeIncrement); break;
                case Keys.Home: MoveTo(minimum, ScrollEventType.First); break;
                case Keys.End: MoveTo(maximum, ScrollEventType.Last); break;
            }
        }
    }
}
