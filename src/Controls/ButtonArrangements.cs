using System.Windows.Forms;
using Uninstall.Utilities;
using Uninstall.Languages;

namespace Uninstall.Controls
{
    /// <summary>
    /// Ways a button can show its content. Only text is defined.
    /// </summary>
    public enum ButtonArrangements
    { 
        /// <summary>
        /// Will display only the text.
        /// </summary>
        Text, 
    }
}
