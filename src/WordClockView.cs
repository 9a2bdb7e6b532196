/*
 * Draws a word clock whose letters light up for the current time, with changed cells fading
 * between their old and new brightness. Rebuild, run when settings are assigned or the control is
 * resized, discards all bitmaps, lays out the grid, sizes the font and renders a base layer plus
 * one sprite per distinct letter. Each timer tick asks the language which letters and corner dots
 * are lit and invalidates only the cells whose level changes. OnPaint then blits the base layer
 * and every visible sprite at its current level. Tick, paint and invalidation share the from/to
 * level arrays, the fade start time and cellRects, which index letters row by row and then the
 * four dots.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace WordClock
{
    // Renders the word grid from pre-rendered bitmaps: a base layer holding the background
    // and the unlit letters, plus one sprite per letter and one for the minute dots. Painting
    // is the base layer plus one faded blit per lit cell.
    internal class WordClockView : Control
    {
        /// <summary>
        /// Length of one fade in milliseconds; Level eases over this span and OnTick ends the fade
        /// once it has passed.
        /// </summary>
        private const double FadeMs = 1400.0;
        /// <summary>
        /// Space left around the letters for the corner dots, as a fraction of a cell.
        /// </summary>
        private const double DotMargin = 0.9;
        /// <summary>
        /// Extra room on each side of a cell, as a fraction of a cell, so a sprite's blurred glow
        /// is not clipped at its edges.
        /// </summary>
        private const double GlowPad = 0.35;
        /// <summary>
        /// Drift amplitude as a fraction of the smaller control side, e.g. 0.012 × 800 = 9.6, so up
        /// to about 10 px; the two periods are in seconds.
        /// </summary>
        private const double ShiftAmount = 0.012;
        private const double ShiftPeriodX = 173;
        private const double ShiftPeriodY = 241;

        private Settings settings = new Settings();
        private readonly Timer timer = new Timer();

        /// <summary>
        /// Fade state: from and to hold one level from 0 to 1 per entry of cellRects, and Level
        /// blends them while fading is set.
        /// </summary>
        private DateTime fadeStart;
        private bool fading;
        /// <summary>
        /// Lit pattern as a '0'/'1' string, compared on each tick to spot a change in the lit set.
        /// </summary>
        private string litKey;
        private float[] from = new float[0];
        private float[] to = new float[0];

        private Bitmap baseLayer;
        /// <summary>
        /// Sprite rectangles relative to baseLayer's top-left; add origin + offset to get control
        /// coordinates.
        /// </summary>
        private Rectangle[] cellRects = new Rectangle[0];
        private readonly Dictionary<char, Bitmap> sprites = new Dictionary<char, Bitmap>();
        /// <summary>
        /// Top-left of baseLayer that centres the grid in the control; offset is the drift added to
        /// it.
        /// </summary>
        private Point origin;
        private Point offset;
        private Bitmap dotSprite;
        private int spriteSize;
        private int dotSpriteSize;

        private FontFamily family;
        private FontStyle fontStyle;
        private float emSize;

        private TrialCaption trial;

        public WordClockView()
        {
            // Opaque skips background erasing, which is why OnPaint fills its clip itself; double
            // buffering hides the sprite blits.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Idle poll rate; OnTick drops this to 15 ms while a fade runs.
            timer.Interval = 200;
            timer.Tick += OnTick;
        }

        public Settings Settings
        {
            get { return settings; }
            // Assigning always rebuilds layout and bitmaps, while changes made through the
            // getter's object trigger no rebuild.
            set { settings = value.Clone(); Rebuild(); }
        }

        public bool Watermark
        {
            get { return trial != null; }
            set
            {
                // Setting the current value again is a no-op, so the caption is never created
                // twice or disposed while null.
                if (value == Watermark) return;
                if (value)
                {
                    trial = new TrialCaption(this);
                }
                else
                {
                    trial.Dispose();
                    trial = null;
                }
                Invalidate();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The timer starts only once a handle exists, so ticks never invalidate a control that
            // cannot paint yet.
            timer.Start();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (trial != null) trial.Resize();
            // Layout, font size and drift amplitude all depend on Width and Height, so every
            // resize rebuilds the bitmaps.
            Rebuild();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
                ClearBitmaps();
                if (family != null) family.Dispose();
                if (trial != null) trial.Dispose();
            }
            base.Dispose(disposing);
        }

        // -- State -----------------------------------------------------------------------

        private void Rebuild()
        {
            // Clearing first means that if ComputeLayout returns early for a tiny control,
            // baseLayer stays null and both painting and ticking skip the grid.
            ClearBitmaps();
            fading = false;
            DateTime now = DateTime.Now;
            bool[] lit = CurrentLit(now);
            litKey = Key(lit);
            to = Levels(lit);
            // from = to with fading cleared shows the current time at once, with no fade after a
            // rebuild.
            from = to;
            offset = DriftOffset(now);
            ComputeLayout();
            Invalidate();
        }

        private bool[] CurrentLit(DateTime now)
        {
            return settings.Language.Lit(now.Hour, now.Minute, settings.ShowPrefix, settings.MinuteDots);
        }

        private static string Key(bool[] lit)
        {
            // E.g. lit = {true, false, true} gives "101".
            System.Text.StringBuilder s = new System.Text.StringBuilder(lit.Length);
            foreach (bool b in lit) s.Append(b ? '1' : '0');
            return s.ToString();
        }

        private static float[] Levels(bool[] lit)
        {
            float[] values = new float[lit.Length];
            for (int i = 0; i < lit.Length; i++) values[i] = lit[i] ? 1f : 0f;
            return values;
        }

        private Point DriftOffset(DateTime now)
        {
            // t is seconds since midnight; the different X and Y periods trace a slow Lissajous
            // path instead of a straight line.
            if (!settings.Shift) return Point.Empty;
            double amount = ShiftAmount * Math.Min(Width, Height);
            double t = (now - now.Date).TotalSeconds;
            return new Point(
                (int)Math.Round(amount * Math.Sin(2 * Math.PI * t / ShiftPeriodX)),
                (int)Math.Round(amount * Math.Sin(2 * Math.PI * t / ShiftPeriodY)));
        }

        // -- Layout and glyphs -------------------------------------------------------------

        private void ComputeLayout()
        {
            Language lang = settings.Language;
            int columns = lang.Columns;
            int rows = lang.Rows.Length;
            // Worked example: SizePercent 100, a 1200 × 800 control, 11 columns and 10 rows give
            // min(1200 × 0.94 / 12.8, 800 × 0.94 / 11.8) = min(88.1, 63.7), so cell is 63.7 px.
            // The extra 1.8 cells leave room for the dot margins.
            double extent = settings.SizePercent / 100.0 * 0.94;
            double cell = Math.Min(Width * extent / (columns + 1.8), Height * extent / (rows + 1.8));
            // Below 4 px the grid is not drawn; the arrays from the previous layout are kept.
            if (cell < 4) return;

            // Continuing the example: margin = 57, the grid is 701 + 114 = 815 px wide, pad = 23,
            // and spriteSize = 64 + 46 = 110.
            int margin = (int)Math.Round(cell * DotMargin);
            int gridW = (int)Math.Round(columns * cell) + 2 * margin;
            int gridH = (int)Math.Round(rows * cell) + 2 * margin;
            origin = new Point((Width - gridW) / 2, (Height - gridH) / 2);
            int pad = (int)Math.Ceiling(cell * GlowPad);
            int cellSize = (int)Math.Ceiling(cell);
            spriteSize = cellSize + 2 * pad;

            // Four slots after the letters hold the corner dots.
            cellRects = new Rectangle[rows * columns + 4];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    // Each rectangle is shifted up and left by pad and is spriteSize square, so it
                    // matches the sprite bitmap one to one.
                    int cx = margin + (int)Math.Round(c * cell);
                    int cy = margin + (int)Math.Round(r * cell);
                    cellRects[r * columns + c] =
                        new Rectangle(cx - pad, cy - pad, spriteSize, spriteSize);
                }
            }

            // In the example the radius is 5.4 px, so dotSpriteSize = 2 × (6 + 23) = 58.
            float dotRadius = (float)(cell * 0.085);
            dotSpriteSize = 2 * ((int)Math.Ceiling(dotRadius) + pad);
            // Dot centres sit half a margin in from each corner, in the order top-left, top-right,
            // bottom-right, bottom-left.
            PointF[] corners = new PointF[]
            {
                new PointF(margin / 2f, margin / 2f),
                new PointF(gridW - margin / 2f, margin / 2f),
                new PointF(gridW - margin / 2f, gridH - margin / 2f),
                new PointF(margin / 2f, gridH - margin / 2f),
            };
            int cornerBase = rows * columns;
            for (int k = 0; k < 4; k++)
            {
                cellRects[cornerBase + k] = new Rectangle(
                    (int)Math.Round(corners[k].X - dotSpriteSize / 2f),
                    (int)Math.Round(corners[k].Y - dotSpriteSize / 2f),
                    dotSpriteSize, dotSpriteSize);
            }

            // The font must be sized before either rendering step, because both build glyph paths
            // from emSize.
            SetupFont(cell);
            RenderBase(lang, gridW, gridH, dotRadius);
            RenderSprites(lang, dotRadius);
        }

        // Sizes the font by measured glyph extents rather than by typographic metrics.
        private void SetupFont(double cell)
        {
            if (family != null) family.Dispose();
            family = CreateFamily(settings.FontName);
            fontStyle = settings.FontBold ? FontStyle.Bold : FontStyle.Regular;
            // If the requested style is missing, fall back to Regular, and failing that to Bold.
            if (!family.IsStyleAvailable(fontStyle))
            {
                fontStyle = family.IsStyleAvailable(FontStyle.Regular) ? FontStyle.Regular : FontStyle.Bold;
            }
            // Glyphs are measured at em 100 and scaled afterwards, since path bounds grow linearly
            // with em size.
            RectangleF capBox = PathBounds("E", 100);
            RectangleF wBox = PathBounds("W", 100);
            RectangleF mBox = PathBounds("M", 100);
            float width = Math.Max(wBox.Width, mBox.Width);
            // Guards against a family whose test glyphs produce empty paths, which would otherwise
            // divide by zero below.
            if (capBox.Height <= 0 || width <= 0)
            {
                capBox = new RectangleF(0, 0, 70, 70);
                width = 80;
            }
            // Worked example: with E 70 units tall, W 90 units wide and a 63.7 px cell, min(0.437,
            // 0.524) gives emSize 43.7, so E fills 48% of the cell height and no W or M exceeds
            // 74% of its width.
            emSize = 100f * (float)Math.Min(cell * 0.48 / capBox.Height, cell * 0.74 / width);
        }

        private static FontFamily CreateFamily(string name)
        {
            // Constructing a FontFamily for a font that is not installed throws ArgumentException,
            // so the candidates are tried in turn and null or empty names are skipped.
            string[] candidates = new string[] { name, "Bahnschrift", "Segoe UI", "Arial" };
            foreach (string candidate in candidates)
            {
                if (string.IsNullOrEmpty(candidate)) continue;
                try
                {
                    return new FontFamily(candidate);
                }
                catch (ArgumentException)
                {
                }
            }
            // Reached only when every named candidate failed.
            return new FontFamily(GenericFontFamilies.SansSerif);
        }

        private RectangleF PathBounds(string text, float em)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(text, family, (int)fontStyle, em, PointF.Empty, StringFormat.GenericTypographic);
                // Bounds are in the path's own units, measured from the origin at which the string
                // was added.
                return path.GetBounds();
            }
        }

        // Each glyph is centred horizontally by its own bounds and vertically by the bounds
        // of "E", so all letters share one line.
        private GraphicsPath GlyphPath(char ch, RectangleF box)
        {
            GraphicsPath path = new GraphicsPath(FillMode.Winding);
            path.AddString(ch.ToString(), family, (int)fontStyle, emSize, PointF.Empty, StringFormat.GenericTypographic);
            RectangleF bounds = path.GetBounds();
            RectangleF reference = PathBounds("E", emSize);
            // Rounding to whole pixels keeps the base layer and the sprite glyphs on the same
            // pixel grid.
            float dx = (float)Math.Round(box.X + (box.Width - bounds.Width) / 2f);
            float dy = (float)Math.Round(box.Y + (box.Height - reference.Height) / 2f);
            using (Matrix m = new Matrix())
            {
                // Moves the glyph's left edge to dx and the top of "E" to dy; letters taller or
                // lower than E extend past that line.
                m.Translate(dx - bounds.Left, dy - reference.Top);
                path.Transform(m);
            }
            return path;
        }

        private void RenderBase(Language lang, int w, int h, float dotRadius)
        {
            // Premultiplied ARGB draws faster when blitted in OnPaint.
            baseLayer = new Bitmap(w, h, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(baseLayer))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(settings.Dimmed(settings.BackgroundColor));
                // With no unlit letters, the base layer holds only the background; returning
                // inside using still disposes the Graphics.
                if (settings.UnlitPercent == 0) return;

                using (SolidBrush brush = new SolidBrush(settings.Dimmed(settings.UnlitColor)))
                {
                    int columns = lang.Columns;
                    for (int r = 0; r < lang.Rows.Length; r++)
                    {
                        for (int c = 0; c < columns; c++)
                        {
                            // The box passed here is the padded cell rectangle, the same size as a
                            // sprite, so a lit sprite lands exactly over its unlit letter.
                            Rectangle rect = cellRects[r * columns + c];
                            using (GraphicsPath path = GlyphPath(lang.Rows[r][c], rect))
                            {
                                g.FillPath(brush, path);
                            }
                        }
                    }
                    // Unlit dots are drawn only when minute dots are enabled.
                    if (settings.MinuteDots)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            Rectangle rect = cellRects[lang.Rows.Length * columns + k];
                            g.FillEllipse(brush,
                                rect.X + rect.Width / 2f - dotRadius, rect.Y + rect.Height / 2f - dotRadius,
                                dotRadius * 2f, dotRadius * 2f);
                        }
                    }
                }
            }
        }

        private bool UseGlow
        {
            get
            {
                // Glow only when the lit colour is clearly brighter than the background, e.g.
                // white on black gives 1.0 against 0.15; a halo on a light background would not
                // read as light.
                return settings.GlowPercent > 0 &&
                       Luminance(settings.LitColor) > Luminance(settings.BackgroundColor) + 0.15;
            }
        }

        private static double Luminance(Color c)
        {
            // Weighted sum of the 8-bit channels, giving a value from 0 to 1.
            return (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255.0;
        }

        private void RenderSprites(Language lang, float dotRadius)
        {
            Color colour = settings.Dimmed(settings.LitColor);
            foreach (string row in lang.Rows)
            {
                foreach (char ch in row)
                {
                    // Letters repeat across the grid, so each character is rendered only once and
                    // shared by every cell showing it.
                    if (sprites.ContainsKey(ch)) continue;
                    // The delegate is called inside RenderSprite before the next iteration, so it
                    // always draws the current ch.
                    sprites[ch] = RenderSprite(spriteSize, colour, delegate(Graphics g, Brush brush)
                    {
                        using (GraphicsPath path = GlyphPath(ch, new RectangleF(0, 0, spriteSize, spriteSize)))
                        {
                            g.FillPath(brush, path);
                        }
                    });
                }
            }
            dotSprite = RenderSprite(dotSpriteSize, colour, delegate(Graphics g, Brush brush)
            {
                float centre = dotSpriteSize / 2f;
                g.FillEllipse(brush, centre - dotRadius, centre - dotRadius, dotRadius * 2f, dotRadius * 2f);
            });
        }

        // One cell's glyph: when glow is on, the blurred halo is drawn at near full strength,
        // then once more at half strength, and finally the crisp ink at full strength.
        private Bitmap RenderSprite(int size, Color colour, Action<Graphics, Brush> draw)
        {
            Bitmap bmp = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            using (SolidBrush brush = new SolidBrush(colour))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                // UseGlow is read here during the rebuild, so glow settings take effect only on
                // the next rebuild.
                if (UseGlow)
                {
                    using (Bitmap shape = new Bitmap(size, size, PixelFormat.Format32bppPArgb))
                    {
                        using (Graphics shapeG = Graphics.FromImage(shape))
                        {
                            shapeG.SmoothingMode = SmoothingMode.AntiAlias;
                            shapeG.Clear(Color.Transparent);
                            draw(shapeG, brush);
                        }
                        // Blur factor is size / 12, clamped to 2..7: a 110 px sprite gives 9 and
                        // is clamped to 7, while a 30 px sprite gives 2.
                        using (Bitmap blurred = Blur(shape, Math.Max(2, Math.Min(7, size / 12))))
                        {
                            float strength = settings.GlowPercent / 100f;
                            DrawFaded(g, blurred, new Rectangle(0, 0, size, size), 0.90f * strength);
                            DrawFaded(g, blurred, new Rectangle(0, 0, size, size), 0.50f * strength);
                        }
                    }
                }
                draw(g, brush);
            }
            return bmp;
        }

        // Blurs by scaling the bitmap down by the given factor and back up to its size.
        private static Bitmap Blur(Bitmap src, int factor)
        {
            int w = src.Width;
            int h = src.Height;
            // E.g. 110 px with factor 7 shrinks to 15 × 15, and the result is never smaller than 2
            // × 2.
            int sw = Math.Max(2, w / factor);
            int sh = Math.Max(2, h / factor);
            using (Bitmap small = new Bitmap(sw, sh, PixelFormat.Format32bppPArgb))
            {
                using (Graphics g = Graphics.FromImage(small))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.Clear(Color.Transparent);
                    g.DrawImage(src, new Rectangle(0, 0, sw, sh), 0, 0, w, h, GraphicsUnit.Pixel);
                }
                Bitmap result = new Bitmap(w, h, PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(result))
                using (ImageAttributes attrs = new ImageAttributes())
                {
                    // Mirrored wrapping stops bicubic sampling from pulling in transparent pixels
                    // past the bitmap edges during upscaling.
                    attrs.SetWrapMode(WrapMode.TileFlipXY);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.Clear(Color.Transparent);
                    g.DrawImage(small, new Rectangle(0, 0, w, h), 0, 0, sw, sh, GraphicsUnit.Pixel, attrs);
                }
                return result;
            }
        }

        private static void DrawFaded(Graphics g, Bitmap bmp, Rectangle dest, float alpha)
        {
            // Near full opacity, the plain overload skips building a colour matrix.
            if (alpha >= 0.999f)
            {
                g.DrawImage(bmp, dest, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
                return;
            }
            using (ImageAttributes attrs = new ImageAttributes())
            {
                ColorMatrix matrix = new ColorMatrix();
                // An identity matrix with Matrix33 scaled multiplies only the alpha channel, e.g.
                // alpha 0.5 halves each pixel's opacity.
                matrix.Matrix33 = alpha;
                attrs.SetColorMatrix(matrix);
                g.DrawImage(bmp, dest, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attrs);
            }
        }

        // -- Animation ----------------------------------------------------------------------

        private void OnTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            if (trial != null) trial.Tick();
            // Without a base layer there is no layout to invalidate.
            if (baseLayer == null) return;

            Point next = DriftOffset(now);
            if (next != offset)
            {
                offset = next;
                // Drift moves the whole grid, so the entire control is repainted.
                Invalidate();
            }

            bool[] lit = CurrentLit(now);
            string key = Key(lit);
            if (key != litKey)
            {
                float[] target = Levels(lit);
                // Starting from the live blend lets a change that arrives mid-fade continue
                // smoothly instead of jumping.
                float[] live = CurrentLevels(now);
                // With animation off, from equals target, so Level returns target at once and
                // fading stays false.
                from = settings.Animate ? live : target;
                to = target;
                fadeStart = now;
                fading = settings.Animate;
                litKey = key;
                // Only cells whose shown level differs from the new target are repainted.
                InvalidateChanged(live, target);
            }
            else if (fading)
            {
                InvalidateChanged(from, to);
                // The last invalidation is queued before fading is cleared, so its paint happens
                // with from = to and shows exact final levels.
                if ((now - fadeStart).TotalMilliseconds >= FadeMs)
                {
                    fading = false;
                    from = to;
                }
            }
            // The fast rate applies only while a fade runs, keeping idle CPU use low.
            timer.Interval = fading ? 15 : 200;
        }

        private float[] CurrentLevels(DateTime now)
        {
            float[] values = new float[to.Length];
            for (int i = 0; i < values.Length; i++) values[i] = Level(i, now);
            return values;
        }

        private float Level(int i, DateTime now)
        {
            // Indices beyond from are shown at their target level.
            if (!fading || i >= from.Length) return to[i];
            double k = Math.Min(1.0, (now - fadeStart).TotalMilliseconds / FadeMs);
            // Smoothstep easing: at 350 ms, k = 0.25 becomes 0.156, so a cell fading from 0 to 1
            // is at 0.156 there.
            k = k * k * (3 - 2 * k);
            return (float)(from[i] + (to[i] - from[i]) * k);
        }

        private void InvalidateChanged(float[] a, float[] b)
        {
            for (int i = 0; i < b.Length && i < cellRects.Length; i++)
            {
                // Entries missing from a count as changed.
                if (i >= a.Length || a[i] != b[i])
                {
                    Rectangle rect = cellRects[i];
                    // cellRects are relative to the grid, so they are shifted by origin and drift
                    // before invalidating.
                    rect.Offset(origin.X + offset.X, origin.Y + offset.Y);
                    Invalidate(rect);
                }
            }
        }

        // -- Painting -------------------------------------------------------------------------

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle clip = e.ClipRectangle;
            using (SolidBrush back = new SolidBrush(settings.Dimmed(settings.BackgroundColor)))
            {
                // Required because the Opaque style skips background erasing; only the clip is
                // filled.
                g.FillRectangle(back, clip);
            }
            // The caption is drawn before the grid, so the grid paints over it where they overlap.
            if (trial != null) trial.Draw(g, clip, settings.Dimmed(settings.LitColor));
            if (baseLayer == null) return;

            // Sprites are drawn at their own pixel size, so nearest-neighbour sampling is enough
            // and costs least.
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.CompositingQuality = CompositingQuality.HighSpeed;
            int ox = origin.X + offset.X;
            int oy = origin.Y + offset.Y;

            Rectangle gridRect = new Rectangle(ox, oy, baseLayer.Width, baseLayer.Height);
            Rectangle visible = Rectangle.Intersect(clip, gridRect);
            if (visible.Width > 0 && visible.Height > 0)
            {
                // Only the part of the base layer inside the clip is copied, with the source
                // offset into the bitmap.
                g.DrawImage(baseLayer, visible,
                    visible.X - ox, visible.Y - oy, visible.Width, visible.Height, GraphicsUnit.Pixel);
            }

            Language lang = settings.Language;
            int cells = lang.Rows.Length * lang.Columns;
            DateTime now = DateTime.Now;
            for (int i = 0; i < to.Length && i < cellRects.Length; i++)
            {
                float a = Level(i, now);
                // Levels at or below 0.004 are about one step out of 255 and would not show.
                if (a <= 0.004f) continue;
                Rectangle dest = cellRects[i];
                dest.Offset(ox, oy);
                if (!dest.IntersectsWith(clip)) continue;
                Bitmap sprite;
                // Indices past the letter cells are the four corner dots.
                if (i >= cells)
                {
                    sprite = dotSprite;
                }
                else if (!sprites.TryGetValue(lang.Rows[i / lang.Columns][i % lang.Columns], out sprite))
                {
                    continue;
                }
                DrawFaded(g, sprite, dest, a);
            }
        }

        private void ClearBitmaps()
        {
            // Leaves every bitmap reference null or empty, which painting and ticking use as the
            // no-layout state.
            foreach (Bitmap sprite in sprites.Values) sprite.Dispose();
            sprites.Clear();
            if (dotSprite != null) dotSprite.Dispose();
            dotSprite = null;
            if (baseLayer != null) baseLayer.Dispose();
            baseLayer = null;
        }
    }
}
