/*
 * Places and draws a faint text caption in one corner of an owner control, choosing the corner
 * from the current minute so the caption moves over time. Resize rebuilds the font and the
 * measured text size from the owner's size, and must run again whenever the owner resizes. Bounds
 * turns that size and the corner into a rectangle. The owner calls Tick periodically, which
 * repaints the old and new rectangles when the corner changes, and calls Draw from its paint
 * handler.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace WordClock
{
    // Trial-only decoration: a small caption that hops between the four
    // corners, one step every two minutes.
    internal sealed class TrialCaption : IDisposable
    {
        private const string Text = "Word Clock trial  ·  studio.example";
        private const int MinutesPerCorner = 2;

        private readonly Control owner;
        private Font font;
        private Size size;
        private int corner; // 0 right-bottom, 1 left-bottom, 2 left-top, 3 right-top

        public TrialCaption(Control owner)
        {
            this.owner = owner;
            Resize();
        }

        public void Resize()
        {
            if (font != null) font.Dispose();

            // ~2.2% of the shorter dimension, never below 9 pixels.
            float pixels = Math.Max(9f, Math.Min(owner.Width, owner.Height) * .022f);
            // A 1000 by 600 owner gives 13.2 pixels; a 300 by 200 owner gives 4.4, raised to 9.
            font = new Font("Segoe UI", pixels, FontStyle.Regular, GraphicsUnit.Pixel);

            // A 1 by 1 bitmap supplies a Graphics for measuring, so sizing does not need the
            // owner's paint context.
            using (Bitmap sizing = new Bitmap(1, 1))
            using (Graphics measure = Graphics.FromImage(sizing))
                size = Size.Ceiling(measure.MeasureString(Text, font));

            corner = CornerAt(DateTime.Now);
        }

        public Rectangle Bounds
        {
            get
            {
                // Margin is 0.8 of the text height, kept from both edges of the chosen corner.
                int margin = (int)Math.Round(size.Height * .8);
                int x = corner == 1 || corner == 2 ? margin : owner.Width - margin - size.Width;
                int y = corner >= 2 ? margin : owner.Height - margin - size.Height;
                return new Rectangle(x, y, size.Width, size.Height);
            }
        }

        public void Tick()
        {
            int next = CornerAt(DateTime.Now);
            if (next == corner) return;

            // The old area is invalidated before the corner changes and the new area after it, so
            // the caption is erased at one place and drawn at the other.
            owner.Invalidate(Bounds);
            corner = next;
            owner.Invalidate(Bounds);
        }

        public void Draw(Graphics g, Rectangle clip, Color colour)
        {
            Rectangle bounds = Bounds;
            if (!bounds.IntersectsWith(clip)) return;

            // The transform is reset so the caption sits at device coordinates whatever transform
            // the owner has set, and the saved state is restored afterwards.
            GraphicsState state = g.Save();
            g.ResetTransform();

            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            // An alpha of 140 out of 255 leaves the caption partly transparent over what lies
            // beneath.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(140, colour)))
                g.DrawString(Text, font, brush, bounds.Location);

            g.Restore(state);
        }

        // The corner is a function of the time only.
        private static int CornerAt(DateTime now)
        {
            // Each corner lasts two minutes and the cycle repeats every eight; minute 37 gives 18
            // % 4 = 2, the left-top corner.
            return now.Minute / MinutesPerCorner % 4;
        }

        public void Dispose()
        {
            if (font != null) font.Dispose();
        }
    }
}
