using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.Projects;
using NordeRixSuiteWPF.Tasks;
using NordeRixSuiteWPF.WeeklyPlanning;
using Xunit;

namespace NordeRixSuiteWPF.Tests
{
	/// <summary>
	/// The WPF part's lists behind its grids and trees, over the stand-in Outlook's store: these
	/// classes touch no WPF type, so they run under Mono as the controls would create them.
	/// (PriorityAndRankValidationRule and Tasks.TaskList derive from or build WPF types,
	/// ValidationRule and ListCollectionView, and cannot be loaded here.)
	/// </summary>
	public class ListsTests : IDisposable
	{
		private readonly Outlook m_outlook = new Outlook();

		public void Dispose()
		{
			m_outlook.Dispose();
		}

		/// <summary>A new task of the folder, as the add-in's project dialog makes it.</summary>
		private static Microsoft.Office.Interop.Outlook.TaskItem NewTask(MAPIFolder folder, string subject, bool complete)
		{
			Microsoft.Office.Interop.Outlook.TaskItem task = (Microsoft.Office.Interop.Outlook.TaskItem)folder.Items.Add("IPM.Task");
			task.Subject = subject;
			task.Complete = complete;
			return task;
		}

		[Fact]
		public void ProjectsListOpenOnesAndCompletedOnesOnlyWhenHiddenAreShown()
		{
			MAPIFolder folder = Connect.GetFolderThatMustBeReleased(Connect.Folder.Projects);
			foreach (var project in new[] { Tuple.Create("Garden", "p1", false), Tuple.Create("Move", "p2", true) })
			{
				Microsoft.Office.Interop.Outlook.TaskItem task = NewTask(folder, project.Item1, project.Item3);
				OutlookHelper.SetOutlinerUserProperties(task, "", project.Item2, "", OutlookHelper.OutlinerType.FCProject, TaskHelper.FlagType.Clear);
				task.Save();
			}
			// A task with no project id is no project.
			NewTask(folder, "Loose", false).Save();

			ProjectList projects = null;
			m_outlook.Run(() => projects = new ProjectList());
			Assert.Equal(new[] { "Garden" }, projects.Select(p => p.Name));
			Assert.Equal("Garden", projects.GetProjectName("p1"));
			Assert.Equal("", projects.GetProjectName("p2"));

			projects.ShowHidden = true;
			Assert.Equal(new[] { "Garden", "Move" }, projects.Select(p => p.Name).OrderBy(n => n));

			// A project made while the list is open joins it.
			bool added = false;
			projects.ProjectAdded += () => added = true;
			Microsoft.Office.Interop.Outlook.TaskItem paint = NewTask(folder, "Paint", false);
			OutlookHelper.SetOutlinerUserProperties(paint, "", "p3", "", OutlookHelper.OutlinerType.FCProject, TaskHelper.FlagType.Clear);
			m_outlook.Run(() => { paint.Save(); Outlook.Pump(); });
			Assert.True(added);
			Assert.Equal("Paint", projects.GetProjectName("p3"));
			projects.Close();
			Assert.Empty(m_outlook.Dialogs);
		}

		private static string Row(string fullpath, string subject, string priorityAndRank, string expanded)
		{
			return string.Format("<Task><fullpath>{0}</fullpath><type>0</type><subject>{1}</subject><priorityAndRank>{2}</priorityAndRank>"
				+ "<sortKey>{1}</sortKey><expanded>{3}</expanded></Task>", fullpath, subject, priorityAndRank, expanded);
		}

