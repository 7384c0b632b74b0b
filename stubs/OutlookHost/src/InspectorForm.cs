/*
 * The stand-in Outlook program's inspector window for one item: its subject and body to edit,
 * and the inspector's command bars (Save and Close saves; other buttons raise their Click). For an
 * appointment, Recurrence (clicked or executed by code) makes it recurring and shows the choice of
 * pattern (daily, weekly, monthly, yearly), as Outlook's recurrence dialog does in short.
 * Closing the window closes the inspector, which raises its Close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Builds the window from the inspector's command bars, one ToolStrip per bar holding only its
    /// visible buttons: Save and Close sets the save flag and closes the form, and any other button
    /// calls Execute on its command bar button. When the form closes, the edited subject, body and
    /// any chosen recurrence type are written to the item only if saving, then Inspector.Close is
    /// called with olSave or olDiscard. The inspector's Closed event closes the form in turn if it
    /// is still open.
    /// </summary>
    public class InspectorForm : Form
    {
        private readonly Inspector m_inspector;
        private readonly OutlookItem m_item;
        private readonly TextBox m_subject = new TextBox();
        private readonly TextBox m_body = new TextBox();
        private readonly ComboBox m_recurrence = new ComboBox();
        private bool m_save;

        public InspectorForm(Inspector inspector)
        {
            m_inspector = inspector;
            m_item = inspector.CurrentItem as OutlookItem;
            Text = inspector.Caption;
            Size = new Size(600, 440);
            m_body.Multiline = true;
            m_body.ScrollBars = ScrollBars.Vertical;
            m_body.Dock = DockStyle.Fill;
            m_subject.Dock = DockStyle.Top;
            if (m_item != null)
            {
                m_subject.Text = m_item.Subject;
                m_body.Text = m_item.Body;
            }
            Controls.Add(m_body);
            Controls.Add(m_subject);
            foreach (CommandBar bar in inspector.CommandBars)
            {
                ToolStrip strip = new ToolStrip();
                strip.Dock = DockStyle.Top;
                foreach (CommandBarControl control in bar.Controls)
                {
                    CommandBarButton button = control as CommandBarButton;
                    if (button == null || !button.Visible)
                    {
                        continue;
                    }
                    ToolStripButton item = new ToolStripButton(button.Caption);
                    if (button.Caption == "Rec&urrence..." && m_item is AppointmentItem)
                    {
                        button.Click += Recurrence_Click;
                    }
                    if (button.Caption == "&Save and Close")
                    {
                        item.Click += delegate { m_save = true; Close(); };
                    }
                    else
                    {
                        item.Click += delegate { button.Execute(); };
                    }
                    strip.Items.Add(item);
                }
                Controls.Add(strip);
            }
            inspector.Closed += delegate { if (!IsDisposed) Close(); };
            m_recurrence.DropDownStyle = ComboBoxStyle.DropDownList;
            m_recurrence.Dock = DockStyle.Top;
            m_recurrence.Items.AddRange(new object[] { OlRecurrenceType.olRecursDaily, OlRecurrenceType.olRecursWeekly, OlRecurrenceType.olRecursMonthly, OlRecurrenceType.olRecursYearly });
            m_recurrence.Visible = false;
            Controls.Add(m_recurrence);
            m_recurrence.BringToFront();
        }

        private void Recurrence_Click(CommandBarButton button, ref bool cancelDefault)
        {
            m_recurrence.SelectedItem = ((AppointmentItem)m_item).GetRecurrencePattern().RecurrenceType;
            m_recurrence.Visible = true;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_save && m_item != null)
            {
                m_item.Subject = m_subject.Text;
                m_item.Body = m_body.Text;
                if (m_recurrence.Visible && m_recurrence.SelectedItem != null)
                {
                    ((AppointmentItem)m_item).GetRecurrencePattern().RecurrenceType = (OlRecurrenceType)m_recurrence.SelectedItem;
                }
            }
            m_inspector.Close(m_save ? OlInspectorClose.olSave : OlInspectorClose.olDiscard);
            base.OnFormClosed(e);
        }
    }
}
