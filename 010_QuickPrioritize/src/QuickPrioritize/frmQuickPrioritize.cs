/*
 * Declares the fields of a Windows Forms dialog that holds three parallel DevExpress grids, one
 * for each priority letter, and its Dispose override. Each grid has its own control, view, columns
 * and in-cell editors, and each has a text box and label beside it. The dialog also holds a Janus
 * calendar, a user calendar control, save and cancel buttons and a check box. A set of plain flags
 * and helper fields at the end holds state that other members of the partial class share. Dispose
 * tears the form down by first releasing the components container and then handing over to the
 * Form base class.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using System.Globalization;
using DevExpress.XtraGrid;
using Janus.Windows.Schedule;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Garviria.Common.Controls.CommandBar;
using WeeklyPlanning;

namespace QuickPrioritize
{
    public partial class frmQuickPrioritize : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each grid has its own constant, and the three values differ, so anything stored under
        /// one key stays separate from the other two grids.
        /// </summary>
        const string cGridALayoutRegistryString = "QuickPrioritizeGridA";
        const string cGridBLayoutRegistryString = "QuickPrioritizeGridB";
        const string cGridCLayoutRegistryString = "QuickPrioritizeGridC";

        /// <summary>
        /// This container holds the components that are created together with it. Dispose releases
        /// it, and it stays null when no such component exists.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Janus.Windows.Schedule.Calendar planCalendar;
        private Label label4;
        private TabControl tabControlDailyToMaster;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private GroupBox gpBoxSpread;
        private Panel panelC;
        private TextBox textBoxAddCTask;
        private Label label3;
        private Panel panelB;
        private TextBox textBoxAddBTask;
        private Label label2;
        private Panel panelA;
        private TextBox textBoxAddATask;
        private Label label1;
        /// <summary>
        /// The C grid's control, view, columns and repository editors match the B and A sets below
        /// one for one. Any change to one set needs the same change in the other two if the three
        /// lists are to stay alike.
        /// </summary>
        private GridControl gridCTask;
        private GridView gridViewC;
        private GridColumn gridColumn10;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit49;
        private GridColumn gridColumn11;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit50;
        private GridColumn gridColumn12;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit9;
        private GridColumn gridColumn13;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit51;
        private GridColumn gridColumn14;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit52;
        private GridColumn gridColumn15;
        private GridColumn gridColumn16;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ProjectComboBoxC;
        private GridColumn gridColumn17;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit53;
        private GridColumn gridColumn18;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit54;
        private GridColumn gridColumn21;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox16;
        private GridControl gridBTask;
        private GridView gridViewB;
        private GridColumn gridColumn1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit43;
        private GridColumn gridColumn2;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit44;
        private GridColumn gridColumn3;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit8;
        private GridColumn gridColumn4;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit45;
        private GridColumn gridColumn5;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit46;
        private GridColumn gridColumn6;
        private GridColumn gridColumn7;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ProjectComboBoxB;
        private GridColumn gridColumn8;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit47;
        private GridColumn gridColumn9;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit48;
        private GridColumn gridColumn20;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox14;
        /// <summary>
        /// Unlike the numbered columns of the B and C grids, most of the A grid's columns are named
        /// after their contents. As a result, the same kind of column has differently styled names
        /// across the three grids.
        /// </summary>
        private GridControl gridATask;
        private GridView gridViewA;
        private GridColumn IsCompletedA;
        private GridColumn DueDate;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit37;
        private GridColumn StatusA;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit7;
        private GridColumn PriorityRankA;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit38;
        private GridColumn Subject;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit39;
        private GridColumn Status;
        private GridColumn Project;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ProjectComboBoxA;
        private GridColumn ItemRankA;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit40;
        private GridColumn IsChanged;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit41;
        private GridColumn gridColumn19;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox12;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit42;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit5;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEdit5;
        private CheckBox chkAutoRank;
        private Button btnCancel;
        private Button btnSave;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        private Label label5;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEdit1;
        private ImageList imageList1;
        private GridColumn gridColumn22;
        private GridColumn gridColumn24;
        private GridColumn gridColumn23;
        /// <summary>
        /// The categories columns and their combo box editors come one per grid, like the project
        /// combo boxes declared with each grid above.
        /// </summary>
        private GridColumn Categories;
        private GridColumn CategoriesB;
        private GridColumn CategoriesC;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ComboCategoriesB;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ComboCategoriesC;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ComboCategoriesA;
        private usrCalendar usrCalendar1;
        private GridControl m_Grid;
        /// <summary>
        /// A GridHitInfo records what lies under a given point in a grid view, such as a row cell
        /// or a column header.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo m_HitInfo;
        private CommandBarItemCollection fCommands;
        private CommandBarContextMenu fGestureMenu;
        /// <summary>
        /// These value fields start at their language defaults until other members set them:
        /// m_iFocusedRow at 0, every bool false, and m_sSelectedValue null.
        /// </summary>
        private int m_iFocusedRow;
        private bool m_bShow;
        private bool m_bScroll;
        private string m_sSelectedValue;
        private bool bStart;
        private bool bSavedClick;
        private bool isChanged;
        private bool bRevert;
        private bool bInternal;
        private bool m_hideProjectColumn;

        private bool m_saveTaskListLayoutEnabled;

        /// <summary>
        /// This overrides Form.Dispose(bool). The call passes true when it comes through the public
        /// Dispose() and false when it comes from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on the explicit path, because during finalization they
            // may already have been finalized. The null check covers a form that has no container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // This runs on both paths and runs last, so the Form base releases its window handle
            // and child controls after the container's components are gone.
            base.Dispose(disposing);
        }
    }
}
