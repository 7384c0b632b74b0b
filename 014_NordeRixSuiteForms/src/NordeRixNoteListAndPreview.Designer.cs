using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms
{
    public class NordeRixNoteListAndPreview : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolBar BottomToolbar;
        private System.Windows.Forms.ToolBarButton NewButton;
        private System.Windows.Forms.ToolBarButton Sep8;
        private System.Windows.Forms.ToolBarButton MoveItemButton;
        private System.Windows.Forms.ToolBarButton DeleteItemButton;
        private System.Windows.Forms.ToolBarButton Sep5;
        private System.Windows.Forms.ToolBarButton PrintButton;
        private System.Windows.Forms.ToolBarButton Sep6;
        private System.Windows.Forms.ToolBarButton ForwardButton;
        private System.Windows.Forms.ToolBarButton Sep4;
        private System.Windows.Forms.ToolBarButton FindButton;
        private System.Windows.Forms.ToolBarButton Sep7;
        private System.Windows.Forms.ToolBarButton PreviewButton;

        public NordeRixNoteListAndPreview()
        {
            ProductHelper.Product[] products = new ProductHelper.Product[] { ProductHelper.Product.NordeRixOutlook };
            if (!ProductHelper.CheckAccessRights(products))
            {
                Connect.SwitchFolders(Connect.Folder.NordeRixHome);
                return;
            }

            InitializeComponent();

            try
            {
                m_ListAndPreview = new ListAndPreview();
                m_ListAndPreview.SetFolder(Connect.GetFolderThatMustBeReleased(Connect.Folder.Infinotes), true, true);
                m_ListAndPreview.Dock = System.Windows.Forms.DockStyle.Fill;
                splitContainer1.Panel2.Controls.Add(m_ListAndPreview);
                m_ListAndPreview.SelectionChangedEvent += new ListAndPreview.SelectionChangedDelegate(m_ListAndPreview_SelectionChangedEvent);

                BottomToolbar.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
                NewButton.ImageIndex = 5;
                MoveItemButton.ImageIndex = 64;
                DeleteItemButton.ImageIndex = 18;
                PrintButton.ImageIndex = 19;
                ForwardButton.ImageIndex = 67;
                FindButton.ImageIndex = 63;
                PreviewButton.ImageIndex = 57;
            }
            catch (System.Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, "An error occured while initializing Infinotes");
            }
        }

        private void m_ListAndPreview_SelectionChangedEvent(object newselection)
        {
            if (newselection == null)
            {
                ForwardButton.Enabled = false;
                MoveItemButton.Enabled = false;
                DeleteItemButton.Enabled = false;
                PrintButton.Enabled = false;
                return;
            }

            ForwardButton.Enabled = true;
            MoveItemButton.Enabled = true;
            DeleteItemButton.Enabled = true;
            PrintButton.Enabled = true;
        }

        private void BottomToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button.Equals(NewButton))
            {
                m_ListAndPreview.NewItem();
            }
            else if (e.Button.Equals(MoveItemButton))
            {
                m_ListAndPreview.MoveItem();
            }
            else if (e.Button.Equals(DeleteItemButton))
            {
                m_ListAndPreview.Delete();
            }
            else if (e.Button.Equals(ForwardButton))
            {
                m_ListAndPreview.Forward();
            }
            else if (e.Button.Equals(PrintButton))
            {
                m_ListAndPreview.PrintItem();
            }
            else if (e.Button.Equals(FindButton))
            {
                m_ListAndPreview.PopupFind();
            }
            else if (e.Button.Equals(PreviewButton))
            {
                m_ListAndPreview.TogglePreview();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.BottomToolbar = new System.Windows.Forms.ToolBar();
            this.NewButton = new System.Windows.Forms.ToolBarButton();
            this.Sep8 = new System.Windows.Forms.ToolBarButton();
            this.MoveItemButton = new System.Windows.Forms.ToolBarButton();
            this.DeleteItemButton = new System.Windows.Forms.ToolBarButton();
            this.Sep5 = new System.Windows.Forms.ToolBarButton();
            this.PrintButton = new System.Windows.Forms.ToolBarButton();
            this.Sep6 = new System.Windows.Forms.ToolBarButton();
            this.ForwardButton = new System.Windows.Forms.ToolBarButton();
            this.Sep4 = new System.Windows.Forms.ToolBarButton();
            this.FindButton = new System.Windows.Forms.ToolBarButton();
            this.Sep7 = new System.Windows.Forms.ToolBarButton();
            this.PreviewButton = new System.Windows.Forms.ToolBarButton();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.BottomToolbar);
            this.splitContainer1.Panel1MinSize = 30;
            this.splitContainer1.Size = new System.Drawing.Size(683, 470);
            this.splitContainer1.SplitterDistance = 30;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 19;
            this.splitContainer1.TabStop = false;
            // 
            // BottomToolbar
            // 
            this.BottomToolbar.AccessibleDescription = "NordeRix bottom toolbar";
            this.BottomToolbar.AccessibleName = "Bottom_Toolbar";
            this.BottomToolbar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.BottomToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.BottomToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.NewButton,
            this.Sep8,
            this.MoveItemButton,
            this.DeleteItemButton,
            this.Sep5,
            this.PrintButton,
            this.Sep6,
            this.ForwardButton,
            this.Sep4,
            this.FindButton,
            this.Sep7,
            this.PreviewButton});
            this.BottomToolbar.Divider = false;
            this.BottomToolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BottomToolbar.DropDownArrows = true;
            this.BottomToolbar.Location = new System.Drawing.Point(0, 0);
            this.BottomToolbar.Name = "BottomToolbar";
            this.BottomToolbar.ShowToolTips = true;
            this.BottomToolbar.Size = new System.Drawing.Size(683, 26);
            this.BottomToolbar.TabIndex = 18;
            this.BottomToolbar.TabStop = true;
            this.BottomToolbar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.BottomToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.BottomToolbar_ButtonClick);
            // 
            // NewButton
            // 
            this.NewButton.ImageIndex = 28;
            this.NewButton.Name = "NewButton";
            this.NewButton.Text = " New Infinote";
            this.NewButton.ToolTipText = "New Infinote";
            // 
            // Sep8
            // 
            this.Sep8.Name = "Sep8";
            this.Sep8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // MoveItemButton
            // 
            this.MoveItemButton.Enabled = false;
            this.MoveItemButton.ImageIndex = 9;
            this.MoveItemButton.Name = "MoveItemButton";
            this.MoveItemButton.ToolTipText = "Move Item";
            // 
            // DeleteItemButton
            // 
            this.DeleteItemButton.Enabled = false;
            this.DeleteItemButton.ImageIndex = 7;
            this.DeleteItemButton.Name = "DeleteItemButton";
            this.DeleteItemButton.ToolTipText = "Delete Item";
            // 
            // Sep5
            // 
            this.Sep5.Name = "Sep5";
            this.Sep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // PrintButton
            // 
            this.PrintButton.Enabled = false;
            this.PrintButton.ImageIndex = 22;
            this.PrintButton.Name = "PrintButton";
            this.PrintButton.ToolTipText = "Print Item";
            // 
            // Sep6
            // 
            this.Sep6.Name = "Sep6";
            this.Sep6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // ForwardButton
            // 
            this.ForwardButton.Enabled = false;
            this.ForwardButton.ImageIndex = 8;
            this.ForwardButton.Name = "ForwardButton";
            this.ForwardButton.ToolTipText = "Forward";
            // 
            // Sep4
            // 
            this.Sep4.Name = "Sep4";
            this.Sep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // FindButton
            // 
            this.FindButton.ImageIndex = 35;
            this.FindButton.Name = "FindButton";
            this.FindButton.ToolTipText = "Advanced Find";
            // 
            // Sep7
            // 
            this.Sep7.Name = "Sep7";
            this.Sep7.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // PreviewButton
            // 
            this.PreviewButton.ImageIndex = 6;
            this.PreviewButton.Name = "PreviewButton";
            this.PreviewButton.ToolTipText = "Toggle Preview Pane";
            // 
            // NordeRixNoteListAndPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "NordeRixNoteListAndPreview";
            this.Size = new System.Drawing.Size(683, 470);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ListAndPreview m_ListAndPreview = null;
    }
}
