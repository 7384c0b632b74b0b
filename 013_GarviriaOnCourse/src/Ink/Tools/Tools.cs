/*
 * Declares the button kinds the ink toolbars use for commands, stylus state, text style, lists and
 * alignment. Most enums start with None, so an unset button has no action.
 */
using System.Windows.Forms;

using Garviria.OnCourse;
using Garviria.OnCourse.Ink.Tools;

namespace Garviria.OnCourse.Ink.Tools
{
    public enum CommandButtonType
    {
        None,
        Cut,
        Copy,
        Paste,
        Delete,
        Undo,
        Redo,
        Find,
        ConvertToText,
        ZoomIn,
        ZoomOut,
        FitToPage,
        FitToWidth,
        FitToHeight,
        Save,
    }

    public enum StylusStateButtonType
    {
        None,
        Mouse,
        Lasso,
        Shapes,
        /// <summary>Writes with the first pen (014's ink notes).</summary>
        Ink,
        /// <summary>Erases with the current eraser (014's ink notes).</summary>
        Eraser,
    }

    /// <summary>
    /// StyleButtonStyle has no None member, so an unset value reads as Bold.
    /// </summary>
    public enum StyleButtonStyle
    {
        Bold,
        Italic,
        Underline,
    }

    public enum ListStyleButtonType
    {
        None,
        Bullets,
        Numbering,
    }

    public enum AlignButtonType
    {
        None,
        Left,
        Right,
        Center,
    }
}
