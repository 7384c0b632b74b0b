/*
 * Attached boolean properties record a DataGridRow's drag state: whether it is being dragged, and
 * whether the drag cursor is over its top or bottom half. The getters are public so styles and
 * triggers can read them. The setters are internal, so only this assembly changes them. Every
 * value defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.HelperClasses
{
    public static class DataGridRowDragState
    {
        public static readonly DependencyProperty IsBeingDraggedProperty =
                DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool), typeof(DataGridRowDragState),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The top-half and bottom-half flags are written together by SetIsUnderDragCursor rather
        /// than one at a time.
        /// </summary>
        public static readonly DependencyProperty IsTopHalfUnderDragCursorProperty =
                DependencyProperty.RegisterAttached("IsTopHalfUnderDragCursor", typeof(bool), typeof(DataGridRowDragState),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsBottomHalfUnderDragCursorProperty =
                DependencyProperty.RegisterAttached("IsBottomHalfUnderDragCursor", typeof(bool), typeof(DataGridRowDragState),
                new UIPropertyMetadata(false));

        public static bool GetIsBeingDragged(DataGridRow row)
        {
            // The cast cannot fail on a row where the value was never set, because the registered
            // default is false, not null.
            return (bool)row.GetValue(IsBeingDraggedProperty);
        }

        internal static void SetIsBeingDragged(DataGridRow row, bool value)
        {
            row.SetValue(IsBeingDraggedProperty, value);
        }

        public static bool GetIsTopHalfUnderDragCursor(DataGridRow row)
        {
            return (bool)row.GetValue(IsTopHalfUnderDragCursorProperty);
        }

        public static bool GetIsBottomHalfUnderDragCursor(DataGridRow row)
        {
            return (bool)row.GetValue(IsBottomHalfUnderDragCursorProperty);
        }

        /// <summary>
        /// Sets both halves in one call. Passing false, false clears the row's hover state once the
        /// cursor leaves it.
        /// </summary>
        internal static void SetIsUnderDragCursor(DataGridRow row, bool isTopHalfUnderDragCursor, bool isBottomHalfUnderDragCursor)
        {
            row.SetValue(IsTopHalfUnderDragCursorProperty, isTopHalfUnderDragCursor);
            row.SetValue(IsBottomHalfUnderDragCursorProperty, isBottomHalfUnderDragCursor);
        }
    }
}
