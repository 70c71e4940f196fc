/*
 * Supplies fixed product names and a fixed 300 by 200 dialog size as static read-only properties;
 * each read of DialogSize builds a new Size.
 */
using System.Drawing;

namespace Uninstall
{
    class SoftwareSettings
    {
        public static string SoftwareName
        {
            get
            {
                return "Uninstaller";
            }
        }

        public static string FullSoftwareName
        {
            get
            {
                return "Drarevex Uninstaller";
            }
        }

        public static System.Drawing.Size DialogSize
        {
            get
            {
                return new System.Drawing.Size(300, 200);
            }
        }

    }
}
