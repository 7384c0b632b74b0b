using System;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
    public partial class Find : Form
    {
        private System.Windows.Forms.Label fFindLabel;
        private System.Windows.Forms.TextBox fFindText;
        private System.Windows.Forms.Button fCancelButton;
        private System.Windows.Forms.Button fFindNext;
        private System.Windows.Forms.CheckBox fMatchCase;
        private System.Windows.Forms.GroupBox fDirection;
        private System.Windows.Forms.RadioButton fSearchUp;
        private System.Windows.Forms.CheckBox fMatchWholeWord;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.RadioButton fSearchDown;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Find));
            this.fFindLabel = new System.Windows.Forms.Label();
            this.fFindText = new System.Windows.Forms.TextBox();
            this.fFindNext = new System.Windows.Forms.Button();
            this.fCancelButton = new System.Windows.Forms.Button();
            this.fMatchCase = new System.Windows.Forms.CheckBox();
            this.fDirection = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.fSearchUp = new System.Windows.Forms.RadioButton();
            this.fSearchDown = new System.Windows.Forms.RadioButton();
            this.fMatchWholeWord = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.fDirection.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fFindLabel
            // 
            this.fFindLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fFindLabel, "fFindLabel");
            this.fFindLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.fFindLabel.Name = "fFindLabel";
            // 
            // fFindText
            // 
            resources.ApplyResources(this.fFindText, "fFindText");
            this.tableLayoutPanel1.SetColumnSpan(this.fFindText, 2);
            this.fFindText.Name = "fFindText";
            this.fFindText.TextChanged += new System.EventHandler(this.fFindText_TextChanged);
            // 
            // fFindNext
            // 
            resources.ApplyResources(this.fFindNext, "fFindNext");
            this.fFindNext.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fFindNext.Name = "fFindNext";
            this.fFindNext.Click += new System.EventHandler(this.fFindNext_Click);
            // 
            // fCancelButton
            // 
            resources.ApplyResources(this.fCancelButton, "fCancelButton");
            this.fCancelButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.fCancelButton.Name = "fCancelButton";
            this.fCancelButton.Click += new System.EventHandler(this.fCancelButton_Click);
            // 
            // fMatchCase
            // 
            resources.ApplyResources(this.fMatchCase, "fMatchCase");
            this.fMatchCase.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            this.tableLayoutPanel1.SetColumnSpan(this.fMatchCase, 2);
            this.fMatchCase.Name = "fMatchCase";
            // 
            // fDirection
            // 
            resources.ApplyResources(this.fDirection, "fDirection");
            this.fDirection.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.fDirection.Controls.Add(this.tableLayoutPanel2);
            this.fDirection.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.fDirection.Name = "fDirection";
            this.tableLayoutPanel1.SetRowSpan(this.fDirection, 2);
            this.fDirection.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.fSearchUp, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.fSearchDown, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // fSearchUp
            // 
            resources.ApplyResources(this.fSearchUp, "fSearchUp");
            this.fSearchUp.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
            this.fSearchUp.Name = "fSearchUp";
            // 
            // fSearchDown
            // 
            resources.ApplyResources(this.fSearchDown, "fSearchDown");
            this.fSearchDown.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
            this.fSearchDown.Name = "fSearchDown";
            // 
            // fMatchWholeWord
            // 
            resources.ApplyResources(this.fMatchWholeWord, "fMatchWholeWord");
            this.fMatchWholeWord.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            this.fMatchWholeWord.Checked = true;
            this.fMatchWholeWord.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tableLayoutPanel1.SetColumnSpan(this.fMatchWholeWord, 2);
            this.fMatchWholeWord.Name = "fMatchWholeWord";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fFindLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.fDirection, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.fMatchWholeWord, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.fCancelButton, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.fFindText, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.fFindNext, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.fMatchCase, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // Find
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.fCancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Find";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Find_Load);
            this.fDirection.ResumeLayout(false);
            this.fDirection.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
