namespace NordeRixSuiteForms.HeaderPanel
{
    public class ProjectsPlusHeaderPanel : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private BaseHeaderPanel baseHeaderPanel1;

        public ProjectsPlusHeaderPanel()
        {
            InitializeComponent();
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
            this.ProjectsPlusLabel = new System.Windows.Forms.Label();
            this.baseHeaderPanel1 = new BaseHeaderPanel();
            this.SuspendLayout();
            // 
            // ProjectsPlusLabel
            // 
            this.ProjectsPlusLabel.BackColor = System.Drawing.SystemColors.Window;
            this.ProjectsPlusLabel.Font = new System.Drawing.Font("Times New Roman", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProjectsPlusLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(155)))), ((int)(((byte)(0)))));
            this.ProjectsPlusLabel.Location = new System.Drawing.Point(3, 10);
            this.ProjectsPlusLabel.Name = "ProjectsPlusLabel";
            this.ProjectsPlusLabel.Size = new System.Drawing.Size(158, 30);
            this.ProjectsPlusLabel.TabIndex = 1;
            this.ProjectsPlusLabel.Text = "ProjectsPlus";
            this.ProjectsPlusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
            // ProjectsPlusHeaderPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(530, 0);
            this.Controls.Add(this.ProjectsPlusLabel);
            this.Controls.Add(this.baseHeaderPanel1);
            this.Name = "ProjectsPlusHeaderPanel";
            this.Size = new System.Drawing.Size(936, 48);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label ProjectsPlusLabel;
    }
}
