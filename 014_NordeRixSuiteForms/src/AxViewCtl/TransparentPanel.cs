/*
 * Invisible overlay that appears over its parent while a task drag is in progress and passes
 * accepted drops to that parent. The static HomePageHelper events show and hide it. All three drag
 * events go through TransparentPanel_Drag, which asks HomePageHelper whether the dragged data is a
 * task, passing the store ID of the default tasks folder.
 */
using System.Windows.Forms;

namespace NordeRixSuiteForms.AxViewCtl
{
    public class TransparentPanel : Panel
    {
        public TransparentPanel()
        {
            this.DragDrop += new DragEventHandler(TransparentPanel_DragDrop);
            this.DragEnter += new DragEventHandler(TransparentPanel_DragEnter);
            this.DragOver += new DragEventHandler(TransparentPanel_DragOver);
           
            // These static events keep a reference to this panel until Dispose removes the
            // handlers.
            NordeRixSuiteAddIn.HelperClasses.HomePageHelper.DropPanelActivation += new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.EmptyDelegate(HomePageHelper_DropPanelActivation);
            NordeRixSuiteAddIn.HelperClasses.HomePageHelper.DropPanelDeactivation += new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.EmptyDelegate(HomePageHelper_DropPanelDeactivation);
            // The panel starts hidden and becomes visible only on DropPanelActivation.
            Visible = false;
            AllowDrop = true;

        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Adds an extended window style bit. Together with the empty OnPaint and
                // OnPaintBackground overrides, this means the panel draws nothing over the
                // controls beneath it.
                cp.ExStyle |= 0x20;
                return cp;
            }
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // A new delegate for the same instance method compares equal to the subscribed
                // one, so this removes it. Any exception is swallowed, so disposal always reaches
                // base.Dispose.
                NordeRixSuiteAddIn.HelperClasses.HomePageHelper.DropPanelActivation -= new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.EmptyDelegate(HomePageHelper_DropPanelActivation);
                
            }
            catch { }
            try
            {
                NordeRixSuiteAddIn.HelperClasses.HomePageHelper.DropPanelDeactivation -= new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.EmptyDelegate(HomePageHelper_DropPanelDeactivation);
            }
            catch { }
            base.Dispose(disposing);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        void HomePageHelper_DropPanelActivation()
        {
                Visible = true;
                // Places the panel at the parent's client origin with the parent's Size, then
                // brings the panel to the front so drags land on it.
                Location = System.Drawing.Point.Empty;
                Size = this.Parent.Size;
                BringToFront();
                Invalidate();
                Parent.Invalidate();
        }
        void HomePageHelper_DropPanelDeactivation()
        {            
            Visible = false;
            SendToBack();           
        }  
        void TransparentPanel_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = TransparentPanel_Drag(sender, false, e);
        }

        void TransparentPanel_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = TransparentPanel_Drag(sender, false, e);
        }

        void TransparentPanel_DragDrop(object sender, DragEventArgs e)
        {
            e.Effect = TransparentPanel_Drag(sender, true, e);
        }

        public DragDropEffects TransparentPanel_Drag(object sender, bool bDrop, DragEventArgs e)
        {
            string[] beginAndEndDate = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder tasksFolder = NordeRixSuiteAddIn.Connect.OutlookNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
            // GetFCTaskDataObject decides whether the data is accepted and, when it is, fills
            // beginAndEndDate.
            if (NordeRixSuiteAddIn.HelperClasses.HomePageHelper.GetFCTaskDataObject(e.Data, ref beginAndEndDate, tasksFolder.StoreID))
            {
                // Only the actual drop hands the dates on, and the Parent must implement
                // IAxViewCtlHostParent or the cast throws. While hovering, Move is returned so the
                // cursor shows the drop is allowed; the drop itself returns Copy.
                if (bDrop)
                {
                    ((IAxViewCtlHostParent)this.Parent).HandleTransparentPanelDrop(beginAndEndDate);
                    return DragDropEffects.Copy;
                }
                return DragDropEffects.Move;
            }
            return DragDropEffects.None;
        }
        
    }
}
