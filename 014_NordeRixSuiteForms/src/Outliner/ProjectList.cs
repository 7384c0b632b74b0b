/*
 * Keeps a list of projects, each stored as an Outlook task in a "Projects" folder, and lets
 * callers list, create, hide, rename and delete them. The constructor opens one folder helper and
 * turns its item add, change and remove events into this class's argument-less events. Most
 * members find a project by its project ID property, change the task, and release the COM object
 * in a finally block. CreateProject saves the new project task first and then may import a
 * template into a second helper that it opens on the default folder. Close should come last,
 * because every other member uses the helper that Close clears.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using Outlook = Microsoft.Office.Interop.Outlook;
using Garviria.Data;
using Garviria.Mapi;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using ExpandedStateTracker = NordeRixSuiteForms.Outliner.IxdedorProject.ExpandedStateTracker;

namespace NordeRixSuiteForms.Outliner
{	
	public class ProjectList
	{
		#region Delegate event wrappers

		public event ProjectAddedDelegate ProjectAdded;
		public delegate void ProjectAddedDelegate();

		public event ProjectChangedDelegate ProjectChanged;
		public delegate void ProjectChangedDelegate();

		public event ProjectDeletedDelegate ProjectDeleted;
		public delegate void ProjectDeletedDelegate();

		#endregion
		#region Private Variables
		private OutlookFolderHelper				fOutlookHelper;
		#endregion
		public ProjectList()
		{
            // The handlers attached here stay active until Close, so listeners hear about every
            // folder change while this object lives.
            fOutlookHelper = new OutlookFolderHelper("", "Projects");
			fOutlookHelper.ItemAdd += new ItemAddEventHandler(_OutlookHelper_ItemAdd);
			fOutlookHelper.ItemChange += new ItemChangeEventHandler(_OutlookHelper_ItemChange);
			fOutlookHelper.ItemRemove += new ItemRemoveEventHandler(_OutlookHelper_ItemRemove);
		}

		public OutlookFolderHelper Helper { get { return fOutlookHelper; } }

		/// <summary>
		/// After the first call the field is null, so a second Close does nothing.
		/// </summary>
		public void Close()
		{
			if (fOutlookHelper != null)
			{
				fOutlookHelper.Close();
				fOutlookHelper = null;
			}
		}

		public ArrayList GetProjects(bool showHidden)
		{
			return RetrieveProjects(showHidden);
		}

		/// <summary>
		/// If the dialog is cancelled, the result is null and projectID is empty. If the template
		/// import fails, the project task has already been saved and stays in the folder, but the
		/// exception means the caller never receives it.
		/// </summary>
		public Outlook.TaskItem CreateProject(out string projectID)
		{
			Outlook.TaskItem				newItem = null;
			
			projectID = "";

			using (CreateProject projectConfigForm = new CreateProject())
			{
				if (projectConfigForm.ShowDialog() == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;


					try
					{
						// This GUID is the project ID that HideProject, RenameProject,
						// DeleteProject and the imported tasks use to find the project.
						Guid guidNew = System.Guid.NewGuid();
						projectID = guidNew.ToString();

						newItem = (Outlook.TaskItem)this.fOutlookHelper.CreateItem("IPM.Task");
						newItem.Subject = projectConfigForm.ProjectName;
						// Complete doubles as the hidden flag (see HideProject), so a new project
						// starts out visible.
						newItem.Complete = false;

						OutlookHelper.SetOutlinerUserProperties(newItem, "", projectID, "", OutlookHelper.OutlinerType.FCProject, TaskHelper.FlagType.None);
					
						// The project is saved before the import starts, because the imported
						// tasks are created against projectID.
						newItem.Save();
					}
					catch (Exception ex)
					{
						throw new Exception(String.Format("Failed to create new project '{0}'.\r\n\r\nDetails: {1}",
							projectConfigForm.ProjectName,
							ex.Message), ex);
					}

					// import data stuff

					if (projectConfigForm.TemplateFileName != "")
					{
						try
						{
							DataSet ds = new DataSet();

							// The empty catch means an unreadable or malformed file leaves the
							// DataSet with no tables, so the import is skipped without any error.
							try
							{
								XmlReaderSettings readerSettings = new XmlReaderSettings();
								// Because DTDs are prohibited, a template that contains one fails
								// here and counts as unreadable. With no resolver, nothing outside
								// the file is fetched.
								readerSettings.DtdProcessing = DtdProcessing.Prohibit;
								readerSettings.XmlResolver = null;
								using (XmlReader reader = XmlReader.Create(projectConfigForm.TemplateFileName, readerSettings))
								{
									ds.ReadXml(reader);
								}
							}
							catch
							{}

							if ((ds != null) && (ds.Tables != null) && (ds.Tables.Count > 0))
							{
								// This local variable hides the field of the same name. It points
								// at the default folder and is closed only after every row has
								// been processed.
								OutlookFolderHelper fOutlookHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

								SqlQueryWithParameters query;
								string sort;
								QueryHelper.GetProjectTasksQueries(projectID, out query, out sort);
								fOutlookHelper.GetItems(query, sort);

								// Maps each template ID to a new GUID and is shared by all rows,
								// so a parent keeps the same new ID in every child path. Example:
								// "a.b" and "a.c" become "G1.G2" and "G1.G3".
								Hashtable hashTable = new Hashtable();
								ExpandedStateTracker expandedTracker = new ExpandedStateTracker(projectID);

								foreach (DataRow row in ds.Tables[0].Rows)
								{
									string fullpath = (string)row["fullpath"];

									string[] associations = fullpath.Split('.');

									string association = "";
									foreach (string assoc in associations)
									{
										string newAssoc = (string)hashTable[assoc];

										if (newAssoc == null)
										{
											newAssoc = System.Guid.NewGuid().ToString();
											hashTable[assoc] = newAssoc;
										}

										association += newAssoc + ".";
									}

									// An empty fullpath still yields one segment, because Split
									// gives [""], so the string here always ends with a dot and is
									// never empty.
									association = association.Substring(0, association.Length - 1);// remove the trailing '.'

									OutlookHelper.OutlinerType type = OutlookHelper.OutlinerType.FCTask;
									try
									{
										// Example: "2" becomes 2.0, which is cast to the enum
										// value 2. Text that cannot be parsed leaves the type as
										// Task.
										type = (OutlookHelper.OutlinerType)(Convert.ToDouble((string)row["type"]));
									}
									catch
									{}

									Outlook.OlImportance importance = TaskHelper.GetImportanceFromPriorityAndRank((string)row["priorityAndRank"]);

									string newEntryID;
									// Each import option that is off sends a neutral value
									// instead: normal importance, NULL_DATE, an empty priority
									// string, or flag 0.
									fOutlookHelper.CreateOutlinerTask(
										(string)row["subject"],
										projectConfigForm.ImportPriorityAndRank ? importance : Outlook.OlImportance.olImportanceNormal,
										projectConfigForm.ImportStartDate ? DateTime.Parse((string)row["startDate"]) : OutlookHelper.NULL_DATE,
										projectConfigForm.ImportDueDate ? DateTime.Parse((string)row["dueDate"]) : OutlookHelper.NULL_DATE,
										association,
										projectID,
										(string)row["sortKey"],
										type,
										projectConfigForm.ImportPriorityAndRank ? (string)row["priorityAndRank"] : "",
										(TaskHelper.FlagType)(projectConfigForm.ImportFlag ? Convert.ToInt32((string)row["flag"]) : 0),
										out newEntryID);

									// When expanded state is not imported, every node defaults to
									// true.
									expandedTracker[TaskHelper.GetMyIDFromFullpath(association)] = projectConfigForm.ImportExpanded ? Convert.ToBoolean((string)row["expanded"]) : true;

									if (projectConfigForm.ImportCategories || projectConfigForm.ImportNotes)
									{
										Outlook.TaskItem importedTaskItem = null;

										try
										{
											importedTaskItem = (Outlook.TaskItem)fOutlookHelper.GetItemByID(newEntryID);

											if (projectConfigForm.ImportCategories)
											{
												importedTaskItem.Categories = (string)row["categories"];
												importedTaskItem.Save();
											}

											if (projectConfigForm.ImportNotes)
											{
												// Despite its name, this flag is true when the
												// plain-text fallback is needed. That happens when
												// the RTF column is empty or writing the RTF throws.
												bool importedRTF = false;

												try
												{
													string rtfData = (string)row["notesRichText"];

													if (rtfData.Length > 0)
													{
														// The RTF is written by entry ID, not through
														// importedTaskItem.
														OutlookHelper.SetRTFBody(importedTaskItem.EntryID, rtfData);
													}
													else
													{
														importedRTF = true;
													}
												}
												catch
												{
													importedRTF = true;
												}

												if (importedRTF)
												{
													object fieldValue = row["notesPlainText"];
													// A DBNull value is not a string, so an empty
													// plain-text column leaves the body unchanged.
													if ((fieldValue != null) && (fieldValue is string))
													{
														importedTaskItem.Body = (string)fieldValue;
														importedTaskItem.Save();
													}
												}
											}
										}
										finally
										{
											if (importedTaskItem != null)
											{
												// The item is released even when a category or notes
												// write throws.
												Connect.CleanlyReleaseComObject(importedTaskItem);
												importedTaskItem = null;
											}
										}
									}

									if (projectConfigForm.ImportStatus)
									{
										// These MAPI writes find the task by entry ID, so they
										// work after the COM item has been released.
										fOutlookHelper.UpdateMAPIProperty(newEntryID, MapiFields.Field_Task_Status, (Outlook.OlTaskStatus)Convert.ToInt32((string)row["status"]));
									}

									if (projectConfigForm.ImportPercentComplete)
									{
										fOutlookHelper.UpdateMAPIProperty(newEntryID, MapiFields.Field_Task_Completed, Convert.ToBoolean((string)row["complete"]));
										fOutlookHelper.UpdateMAPIProperty(newEntryID, MapiFields.Field_Task_FractionComplete, Convert.ToDouble((string)row["percentComplete"]));
									}

									if (projectConfigForm.ImportWorkToDate)
									{
										fOutlookHelper.UpdateMAPIProperty(newEntryID, MapiFields.Field_Task_ActualWork, Convert.ToInt32((string)row["workToDate"]));
									}

									if (projectConfigForm.ImportTotalWork)
									{
										fOutlookHelper.UpdateMAPIProperty(newEntryID, MapiFields.Field_Task_TotalWork, Convert.ToInt32((string)row["totalWork"]));
									}
								}

								// The tracker is saved once, after the last row. An exception
								// partway through skips this save and the Close, while the tasks
								// already created remain.
								expandedTracker.Save();
								fOutlookHelper.Close();
							}
						}
						catch (Exception ex)
						{
							// Wraps every import failure, including DateTime.Parse and Convert
							// errors on the row values.
							throw new Exception(String.Format("Failed to import template data from '{0}'.\r\n\r\nDetails: {1}",
								projectConfigForm.TemplateFileName,
								ex.Message), ex);
						}
					}

					Cursor.Current = Cursors.Default;
				}
			}

			return newItem;
		}

		public void HideProject(string projectID, bool bHide)
		{
			Outlook.TaskItem projectItem = null;

			try
			{
				// A hidden project is one whose Complete is true. If no task matches the ID, the
				// property access below throws and the exception is wrapped.
				projectItem = (Outlook.TaskItem)this.fOutlookHelper.GetItemByProperty(MapiFields.Field_QuadeLin_PROJECTID, projectID);

				// if our value is different than what we have stored, update it
				if (projectItem.Complete != bHide)
				{
					// Saving only when the value differs avoids a needless write.
					projectItem.Complete = bHide;
					projectItem.Save();
				}
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Failed to change the project's visibility.\r\n\r\nDetails: {0}",
					ex.Message), ex);
			}
			finally
			{
				Connect.CleanlyReleaseComObject(projectItem);
			}
		}

		public void RenameProject(string projectID, string newName)
		{
			Outlook.TaskItem projectItem = null;

			try
			{
				projectItem = (Outlook.TaskItem)this.fOutlookHelper.GetItemByProperty(MapiFields.Field_QuadeLin_PROJECTID, projectID);

				// if our value is different than what we have stored, update it
				if (projectItem.Subject != newName)
				{
					projectItem.Subject = newName;
					projectItem.Save();
				}
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Failed to rename the project to '{0}'.\r\n\r\nDetails: {1}",
					newName,
					ex.Message), ex);
			}
			finally
			{
				Connect.CleanlyReleaseComObject(projectItem);
			}
		}

		public void DeleteProject(string projectID)
		{
			Outlook.TaskItem projectItem = null;

			try
			{
				// The expanded state is deleted before the task. If deleting the task then fails,
				// the saved state is already gone.
				ExpandedStateTracker tracker = new ExpandedStateTracker(projectID);

				tracker.Delete();

				projectItem = (Outlook.TaskItem)this.fOutlookHelper.GetItemByProperty(MapiFields.Field_QuadeLin_PROJECTID, projectID);
				projectItem.Delete();
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Failed to delete the project.\r\n\r\nDetails: {0}",
					ex.Message), ex);
			}
			finally
			{
				Connect.CleanlyReleaseComObject(projectItem);
			}
		}

		/// <summary>
		/// Returns null when no project matches or when any error occurs; the empty catch hides the
		/// error.
		/// </summary>
		public string GetProjectName(string projectID)
		{
			string projectName = null;
			Outlook.TaskItem projectItem = null;

			try
			{
				projectItem = (Outlook.TaskItem)this.fOutlookHelper.GetItemByProperty(MapiFields.Field_QuadeLin_PROJECTID, projectID);
				projectName = projectItem.Subject;
			}
			catch
			{}
			finally
			{
				Connect.CleanlyReleaseComObject(projectItem);
			}

			return projectName;
		}

		#region Private methods

		#region Data retrieval methods

		/// <summary>
		/// Rows with an empty entry ID or project ID are dropped. The order comes from Project's
		/// own comparison.
		/// </summary>
		private ArrayList RetrieveProjects(bool showHidden)
		{
			ArrayList projectsList = new ArrayList();

			try
			{
				SqlQueryWithParameters query;
				string sorting;
				QueryHelper.GetProjectsQueries(showHidden, out query, out sorting);

				RowCollection rows = this.fOutlookHelper.GetItems(query, sorting);

				foreach (Row row in rows)
				{
					string name = row.GetField(MapiFields.Field_PR_SUBJECT, "");
					string id = OutlookHelper.GetGlobalStringEntryID(row);	// note we can't use the global property value for this
					// This flag is read from the task's completed property, which HideProject sets
					// when a project is hidden.
					bool visible = row.GetField(MapiFields.Field_Task_Completed, false);
					string sequence = row.GetField(MapiFields.Field_QuadeLin_SEQUENCE, "");
					string projectID = row.GetField(MapiFields.Field_QuadeLin_PROJECTID, "");

					if (((id != null) && (id.Length > 0)) &&
						((projectID != null) && (projectID.Length > 0)))
					{
						projectsList.Add(new Project(name, id, visible, projectID, sequence));
					}
				}

				// sort the list
				if (projectsList.Count > 0)
				{
					projectsList.Sort();
				}

                TracingHelper.WriteInfo(String.Format("Loaded {0} projects", projectsList.Count), TracingHelper.s_ProjectList);
			}
			catch (Exception ex)
			{
				// The message includes the stack trace, so the full detail reaches whoever shows
				// it.
				throw new Exception(String.Format("Unexpected error occurred trying to load the project list.\r\n\r\nDetails: {0}\r\n\r\n{1}",
					ex.Message,
					ex.StackTrace), ex);
			}

			return projectsList;
		}

		#endregion
		
		#region Handlers for Outlook folder events

		/// <summary>
		/// The event arguments are dropped, so listeners only learn that something changed and must
		/// call GetProjects again.
		/// </summary>
		private void _OutlookHelper_ItemAdd(object sender, ItemChangeOrAddEventArgs e)
		{
			if (ProjectAdded != null) ProjectAdded();
		}

		private void _OutlookHelper_ItemChange(object sender, ItemChangeOrAddEventArgs e)
		{
			if (ProjectChanged != null) ProjectChanged();
		}

		private void _OutlookHelper_ItemRemove(object sender)
		{
			if (ProjectDeleted != null) ProjectDeleted();
		}

		#endregion

		#endregion
	}
}
