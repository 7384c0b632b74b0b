/*
 * The constructor checks the licence before it touches shared resize flags or builds any child
 * controls, so an unlicensed user gets an empty page while the add-in switches away.
 */
using System.Windows.Forms;

namespace WeeklyPlanning.WeeklyPlanningPages
{
    public partial class MissionValuesPage : System.Windows.Forms.UserControl
    {
        #region Constructors
        public MissionValuesPage()
        {
            if (!NordeRixSuiteAddIn.HelperClasses.ProductHelper.CheckAccessRights(NordeRixSuiteAddIn.HelperClasses.ProductHelper.Product.NordeRixOutlook))
            {
                NordeRixSuiteAddIn.Connect.SwitchFolders(NordeRixSuiteAddIn.Connect.Folder.NordeRixHome);
                return;
            }

            // These flags live on a type rather than on this page, so setting them here affects
            // every view that reads them.
            OutlookClassLibraries.Constants.stopResizingMission = false;
            OutlookClassLibraries.Constants.stopResizingGoals = true;
            OutlookClassLibraries.Constants.stopResizingCompass = true;
            OutlookClassLibraries.Constants.stopResizingMasterDailyTask = true;

            InitializeComponent();
        }
        #endregion

        #region "Dispose"

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose call, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion 
    }
}
