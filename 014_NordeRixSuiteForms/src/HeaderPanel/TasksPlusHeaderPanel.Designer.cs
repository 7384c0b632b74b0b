namespace NordeRixSuiteForms.HeaderPanel
{
    partial class TasksPlusHeaderPanel
    {
        private System.ComponentModel.IContainer components;
        private BaseHeaderPanel baseHeaderPanel1;
        private System.Windows.Forms.Label TasksPlusLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.TasksPlusLabel = new System.Windows.Forms.Label();
            this.baseHeaderPanel1 = new BaseHeaderPanel();
            this.SuspendLayout();
            // 
            // TasksPlusLabel
            // 
            this.TasksPlusLabel.BackColor = System.Drawing.SystemColors.Window;
            this.TasksPlusLabel.Font = new System.Drawing.Font("Times New Roman", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TasksPlusLabel.ForeColor = System.Drawing.Color.FromArgb(240, 155, 0);
            this.TasksPlusLabel.Location = new System.Drawing.Point(3, 10);
            this.TasksPlusLabel.Name = "TasksPlusLabel";
            this.TasksPlusLabel.Size = new System.Drawing.Size(131, 30);
            this.TasksPlusLabel.TabIndex = 1;
            this.TasksPlusLabel.Text = "TasksPlus";
            this.TasksPlusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // baseHeaderPanel1
            // 
            this.baseHeaderPanel1.AutoScroll = true;
            this.baseHeaderPanel1.BackColor = System.Drawing.SystemColors.Window;
            this.baseHeaderPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.baseHeaderPanel1.Location = new System.Drawing.Point(0, 0);
            this.baseHeaderPanel1.Name = "baseHeaderPanel1";
            this.baseHeaderPanel1.Size = new System.Drawing.Size(936, 48);
            this.baseHeaderPanel1.TabIndex = 2;
            // 
            // TasksPlusHeaderPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(510, 0);
            this.Controls.Add(this.TasksPlusLabel);
            this.Controls.Add(this.baseHeaderPanel1);
            this.Name = "TasksPlusHeaderPanel";
            this.Size = new System.Drawing.Size(936, 48);
            this.ResumeLayout(false);
        }
    }
}
