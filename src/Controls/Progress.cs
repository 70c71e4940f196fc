/*
 * Draws a flat progress bar: a translucent shadow track across the middle half of the control's
 * height, with a green fill whose width is Value's share of the Min to Max range. Setting Value
 * clamps it into range and repaints only when it changes. Nothing is drawn while the control is
 * disabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Uninstall.Utilities;

namespace Uninstall.Controls
{
	public class Progress:Control
	{
        private string MyId = null;
        private int MyValue = 0;
        private int MyMin = 0;
        private bool MyIsPercent = true;
        private int MyMax = 100;

        public Progress()
        {
            // User painting with double buffering and a transparent back color lets the bar draw
            // over its parent, and ResizeRedraw repaints it on every size change.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle (ControlStyles.UserPaint, true);
            BackColor = Color.Transparent;
            this.Height = 30;
        }

        public bool IsPercent
        {
            get { return MyIsPercent; }
            set { MyIsPercent = value; }
        }

        public int Min
        {
            get { return MyMin; }
            set { MyMin = value; }
        }

        public int Max
        {
            get { return MyMax; }
            set { MyMax = value; }
        }

        public int Value
        {
            get { return MyValue; }
            set
            {
                // Clamping uses the current Min and Max, so set those before Value; changing them
                // later does not re-clamp Value or repaint.
                if (value < Min) value = Min;
                if (value > Max) value = Max;
                
                if (MyValue != value)
                {
                    MyValue = value;
                    Invalidate();
                }
            }
        }

        public string Id
        {
            get { return MyId; }
            set { MyId = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Art.Smooth(e.Graphics);

            // A quarter of the height is left empty above and below the track; for Height 30,
            // EmptyHeight is 7 and the track runs from y 7 with height 15.
            int EmptyHeight = (int)(Height * 0.25);
            Rectangle FullRect = new Rectangle(0, EmptyHeight, Width - 1, Height - 1 - EmptyHeight - EmptyHeight);

            double ProgressPercent = ((float)this.MyValue - Min) / ((float)Max - Min);

            // With Min 0, Max 100, Value 25 and a 199-pixel track, 0.25 × 199 = 49.75, which
            // rounds to 50 filled pixels.
            int ProgressWidth = (int)Math.Round(FullRect.Width * ProgressPercent);

            if (Enabled)
            {
                e.Graphics.FillRectangle(Art.ShadowBrush, FullRect);
                e.Graphics.FillRectangle(ArtColors.GreenBrush, new Rectangle(FullRect.Left, FullRect.Top, ProgressWidth, FullRect.Height));
            }
        }



    }
}
