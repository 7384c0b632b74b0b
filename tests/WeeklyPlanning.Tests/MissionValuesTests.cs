/*
 * Writes a mission statement and a value through the mission page's grid and body text box. It
 * then checks the Mission folder's tasks and, after a restart on the same store, the grid's rows.
 * Write clicks New Mission, types the subject into the editor that opens, commits the row and then
 * sets the body text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using WeeklyPlanning.WeeklyPlanningControls;
using WeeklyPlanning.WeeklyPlanningPages;
using Xunit;

namespace WeeklyPlanning.Tests
{
	/// <summary>The mission folder's page: the mission statement and a value, each with its text.</summary>
	[Collection("Registry")]
	public class MissionValuesTests
	{
		/// <summary>
		/// ActiveEditor is used without ShowEditor, so this relies on New Mission opening the
		/// Subject editor on a new row.
		/// </summary>
		private static void Write(usrMissionValues mission, GridView view, string subject, string body)
		{
			Planner.Field<ToolStripButton>(mission, "tsbNewMission").PerformClick();
			Planner.Pump(200);
			view.ActiveEditor.Text = subject;
			view.CloseEditor();
			view.UpdateCurrentRow();
			TextBox text = Planner.Field<TextBox>(mission, "txtBody");
			text.Text = body;
			// Setting Text from code leaves Modified false, so it is set by hand to make the
			// change count as an edit.
			text.Modified = true;
			Planner.Pump(100);
		}

		[Fact]
		public void MissionAndValueAreWrittenAndKept()
		{
			using (Planner planner = new Planner())
			{
				MissionValuesPage page = planner.Open<MissionValuesPage>(Connect.Folder.MissionValues);
				usrMissionValues mission = Planner.Find<usrMissionValues>(page);
				GridView view = Planner.Field<GridView>(mission, "grdViewMission");

				Write(mission, view, "My mission", "To live with purpose.");
				Write(mission, view, "Honesty", "I tell the truth.");
				Assert.Empty(planner.Errors);

				// Sorted by subject, so the check doesn't depend on the store's item order.
				TaskItem[] items = planner.Items(planner.ProductFolder("Mission")).Cast<TaskItem>().OrderBy(t => t.Subject).ToArray();
				Assert.Equal(new[] { "Honesty", "My mission" }, items.Select(t => t.Subject).ToArray());
				Assert.Equal(new[] { "I tell the truth.", "To live with purpose." }, items.Select(t => t.Body).ToArray());

				planner.Restart();
				page = planner.Open<MissionValuesPage>(Connect.Folder.MissionValues);
				view = Planner.Field<GridView>(Planner.Find<usrMissionValues>(page), "grdViewMission");
				// After the restart the grid lists the mission first and the value second, in the
				// order they were written.
				Assert.Equal(new[] { "My mission", "Honesty" }, Enumerable.Range(0, view.RowCount).Select(i => view.GetRowCellValue(i, "Subject")).ToArray());
				Assert.Equal("I tell the truth.", view.GetRowCellValue(1, "Body"));
			}
		}
	}
}
