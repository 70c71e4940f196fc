/*
 * Collects shared GDI+ drawing helpers for the custom controls: rounded-rectangle fills and
 * outlines, text that shrinks until it fits a box, scaled image centering, cached pixel-sized
 * fonts, and shared shadow brushes and string formats. The shape methods all size their corner
 * arcs the same way, from Corner limited by CornerFit times the box's shorter side. The text
 * methods all loop on MeasureString, cutting the font size by 10 percent per pass. The controls
 * call Smooth on a Graphics before drawing so that shapes and text are anti-aliased.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Uninstall.Utilities
{
    class Art
    {
        public static float TextHeight = 16f;

        public static string FontName = "MS Sans Serif";

        /// <summary>
        /// The default corner diameter is twice this value, 30 pixels, before it is limited by the
        /// box size.
        /// </summary>
        public static int Corner = 15;

        /// <summary>
        /// Adds the same amount to red, green and blue, clamps each to 0–255 and keeps alpha; for
        /// example, (250, 100, 10) adjusted by +20 gives (255, 120, 30).
        /// </summary>
        public static Color Adjust(Color NewColor, int Adjustment)
        {
            int R = NewColor.R + Adjustment;
            int G = NewColor.G + Adjustment;
            int B = NewColor.B + Adjustment;

            if (R < 0) R = 0;
            if (G < 0) G = 0;
            if (B < 0) B = 0;

            if (R > 255) R = 255;
            if (G > 255) G = 255;
            if (B > 255) B = 255;

            return Color.FromArgb(NewColor.A, R, G, B);
        }


        /// <summary>
        /// Full boundarys and corners, completely rounded left hand size, eg button
        /// </summary>
        public static void FillLeftRoundRectangle(Graphics Canvas, Brush B, Rectangle Box)
        {
            FillLeftRoundRectangle(Canvas, B, Box, DefaultCornerFit);
        }

        /// <summary>
        /// Full boundarys and corners, completely rounded left hand size, eg button
        /// </summary>
        public static void FillLeftRoundRectangle(Graphics Canvas, Brush B, Rectangle Box, float CornerFit)
        {
            if (Box.Width > 0 && Box.Height > 0)
            {
                // Corner 15 gives 30. For a 200×40 box with the default fit of 0.2, 40 × 0.2 × 2 =
                // 16 is smaller, so the arcs are 16 pixels across. The value is kept at 1 or more
                // so each arc has a non-empty rectangle.
                int Corners = Corner * 2;
                int MinSide = Math.Min(Box.Width, Box.Height);

                if (Corners > MinSide * CornerFit * 2) Corners = (int)(MinSide * CornerFit * 2f);
                if (Corners < 1) Corners = 1;

                GraphicsPath Shape = new GraphicsPath();
                AddArc(Shape, Box.Left, Box.Top, Corners, Corners, 180, 90);
                // Only the left corners are rounded: the right edge is a straight line from top to
                // bottom, and filling closes the figure back to the first arc.
                Shape.AddLine(Box.Right, Box.Top, Box.Right, Box.Bottom);
                AddArc(Shape, Box.Left, Box.Bottom - Corners, Corners, Corners, 90, 90);

                Canvas.FillPath(B, Shape);
            }
        }

        /// <summary>
        /// Full boundarys and corners, then cuts out shadow.  Used for shapes on shadow background, eg radio button
        /// </summary>
        public static void FillRoundCutout(Graphics Canvas, Brush B, Rectangle Box)
        {
            FillRoundCutout(Canvas, B, Box, DefaultCornerFit);
        }

        /// <summary>
        /// Full boundarys and corners, then cuts out shadow.  Used for shapes on shadow background, eg radio button
        /// </summary>
        public static void FillRoundCutout(Graphics Canvas, Brush B, Rectangle Box, float CornerFit)
        {
            if (Box.Width > 0 && Box.Height > 0)
            {
                int Corners = Corner * 2;
                int MinSide = Math.Min(Box.Width, Box.Height);

                if (Corners > MinSide * CornerFit * 2) Corners = (int)(MinSide * CornerFit * 2f);
                if (Corners < 1) Corners = 1;

                // The clip is narrowed to Box so the offset second outline cannot spill outside
                // it, and the old clip is restored afterwards.
                Region OldClip = Canvas.Clip;
                Region BoxClip = new Region(Box);
                Canvas.Clip = BoxClip;

                GraphicsPath Shape = new GraphicsPath();

                AddArc(Shape, Box.Left, Box.Top, Corners, Corners, 180, 90);
                AddArc(Shape, Box.Right - Corners, Box.Top, Corners, Corners, 270, 90);
                AddArc(Shape, Box.Right - Corners, Box.Bottom - Corners, Corners, Corners, 0, 90);
                AddArc(Shape, Box.Left, Box.Bottom - Corners, Corners, Corners, 90, 90);
                Shape.CloseFigure();

                // The second figure is shifted by ShadowOffset on its top and left sides only.
                // With the path's default alternate fill mode, the area inside both figures stays
                // unfilled, leaving a band roughly ShadowOffset wide along the top and left edges.
                AddArc(Shape, Box.Left + ShadowOffset, Box.Top + ShadowOffset, Corners, Corners, 180, 90);
                AddArc(Shape, Box.Right - Corners + ShadowOffset, Box.Top + ShadowOffset, Corners, Corners, 270, 90);
                AddArc(Shape, Box.Right - Corners, Box.Bottom - Corners, Corners, Corners, 0, 90);
                AddArc(Shape, Box.Left + ShadowOffset, Box.Bottom - Corners + ShadowOffset, Corners, Corners, 90, 90);
                Shape.CloseFigure();

                Canvas.FillPath(B, Shape);

                Canvas.Clip = OldClip;
                OldClip.Dispose();
                BoxClip.Dispose();
                Shape.Dispose();
            }
        }

        /// <summary>
        /// Creates a pen outline of a rounded rectangle on the canvas in the currently selected pen.
        /// </summary>
        public static void DrawRoundRectangle(Graphics Canvas, Pen P, Rectangle Box) 
        {
            DrawRoundRectangle(Canvas, P, Box, DefaultCornerFit);
        }

        /// <summary>
        /// Creates a pen outline of a rounded rectangle on the canvas in the currently selected pen.
        /// </summary>
        public static void DrawRoundRectangle(Graphics Canvas, Pen P, Rectangle Box, float CornerFit)
        {
            if (Box.Width > 0 && Box.Height > 0)
            {
                int Corners = Corner * 2;
                int MinSide = Math.Min(Box.Width, Box.Height);

                if (Corners > MinSide * CornerFit * 2) Corners = (int)(MinSide * CornerFit * 2f);
                if (Corners < 1) Corners = 1;

                GraphicsPath Shape = new GraphicsPath();

                AddArc(Shape, Box.Left, Box.Top, Corners, Corners, 180, 90);
                AddArc(Shape, Box.Right - Corners, Box.Top, Corners, Corners, 270, 90);
                AddArc(Shape, Box.Right - Corners, Box.Bottom - Corners, Corners, Corners, 0, 90);
                AddArc(Shape, Box.Left, Box.Bottom - Corners, Corners, Corners, 90, 90);
                Shape.CloseFigure();

                Canvas.DrawPath(P, Shape);
            }
        }

        /// <summary>
        /// Normalizes a negative width or height by moving the origin and mirroring the angles,
        /// then passes the arc on. For example, Left 100, Width -30, Start 180 and Sweep 90 give
        /// Left 70, Width 30, Start 0 and Finish -90, so the sweep becomes -90.
        /// </summary>
        private static void AddArc(GraphicsPath Path, int Left, int Top, int Width, int Height, float Start, float Sweep)
        {
            float Finish = Start + Sweep;
            if (Height < 0)
            {
                Top = Top + Height;
                Height = -Height;
                Start = 360 - Start;
                Finish = 360 - Finish;
            }
            if (Width < 0)
            {
                Left = Left + Width;
                Width = -Width;
                Start = 180 - Start;
                Finish = 180 - Finish;
            }

            // Equals Finish minus Start; with positive sizes this is the original Sweep.
            Sweep = Finish + 360 - (Start + 360);

            Path.AddArc(Left, Top, Width, Height, Start, Sweep);
        }

        /// <summary>
        /// Creates a shape with corners from a rectangle on the canvas in the brush provided
        /// </summary>
        public static void FillRoundRectangle(Graphics Canvas, Brush B, Rectangle Box)
        {
            FillRoundRectangle(Canvas, B, Box, DefaultCornerFit);
        }

        /// <summary>
        /// Default CornerFit: a corner's diameter may take at most 40 percent of the shorter side.
        /// </summary>
        private static float DefaultCornerFit = 0.2f;

        /// <summary>
        /// Creates a shape with corners from a rectangle on the canvas in the brush provided
        /// </summary>
        public static void FillRoundRectangle(Graphics Canvas, Brush B, Rectangle Box, float CornerFit)
        {
            if (Box.Width > 0 && Box.Height > 0)
            {
                int Corners = Corner * 2;
                int MinSide = Math.Min(Box.Width, Box.Height);

                if (Corners > MinSide * CornerFit * 2) Corners = (int)(MinSide * CornerFit * 2f);
                if (Corners < 1) Corners = 1;

                GraphicsPath Shape = new GraphicsPath();

                // Unlike the other shapes, this calls GraphicsPath.AddArc directly and leaves the
                // figure open; FillPath joins the last arc back to the first.
                Shape.AddArc(Box.Left, Box.Top, Corners, Corners, 180, 90);
                Shape.AddArc(Box.Right - Corners, Box.Top, Corners, Corners, 270, 90);
                Shape.AddArc(Box.Right - Corners, Box.Bottom - Corners, Corners, Corners, 0, 90);
                Shape.AddArc(Box.Left, Box.Bottom - Corners, Corners, Corners, 90, 90);

                Canvas.FillPath(B, Shape);
            }
        }

        /// <summary>
        /// Centered variant of the shared typographic format, with word trimming, no clipping, and
        /// trailing spaces counted in measurements.
        /// </summary>
        private static StringFormat LoadSCFormat()
        {
            StringFormat Result = new StringFormat(StringFormat.GenericTypographic);
            Result.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
            Result.Alignment = StringAlignment.Center;
            Result.Trimming = StringTrimming.Word;
            return Result;
        }

        private static StringFormat LoadSFormat()
        {
            StringFormat Result = new StringFormat(StringFormat.GenericTypographic);
            Result.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
            Result.Trimming = StringTrimming.Word;
            return Result;
        }

        /// <summary>
        /// Both formats are built once, at type initialization, and shared by every text helper, so
        /// any change to them affects every later draw.
        /// </summary>
        public static StringFormat SFormat = LoadSFormat();
        public static StringFormat SCFormat = LoadSCFormat();

        /// <summary>
        /// Draws wrapped text.
        /// FontSize automatically adjusted to fit if required.
        /// Left Top corner of Box.
        /// </summary>
        public static void DrawTextLeft(Graphics Canvas, string Text, float FontSize, Brush B, Rectangle Box)
        {
            if (Text == null || Box.Width < 0 || Box.Height < 0) return;

            Font F = GetFont(FontSize);  // FontSize in pixels

            SizeF TextSize;

            // Text with no spaces cannot wrap between words, so its height is capped at 1.3 × the
            // font size, about one line. Any break inside the word pushes the measured height over
            // the cap and shrinks the font instead.
            if (Text.IndexOf(' ') == -1)
            {
                float SingleLineHeight = (FontSize) * 1.3f;

                TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                // Each pass multiplies the size by 0.9 (16, 14.4, 12.96 and so on) and stops once
                // the text fits or the size reaches 4 or less. Text that never fits is drawn at
                // that last size.
                while (FontSize > 4 && (TextSize.Height > SingleLineHeight || TextSize.Width > Box.Width))
                {
                    FontSize *= 0.9f;
                    F = GetFont(FontSize);
                    TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                }
            }
            else
            {
                TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                while (FontSize > 4 && (TextSize.Height > Box.Height || TextSize.Width > Box.Width))
                {
                    FontSize *= 0.9f;
                    F = GetFont(FontSize);
                    TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                }
            }

            // The drawing rectangle is as tall as the measured text plus 1 pixel, so the text
            // starts at Box's top edge whatever Box's height.
            Canvas.DrawString(Text, F, B, new Rectangle(Box.Left, Box.Top, Box.Width, (int)Math.Round((double)TextSize.Height) + 1), SFormat);
        }

        /// <summary>
        /// Draws wrapped text, centred on Y axix.
        /// FontSize automatically adjusted to fit if required.
        /// Left centre corner of Box.
        /// </summary>
        public static void DrawTextInCenterLeft(Graphics Canvas, string Text, float FontSize, Brush B, Rectangle Box)
        {
            if (Text == null || Box.Width < 0 || Box.Height < 0) return;

            Font F = GetFont(FontSize);  // FontSize in pixels

            SizeF TextSize;

            if (Text.IndexOf(' ') == -1)
            {
                float SingleLineHeight = (FontSize) * 1.3f;

                TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                while (FontSize > 4 && (TextSize.Height > SingleLineHeight || TextSize.Width > Box.Width))
                {
                    FontSize *= 0.9f;
                    F = GetFont(FontSize);
                    TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                }
            }
            else
            {
                TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                while (FontSize > 4 && (TextSize.Height > Box.Height || TextSize.Width > Box.Width))
                {
                    FontSize *= 0.9f;
                    F = GetFont(FontSize);
                    TextSize = Canvas.MeasureString(Text, F, Box.Width, SFormat);
                }
            }

            // The text is centered vertically by offsetting its top by half the spare height; for
            // example, a 40-pixel box with 20-pixel text starts 10 pixels down. Text taller than
            // the box gives a negative offset.
            Canvas.DrawString(Text, F, B, new Rectangle(Box.Left, Box.Top + (int)Math.Round((double)(Box.Height - TextSize.Height) / 2), Box.Width, (int)Math.Round((double)TextSize.Height) + 1), SFormat);
        }


        /// <summary>
        /// Font caches keyed by the exact float size, so each distinct size reached by the shrink
        /// loops creates and keeps its own Font.
        /// </summary>
        static Dictionary<float, Font> MySystemFonts = new Dictionary<float, Font>();
        static Dictionary<float, Font> MySystemFontsBold = new Dictionary<float, Font>();

        /// <summary>
        /// Returns the cached bold font for a pixel size, creating it on first use; sizes below 1
        /// are raised to 1. It uses the same cache as GetBoldFont and gives the same result.
        /// </summary>
        public static Font GetFontBold(float FSize)
        {
            float NewSize = FSize;
            if (NewSize < 1) NewSize = 1;
            if (MySystemFontsBold.ContainsKey(NewSize) == true) return Art.MySystemFontsBold[NewSize];

            Font NewFont = new Font(FontName, NewSize, FontStyle.Bold, GraphicsUnit.Pixel);
            Art.MySystemFontsBold.Add(NewSize, NewFont);
            return NewFont;
        }


        public static Font GetFont(float FSize)
        {
            float NewSize = FSize;
            if (NewSize < 1) NewSize = 1;
            if (MySystemFonts.ContainsKey(NewSize) == true) return MySystemFonts[NewSize];

            Font NewFont = new Font(FontName, NewSize, FontStyle.Regular, GraphicsUnit.Pixel);
            MySystemFonts.Add(NewSize, NewFont);
            return NewFont;
        }

        public static Font GetBoldFont(float FSize)
        {
            float NewSize = FSize;
            if (NewSize < 1) NewSize = 1;
            if (MySystemFontsBold.ContainsKey(NewSize) == true) return Art.MySystemFontsBold[NewSize];

            Font NewFont = new Font(FontName, NewSize, FontStyle.Bold, GraphicsUnit.Pixel);
            MySystemFontsBold.Add(NewSize, NewFont);
            return NewFont;
        }

        /// <summary>
        /// Turns on anti-aliasing for both shapes and text on the given Graphics; the controls call
        /// it first in OnPaint.
        /// </summary>
        public static void Smooth(Graphics Canvas)
        {
            Canvas.SmoothingMode = SmoothingMode.AntiAlias;
            Canvas.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        /// <summary>
        /// Shared shadow drawing values: a black brush and pen at alpha 40 of 255, and the offset
        /// that FillRoundCutout uses.
        /// </summary>
        public static int ShadowOffset = 2;
        public static Brush ShadowBrush = new SolidBrush(Color.FromArgb(40, 0, 0, 0));
        public static Pen ShadowPen = new Pen(Color.FromArgb(40, 0, 0, 0));
        public static void DrawImageInCentre(Graphics Canvas, Bitmap Img, Rectangle Box)
        {
            DrawImageInCentre(Canvas, Img, Box, 0);
        }

        public static void DrawImageInCentre(Graphics Canvas, Bitmap Img, Rectangle Box, int Padding)
        {
            if (Img != null)
            {
                // Padding shrinks the box on all four sides before the image is fitted.
                if (Padding > 0) Box = new Rectangle(Box.Left + Padding, Box.Top + Padding, Box.Width - Padding - Padding, Box.Height - Padding - Padding);

                //Resize rectangle
                float ImgRatio = 1;
                // The image is never enlarged: the ratio starts at 1 and is reduced first to fit
                // the height, then again if the width still overflows. For example, a 100×50 image
                // in a 40×40 box gets 0.8 from the height, then 0.4 from the width, and is drawn
                // 40×20 and centered 10 pixels down.
                if (Img.Height > Box.Height)
                    ImgRatio = (float)Box.Height / (float)Img.Height;

                if (Img.Width * ImgRatio > Box.Width)
                    ImgRatio = (float)Box.Width / (float)Img.Width;

                Canvas.DrawImage(Img, Box.Left + (Box.Width - Img.Width * ImgRatio) / 2, Box.Top + (Box.Height - Img.Height * ImgRatio) / 2, Img.Width * ImgRatio, Img.Height * ImgRatio);
            }
        }

        public static void DrawTextInCenter(Graphics Canvas, string Text, float FontSize, Brush B, Rectangle Box)
        {
            if (Text == null || Box.Width < 0 || Box.Height < 0) return;

            Font F = GetFont(FontSize);  // FontSize in pixels

            SizeF TextSize;

            // Measured with the centered format against Box's width, so wrapped lines are centered
            // horizontally; only the vertical position is computed here.
            TextSize = Canvas.MeasureString(Text, F, Box.Width, SCFormat);
            while (FontSize > 4 && (TextSize.Height > Box.Height || TextSize.Width > Box.Width))
            {
                FontSize *= 0.9f;
                F = GetFont(FontSize);
                TextSize = Canvas.MeasureString(Text, F, Box.Width, SCFormat);
            }

            Canvas.DrawString(Text, F, B, new Rectangle(Box.Left, Box.Top + (int)Math.Round((double)(Box.Height - TextSize.Height) / 2), Box.Width, (int)Math.Round((double)TextSize.Height) + 1), SCFormat);
        }

        public static void DrawBoldTextInCenter(Graphics Canvas, string Text, float FontSize, Brush B, Rectangle Box)
        {
            // A zero font size returns early. Other sizes start from the bold cache and shrink the
            // same way as in DrawTextInCenter.
            if (Text == null || Box.Width < 0 || Box.Height < 0 || FontSize == 0.0f) return;

            Font F = GetFontBold(FontSize);

            SizeF TextSize = Canvas.MeasureString(Text, F, Box.Width, SCFormat);
            while (FontSize > 4 && (TextSize.Height > Box.Height || TextSize.Width > Box.Width))
            {
                FontSize *= 0.9f;
                F = GetFontBold(FontSize);
                TextSize = Canvas.MeasureString(Text, F, Box.Width, SCFormat);
            }

            Canvas.DrawString(Text, F, B, new Rectangle(Box.Left, Box.Top + (int)Math.Round((double)(Box.Height - TextSize.Height) / 2), Box.Width, (int)Math.Round((double)TextSize.Height) + 1), SCFormat);
        }
    }
}
