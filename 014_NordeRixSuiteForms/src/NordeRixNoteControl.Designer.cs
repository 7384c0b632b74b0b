namespace NordeRixSuiteForms
{
    using System;
    using Garviria.OnCourse.Ink.Tools;
    using Garviria.OnCourse.Ink;

    public class NordeRixNoteControl : System.Windows.Forms.UserControl
    {
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
                typeof(NordeRixNoteControl));
            this.fToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.fScribble = new Garviria.OnCourse.Ink.ScribbleContainer();
            this.fToolStrip = new System.Windows.Forms.ToolStrip();
            this.commandButton1 = new Garviria.OnCourse.Ink.Tools.CommandButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.stylusStateButton1 = new Garviria.OnCourse.Ink.Tools.StylusStateButton();
            this.writingInstrumentSplitButton1 = new Garviria.OnCourse.Ink.Tools.WritingInstrumentSplitButton();
            this.writingInstrumentSplitButton2 = new Garviria.OnCourse.Ink.Tools.WritingInstrumentSplitButton();
            this.eraserSplitButton1 = new Garviria.OnCourse.Ink.Tools.EraserSplitButton();
            this.stylusStateButton2 = new Garviria.OnCourse.Ink.Tools.StylusStateButton();
            this.stylusStateButton3 = new Garviria.OnCourse.Ink.Tools.StylusStateButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.commandButton2 = new Garviria.OnCourse.Ink.Tools.CommandButton();
            this.commandButton3 = new Garviria.OnCourse.Ink.Tools.CommandButton();
            this.zoomCombo1 = new Garviria.OnCourse.Ink.Tools.ZoomCombo();
            this.commandButton4 = new Garviria.OnCourse.Ink.Tools.CommandButton();
            this.commandButton5 = new Garviria.OnCourse.Ink.Tools.CommandButton();
            this.commandButton6 = new Garviria.OnCourse.Ink.Tools.CommandButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.styleButton1 = new Garviria.OnCourse.Ink.Tools.StyleButton();
            this.styleButton2 = new Garviria.OnCourse.Ink.Tools.StyleButton();
            this.styleButton3 = new Garviria.OnCourse.Ink.Tools.StyleButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.alignButton1 = new Garviria.OnCourse.Ink.Tools.AlignButton();
            this.alignButton2 = new Garviria.OnCourse.Ink.Tools.AlignButton();
            this.alignButton3 = new Garviria.OnCourse.Ink.Tools.AlignButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.listStyleButton1 = new Garviria.OnCourse.Ink.Tools.ListStyleButton();
            this.listStyleButton2 = new Garviria.OnCourse.Ink.Tools.ListStyleButton();
            this.fontNameCombo1 = new Garviria.OnCourse.Ink.Tools.FontNameCombo();
            this.fontSizeCombo1 = new Garviria.OnCourse.Ink.Tools.FontSizeCombo();
            this.colorSplitButton1 = new Garviria.OnCourse.Ink.Tools.ColorSplitButton();
            this.fToolStripContainer.ContentPanel.SuspendLayout();
            this.fToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.fToolStripContainer.SuspendLayout();
            this.fToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // fToolStripContainer
            // 
            this.fToolStripContainer.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            // 
            // fToolStripContainer.BottomToolStripPanel
            // 
            this.fToolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // fToolStripContainer.ContentPanel
            // 
            this.fToolStripContainer.ContentPanel.Controls.Add(this.fScribble);
            resources.ApplyResources(this.fToolStripContainer.ContentPanel, "fToolStripContainer.ContentPanel");
            resources.ApplyResources(this.fToolStripContainer, "fToolStripContainer");
            // 
            // fToolStripContainer.LeftToolStripPanel
            // 
            this.fToolStripContainer.LeftToolStripPanelVisible = false;
            this.fToolStripContainer.Name = "fToolStripContainer";
            // 
            // fToolStripContainer.RightToolStripPanel
            // 
            this.fToolStripContainer.RightToolStripPanelVisible = false;
            // 
            // fToolStripContainer.TopToolStripPanel
            // 
            this.fToolStripContainer.TopToolStripPanel.Controls.Add(this.fToolStrip);
            // 
            // fScribble
            // 
            this.fScribble.ActionButtonColor = System.Drawing.SystemColors.Control;
            this.fScribble.BackColor = System.Drawing.SystemColors.AppWorkspace;
            resources.ApplyResources(this.fScribble, "fScribble");
            this.fScribble.FontSwapLevel = Garviria.OnCourse.Ink.FontSwapLevel.None;
            this.fScribble.ForceSwapFont = new System.Drawing.Font("Times New Roman", 10);
            this.fScribble.HighlightElementColor = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(208)))), ((int)(((byte)(220)))));
            this.fScribble.Name = "fScribble";
            this.fScribble.TabArrowColor = System.Drawing.SystemColors.ControlDark;
            this.fScribble.TabColor = System.Drawing.SystemColors.ControlDark;
            this.fScribble.TabHighlightColor = System.Drawing.Color.White;
            this.fScribble.TabHighlightForeColor = System.Drawing.Color.Empty;
            this.fScribble.TabHotColor = System.Drawing.Color.LightYellow;
            this.fScribble.TabHotForeColor = System.Drawing.Color.Empty;
            // 
            // fToolStrip
            // 
            resources.ApplyResources(this.fToolStrip, "fToolStrip");
            this.fToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.fToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.fToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.commandButton1,
            this.toolStripSeparator2,
            this.stylusStateButton1,
            this.writingInstrumentSplitButton1,
            this.writingInstrumentSplitButton2,
            this.eraserSplitButton1,
            this.stylusStateButton2,
            this.stylusStateButton3,
            this.toolStripSeparator3,
            this.commandButton2,
            this.commandButton3,
            this.zoomCombo1,
            this.commandButton4,
            this.commandButton5,
            this.commandButton6,
            this.toolStripSeparator4,
            this.styleButton1,
            this.styleButton2,
            this.styleButton3,
            this.toolStripSeparator5,
            this.alignButton1,
            this.alignButton2,
            this.alignButton3,
            this.toolStripSeparator6,
            this.listStyleButton1,
            this.listStyleButton2,
            this.fontNameCombo1,
            this.fontSizeCombo1,
            this.colorSplitButton1});
            this.fToolStrip.Name = "fToolStrip";
            this.fToolStrip.Stretch = true;
            // 
            // commandButton1
            // 
            this.commandButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.commandButton1.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Save;
            this.commandButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.commandButton1, "commandButton1");
            this.commandButton1.Name = "commandButton1";
            this.commandButton1.Click += new System.EventHandler(this.commandButton1_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            //
            // stylusStateButton1
            // 
            this.stylusStateButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.stylusStateButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.stylusStateButton1, "stylusStateButton1");
            this.stylusStateButton1.Name = "stylusStateButton1";
            this.stylusStateButton1.StylusStateButtonType = Garviria.OnCourse.Ink.Tools.StylusStateButtonType.Ink;
            //
            // writingInstrumentSplitButton1
            // 
            this.writingInstrumentSplitButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
            this.writingInstrumentSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.writingInstrumentSplitButton1, "writingInstrumentSplitButton1");
            this.writingInstrumentSplitButton1.Name = "writingInstrumentSplitButton1";
            //
            // writingInstrumentSplitButton2
            // 
            this.writingInstrumentSplitButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
            this.writingInstrumentSplitButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.writingInstrumentSplitButton2, "writingInstrumentSplitButton2");
            this.writingInstrumentSplitButton2.Name = "writingInstrumentSplitButton2";
            this.writingInstrumentSplitButton2.Pen = false;
            //
            // eraserSplitButton1
            // 
            this.eraserSplitButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
            this.eraserSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.eraserSplitButton1, "eraserSplitButton1");
            this.eraserSplitButton1.Name = "eraserSplitButton1";
            //
            // stylusStateButton2
            // 
            this.stylusStateButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.stylusStateButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.stylusStateButton2, "stylusStateButton2");
            this.stylusStateButton2.Name = "stylusStateButton2";
            this.stylusStateButton2.StylusStateButtonType = Garviria.OnCourse.Ink.Tools.StylusStateButtonType.Eraser;
            //
            // stylusStateButton3
            // 
            this.stylusStateButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.stylusStateButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.stylusStateButton3, "stylusStateButton3");
            this.stylusStateButton3.Name = "stylusStateButton3";
            this.stylusStateButton3.StylusStateButtonType = Garviria.OnCourse.Ink.Tools.StylusStateButtonType.Mouse;
            //
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            //
            // commandButton2
            // 
            this.commandButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.commandButton2.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Undo;
            this.commandButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.commandButton2, "commandButton2");
            this.commandButton2.Name = "commandButton2";
            //
            // commandButton3
            // 
            this.commandButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.commandButton3.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Redo;
            this.commandButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.commandButton3, "commandButton3");
            this.commandButton3.Name = "commandButton3";
            //
            // zoomCombo1
            // 
            this.zoomCombo1.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.zoomCombo1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.zoomCombo1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            resources.ApplyResources(this.zoomCombo1, "zoomCombo1");
            this.zoomCombo1.Name = "zoomCombo1";
            //
            // commandButton4
            // 
            this.commandButton4.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.commandButton4.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Cut;
            this.commandButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.commandButton4, "commandButton4");
            this.commandButton4.Name = "commandButton4";
            //
            // commandButton5
            // 
            this.commandButton5.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.commandButton5.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Copy;
            this.commandButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.commandButton5, "commandButton5");
            this.commandButton5.Name = "commandButton5";
            //
            // commandButton6
            // 
            this.commandButton6.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.commandButton6.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Paste;
            this.commandButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.commandButton6, "commandButton6");
            this.commandButton6.Name = "commandButton6";
            //
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            //
            // styleButton1
            // 
            this.styleButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.styleButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.styleButton1.Image = ((System.Drawing.Image)(resources.GetObject("styleButton1.Image")));
            resources.ApplyResources(this.styleButton1, "styleButton1");
            this.styleButton1.Name = "styleButton1";
            //
            // styleButton2
            // 
            this.styleButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.styleButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.styleButton2.Image = ((System.Drawing.Image)(resources.GetObject("styleButton2.Image")));
            this.styleButton2.Style = Garviria.OnCourse.Ink.Tools.StyleButtonStyle.Underline;
            resources.ApplyResources(this.styleButton2, "styleButton2");
            this.styleButton2.Name = "styleButton2";
            //
            // styleButton3
            // 
            this.styleButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.styleButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.styleButton3.Image = ((System.Drawing.Image)(resources.GetObject("styleButton3.Image")));
            this.styleButton3.Style = Garviria.OnCourse.Ink.Tools.StyleButtonStyle.Italic;
            resources.ApplyResources(this.styleButton3, "styleButton3");
            this.styleButton3.Name = "styleButton3";
            //
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            //
            // alignButton1
            // 
            this.alignButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.alignButton1.AlignButtonType = AlignButtonType.Left;
            this.alignButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.alignButton1, "alignButton1");
            this.alignButton1.Name = "alignButton1";
            //
            // alignButton2
            // 
            this.alignButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.alignButton2.AlignButtonType = AlignButtonType.Center;
            this.alignButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.alignButton2, "alignButton2");
            this.alignButton2.Name = "alignButton2";
            //
            // alignButton3
            // 
            this.alignButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.alignButton3.AlignButtonType = AlignButtonType.Right;
            this.alignButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.alignButton3, "alignButton3");
            this.alignButton3.Name = "alignButton3";
            //
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            //
            // listStyleButton1
            // 
            this.listStyleButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.listStyleButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.listStyleButton1, "listStyleButton1");
            this.listStyleButton1.ListStyleButtonType = Garviria.OnCourse.Ink.Tools.ListStyleButtonType.Bullets;
            this.listStyleButton1.Name = "listStyleButton1";
            //
            // listStyleButton2
            // 
            this.listStyleButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.listStyleButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.listStyleButton2, "listStyleButton2");
            this.listStyleButton2.ListStyleButtonType = Garviria.OnCourse.Ink.Tools.ListStyleButtonType.Numbering;
            this.listStyleButton2.Name = "listStyleButton2";
            //
            // fontNameCombo1
            // 
            this.fontNameCombo1.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.fontNameCombo1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.fontNameCombo1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            resources.ApplyResources(this.fontNameCombo1, "fontNameCombo1");
            this.fontNameCombo1.Name = "fontNameCombo1";
            //
            // fontSizeCombo1
            // 
            this.fontSizeCombo1.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.fontSizeCombo1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.fontSizeCombo1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            resources.ApplyResources(this.fontSizeCombo1, "fontSizeCombo1");
            this.fontSizeCombo1.Name = "fontSizeCombo1";
            //
            // colorSplitButton1
            //
            this.colorSplitButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDownGrid;
            this.colorSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.colorSplitButton1.Color = System.Drawing.Color.Empty;
            resources.ApplyResources(this.colorSplitButton1, "colorSplitButton1");
            this.colorSplitButton1.Name = "colorSplitButton1";
            // 
            // NordeRixNoteControl
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fToolStripContainer);
            this.Name = "NordeRixNoteControl";
            this.fToolStripContainer.ContentPanel.ResumeLayout(false);
            this.fToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.fToolStripContainer.TopToolStripPanel.PerformLayout();
            this.fToolStripContainer.ResumeLayout(false);
            this.fToolStripContainer.PerformLayout();
            this.fToolStrip.ResumeLayout(false);
            this.fToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region Controls
        private System.Windows.Forms.ToolStripContainer fToolStripContainer;
        private ScribbleContainer fScribble;
        private System.Windows.Forms.ToolStrip fToolStrip;
        private CommandButton commandButton1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private StylusStateButton stylusStateButton1;
        private WritingInstrumentSplitButton writingInstrumentSplitButton1;
        private WritingInstrumentSplitButton writingInstrumentSplitButton2;
        private EraserSplitButton eraserSplitButton1;
        private StylusStateButton stylusStateButton2;
        private StylusStateButton stylusStateButton3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private CommandButton commandButton2;
        private CommandButton commandButton3;
        private ZoomCombo zoomCombo1;
        private CommandButton commandButton4;
        private CommandButton commandButton5;
        private CommandButton commandButton6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private StyleButton styleButton1;
        private StyleButton styleButton2;
        private StyleButton styleButton3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private AlignButton alignButton1;
        private AlignButton alignButton2;
        private AlignButton alignButton3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private ListStyleButton listStyleButton1;
        private ListStyleButton listStyleButton2;
        private FontNameCombo fontNameCombo1;
        private FontSizeCombo fontSizeCombo1;
        private ColorSplitButton colorSplitButton1;
        #endregion

        #region Fields
        private string fEntryID;
        private string fFileName;
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            Disposer(disposing);
            base.Dispose(disposing);
        }

        #endregion

        #region Constructors

        public NordeRixNoteControl()
        {
            InitializeComponent();
            Garviria.OnCourse.I18N.LocalizeControl(this);
            fScribble.StylusState = Garviria.OnCourse.Notes.NoteSettings.StylusState;
            System.Windows.Forms.Application.Idle +=
                new EventHandler(Notes_UpdateToolbars);
        }

        #endregion

        #region Properties

        public string EntryID
        {
            get
            {
                return fEntryID;
            }
            set
            {
                fEntryID = value;
                try
                {
                    using (Garviria.Mapi.Message note = (Garviria.Mapi.Message) NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                        NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(fEntryID),
                        Garviria.Mapi.AccessFlags.BestAccess))
                    {
                        Garviria.Data.Row row1 = note.GetProps(new Garviria.Data.ColumnMap(true,
                            Garviria.Mapi.MapiFields.Field_QuadeLin_Infinote));
                        Garviria.Data.Blob infinote = (Garviria.Data.Blob)row1.GetField(
                            Garviria.Mapi.MapiFields.Field_QuadeLin_Infinote,
                            new Garviria.Data.TempBlob());
                        if (infinote.Length == 0)
                        {
                            // This is a Scribble document but it doesn't have any content!
                            fScribble.Document = new Garviria.OnCourse.Ink.Document();

                            // This is a new note
                            fScribble.Stationery = Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(
                                Garviria.OnCourse.Ink.StationeryStockType.Blank, 15000);
                        }
                        else
                        {
                            Garviria.Data.TempBlob temp = infinote as Garviria.Data.TempBlob;
                            if (temp == null)
                            {
                                infinote.CopyTo(temp = new Garviria.Data.TempBlob());
                            }
                            fFileName = temp.Detach();

                            // open the ink document
                            Garviria.OnCourse.Ink.Document document =
                                new Garviria.OnCourse.Ink.Document();

                            document.Load(fFileName);

                            fScribble.Document = document;
                        }
                    }
                }
                catch(Exception ex)
                {
                    NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex,
                        "An error occured while loading the Infinote");
                }
            }
        }

        public bool Close(bool forceClose)
        {
            bool doClose = true;
            if (!forceClose && fScribble.Modified)
            {
                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(
                    this,
                    string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        NordeRixSuiteForms.Properties.Resources.SaveNote,
                        GetInfinoteTitle()),
                    Properties.Resources.Save,
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button3);

                if (dr == System.Windows.Forms.DialogResult.Yes)
                    Save();
                if (dr == System.Windows.Forms.DialogResult.Cancel)
                    doClose = false;                
            }

            if (doClose)
            {
                fScribble.Dispose();

                if (fFileName != null && fFileName.Length > 0 &&
                    System.IO.File.Exists(fFileName))
                {
                    System.IO.File.Delete(fFileName);
                }
            }

            return doClose;
        }

        #endregion

        #region Private Methods
        private void Disposer(bool disposing) {
            System.Windows.Forms.Application.Idle -= new EventHandler(Notes_UpdateToolbars);
        }
        #endregion

        #region Public properties

        public ScribbleContainer ScribbleContainer
        {
            get
            {
                return fScribble;
            }
        }

        #endregion

        #region Event handlers

        private void Notes_UpdateToolbars(object sender, EventArgs e)
        {
            foreach (System.Windows.Forms.Control child in fToolStripContainer.TopToolStripPanel.Controls)
            {
                if (child is Garviria.OnCourse.ICommandSource)
                {
                    (child as Garviria.OnCourse.ICommandSource).Update(fScribble);
                }
                else if (child is System.Windows.Forms.ToolStrip)
                {
                    foreach (System.Windows.Forms.ToolStripItem item in
                        (child as System.Windows.Forms.ToolStrip).Items)
                    {
                        if (item is Garviria.OnCourse.ICommandSource)
                        {
                            (item as Garviria.OnCourse.ICommandSource).Update(fScribble);
                        }
                    }
                }
            }

            if (fScribble.Modified)
                commandButton1.Enabled = true;
            else
                commandButton1.Enabled = false;

        }

        private void LinkBar_LinkClicked(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            string url = this.fScribble.Scribble.Document.Source;

            // turn this into a URL we can pop up
            if (url != null && url.Length > 0)
            {
                if (url.StartsWith("/"))
                    url = String.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "http://{0}/{1}",
                        Garviria.OnCourse.Web.WebServer.DefaultWebServer.LocalEndPoint,
                        url);

                if (url.StartsWith("Blackboard://"))
                    url = "x-page://course/" + url.Substring("Blackboard://".Length);
            }
        }

        private void commandButton1_Click(object sender, EventArgs e)
        {
            Save();	
        }

        #endregion

        #region Private methods

        private void Save()
        {
            try
            {
                fScribble.Document.WaitForBackgroundAnalysis();
                using (Garviria.Mapi.Message Note = (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                   NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(fEntryID),
                   Garviria.Mapi.AccessFlags.BestAccess))
                {
                    Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true,
                        Garviria.Mapi.MapiFields.Field_PR_SUBJECT,
                        Garviria.Mapi.MapiFields.FieldBody_Rtf,
                        Garviria.Mapi.MapiFields.Field_QuadeLin_Infinote));

                    row[Garviria.Mapi.MapiFields.Field_PR_SUBJECT] = GetInfinoteTitle();             
                    
                    // save Infinote blob to Notes Item via Outlook
                    Garviria.Data.TempBlob tempBlob = new Garviria.Data.TempBlob();
                    fScribble.Document.Save(tempBlob.GetFileName(), true);
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_Infinote] = tempBlob;

                    try
                    {
                        // create a .RTF document from the Infinote data itself
                        RtfWrapImage rtfImage = new RtfWrapImage(this);

                        rtfImage.BeginMultipleImageWrap();

                        int numImages = fScribble.Document.Pages.Count;
                        for (int i = 0; i < numImages; i++)
                        {
                            // create an image out of each page in the infinote
                            using (System.IO.Stream stream = new System.IO.MemoryStream())
                            {
                                Garviria.OnCourse.Ink.Converters.Image.ExportPage(
                                    fScribble.Document, i, stream);

                                stream.Position = 0;
                                using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
                                {
                                    rtfImage.AddImageToMultipleImageWrap(image);
                                }
                            }
                        }

                        string rtfBody = rtfImage.EndMultipleImageWrap();

                        Garviria.Data.TempBlob tempRtfBlob = new Garviria.Data.TempBlob();
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tempRtfBlob.Open(
                            Garviria.Data.BlobAccess.Write, System.IO.FileShare.None),
                            System.Text.Encoding.ASCII))
                        {
                            sw.Write(rtfBody);
                        }

                        row[Garviria.Mapi.MapiFields.FieldBody_Rtf] = tempRtfBlob;
                    }
                    catch
                    {
                        // swallow expceptions -- if we can't convert to a .RTF blob
                        // then that's OK, we can still show the Infinote in edit mode
                    }

                    Note.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ResolveAndOverwrite);
                }
                fScribble.Modified = false;
                NordeRixSuiteAddIn.Connect.TriggerInfinoteSavedEvent(fEntryID);
            }
            catch(Exception ex)
            {
               NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex,
                   "An error occured while saving the Infinote");
            }
        }

        private string GetInfinoteTitle()
        {
            string title = "";

            // Read in the text of the first page, sorted.
            System.Collections.ArrayList drawAndInkElements = new System.Collections.ArrayList();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Garviria.OnCourse.Ink.Stationery stationery = this.fScribble.Document.Pages[0].Stationery;
            if ((stationery.TitleRectangleStyle != StationeryRectangleStyle.None) && (!stationery.TitleRectangle.IsEmpty))
            {
                System.Drawing.Rectangle inflatedTitleRectangle = stationery.TitleRectangle;
                inflatedTitleRectangle.Inflate(-200, -200);
                drawAndInkElements.AddRange(this.fScribble.Document.Pages[0].DrawElementsInRectangle(inflatedTitleRectangle, 0.00000000000000000001F));
                drawAndInkElements.AddRange(this.fScribble.Document.Pages[0].InkElementsInRectangle(inflatedTitleRectangle, 90.0F));
                drawAndInkElements.Sort();
            }
            else
            {
                drawAndInkElements.AddRange(this.fScribble.Document.Pages[0].DrawElements);
                drawAndInkElements.AddRange(this.fScribble.Document.Pages[0].InkElements);
                drawAndInkElements.Sort();
            }

            foreach (Garviria.OnCourse.Ink.Element element in drawAndInkElements)
            {
                if (element is Garviria.OnCourse.Ink.TextElement)
                {
                    string text = (element as Garviria.OnCourse.Ink.TextElement).GetPlainText();
                    int pos = text.IndexOf("\r\n"); // just get first line if multi-line
                    if (pos > 0)
                    {
                        text = text.Substring(0, pos);
                    }
                    sb.Append(text);
                    sb.Append(" ");
                }
                else if (element is Garviria.OnCourse.Ink.InkParagraphElement)
                {
                    foreach (Garviria.OnCourse.Ink.InkLineElement paragraphElement in element.Elements)
                    {
                        foreach (Garviria.OnCourse.Ink.InkWordElement lineElement in paragraphElement.Elements)
                        {
                            sb.Append(lineElement.Text);
                            sb.Append(" ");
                        }
                        sb.Append(" ");
                    }
                }
                else if (element is Garviria.OnCourse.Ink.InkLineElement)
                {
                    foreach (Garviria.OnCourse.Ink.InkWordElement lineElement in element.Elements)
                    {
                        sb.Append(lineElement.Text);
                        sb.Append(" ");
                    }
                    break;
                }
                else if (element is Garviria.OnCourse.Ink.InkWordElement)
                {
                    sb.Append((element as Garviria.OnCourse.Ink.InkWordElement).Text);
                    sb.Append(" ");
                }
            }

            if (sb.Length > 0)
            {
                title = sb.ToString().Trim();
                if (title.Length > 40)
                {
                    title = title.Substring(0, 40);
                }
            }

            return title;
        }


        #endregion
    }
}
