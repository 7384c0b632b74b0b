/*
 * Shows learning objectives in a DataGridView filled from a BindingSource typed to
 * LearningObjective, with a frozen Id column and a fill-width Description column. Callers load
 * rows through Data and can reach the grid directly. The control takes part in command routing but
 * accepts no commands.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
    public class LearningObjectiveList : UserControl, ICommandTarget
    {
        public LearningObjectiveList()
        {
            InitializeComponent();
        }

        public BindingSource Data
        {
            get { return fLearningObjectiveBindingSource; }
        }

        public DataGridView Grid
        {
            get { return fGrid; }
        }

        /// <summary>
        /// Turning AllowUserToAddRows off discards the pending new row. Turning it back on gives
        /// the grid a fresh blank row.
        /// </summary>
        public void CancelNewRow()
        {
            fGrid.AllowUserToAddRows = false;
            fGrid.AllowUserToAddRows = true;
        }

        /// <summary>
        /// Commits the cell being edited before clearing the selection, so the typed value reaches
        /// the bound item.
        /// </summary>
        public void EndEdit()
        {
            fGrid.EndEdit();
            fGrid.ClearSelection();
        }

        #region ICommandTarget Implementation

        /// <summary>
        /// Reports every command as unavailable, so command sources show it as disabled.
        /// </summary>
        public bool GetCommandStatus(Command command)
        {
            return false;
        }

        public void ExecuteCommand(Command command)
        {
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.fGrid = new System.Windows.Forms.DataGridView();
            this.idDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.descriptionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fLearningObjectiveBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.fGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fLearningObjectiveBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // fGrid
            // 
            this.fGrid.AllowUserToResizeRows = false;
            this.fGrid.AutoGenerateColumns = false;
            this.fGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.idDataGridViewTextBoxColumn,
            this.descriptionDataGridViewTextBoxColumn});
            this.fGrid.DataSource = this.fLearningObjectiveBindingSource;
            this.fGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fGrid.Location = new System.Drawing.Point(0, 0);
            this.fGrid.Name = "fGrid";
            this.fGrid.Size = new System.Drawing.Size(747, 438);
            this.fGrid.TabIndex = 0;
            // 
            // idDataGridViewTextBoxColumn
            // 
            this.idDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.idDataGridViewTextBoxColumn.DataPropertyName = "Id";
            this.idDataGridViewTextBoxColumn.Frozen = true;
            this.idDataGridViewTextBoxColumn.HeaderText = "Id";
            this.idDataGridViewTextBoxColumn.Name = "idDataGridViewTextBoxColumn";
            this.idDataGridViewTextBoxColumn.Width = 41;
            // 
            // descriptionDataGridViewTextBoxColumn
            // 
            this.descriptionDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.descriptionDataGridViewTextBoxColumn.DataPropertyName = "Description";
            this.descriptionDataGridViewTextBoxColumn.HeaderText = "Description";
            this.descriptionDataGridViewTextBoxColumn.Name = "descriptionDataGridViewTextBoxColumn";
            // 
            // fLearningObjectiveBindingSource
            // 
            this.fLearningObjectiveBindingSource.DataSource = typeof(Garviria.OnCourse.LearningObjective);
            // 
            // LearningObjectiveList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fGrid);
            this.Name = "LearningObjectiveList";
            this.Size = new System.Drawing.Size(747, 438);
            ((System.ComponentModel.ISupportInitialize)(this.fGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fLearningObjectiveBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DataGridView fGrid;
        private DataGridViewTextBoxColumn idDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn descriptionDataGridViewTextBoxColumn;
        private BindingSource fLearningObjectiveBindingSource;
        private System.ComponentModel.IContainer components = null;
    }
}
