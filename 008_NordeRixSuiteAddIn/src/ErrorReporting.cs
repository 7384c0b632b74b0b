/*
 * Reports an unexpected error to the user: the ErrorReportingForm shows what failed with the
 * technical details, and when the user chooses Send, the report with the steps the user typed is
 * kept as a text file in the ErrorReports folder of the user's application data (there is no
 * reporting service to send it to). Every report is also traced.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn
{
    public sealed class ErrorReporting
    {
        /// <summary>
        /// The folder the sent reports are written to.
        /// </summary>
        public static string ReportFolder
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadeLin"), "ErrorReports");
            }
        }

        public static void ReportErrorToGarviria(Exception exc, string message)
        {
            string technicalData = String.Format("{0}{1}{1}{2}", message, Environment.NewLine, exc);
            TracingHelper.WriteError(technicalData, TracingHelper.s_Connect);

            try
            {
                using (ErrorReportingForm form = new ErrorReportingForm())
                {
                    form.SetTechnicalData(technicalData);
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        StringBuilder report = new StringBuilder();
                        report.AppendLine(technicalData);
                        report.AppendLine();
                        report.AppendLine(Resources.AdditionalComments);
                        report.AppendLine(form.GetRecreationSteps());

                        Directory.CreateDirectory(ReportFolder);
                        File.WriteAllText(Path.Combine(ReportFolder, String.Format("{0:yyyyMMdd-HHmmss-fff}.txt", DateTime.Now)), report.ToString());
                    }
                }
            }
            catch (Exception reportExc)
            {
                TracingHelper.WriteError(String.Format("{0}: {1}", Resources.ErrorMessageReportErrorToGarviriaFailure, reportExc), TracingHelper.s_Connect);
            }
        }
    }
}
