/*
 * Stand-in for the Outlook View Control (OLXLib), part of the Outlook host stand-in: a plain
 * Windows Forms list of the items of one folder of the running stand-in Outlook, with the
 * control's folder, view, selection and update members. Views are kept as text and not drawn;
 * the mail commands (reply, forward, send/receive), move, print and advanced find have no
 * transport, printer or dialog here and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OLXLib
{
    public delegate void ViewCtlEvents_BeforeViewSwitchEventHandler(object newView, ref bool Cancel);

    public class ViewCtl : UserControl
    {
        private readonly ListView m_list = new ListView();
        private string m_folderPath = "";
        private string m_view = "";
        private string m_viewXml = "";
        private bool m_deferUpdate;
        private MAPIFolder m_folder;
        private Items m_items;

        public ViewCtl()
        {
            m_list.Dock = DockStyle.Fill;
            m_list.View = System.Windows.Forms.View.Details;
            m_list.FullRowSelect = true;
            m_list.HideSelection = false;
            // These three columns stay fixed whatever View or ViewXML holds, while in the Outlook
            // control the current view decides the columns.
            m_list.Columns.Add("Subject", 260);
            m_list.Columns.Add("Date", 140);
            m_list.Columns.Add("Categories", 120);
            m_list.DoubleClick += new EventHandler(List_DoubleClick);
            // Keys pressed in the list are the control's own, as the ActiveX control's are for its host.
            m_list.PreviewKeyDown += new PreviewKeyDownEventHandler(List_PreviewKeyDown);
            Controls.Add(m_list);
        }

        public event ViewCtlEvents_BeforeViewSwitchEventHandler BeforeViewSwitch;

        /// <summary>The application of the running stand-in Outlook.</summary>
        private static Microsoft.Office.Interop.Outlook.Application RunningApplication
        {
            get { return Microsoft.Office.Interop.Outlook.Application.s_running; }
        }

        /// <summary>A default folder's name ("Calendar") or a folder path; "" shows nothing.</summary>
        public string Folder
        {
            get { return m_folderPath; }
            set
            {
                m_folderPath = value ?? "";
                if (m_items != null)
                {
                    m_items.ItemAdd -= new ItemsEvents_ItemAddEventHandler(Items_ItemAddOrChange);
                    m_items.ItemChange -= new ItemsEvents_ItemChangeEventHandler(Items_ItemAddOrChange);
                    m_items.ItemRemove -= new ItemsEvents_ItemRemoveEventHandler(Items_ItemRemove);
                    m_items = null;
                }
                m_folder = RunningApplication == null ? null : RunningApplication.Session.FindFolder(m_folderPath);
                if (m_folder != null)
                {
                    m_items = m_folder.Items;
                    m_items.ItemAdd += new ItemsEvents_ItemAddEventHandler(Items_ItemAddOrChange);
                    m_items.ItemChange += new ItemsEvents_ItemChangeEventHandler(Items_ItemAddOrChange);
                    m_items.ItemRemove += new ItemsEvents_ItemRemoveEventHandler(Items_ItemRemove);
                }
                if (!m_deferUpdate)
                {
                    ForceUpdate();
                }
            }
        }

        public string View
        {
            get { return m_view; }
            set
            {
                bool cancel = false;
                if (BeforeViewSwitch != null)
                {
                    BeforeViewSwitch(value, ref cancel);
                }
                if (!cancel)
                {
                    m_view = value ?? "";
                }
            }
        }

        public string ViewXML
        {
            get { return m_viewXml; }
            set { m_viewXml = value ?? ""; }
        }

        public bool DeferUpdate
        {
            get { return m_deferUpdate; }
            set
            {
                m_deferUpdate = value;
                if (!value)
                {
                    ForceUpdate();
                }
            }
        }

        public object ActiveFolder
        {
            get { return m_folder; }
        }

        /// <summary>The selected items, as an Outlook Selection.</summary>
        public object Selection
        {
            get
            {
                List<object> items = new List<object>();
                foreach (ListViewItem row in m_list.SelectedItems)
                {
                    items.Add(row.Tag);
                }
                return new Microsoft.Office.Interop.Outlook.Selection(items.ToArray());
            }
        }

        /// <summary>Reads the folder's items again.</summary>
        public void ForceUpdate()
        {
            m_list.BeginUpdate();
            m_list.Items.Clear();
            if (m_items != null)
            {
                foreach (OutlookItem item in m_items)
                {
                    ListViewItem row = new ListViewItem(item.Subject);
                    row.SubItems.Add(DateOf(item));
                    row.SubItems.Add(item.Categories);
                    row.Tag = item;
                    m_list.Items.Add(row);
                }
            }
            m_list.EndUpdate();
        }

        private static string DateOf(OutlookItem item)
        {
            DateTime when = item is AppointmentItem ? ((AppointmentItem)item).Start
                : item is TaskItem ? ((TaskItem)item).DueDate
                : item.LastModificationTime;
            return when.Year >= 4501 ? "None" : when.ToString("g");
        }

        /// <summary>Selects the day's items of a calendar (the date as text).</summary>
        public void GoToDate(string Date)
        {
            DateTime day;
            if (!DateTime.TryParse(Date, out day))
            {
                return;
            }
            foreach (ListViewItem row in m_list.Items)
            {
                AppointmentItem appointment = row.Tag as AppointmentItem;
                row.Selected = appointment != null && appointment.Start.Date == day.Date;
            }
        }

        public void AdvancedFind() { }
        public void MoveItem() { }
        public void PrintItem() { }
        public void Reply() { }
        public void ReplyAll() { }
        public void Forward() { }
        public void SendAndReceive() { }

        private void List_DoubleClick(object sender, EventArgs e)
        {
            if (m_list.SelectedItems.Count > 0)
            {
                ((OutlookItem)m_list.SelectedItems[0].Tag).Display(false);
            }
        }

        private void List_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            OnPreviewKeyDown(e);
        }

        private void Items_ItemAddOrChange(object item)
        {
            Items_ItemRemove();
        }

        private void Items_ItemRemove()
        {
            if (m_deferUpdate || IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ForceUpdate));
            }
            else
            {
                ForceUpdate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_deferUpdate = true;
                Folder = "";
            }
            base.Dispose(disposing);
        }
    }
}