		private static T Control<T>(object form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		[Fact]
		public void ProjectMadeFromATemplateImportsItsOutlineUnderTheNewProject()
		{
			string template = Path.Combine(Path.GetTempPath(), "template-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(template, "<Project>" + Row("Plan", "Plan", "A1", "true") + Row("Plan.Buy", "Buy", "B2", "false") + "</Project>");
			// The project dialog, filled in as a user would: a name, the template, and the rank and
			// expanded state taken from it.
			m_outlook.Answer = form =>
			{
				if (!(form is NordeRixSuiteForms.Outliner.CreateProject)) return false;
				Control<System.Windows.Forms.TextBox>(form, "fName").Text = "Kitchen";
				Control<System.Windows.Forms.TextBox>(form, "fTemplate").Text = template;
				Control<System.Windows.Forms.CheckBox>(form, "cbPriorityAndRank").Checked = true;
				Control<System.Windows.Forms.CheckBox>(form, "cbExpanded").Checked = true;
				Control<System.Windows.Forms.Button>(form, "btnOK").PerformClick();
				return true;
			};
			ProjectList projects = null;
			Microsoft.Office.Interop.Outlook.TaskItem project = null;
			string projectID = null;
			m_outlook.Run(() =>
			{
				projects = new ProjectList();
				project = projects.CreateProject(out projectID);
				Outlook.Pump();
			});
			File.Delete(template);
			Assert.Equal("Kitchen", project.Subject);
			Assert.Equal("Kitchen", projects.GetProjectName(projectID));
			projects.Close();

			// The outline's rows are tasks of the project, each path a chain of new ids.
			Dictionary<string, Microsoft.Office.Interop.Outlook.TaskItem> tasks = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items
				.Cast<Microsoft.Office.Interop.Outlook.TaskItem>()
				.Where(t => OutlookHelper.GetTextUserProperty(t, Garviria.Mapi.MapiFields.Field_QuadeLin_PROJECTID, "") == projectID)
				.ToDictionary(t => t.Subject);
			Assert.Equal(new[] { "Buy", "Plan" }, tasks.Keys.OrderBy(k => k));
			string plan = OutlookHelper.GetTextUserProperty(tasks["Plan"], Garviria.Mapi.MapiFields.Field_QuadeLin_FULLPATH, "");
			string buy = OutlookHelper.GetTextUserProperty(tasks["Buy"], Garviria.Mapi.MapiFields.Field_QuadeLin_FULLPATH, "");
			Guid id;
			Assert.True(Guid.TryParse(plan, out id));
			Assert.StartsWith(plan + ".", buy);
			Assert.True(Guid.TryParse(TaskHelper.GetMyIDFromFullpath(buy), out id));
			Assert.Equal("A1", OutlookHelper.GetTextUserProperty(tasks["Plan"], Garviria.Mapi.MapiFields.Field_QuadeLin_A1, ""));
			Assert.Equal(OlImportance.olImportanceNormal, tasks["Buy"].Importance);

			// The outline opens as the template left it.
			ExpandedStateTracker tracker = new ExpandedStateTracker(projectID);
			Assert.True(tracker[plan]);
			Assert.False(tracker[TaskHelper.GetMyIDFromFullpath(buy)]);
			Assert.Empty(m_outlook.Dialogs);
		}

		[Fact]
		public void GoalsKeepTheirStepsUnderThemAndAreNumberedGoalThenSteps()
		{
			GoalsList goals = null;
			m_outlook.Run(() =>
			{
				goals = new GoalsList();
				goals.AddNewGoal();
				Outlook.Pump();
				goals.AddNewStepToGoal((HierarchicalTaskItem)goals[0]);
				Outlook.Pump();
				goals.AddNewGoal();
				Outlook.Pump();
			});
			Assert.Equal(2, goals.Count);
			HierarchicalTaskItem first = (HierarchicalTaskItem)goals[0];
			Assert.Single(first.Children);
			Assert.Equal(new[] { 1, 2, 3 }, new[] { first.Order, first.Children[0].Order, goals[1].Order });
			Assert.Equal(first.EntryId, first.Children[0].ParentId);
			goals.Dispose();

			// Loaded again: the same tree, numbered from 0 in the order goal, its steps, next goal.
			m_outlook.Run(() => goals = new GoalsList());
			Assert.Equal(2, goals.Count);
			first = (HierarchicalTaskItem)goals[0];
			Assert.Single(first.Children);
			Assert.Empty(((HierarchicalTaskItem)goals[1]).Children);
			Assert.Equal(new[] { 0, 1, 2 }, new[] { first.Order, first.Children[0].Order, goals[1].Order });
			goals.Dispose();
			Assert.Empty(m_outlook.Dialogs);
		}

		[Fact]
		public void MissionStatementsAddedAreListedAndKeepWhatIsTyped()
		{
			MissionValuesList missions = null;
			m_outlook.Run(() =>
			{
				missions = new MissionValuesList();
				missions.AddNewMissionValue();
				Outlook.Pump();
			});
			Assert.Single(missions);
			missions[0].Subject = "Be kind";
			missions.Dispose();

			m_outlook.Run(() => missions = new MissionValuesList());
			Assert.Equal(new[] { "Be kind" }, missions.Select(m => m.Subject));
			missions.Dispose();
			Assert.Empty(m_outlook.Dialogs);
		}

		[Fact]
		public void TasksSortByPriorityThenRankWithCompletedOnesLast()
		{
			MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
			ArrayList tasks = new ArrayList();
			foreach (var t in new[] { Tuple.Create("x", "A2", false), Tuple.Create("done", "A1", true), Tuple.Create("none", "", false),
				Tuple.Create("y", "A1", false), Tuple.Create("w", "B1", false), Tuple.Create("z", "A", false), Tuple.Create("b", "A1", false) })
			{
				Microsoft.Office.Interop.Outlook.TaskItem task = NewTask(folder, t.Item1, t.Item3);
				task.Save();
				TaskItem item = new TaskItem(task.EntryID, folder.StoreID);
				item.PriorityAndRank = t.Item2;
				tasks.Add(item);
			}

			// A rank of its own comes before the bare letter; equal ones go by subject.
			tasks.Sort(new CustomTaskListSort("PriorityAndRank", ListSortDirection.Ascending));
			Assert.Equal(new[] { "b", "y", "x", "z", "w", "none", "done" }, tasks.Cast<TaskItem>().Select(t => t.Subject));
			// Descending turns the order round, but completed tasks stay last and ties stay by subject.
			tasks.Sort(new CustomTaskListSort("PriorityAndRank", ListSortDirection.Descending));
			Assert.Equal(new[] { "none", "w", "z", "x", "b", "y", "done" }, tasks.Cast<TaskItem>().Select(t => t.Subject));
		}
	}
}
