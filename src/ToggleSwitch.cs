/*
 * Draws a check box as a sliding switch: a pill-shaped track with a round thumb that slides and
 * changes colour between off and on. A float position from 0 (off) to 1 (on) sets the track fill,
 * the outline colour, and the thumb's place, size and colour in OnPaint. OnCheckedChanged starts a
 * timer whose ticks step that position toward the checked state and repaint. When the control has
 * no handle or is hidden, the position snaps instead. The track size follows the font, and
 * GetPreferredSize and OnPaint share the same layout numbers, so the auto-sized control fits what
 * is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WordClock
{
    internal class ToggleSwitch : CheckBox
    {
        private static readonly Color OnColor = Color.FromArgb(0xFF, 0x97, 0x05);
        private static readonly Color OffBorder = Color.FromArgb(0x6E, 0x6E, 0x6E);
        private static readonly Color OffThumb = Color.FromArgb(0x5A, 0x5A, 0x5A);
        private static readonly Color DisabledColor = Color.FromArgb(0xC2, 0xC2, 0xC2);

        /// <summary>
        /// Left margin before the track, leaving room for the focus ring, which is inflated 2
        /// pixels around the track; GetPreferredSize counts it on both sides as the 6.
        /// </summary>
        private const int FocusInset = 3;

        /// <summary>
        /// Thumb position, 0 when off and 1 when on; values in between occur only while the
        /// animation runs.
        /// </summary>
        private float position;
        private bool hover;
        /// <summary>
        /// Ticks every 15 ms, and each tick moves position by 0.2, so a full slide takes five
        /// ticks.
        /// </summary>
        private readonly Timer animation = new Timer { Interval = 15 };

        public ToggleSwitch()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            AutoSize = true;
            Cursor = Cursors.Hand;
            animation.Tick += OnAnimate;
        }

        private Size TrackSize
        {
            get
            {
                // Height is made even: a Font.Height of 15 gives 19, rounded up to 20, for a 40 by
                // 20 track.
                int height = Font.Height + 4;
                height += height % 2;
                return new Size(height * 2, height);
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size track = TrackSize;
            Size text = string.IsNullOrEmpty(Text) ? Size.Empty : TextRenderer.MeasureText(Text, Font);
            // Text is set off by half the track height, matching the text offset in OnPaint; a 40
            // by 20 track and 50-pixel text give a width of 6 + 40 + 10 + 50 plus padding.
            int gap = text.IsEmpty ? 0 : track.Height / 2;
            return new Size(
                6 + track.Width + gap + text.Width + Padding.Horizontal,
                6 + Math.Max(track.Height, text.Height) + Padding.Vertical);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Starts at the resting state without animating.
            position = Checked ? 1f : 0f;
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            // Without a handle or while hidden nothing is seen, so position jumps straight to the
            // new state.
            if (IsHandleCreated && Visible) animation.Start();
            else position = Checked ? 1f : 0f;
        }

        private void OnAnimate(object sender, EventArgs e)
        {
            float target = Checked ? 1f : 0f;
            const float step = .2f;
            // Moves 0.2 toward the target, or lands on it when closer than that; from 0.9 toward 1
            // it snaps to exactly 1, so the equality test below holds and the timer stops.
            position = Math.Abs(target - position) <= step ? target : position + Math.Sign(target - position) * step;
            if (position == target) animation.Stop();
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) animation.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush background = new SolidBrush(BackColor)) g.FillRectangle(background, ClientRectangle);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            Size track = TrackSize;
            float x = Padding.Left + FocusInset;
            float y = (Height - track.Height) / 2f;
            // Offset by half a pixel and shrunk by one, so the 1-pixel outline falls on pixel
            // centres inside the track.
            RectangleF trackRect = new RectangleF(x + 0.5f, y + 0.5f, track.Width - 1f, track.Height - 1f);
            float t = position;
            Color on = Enabled ? OnColor : DisabledColor;
            Color border = Enabled ? OffBorder : DisabledColor;
            Color fill = hover && Enabled ? Blend(BackColor, Color.Black, 0.06f) : BackColor;
            Color thumb = Enabled ? OffThumb : DisabledColor;

            using (GraphicsPath path = Pill(trackRect))
            {
                using (SolidBrush fillBrush = new SolidBrush(Blend(fill, on, t))) g.FillPath(fillBrush, path);
                using (Pen outline = new Pen(Blend(border, on, t), 1f)) g.DrawPath(outline, path);
            }

            // Thumb is 0.5 of track height when off and grows to 0.6 when on; hovering while
            // enabled holds it at 0.6.
            float thumbDiameter = track.Height * (hover && Enabled ? .6f : .5f + .1f * t);
            // Thumb centre runs from half a track height in from the left end to half a track
            // height from the right end; a 40 by 20 track gives 20 pixels of travel.
            float travel = track.Width - track.Height;
            float thumbX = x + track.Height / 2f + t * travel;
            float centreY = y + track.Height / 2f;
            using (SolidBrush thumbBrush = new SolidBrush(Blend(thumb, Color.White, t)))
                g.FillEllipse(thumbBrush, thumbX - thumbDiameter / 2f, centreY - thumbDiameter / 2f, thumbDiameter, thumbDiameter);

            if (Focused && ShowFocusCues)
            {
                RectangleF focus = trackRect;
                // Inflated by 2, the ring stays inside the FocusInset margin.
                focus.Inflate(2, 2);
                using (GraphicsPath path = Pill(focus))
                using (Pen fp = new Pen(ForeColor, 1.5f)) g.DrawPath(fp, path);
            }

            if (!string.IsNullOrEmpty(Text))
            {
                // Text begins half a track height past the track, the same gap GetPreferredSize
                // reserves.
                int textX = (int)(x + track.Width + track.Height / 2);
                Rectangle text = new Rectangle(textX, 0, Width - textX, Height);
                TextRenderer.DrawText(g, Text, Font, text, Enabled ? ForeColor : SystemColors.GrayText,
                    TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
            }
        }

        /// <summary>
        /// Builds a stadium shape from two half-circles whose diameter is the rectangle height,
        /// joined by straight edges when the figure closes; it expects the width to be no less than
        /// the height.
        /// </summary>
        private static GraphicsPath Pill(RectangleF r)
        {
            float d = r.Height;
            GraphicsPath p = new GraphicsPath();
            p.AddArc(r.X, r.Y, d, d, 90, 180);
            p.AddArc(r.Right - d, r.Y, d, d, 270, 180);
            p.CloseFigure();
            return p;
        }

        /// <summary>
        /// Linear per-channel interpolation, where t of 0 gives a and 1 gives b; alpha is not
        /// carried over, so the result is opaque.
        /// </summary>
        private static Color Blend(Color a, Color b, float t)
        {
            return Color.FromArgb(
                (int)Math.Round(a.R + (b.R - a.R) * t),
                (int)Math.Round(a.G + (b.G - a.G) * t),
                (int)Math.Round(a.B + (b.B - a.B) * t));
        }
    }
}
