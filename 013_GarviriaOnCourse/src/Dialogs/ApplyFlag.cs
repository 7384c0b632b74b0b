/*
 * A dialog listing ten flags as check-box rows, each showing its flag image and a localized name
 * followed by its index. OK and Cancel close it with the matching DialogResult.
 */
using System.Windows.Forms;
using System.Globalization;

namespace Garviria.OnCourse.Dialogs {
	class ApplyFlag : Form {
		private Button fOK;
		private Button fCancel;
		private TableLayoutPanel tableLayoutPanel1;
		private ListView fListView;

		public ApplyFlag() {
			InitializeComponent();
			I18N.LocalizeControl(this);

			fListView.Columns.Add(Garviria.OnCourse.Properties.Resources.ColumnName, 100, HorizontalAlignment.Left);
			ImageList images = new ImageList();
			// Item j uses image j, so images and items must be added in step.
			for (int j = 0; j < 10; j++) {
				images.Images.Add(Ink.FlagImages.GetImage(j));
				fListView.Items.Add(Garviria.OnCourse.Properties.Resources.Flag + j.ToString(CultureInfo.InvariantCulture), j);
			}
			fListView.SmallImageList = images;
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplyFlag));
			this.fOK = new System.Windows.Forms.Button();
			this.fCancel = new System.Windows.Forms.Button();
			this.fListView = new System.Windows.Forms.ListView();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fOK
			// 
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			// 
			// fCancel
			// 
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			// 
			// fListView
			// 
			this.fListView.CheckBoxes = true;
			this.tableLayoutPanel1.SetColumnSpan(this.fListView, 2);
			resources.ApplyResources(this.fListView, "fListView");
			this.fListView.FullRowSelect = true;
			this.fListView.GridLines = true;
			this.fListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.fListView.Name = "fListView";
			this.fListView.UseCompatibleStateImageBehavior = false;
			this.fListView.View = System.Windows.Forms.View.Details;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fListView, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.fOK, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// ApplyFlag
			// 
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "ApplyFlag";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

	}
}
