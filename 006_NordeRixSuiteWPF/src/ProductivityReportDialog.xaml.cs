/*
 * Counts tasks in a date range by priority letter and writes the result as an HTML page. The file
 * defaults to the user's Personal folder, and both dates default to today. The run button first
 * checks that both dates are set, ordered and at most 120 days apart, and that the file can be
 * created. It then queries the default Tasks folder twice, once for tasks completed in the range
 * and once for tasks due in it, and sorts each row into A, B or C by the first letter of a
 * priority field. The page is opened with the default program and the dialog closes.
 */
namespace NordeRixSuiteWPF
{
    using Garviria.Data;
    using Garviria.Mapi;
    using Microsoft.Win32;
    using System.Windows.Controls;
    using NordeRixSuiteAddIn;
    using NordeRixSuiteAddIn.HelperClasses;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public class ProductivityReportDialog : Window, IComponentConnector
    {
        internal System.Windows.Controls.DatePicker m_startDatePicker;
        internal System.Windows.Controls.DatePicker m_endDatePicker;
        internal TextBox m_filename;
        internal Button m_browse;
        private bool _contentLoaded;

        public ProductivityReportDialog()
        {
            this.InitializeComponent();
            this.m_filename.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ProductivityReport.htm");
            this.m_startDatePicker.SelectedDate = DateTime.Today;
            this.m_endDatePicker.SelectedDate = DateTime.Today;
        }

        /// <summary>
        /// Any exception is reported and leaves the dialog open. The click is marked handled on
        /// every path.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.m_startDatePicker.SelectedDate.HasValue || !this.m_endDatePicker.SelectedDate.HasValue)
                {
                    MessageBox.Show("Please select a start and end date.");
                }
                else
                {
                    DateTime startDate = this.m_startDatePicker.SelectedDate.Value;
                    DateTime endDate = this.m_endDatePicker.SelectedDate.Value;
                    bool fileCreated = true;
                    // Equal start and end dates are allowed. Days counts whole days, so a span of
                    // exactly 120 days passes and 121 is refused.
                    if (startDate > endDate)
                    {
                        MessageBox.Show("Start date cannot be greater than the end date");
                    }
                    else if (endDate.Subtract(startDate).Days > 120)
                    {
                        MessageBox.Show("Unable to process date ranges greater than 120 days.");
                    }
                    else
                    {
                        try
                        {
                            // Creating and immediately closing the file checks that the path is
                            // writable before any query runs. It also creates or empties the file,
                            // which WriteAllText later overwrites.
                            using (File.Create(this.m_filename.Text))
                            {
                            }
                        }
                        catch
                        {
                            MessageBox.Show("Unable to create file at the specified location.");
                            fileCreated = false;
                        }
                        if (fileCreated)
                        {
                            // Completed counts for priorities A, B and C.
                            int completedA = 0;
                            int completedB = 0;
                            int completedC = 0;
                            OutlookFolderHelper helper = new OutlookFolderHelper(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
                            Garviria.Data.SqlQueryWithParameters parms = null;
                            QueryHelper.GetTasksCompletedInDateRange(startDate, endDate, out parms);
                            Garviria.Data.RowCollection items = helper.GetItems(parms);
                            foreach (Garviria.Data.Row row in items)
                            {
                                // Only the first letter matters, and case is ignored. Anything not
                                // starting with A or C counts as B; for example, "a2" is A, and an
                                // empty value or "X" is B.
                                string priority = (string)row.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_A1, "B");
                                if (priority.ToUpper().StartsWith("A"))
                                {
                                    completedA++;
                                }
                                else if (priority.ToUpper().StartsWith("C"))
                                {
                                    completedC++;
                                }
                                else
                                {
                                    completedB++;
                                }
                            }
                            // Due counts for A, B and C. The parms variable is reused for this second query.
                            int dueA = 0;
                            int dueB = 0;
                            int dueC = 0;
                            QueryHelper.GetTasksDueInDateRange(startDate, endDate, out parms);
                            items = helper.GetItems(parms);
                            foreach (Garviria.Data.Row row in items)
                            {
                                string priority = (string)row.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_A1, "B");
                                if (priority.ToUpper().StartsWith("A"))
                                {
                                    dueA++;
                                }
                                else if (priority.ToUpper().StartsWith("C"))
                                {
                                    dueC++;
                                }
                                else
                                {
                                    dueB++;
                                }
                            }
                            // Placeholders are: {0} total due, {1} total completed, {2}-{4} due
                            // A/B/C, {5}-{7} completed A/B/C, and {8}-{10} percentages. The CSS
                            // braces are doubled so that Format keeps them literal. Each
                            // percentage uses integer division, truncated, so 2 completed of 3 due
                            // shows 66. Zero due shows N/A. Because the two counts come from
                            // separate queries, a percentage can exceed 100.
                            string report = string.Format("\r\n<head>\r\n    <style type='text/css'>\r\n        .style1\r\n        {{\r\n            color: #FF0000;\r\n            font-weight: normal;\r\n            font-family: Tahoma;\r\n            font-size: medium;\r\n        }}\r\n        .style2\r\n        {{\r\n            color: #256486;\r\n            font-weight: normal;\r\n            font-family: Tahoma;\r\n            font-size: medium;\r\n        }}\r\n        .style3\r\n        {{\r\n            color: #256486;\r\n            font-weight: normal;\r\n            font-family: Tahoma;\r\n            font-size: medium;\r\n            background-color: #D2EAF1;\r\n        }}\r\n        .style4\r\n        {{\r\n            color: #256486;\r\n            font-family: Tahoma;\r\n            font-size: large;\r\n        }}\r\n    </style>\r\n</head>\r\n<span class='style4'>Productivity Report</span><br />\r\n<br />\r\n<table>\r\n    <tr>\r\n        <td class='style3'>\r\n            Total Tasks\r\n        </td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{0}</span>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td class='style3'>\r\n            Total Completed\r\n        </td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{1}</span>\r\n        </td>\r\n    </tr>\r\n</table>\r\n<br />\r\n<br />\r\n<table>\r\n    <tr>\r\n        <td class='style3'>\r\n            Task Priority</td>\r\n        <td class='style3'>\r\n            Due</td>\r\n        <td class='style3'>\r\n            Completed</td>\r\n        <td class='style3'>\r\n            Productivity Level</td>\r\n    </tr>\r\n    <tr>\r\n        <td class='style3'>\r\n            A</td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{2}</span></td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{5}</span></td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{8}</span><span class='style2'>%</span></td>\r\n    </tr>\r\n    <tr>\r\n        <td class='style3'>\r\n            B</td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{3}</span></td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{6}</span></td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{9}</span><span class='style2'>%</span></td>\r\n    </tr>\r\n    <tr>\r\n        <td class='style3'>\r\n            C</td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{4}</span></td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{7}</span></td>\r\n        <td>\r\n            &nbsp;<span class='style1'>{10}</span><span class='style2'>%</span></td>\r\n    </tr>\r\n</table>", new object[] { 
                                dueA + dueB + dueC, completedA + completedB + completedC, dueA, dueB, dueC, completedA, completedB, completedC, (dueA > 0) ? ((100 * completedA) / dueA).ToString() : "N/A", (dueB > 0) ? ((100 * completedB) / dueB).ToString() : "N/A", (dueC > 0) ? ((100 * completedC) / dueC).ToString() : "N/A"
                             });
                            // WriteAllText replaces the emptied file, and Process.Start opens it
                            // with the program registered for .htm files.
                            File.WriteAllText(this.m_filename.Text, report);
                            Process.Start(this.m_filename.Text);
                            base.Close();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorReporting.ReportErrorToGarviria(exception, "An error occurred while running the Productivity Report");
            }
            e.Handled = true;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri("/NordeRixSuiteWPF;component/productivityreportdialog.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Id 5 is the unnamed run button, wired to Button_Click.
            switch (connectionId)
            {
                case 1:
                    this.m_startDatePicker = (System.Windows.Controls.DatePicker)target;
                    return;

                case 2:
                    this.m_endDatePicker = (System.Windows.Controls.DatePicker)target;
                    return;

                case 3:
                    this.m_filename = (TextBox)target;
                    return;

                case 4:
                    this.m_browse = (Button)target;
                    this.m_browse.Click += new RoutedEventHandler(this.m_browse_Click);
                    return;

                case 5:
                    ((Button)target).Click += new RoutedEventHandler(this.Button_Click);
                    return;
            }
            this._contentLoaded = true;
        }

        private void m_browse_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the current path. The text box changes only when the user confirms, and
            // OverwritePrompt asks before an existing file is chosen.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = this.m_filename.Text;
            dialog.Filter = "Htm Files (*.htm)|*.htm";
            dialog.AddExtension = true;
            dialog.DefaultExt = "htm";
            dialog.OverwritePrompt = true;
            if (dialog.ShowDialog() == true)
            {
                this.m_filename.Text = dialog.FileName;
            }
        }
    }
}
