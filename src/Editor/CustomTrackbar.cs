/*
 * A trackbar over 0 to 10000 that paints itself: a dark gray groove across its middle and a white
 * 10-pixel marker whose left edge moves in proportion to Value, on a transparent background.
 */
using System.Windows.Forms;
using System.Drawing;

namespace LorneRel.Editor
{
    public class CustomTrackbar : TrackBar
    {
        public CustomTrackbar()
            : base()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.BackColor = Color.Transparent;

            Margin = new Padding(0, 0, 0, 0);

            Height = 16;
            Maximum = 10000;
            Minimum = 0;
            SmallChange = 1;
            LargeChange = 10;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // draw the line bg.
            e.Graphics.FillRectangle(Brushes.DarkGray, new Rectangle(0, Height / 2 - 2, Width, 4));

            // draw the marker
            float xPos;
            Rectangle rcRange = Rectangle.Inflate(ClientRectangle, 0, 0);
            Rectangle TickerSize = new Rectangle(0, 0, 10, Height);
            // Equal bounds would divide by zero below, so the marker stays at the left edge.
            if (Maximum == Minimum)
                xPos = rcRange.Left;
            else
                xPos = ((rcRange.Width - TickerSize.Width) * (Value - Minimum) / (Maximum - Minimum)) + rcRange.Left;

            RectangleF ticker = new RectangleF(xPos, 0, TickerSize.Width, Height);

            e.Graphics.FillRectangle(Brushes.White, ticker);
        }
    }
}
