/*
 * Custom-drawn horizontal progress bar with a centered caption. Every setter routes through
 * SetValues, which clamps and stores the three values and then invalidates, so OnPaint always sees
 * current within 0..total and a non-null caption. OnPaint uses the visual-style renderer when it
 * is supported and otherwise draws a plain outlined box with a green fill.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    public class CaptionedProgressBar : UserControl
    {
        public CaptionedProgressBar()
        {
            InitializeComponent();

            // Double buffering with all painting in WM_PAINT avoids flicker from the full repaint,
            // and ResizeRedraw repaints the whole bar when its size changes so the fill and the
            // centered caption stay in proportion.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public double Total
        {
            get { return _total; }
            // Passing the new total with the stored current means a total below current is raised
            // to it: with Current 50, setting Total to 10 leaves Total at 50.
            set { SetValues(_current, value, _caption); }
        }

        public double Current
        {
            get { return _current; }
            set { SetValues(value, _total, _caption); }
        }

        public string Caption
        {
            get { return _caption != null ? _caption : ""; }
            set { SetValues(_current, _total, value); }
        }

        public void SetValues(double current, double total, string caption)
        {
            if (current < 0.0)
            {
                current = 0.0;
            }

            if (total < 0.0)
            {
                total = 0.0;
            }

            // Clamping order matters: negatives go to zero first, then total grows to cover
            // current. SetValues(150, 100, null) stores 150, 150 and an empty caption, drawing a
            // full bar.
            if (total < current)
            {
                total = current;
            }

            if (caption == null)
            {
                caption = "";
            }

            _current = current;
            _total = total;
            _caption = caption;

            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // A total of zero, reached only when current is also zero, draws an empty bar instead
            // of dividing by zero.
            double progress = _total == 0.0 ? 0.0 : _current / _total;

            var graphics = pe.Graphics;

            if (ProgressBarRenderer.IsSupported)
            {
                ProgressBarRenderer.DrawHorizontalBar(graphics, ClientRectangle);

                ProgressBarRenderer.DrawHorizontalChunks(graphics, new Rectangle(
                    ClientRectangle.X + 1,
                    ClientRectangle.Y + 1,
                    (int)((ClientRectangle.Width - 2) * progress),
                    ClientRectangle.Height - 2));
            }
            else
            {
                var fullRect = new Rectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
                var progressRect = new Rectangle(fullRect.X + 1, fullRect.Y + 1, (int)((fullRect.Width - 1) * progress), fullRect.Height - 1);

                graphics.DrawRectangle(SystemPens.WindowText, fullRect);
                graphics.FillRectangle(SystemBrushes.Window, fullRect.X + 1, fullRect.Y + 1, fullRect.Width - 1, fullRect.Height - 1);
                graphics.FillRectangle(Brushes.Chartreuse, progressRect);
            }

            // text

            var captionSize = graphics.MeasureString(_caption, SystemFonts.DefaultFont);
            var captionPos = new PointF(
                ClientRectangle.Width / 2f - captionSize.Width / 2f,
                ClientRectangle.Height / 2f - captionSize.Height / 2f);
            graphics.DrawString(_caption, SystemFonts.DefaultFont, SystemBrushes.WindowText, captionPos.X, captionPos.Y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
        }

        private System.ComponentModel.IContainer components;
        private double _current;
        private double _total = 100;
        private string _caption = "";
    }
}
