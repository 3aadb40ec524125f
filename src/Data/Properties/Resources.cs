/**********************************************************
 * Resources of the two dialogs: the tool tip hints and
 * the toolbar and button images. The images are blank
 * placeholders; the original art is not part of this code.
 **********************************************************/
using System.Drawing;

namespace MIROLIX.Data.Properties
{
    /// <summary>
    /// Static members read by the two dialogs: each hint getter returns a fixed literal, and each
    /// image getter builds a new Bitmap on every read.
    /// </summary>
    internal class Resources
    {
        #region Hints
        /// <summary>
        /// The hints are plain English literals rather than culture lookups, so every locale sees
        /// the same text.
        /// </summary>
        internal static string STR_HINT_ADDMAPPING { get { return "Add a field mapping"; } }
        internal static string STR_HINT_REMOVEMAPPING { get { return "Remove the selected field mapping"; } }
        internal static string STR_HINT_MOVEMAPPINGUP { get { return "Move the selected field mapping up"; } }
        internal static string STR_HINT_MOVEMAPPINGDOWN { get { return "Move the selected field mapping down"; } }
        internal static string STR_HINT_CLEARMAPPINGS { get { return "Clear all field mappings"; } }
        internal static string STR_HINT_RESETMAPPINGS { get { return "Reset the field mappings to default"; } }
        #endregion

        #region Images (blank placeholders)
        internal static Bitmap ToolbarFade_1 { get { return new Bitmap(1, 32); } }
        /// <summary>
        /// Every read allocates a fresh Bitmap, so two reads never return the same object; a caller
        /// that keeps one owns it and should dispose of it, since Bitmap holds GDI+ resources.
        /// </summary>
        internal static Bitmap btnRefresh { get { return new Bitmap(16, 16); } }
        internal static Bitmap reset_default_btn { get { return new Bitmap(16, 16); } }
        internal static Bitmap Trash { get { return new Bitmap(16, 16); } }
        internal static Bitmap ArrowDown { get { return new Bitmap(16, 16); } }
        internal static Bitmap ArrowUp { get { return new Bitmap(16, 16); } }
        internal static Bitmap btnPlus { get { return new Bitmap(16, 16); } }
        internal static Bitmap tbbDeleteControl { get { return new Bitmap(16, 16); } }
        #endregion
    }
}
