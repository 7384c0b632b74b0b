/*
 * Shows the Task table of a checklist data set in a grid with a Completed checkbox column, a
 * description column that fills the width, and hidden Id and Tag columns. Initialize must be
 * called with the data set before use: it rebinds the grid to a DataView over that set's Task
 * table, replacing the designer's binding to its own set. A checkbox click is committed at once
 * through the dirty-state handler. That commit raises the value-changed handler, which accepts all
 * changes on the table so every row returns to Unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

namespace Garviria.OnCourse.Calendar
{
    public class Checklist : UserControl
    {
        public Checklist()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
        }

        /// <summary>
        /// Create data tables and bind data to this control's
        /// datagrid.
        /// </summary>
        /// <param name="checklistSet">A checklist dataset object.</param>
        public void Initialize(ChecklistSet checklistSet)
        {
            // fDataView stays null until this runs, and the value-changed handler reads it, so
            // Initialize must come before any edit.
            fDataView = new DataView(checklistSet.Task);
            fDataGridView.DataSource = fDataView;
            // Hides the blank new-row line. Since the designer also turns deletes off, the grid
            // only edits existing rows.
            fDataGridView.AllowUserToAddRows = false;
        }

        /// <summary>
        /// Force commit on the checkbox when changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Otherwise a checkbox cell stays dirty until focus leaves it. Committing here makes
            // CellValueChanged fire on the click itself, while other columns still commit when the
            // cell is left.
            if (fDataGridView.CurrentCell != null && fDataGridView.CurrentCell.ColumnIndex == fCompletedColumn.Index)
                fDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// When a cell value changes, accept the changes on the
        /// underlying table.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (fDataGridView.CurrentCell != null)
            {
                // AcceptChanges marks every row Unchanged and drops the original values. After
                // that, an edit in any column can no longer be rolled back with RejectChanges or
                // found with GetChanges.
                fDataView.Table.AcceptChanges();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Fields

        private DataView fDataView = null;
        private System.Windows.Forms.DataGridView fDataGridView;
        /// <summary>
        /// The designer-created set that the binding source points at, until Initialize replaces
        /// the grid's data source.
        /// </summary>
        private ChecklistSet fChecklistSet;
        private System.Windows.Forms.BindingSource fChecklistBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn idColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn fCompletedColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn fDescriptionColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn fTagColumn;
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.fDataGridView = new System.Windows.Forms.DataGridView();
            this.idColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fCompletedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.fDescriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fTagColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fChecklistBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.fChecklistSet = new Garviria.OnCourse.Calendar.ChecklistSet();
            ((System.ComponentModel.ISupportInitialize)(this.fDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fChecklistBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fChecklistSet)).BeginInit();
            this.SuspendLayout();
            // 
            // fDataGridView
            // 
            this.fDataGridView.AllowUserToDeleteRows = false;
            this.fDataGridView.AllowUserToResizeColumns = false;
            this.fDataGridView.AutoGenerateColumns = false;
            this.fDataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.fDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.fDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.fDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.idColumn,
            this.fCompletedColumn,
            this.fDescriptionColumn,
            this.fTagColumn});
            this.fDataGridView.DataSource = this.fChecklistBindingSource;
            this.fDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fDataGridView.Location = new System.Drawing.Point(0, 0);
            this.fDataGridView.Name = "fDataGridView";
            this.fDataGridView.RowHeadersVisible = false;
            this.fDataGridView.RowTemplate.Selected = false;
            this.fDataGridView.ShowCellToolTips = false;
            this.fDataGridView.Size = new System.Drawing.Size(395, 150);
            this.fDataGridView.TabIndex = 0;
            this.fDataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.fDataGridView_CurrentCellDirtyStateChanged);
            this.fDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.fDataGridView_CellValueChanged);
            // 
            // idColumn
            // 
            this.idColumn.DataPropertyName = "Id";
            this.idColumn.HeaderText = "Id";
            this.idColumn.Name = "idColumn";
            this.idColumn.Visible = false;
            // 
            // fCompletedColumn
            // 
            this.fCompletedColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.fCompletedColumn.DataPropertyName = "Completed";
            this.fCompletedColumn.HeaderText = "";
            this.fCompletedColumn.MinimumWidth = 20;
            this.fCompletedColumn.Name = "fCompletedColumn";
            this.fCompletedColumn.ToolTipText = "Completed";
            this.fCompletedColumn.Width = 20;
            // 
            // fDescriptionColumn
            // 
            this.fDescriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.fDescriptionColumn.DataPropertyName = "Text";
            this.fDescriptionColumn.HeaderText = "Description";
            this.fDescriptionColumn.Name = "fDescriptionColumn";
            // 
            // fTagColumn
            // 
            this.fTagColumn.DataPropertyName = "Tag";
            this.fTagColumn.HeaderText = "Tag";
            this.fTagColumn.Name = "fTagColumn";
            this.fTagColumn.Visible = false;
            // 
            // fChecklistBindingSource
            // 
            this.fChecklistBindingSource.DataMember = "Task";
            this.fChecklistBindingSource.DataSource = this.fChecklistSet;
            // 
            // fChecklistSet
            // 
            this.fChecklistSet.DataSetName = "ChecklistSet";
            this.fChecklistSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // Checklist
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fDataGridView);
            this.Name = "Checklist";
            this.Size = new System.Drawing.Size(395, 150);
            ((System.ComponentModel.ISupportInitialize)(this.fDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fChecklistBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fChecklistSet)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
