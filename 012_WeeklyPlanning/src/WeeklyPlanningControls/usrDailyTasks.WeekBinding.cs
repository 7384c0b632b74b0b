/*
 * Lays out a row of seven DevExpress task grids, one slot per day of a week, and fills each grid
 * from the Outlook tasks folder for its date. AlignGrids picks the layout from FullWeek: either
 * all seven slots, or only the working days, each renamed to the slot that will show it. It then
 * copies ControlCurrentDate into m_dtStartDate and calls _LoadPage. _LoadPage moves that date back
 * to the configured first day of the week and binds the slots in turn through _BindDataGrid, so
 * afterwards gridControlSun holds the first day, which is not necessarily Sunday. The Can* methods
 * answer toolbar queries against the grid in m_Grid, and the events only forward subscriptions to
 * delegate fields of the class.
 */
using System;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System.Windows.Forms;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    public partial class usrDailyTasks : UserControl
    {
        /// <summary>
        /// Each event stores its subscribers in a delegate field of the class, so raising code
        /// calls those fields directly rather than the event.
        /// </summary>
        public event usrDailyTasks.MasterEnableToolbar MasterEnableToolbarEvent_Daily
        {
            add { masterEnableToolbarHandlers += value; }
            remove { masterEnableToolbarHandlers -= value; }
        }
        public event usrDailyTasks.MasterEnableToolbar MasterEnableToolbarEventPaste_Daily
        {
            add { masterEnableToolbarPasteHandlers += value; }
            remove { masterEnableToolbarPasteHandlers -= value; }
        }
        public event usrDailyTasks.DataDroped DataDropedEvent
        {
            add { dataDropedHandlers += value; }
            remove { dataDropedHandlers -= value; }
        }
        public event usrDailyTasks.DataDroped CompassDropedEvent
        {
            add { compassDropedHandlers += value; }
            remove { compassDropedHandlers -= value; }
        }
        public event usrDailyTasks.DataDropedDate GoalsDropedEvent
        {
            add { goalsDropedHandlers += value; }
            remove { goalsDropedHandlers -= value; }
        }
        public event usrDailyTasks.DailyTaskDropFired DailyTaskDropFiredEvent
        {
            add { dailyTaskDropFiredHandlers += value; }
            remove { dailyTaskDropFiredHandlers -= value; }
        }
        public event usrDailyTasks.DragItem DragItemEvent
        {
            add { dragItemHandlers += value; }
            remove { dragItemHandlers -= value; }
        }
        
        /// <summary>
        /// Date whose week AlignGrids loads; it starts at today with no time part. It is only
        /// copied into m_dtStartDate when a layout runs, so setting it through ControlCurrentDate
        /// does not by itself rebind the grids.
        /// </summary>
        private global::System.DateTime dtControlCurrentDate = global::System.DateTime.Now.Date;
        /// <summary>
        /// Plain storage behind DragFrom and DailyTskDragItem; both start as empty strings rather
        /// than null.
        /// </summary>
        private global::System.String strDragFrom = "";
        private global::System.String strDragItem = "";
        
        public string DragFrom
        {
            get { return this.strDragFrom; }
            set { this.strDragFrom = value; }
        }
        public string DailyTskDragItem
        {
            get { return this.strDragItem; }
            set { this.strDragItem = value; }
        }

        public usrDailyTasks()
        {
            // The tasks-folder helper is created before InitializeComponent, so it is ready before
            // any grid is bound through _BindDataGrid.
            folderHelper = new NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
            InitializeComponent();
            // The Sun and Sat slots start hidden; AlignGrids later sets the visibility of all
            // seven slots.
            gridControlSun.Visible = false;
            gridControlSat.Visible = false;
            // The toolbar's Can* checks read the last clicked grid; until a click, the first day's.
            m_Grid = gridControlSun;
            m_GridView = gridViewSun;
        }

        /// <summary>
        /// True only when the focused row is a data row or the new-item row and the grid's in-place
        /// text editor is open with some text selected; a focused row with the editor closed gives
        /// false. Views[0] is cast to GridView, so the grid's main view must be a GridView.
        /// </summary>
        public Boolean CanCopy()
        {
            var view = (GridView)m_Grid.Views[0];
            var bRetVal = false;

            if (view.FocusedRowHandle >= 0 || view.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                var edit = view.ActiveEditor as TextEdit;
                if (edit != null && edit.SelectionLength > 0)
                { bRetVal = true; }
            }
            return bRetVal;
        }

        /// <summary>
        /// Cut is allowed under exactly the same conditions as copy.
        /// </summary>
        public Boolean CanCut()
        {
            return CanCopy();
        }

        /// <summary>
        /// Unlike CanCopy, no open editor is needed: any focused data row or the new-item row
        /// allows a delete, while group rows and an invalid focus have other negative handles and
        /// give false.
        /// </summary>
        public Boolean CanDelete()
        {
            var view = (GridView)m_Grid.Views[0];
            if (view.FocusedRowHandle >= 0 || view.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            { 
                return true; 
            }
            return false;
        }

        /// <summary>
        /// Needs text on the Windows clipboard, a focused data row and an open text editor. Unlike
        /// CanCopy and CanDelete, the new-item row does not qualify here, because its handle is
        /// negative.
        /// </summary>
        public Boolean CanPaste()
        {
            var view = (GridView)m_Grid.Views[0];
            var boolRetVal = false;
            if (System.Windows.Forms.Clipboard.ContainsText())
            {
                if (view.FocusedRowHandle >= 0)
                {
                    var edit = view.ActiveEditor as TextEdit;
                    if (edit != null) { boolRetVal = true; }
                }
            }
            return boolRetVal;
        }

        /// <summary>
        /// Places the day grids side by side to the right of a 54-pixel margin, shares the
        /// remaining width among them and then reloads the data for the week of ControlCurrentDate.
        /// Any exception is reported, and the layout stays as far as it got, with no data loaded.
        /// </summary>
        public void AlignGrids()
        {
            try
            {
                // Keeps the check box in step with FullWeek before a layout is chosen.
                checkBox1.Checked = this.FullWeek;
                Int16 sWidth = 0;

                if (this.FullWeek)
                {
                    gridControlSun.Left = 54;
                    gridControMON.Visible = true;
                    gridControlTue.Visible = true;
                    gridControlWed.Visible = true;
                    gridControlThu.Visible = true;
                    gridControlFri.Visible = true;
                    gridControlSat.Visible = true;
                    gridControlSun.Visible = true;

                    // Integer division drops the remainder. With Width 754 each grid is (754 - 54)
                    // / 7 = 100 pixels wide, which places Sun at 54, Mon at 154 and so on up to
                    // Sat at 654.
                    sWidth = System.Convert.ToInt16((Width - 54) / 7);

                    gridControlSun.Width = sWidth;
                    gridControMON.Left = gridControlSun.Left + sWidth;
                    gridControMON.Width = sWidth;

                    gridControlTue.Width = sWidth;
                    gridControlWed.Width = sWidth;
                    gridControlThu.Width = sWidth;
                    gridControlFri.Width = sWidth;
                    gridControlSat.Width = sWidth;

                    gridControlTue.Left = gridControMON.Left + sWidth;
                    gridControlWed.Left = gridControlTue.Left + sWidth;
                    gridControlThu.Left = gridControlWed.Left + sWidth;
                    gridControlFri.Left = gridControlThu.Left + sWidth;
                    gridControlSat.Left = gridControlFri.Left + sWidth;

                    // The load works on a copy of ControlCurrentDate, because _LoadPage moves
                    // m_dtStartDate back to the first day of the week.
                    m_dtStartDate = this.dtControlCurrentDate;
                    _LoadPage();
                }
                else
                {
                    // Working days arrive as one comma-separated string of day names. Each name is
                    // trimmed so that "Monday, Tuesday" matches the names tested below.
                    // ArrayList.Contains compares strings exactly, so the names must be full
                    // English day names with matching case.
                    var sDays = GetWeekDays().ToString();

                    string[] arr = sDays.Split(',');
                    var arrDays = new System.Collections.ArrayList();
                    for (int j = 0; j < arr.Length; j++)
                    {
                        arrDays.Add(arr[j].Trim());
                    }

                    // First day of the week as a number, 0 for Sunday through 6 for Saturday.
                    // _LoadPage uses the same numbering to shift the start date.
                    int iFirstDayofWeek = OutlookClassLibraries.Common.GetFirstIntDayOfWeek();

                    // Counts the entries after splitting, duplicates included.
                    this.m_ArrLength = arrDays.Count;

                    var arrShifted = new System.Collections.ArrayList();

                    // Slots are named Sunday to Saturday, but after _LoadPage slot 0
                    // (gridControlSun) shows the week's first day. So each working day d is
                    // renamed to slot (d - first) mod 7. With Monday first (1), Monday moves to
                    // the Sunday slot and Sunday to the Saturday slot. A repeated name still
                    // yields one slot, and the order of the list does not matter, because the
                    // layout below only tests names with Contains.
                    switch (iFirstDayofWeek)
                    {
                        case 1:
                            {
                                if (arrDays.Contains("Sunday")) arrShifted.Add("Saturday");
                                if (arrDays.Contains("Monday")) arrShifted.Add("Sunday");
                                if (arrDays.Contains("Tuesday")) arrShifted.Add("Monday");
                                if (arrDays.Contains("Wednesday")) arrShifted.Add("Tuesday");
                                if (arrDays.Contains("Thursday")) arrShifted.Add("Wednesday");
                                if (arrDays.Contains("Friday")) arrShifted.Add("Thursday");
                                if (arrDays.Contains("Saturday")) arrShifted.Add("Friday");
                                break;
                            }

                        case 2:
                            {
                                if (arrDays.Contains("Sunday")) arrShifted.Add("Friday");
                                if (arrDays.Contains("Monday")) arrShifted.Add("Saturday");
                                if (arrDays.Contains("Tuesday")) arrShifted.Add("Sunday");
                                if (arrDays.Contains("Wednesday")) arrShifted.Add("Monday");
                                if (arrDays.Contains("Thursday")) arrShifted.Add("Tuesday");
                                if (arrDays.Contains("Friday")) arrShifted.Add("Wednesday");
                                if (arrDays.Contains("Saturday")) arrShifted.Add("Thursday");
                                break;
                            }
                        case 3:
                            {
                                if (arrDays.Contains("Sunday")) arrShifted.Add("Thursday");
                                if (arrDays.Contains("Monday")) arrShifted.Add("Friday");
                                if (arrDays.Contains("Tuesday")) arrShifted.Add("Saturday");
                                if (arrDays.Contains("Wednesday")) arrShifted.Add("Sunday");
                                if (arrDays.Contains("Thursday")) arrShifted.Add("Monday");
                                if (arrDays.Contains("Friday")) arrShifted.Add("Tuesday");
                                if (arrDays.Contains("Saturday")) arrShifted.Add("Wednesday");
                                break;
                            }
                        case 4:
                            {
                                if (arrDays.Contains("Sunday")) arrShifted.Add("Wednesday");
                                if (arrDays.Contains("Monday")) arrShifted.Add("Thursday");
                                if (arrDays.Contains("Tuesday")) arrShifted.Add("Friday");
                                if (arrDays.Contains("Wednesday")) arrShifted.Add("Saturday");
                                if (arrDays.Contains("Thursday")) arrShifted.Add("Sunday");
                                if (arrDays.Contains("Friday")) arrShifted.Add("Monday");
                                if (arrDays.Contains("Saturday")) arrShifted.Add("Tuesday");
                                break;
                            }
                        case 5:
                            {
                                if (arrDays.Contains("Sunday")) arrShifted.Add("Tuesday");
                                if (arrDays.Contains("Monday")) arrShifted.Add("Wednesday");
                                if (arrDays.Contains("Tuesday")) arrShifted.Add("Thursday");
                                if (arrDays.Contains("Wednesday")) arrShifted.Add("Friday");
                                if (arrDays.Contains("Thursday")) arrShifted.Add("Saturday");
                                if (arrDays.Contains("Friday")) arrShifted.Add("Sunday");
                                if (arrDays.Contains("Saturday")) arrShifted.Add("Monday");
                                break;
                            }
                        case 6:
                            {
                                if (arrDays.Contains("Sunday")) arrShifted.Add("Monday");
                                if (arrDays.Contains("Monday")) arrShifted.Add("Tuesday");
                                if (arrDays.Contains("Tuesday")) arrShifted.Add("Wednesday");
                                if (arrDays.Contains("Wednesday")) arrShifted.Add("Thursday");
                                if (arrDays.Contains("Thursday")) arrShifted.Add("Friday");
                                if (arrDays.Contains("Friday")) arrShifted.Add("Saturday");
                                if (arrDays.Contains("Saturday")) arrShifted.Add("Sunday");
                                break;
                            }
                        // A first day of 0 (Sunday), or any unlisted value, means the slots
                        // already match the day names. The names are copied unchanged, including
                        // unrecognised ones, which then match no slot below.
                        default:
                            {
                                for (int z = 0; z < arrDays.Count; z++)
                                {

                                    arrShifted.Add(arrDays[z]);
                                }
                                break;
                            }
                    }

                    Boolean bln1stFlag = false;

                    // Every grid is hidden and collapsed first, so days dropped since the last
                    // layout do not keep their old size or place.
                    gridControMON.Visible = false;
                    gridControlTue.Visible = false;
                    gridControlWed.Visible = false;
                    gridControlThu.Visible = false;
                    gridControlFri.Visible = false;
                    gridControlSat.Visible = false;
                    gridControlSun.Visible = false;

                    gridControMON.Width = 0;
                    gridControlTue.Width = 0;
                    gridControlWed.Width = 0;
                    gridControlThu.Width = 0;
                    gridControlFri.Width = 0;
                    gridControlSat.Width = 0;
                    gridControlSun.Width = 0;

                    // iCnt counts the shown slots for the width split. iLoc is the running left
                    // edge and starts at the same 54-pixel margin as the full-week layout.
                    int iCnt = 0;
                    int iLoc = 54;

                    // This pass only shows the grids and counts them. The Left value it sets for
                    // the first shown slot is overwritten by the placement pass further down.
                    if (arrShifted.Contains("Sunday"))
                    {
                        iCnt = iCnt + 1;

                        bln1stFlag = true;
                        gridControlSun.Left = 54;
                        gridControlSun.Visible = true;
                    }

                    if (arrShifted.Contains("Monday"))
                    {
                        iCnt = iCnt + 1;

                        if (!bln1stFlag)
                        {
                            bln1stFlag = true;
                            gridControMON.Left = 54;
                        }
                        gridControMON.Visible = true;
                    }

                    if (arrShifted.Contains("Tuesday"))
                    {
                        iCnt = iCnt + 1;

                        if (!bln1stFlag)
                        {
                            bln1stFlag = true;
                            gridControlTue.Left = 54;
                        }
                        gridControlTue.Visible = true;
                    }

                    if (arrShifted.Contains("Wednesday"))
                    {
                        iCnt = iCnt + 1;

                        if (!bln1stFlag)
                        {
                            bln1stFlag = true;
                            gridControlWed.Left = 54;
                        }
                        gridControlWed.Visible = true;
                    }

                    if (arrShifted.Contains("Thursday"))
                    {
                        iCnt = iCnt + 1;

                        if (!bln1stFlag)
                        {
                            bln1stFlag = true;
                            gridControlThu.Left = 54;
                        }
                        gridControlThu.Visible = true;
                    }

                    if (arrShifted.Contains("Friday"))
                    {
                        iCnt = iCnt + 1;

                        if (!bln1stFlag)
                        {
                            bln1stFlag = true;
                            gridControlFri.Left = 54;
                        }
                        gridControlFri.Visible = true;
                    }

                    if (arrShifted.Contains("Saturday"))
                    {
                        iCnt = iCnt + 1;
                        if (!bln1stFlag)
                        {
                            bln1stFlag = true;
                            gridControlSat.Left = 54;
                        }
                        gridControlSat.Visible = true;
                    }

                    // The shown grids share the width equally, with the remainder dropped. With
                    // Width 654 and five slots, each gets (654 - 54) / 5 = 120 pixels, placed at
                    // 54, 174, 294, 414 and 534. If no name matched, iCnt is 0 and this division
                    // throws, so the catch reports it and no data is loaded.
                    sWidth = System.Convert.ToInt16((Width - 54) / iCnt);
                    bln1stFlag = false;

                    // Slots are placed left to right in Sunday-to-Saturday slot order, which after
                    // the shift is the week's day order, and each slot starts where the previous
                    // one ended.
                    if (arrShifted.Contains("Sunday"))
                    {
                        gridControlSun.Left = iLoc;
                        iLoc += sWidth;
                        gridControlSun.Width = sWidth;
                    }
                    if (arrShifted.Contains("Monday"))
                    {
                        gridControMON.Left = iLoc;
                        iLoc += sWidth;
                        gridControMON.Width = sWidth;
                    }
                    if (arrShifted.Contains("Tuesday"))
                    {
                        gridControlTue.Left = iLoc;
                        iLoc += sWidth;
                        gridControlTue.Width = sWidth;
                    }
                    if (arrShifted.Contains("Wednesday"))
                    {
                        gridControlWed.Left = iLoc;
                        iLoc += sWidth;
                        gridControlWed.Width = sWidth;
                    }
                    if (arrShifted.Contains("Thursday"))
                    {
                        gridControlThu.Left = iLoc;
                        iLoc += sWidth;
                        gridControlThu.Width = sWidth;
                    }
                    if (arrShifted.Contains("Friday"))
                    {
                        gridControlFri.Left = iLoc;
                        iLoc += sWidth;
                        gridControlFri.Width = sWidth;
                    }
                    if (arrShifted.Contains("Saturday"))
                    {
                        gridControlSat.Left = iLoc;
                        iLoc += sWidth;
                        gridControlSat.Width = sWidth;
                    }

                    // A lone day gets a wide Subject column; with more than one day the column is
                    // 275 pixels. All seven views are set, hidden ones included.
                    if (iCnt == 1)
                    {
                        gridViewMon.Columns["Subject"].Width = 700;
                        gridViewTue.Columns["Subject"].Width = 700;
                        gridViewWed.Columns["Subject"].Width = 700;
                        gridViewThu.Columns["Subject"].Width = 700;
                        gridViewFri.Columns["Subject"].Width = 700;
                        gridViewSat.Columns["Subject"].Width = 700;
                        gridViewSun.Columns["Subject"].Width = 700;
                    }
                    else
                    {
                        gridViewMon.Columns["Subject"].Width = 275;
                        gridViewTue.Columns["Subject"].Width = 275;
                        gridViewWed.Columns["Subject"].Width = 275;
                        gridViewThu.Columns["Subject"].Width = 275;
                        gridViewFri.Columns["Subject"].Width = 275;
                        gridViewSat.Columns["Subject"].Width = 275;
                        gridViewSun.Columns["Subject"].Width = 275;
                    }

                    m_dtStartDate = this.dtControlCurrentDate;
                    _LoadPage();
                }
            }
            catch (System.Exception ex)
            {
                // Errors go to the shared reporter instead of propagating to the caller.
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in AlignGrids");
            }
        }

        /// <summary>
        /// Rebinds the seven slots to m_dtStartDate and the six days after it without realigning
        /// the start date, so it shows the week _LoadPage last set, or a week that starts on
        /// another day if m_dtStartDate was changed since.
        /// </summary>
        public void _BindGrid()
        {
            _BindDataGrid(m_dtStartDate, this.gridControlSun);
            _BindDataGrid(m_dtStartDate.AddDays(1), this.gridControMON);
            _BindDataGrid(m_dtStartDate.AddDays(2), this.gridControlTue);
            _BindDataGrid(m_dtStartDate.AddDays(3), this.gridControlWed);
            _BindDataGrid(m_dtStartDate.AddDays(4), this.gridControlThu);
            _BindDataGrid(m_dtStartDate.AddDays(5), this.gridControlFri);
            _BindDataGrid(m_dtStartDate.AddDays(6), this.gridControlSat);
        }
        
        public global::System.DateTime ControlCurrentDate
        {
            get { return this.dtControlCurrentDate; }
            set { this.dtControlCurrentDate = value; }
        }

        /// <summary>
        /// Chooses between the seven-slot layout and the working-days layout in AlignGrids; setting
        /// it does not change the layout until AlignGrids runs.
        /// </summary>
        public Boolean FullWeek
        {
            get { return bln12FullWeek; }
            set { bln12FullWeek = value; }
        }

        private void usrDailyTask_Load(object sender, System.EventArgs e)
        {
            OutlookClassLibraries.Constants.bTest = true;

            checkBox1.Checked = true;

            // The in-place editor of each view opens when the mouse button is released rather than
            // when it is pressed.
            gridViewMon.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridViewWed.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridViewTue.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridViewFri.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridViewThu.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridViewSun.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridViewSat.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;

            // Each grid allows one selected row at a time, matching the single FocusedRowHandle
            // that the Can* methods check.
            gridViewMon.OptionsSelection.MultiSelect = false;
            gridViewWed.OptionsSelection.MultiSelect = false;
            gridViewTue.OptionsSelection.MultiSelect = false;
            gridViewFri.OptionsSelection.MultiSelect = false;
            gridViewThu.OptionsSelection.MultiSelect = false;
            gridViewSat.OptionsSelection.MultiSelect = false;
            gridViewSun.OptionsSelection.MultiSelect = false;

            ClearSelection();
            // m_HitInfo starts as an empty hit result rather than null.
            m_HitInfo = new DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo();

            // Called without a null check, so a MasterEnableToolbarEvent_Daily subscriber must be
            // attached before the control loads; the subscribers receive false.
            this.masterEnableToolbarHandlers(false);
        }

        /// <summary>
        /// Moves m_dtStartDate back to the configured first day of its week, then binds the seven
        /// slots to that day and the six days after it.
        /// </summary>
        public void _LoadPage()
        {

            var iFirstDayOfWeek = OutlookClassLibraries.Common.GetFirstIntDayOfWeek();

            // Weekday of the start date as 0 for Sunday through 6 for Saturday, the same numbering
            // as iFirstDayOfWeek.
            int iTempDate = 0;
            switch (m_dtStartDate.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    iTempDate = 0;
                    break;
                case DayOfWeek.Monday:
                    iTempDate = 1;
                    break;
                case DayOfWeek.Tuesday:
                    iTempDate = 2;
                    break;
                case DayOfWeek.Wednesday:
                    iTempDate = 3;
                    break;
                case DayOfWeek.Thursday:
                    iTempDate = 4;
                    break;
                case DayOfWeek.Friday:
                    iTempDate = 5;
                    break;
                case DayOfWeek.Saturday:
                    iTempDate = 6;
                    break;
                default:
                    iTempDate = 0;
                    break;
            }

            // Steps back to the Sunday of the same Sunday-to-Saturday week; a Sunday stays where
            // it is.
            switch (m_dtStartDate.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    m_dtStartDate = m_dtStartDate.AddDays(-1);
                    break;
                case DayOfWeek.Tuesday:
                    m_dtStartDate = m_dtStartDate.AddDays(-2);
                    break;
                case DayOfWeek.Wednesday:
                    m_dtStartDate = m_dtStartDate.AddDays(-3);
                    break;
                case DayOfWeek.Thursday:
                    m_dtStartDate = m_dtStartDate.AddDays(-4);
                    break;
                case DayOfWeek.Friday:
                    m_dtStartDate = m_dtStartDate.AddDays(-5);
                    break;
                case DayOfWeek.Saturday:
                    m_dtStartDate = m_dtStartDate.AddDays(-6);
                    break;
            }

            // If the first day falls on or before the date within that Sunday week, moving forward
            // from Sunday by the first-day number reaches the most recent first day on or before
            // the date. For example, a Wednesday with Monday first goes back to Sunday, then +1
            // gives the Monday two days earlier. A first day of 0 keeps the Sunday.
            if (iFirstDayOfWeek <= iTempDate)
            {
                switch (iFirstDayOfWeek)
                {
                    case 1:
                        m_dtStartDate = m_dtStartDate.AddDays(1);
                        break;
                    case 2:
                        m_dtStartDate = m_dtStartDate.AddDays(2);
                        break;
                    case 3:
                        m_dtStartDate = m_dtStartDate.AddDays(3);
                        break;
                    case 4:
                        m_dtStartDate = m_dtStartDate.AddDays(4);
                        break;
                    case 5:
                        m_dtStartDate = m_dtStartDate.AddDays(5);
                        break;
                    case 6:
                        m_dtStartDate = m_dtStartDate.AddDays(6);
                        break;
                }

                // Slot binding is the same in both branches: gridControlSun gets the first day and
                // gridControlSat gets the sixth day after it.
                _BindDataGrid(m_dtStartDate, this.gridControlSun);

                _BindDataGrid(m_dtStartDate.AddDays(1), this.gridControMON);
                _BindDataGrid(m_dtStartDate.AddDays(2), this.gridControlTue);
                _BindDataGrid(m_dtStartDate.AddDays(3), this.gridControlWed);
                _BindDataGrid(m_dtStartDate.AddDays(4), this.gridControlThu);
                _BindDataGrid(m_dtStartDate.AddDays(5), this.gridControlFri);
                _BindDataGrid(m_dtStartDate.AddDays(6), this.gridControlSat);
            }
            else
            {
                // Here the first day lies later in that Sunday week, so the date's week began in
                // the previous one, and the start steps back 7 - first days from Sunday. For
                // example, a Sunday with Monday first goes back 6 days to the previous Monday.
                int ddiff = 7 - iFirstDayOfWeek; 
                m_dtStartDate = m_dtStartDate.AddDays(-1 * ddiff);

                _BindDataGrid(m_dtStartDate, this.gridControlSun);

                _BindDataGrid(m_dtStartDate.AddDays(1), this.gridControMON);
                _BindDataGrid(m_dtStartDate.AddDays(2), this.gridControlTue);
                _BindDataGrid(m_dtStartDate.AddDays(3), this.gridControlWed);
                _BindDataGrid(m_dtStartDate.AddDays(4), this.gridControlThu);
                _BindDataGrid(m_dtStartDate.AddDays(5), this.gridControlFri);
                _BindDataGrid(m_dtStartDate.AddDays(6), this.gridControlSat);
            }
        }

        private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
        {
            
        }

        /// <summary>
        /// Builds a new table of tasks for one date from the Outlook tasks folder and makes it the
        /// grid's data source, replacing whatever the grid showed before.
        /// </summary>
        private void _BindDataGrid(global::System.DateTime dt, GridControl grdCtrl)
        {
            // A fresh table is made on each call, so nothing from the previous binding carries
            // over.
            var dTable = new System.Data.DataTable();
            _CreateDataTableColumns(dTable);

            Garviria.Data.SqlQueryWithParameters queryWithParameters = default(Garviria.Data.SqlQueryWithParameters);
            String sortBy = null;

            try
            {
                // Completed tasks are asked for too: the rows below keep those of past days.
                NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetTaskListQueries(true, dt.Date, true, "", out queryWithParameters, out sortBy);

                Garviria.Data.RowCollection rows = this.folderHelper.GetItems(queryWithParameters);

                // BeginLoadData holds back notifications, index upkeep and constraint checks while
                // rows are added, and EndLoadData restores them.
                dTable.BeginLoadData();

                foreach (Garviria.Data.Row taskRow in rows)
                {
                    // Rank comes from the stored A1 field when present; only a missing or empty
                    // value falls back to the task's importance.
                    string rank = "";
                    rank = taskRow[Garviria.Mapi.MapiFields.Field_FranklinCovey_A1] == null ? string.Empty : taskRow[Garviria.Mapi.MapiFields.Field_FranklinCovey_A1].ToString();
                    
                    if (rank.Equals(string.Empty))
                    {
                        // Importance is tested both as the Outlook enum and as its numeric text.
                        // Low or "0" gives C, high or "2" gives A, and any other value, such as
                        // normal (1), gives B. A missing importance makes the Equals call on null
                        // throw, which ends the loop through the catch.
                        if (taskRow[Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE].Equals(Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow) || taskRow[Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE].ToString().Equals("0"))
                        {
                            rank = "C";
                        }
                        else if (taskRow[Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE].Equals(Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh) || taskRow[Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE].ToString().Equals("2"))
                        {
                            rank = "A";
                        }
                        else
                        {
                            rank = "B";
                        }
                    }

                    if (taskRow[Garviria.Mapi.MapiFields.Field_Categories] != null)
                        NordeRixSuiteAddIn.HelperClasses.OutlookHelper.TurnObjectIntoCategoriesString(taskRow[Garviria.Mapi.MapiFields.Field_Categories]);
                   
                    // Rows with a missing or blank subject are left out.
                    if (taskRow[Garviria.Mapi.MapiFields.Field_PR_SUBJECT] != null && !(taskRow[Garviria.Mapi.MapiFields.Field_PR_SUBJECT].ToString().Trim().Equals(string.Empty)))
                    {
                        // Today and later days list every returned task, while past days list only
                        // completed ones. For a past day the completed flag must parse as True or
                        // False; for today or later days short-circuiting means it is not parsed
                        // at all.
                        if (dt.Date >= System.DateTime.Now.Date || System.Boolean.Parse(taskRow[Garviria.Mapi.MapiFields.Field_Task_Completed].ToString()) == true)
                        {
                            // Values are passed by position, so their order must follow
                            // _CreateDataTableColumns: the completed flag, rank, subject, status
                            // text, global entry ID, formatted due date, and the completed flag
                            // again as text.
                            dTable.Rows.Add(taskRow[Garviria.Mapi.MapiFields.Field_Task_Completed], rank, taskRow[Garviria.Mapi.MapiFields.Field_PR_SUBJECT], OutlookClassLibraries.Common.GetQuadeLinStatus(taskRow[Garviria.Mapi.MapiFields.Field_Task_Status].ToString()), NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(taskRow), OutlookClassLibraries.Common.ManageDate(System.Convert.ToString(taskRow[Garviria.Mapi.MapiFields.Field_Task_DateDue])), taskRow[Garviria.Mapi.MapiFields.Field_Task_Completed].ToString());
                        }
                    }
                }
                dTable.EndLoadData();
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in _BindDataGrid");
            }
            // The table is assigned even after an error, so the grid shows the rows added before
            // the failure, or an empty table with its columns if the query itself failed.
            grdCtrl.DataSource = dTable;
        }

        /// <summary>
        /// Column order matters because _BindDataGrid adds rows by position; AlignGrids also
        /// addresses the Subject column by name.
        /// </summary>
        private void _CreateDataTableColumns(System.Data.DataTable dt)
        {
            dt.Columns.Add("Completed", System.Type.GetType("System.Boolean"));
            dt.Columns.Add("Rank", typeof(string));
            dt.Columns.Add("Subject", typeof(string));
            dt.Columns.Add("Status", typeof(string));
            dt.Columns.Add("EntryID", typeof(string));
            dt.Columns.Add("DueDate", typeof(string));
            dt.Columns.Add("IsCompleted", typeof(string));
        }

        /// <summary>
        /// Shows or hides the Sun and Sat slots together, following the check box.
        /// </summary>
        private void _ToggleControls()
        {
            gridControlSun.Visible = checkBox1.Checked;
            gridControlSat.Visible = checkBox1.Checked;
        }
    }
}
