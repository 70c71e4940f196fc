/*
 * Defines a shared palette as public static fields: six base colors, a lighter and a darker
 * variant of each made by Art.Adjust with +40 and -40, and a solid brush and a one-pixel pen for
 * each of the eighteen colors. All of them are created once, when the class is first used, and are
 * shared by every caller, so disposing one would break all later users.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Uninstall.Utilities
{
    /// <summary>
    /// A class containing the default colors
    /// </summary>
    public class ArtColors
    {
        /// <summary>
        /// Base colors given as RGB; every variant, brush and pen below is derived from these.
        /// </summary>
        public static Color Purple = Color.FromArgb(156, 49, 211);
        public static Color Green = Color.FromArgb(160, 210, 50);
        public static Color Blue = Color.FromArgb(46, 127, 210);
        public static Color Red = Color.FromArgb(210, 61, 46);
        public static Color Orange = Color.FromArgb(210, 139, 46);
        public static Color Yellow = Color.FromArgb(210, 200, 46);

        /// <summary>
        /// Static fields are initialized in textual order, so these must stay below the base
        /// colors. If moved above them, they would read Purple and the others while those are still
        /// empty.
        /// </summary>
        public static Color LightPurple = Art.Adjust(Purple, 40);
        public static Color LightGreen = Art.Adjust(Green, 40);
        public static Color LightBlue = Art.Adjust(Blue, 40);
        public static Color LightRed = Art.Adjust(Red, 40);
        public static Color LightOrange = Art.Adjust(Orange, 40);
        public static Color LightYellow = Art.Adjust(Yellow, 40);
        
        /// <summary>
        /// The amount of -40 gives the darker variant of each base color.
        /// </summary>
        public static Color DarkPurple = Art.Adjust(Purple, -40);
        public static Color DarkGreen = Art.Adjust(Green, -40);
        public static Color DarkBlue = Art.Adjust(Blue, -40);
        public static Color DarkRed = Art.Adjust(Red, -40);
        public static Color DarkOrange = Art.Adjust(Orange, -40);
        public static Color DarkYellow = Art.Adjust(Yellow, -40);

        /// <summary>
        /// Brushes and pens are built from the colors declared above, so they also depend on this
        /// declaration order.
        /// </summary>
        public static Brush PurpleBrush = new SolidBrush(Purple);
        public static Brush GreenBrush = new SolidBrush(Green);
        public static Brush BlueBrush = new SolidBrush(Blue);
        public static Brush RedBrush = new SolidBrush(Red);
        public static Brush OrangeBrush = new SolidBrush(Orange);
        public static Brush YellowBrush = new SolidBrush(Yellow);

        public static Pen PurplePen = new Pen(Purple);
        public static Pen GreenPen = new Pen(Green);
        public static Pen BluePen = new Pen(Blue);
        public static Pen RedPen = new Pen(Red);
        public static Pen OrangePen = new Pen(Orange);
        public static Pen YellowPen = new Pen(Yellow);

        public static Brush DarkPurpleBrush = new SolidBrush(DarkPurple);
        public static Brush DarkGreenBrush = new SolidBrush(DarkGreen);
        public static Brush DarkBlueBrush = new SolidBrush(DarkBlue);
        public static Brush DarkRedBrush = new SolidBrush(DarkRed);
        public static Brush DarkOrangeBrush = new SolidBrush(DarkOrange);
        public static Brush DarkYellowBrush = new SolidBrush(DarkYellow);

        public static Pen DarkPurplePen = new Pen(DarkPurple);
        public static Pen DarkGreenPen = new Pen(DarkGreen);
        public static Pen DarkBluePen = new Pen(DarkBlue);
        public static Pen DarkRedPen = new Pen(DarkRed);
        public static Pen DarkOrangePen = new Pen(DarkOrange);
        public static Pen DarkYellowPen = new Pen(DarkYellow);

        public static Brush LightPurpleBrush = new SolidBrush(LightPurple);
        public static Brush LightGreenBrush = new SolidBrush(LightGreen);
        public static Brush LightBlueBrush = new SolidBrush(LightBlue);
        public static Brush LightRedBrush = new SolidBrush(LightRed);
        public static Brush LightOrangeBrush = new SolidBrush(LightOrange);
        public static Brush LightYellowBrush = new SolidBrush(LightYellow);

        public static Pen LightPurplePen = new Pen(LightPurple);
        public static Pen LightGreenPen = new Pen(LightGreen);
        public static Pen LightBluePen = new Pen(LightBlue);
        public static Pen LightRedPen = new Pen(LightRed);
        public static Pen LightOrangePen = new Pen(LightOrange);
        public static Pen LightYellowPen = new Pen(LightYellow);
    }
}
