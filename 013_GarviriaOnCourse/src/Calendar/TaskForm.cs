/*
 * Hosts a single TaskDetail control in a top-level window. AppointmentForm does all the work (every
 * INavTarget member goes straight to the control, the window's icon comes from the control's image
 * and its title follows the control's text); this form only creates a TaskDetail in its place.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// This form contains the UI for creating and modifying tasks.
    /// </summary>
    public class TaskForm : AppointmentForm
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskForm()
        {
            this.Name = "TaskForm";
        }

        /// <summary>
        /// The form hosts a task detail control.
        /// </summary>
        internal override INavDetail CreateDetail()
        {
            return new TaskDetail();
        }
    }

    /// <summary>
    /// What AppointmentForm uses of the detail control it hosts: the navigation target and the
    /// control's own members.
    /// </summary>
    internal interface INavDetail : INavTarget
    {
        string Text { get; set; }
        string Name { get; set; }
        AccessibleRole AccessibleRole { get; set; }
        Size MinimumSize { get; set; }
        event EventHandler TextChanged;
    }

    public partial class AppointmentDetail : INavDetail
    {
    }

    public partial class TaskDetail : INavDetail
    {
    }
}
