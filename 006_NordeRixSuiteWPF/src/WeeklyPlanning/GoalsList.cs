/*
 * Keeps an in-memory list of goals, each with child steps, backed by the Outlook goals folder
 * through a folder helper. The constructor subscribes to the helper's ItemAdd event and then loads
 * the folder. New goals and steps are only created and saved in Outlook here; the list itself
 * changes only when the ItemAdd handler sees the saved item. Goals and steps share one ordering
 * sequence: each goal is followed by its steps. Dispose must run to unhook the event and close the
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using NordeRixSuiteAddIn.HelperClasses;
using Microsoft.Office.Interop.Outlook;
using Garviria.Mapi;
using Garviria.Data;

namespace NordeRixSuiteWPF.WeeklyPlanning
{
    public class GoalsList : GenericTaskList
    {
        /// <summary>
        /// Created once in the constructor. It stays null if that setup fails, in which case the
        /// other methods fall into their catch blocks or empty catches.
        /// </summary>
        private OutlookFolderHelper m_folderHelper;

        public GoalsList()
        {
            MAPIFolder goalsFolder = null;
            try
            {
                goalsFolder = NordeRixSuiteAddIn.Connect.GetFolderThatMustBeReleased(NordeRixSuiteAddIn.Connect.Folder.Goals);
                m_folderHelper = new OutlookFolderHelper(goalsFolder.EntryID, goalsFolder.Name);
                m_folderHelper.ItemAdd += m_folderHelper_ItemAdd;

                LoadList();
            }
            catch (System.Exception ex)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An error occured while initializing the Goals folder helper.");
            }
            finally
            {
                // The folder COM object is only needed to read its EntryID and Name. It is
                // released whether or not setup succeeded.
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(goalsFolder);
            }
        }

        public void AddNewGoal()
        {
            Microsoft.Office.Interop.Outlook.TaskItem newGoal = null;
            try
            {
                // Create a Goal item
                newGoal = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem("IPM.Task.Goals");
                newGoal.MessageClass = "IPM.Task.Goals";

                // Make the goal the last item in the list
                int order = 1;
                // Orders run through each goal and then its steps, so a new goal must follow the
                // last goal's last step. For a last goal at 3 with steps at 4 and 5 the new goal
                // gets 6. With no goals it gets 1.
                HierarchicalTaskItem lastGoal = this.LastOrDefault() as HierarchicalTaskItem;
                if (lastGoal != null)
                {
                    if (lastGoal.Children.Count > 0)
                    {
                        TaskItem lastChild = lastGoal.Children.Last();
                        order = lastChild.Order + 1;
                    }
                    else
                    {
                        order = lastGoal.Order + 1;
                    }
                }

                // Save the Goal so it can be added to the list.
                NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetIntUserProperty(newGoal, MapiFields.Field_QuadeLin_Order, order);

                newGoal.Save();
            }
            catch (System.Exception ex)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An error occured while adding a new Goal");
            }
            finally
            {
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(newGoal);
            }
        }

        public void AddNewStepToGoal(HierarchicalTaskItem goal)
        {
            Microsoft.Office.Interop.Outlook.TaskItem newStep = null;
            try
            {
                // Create a Step item
                newStep = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem("IPM.Task.Goals");
                newStep.MessageClass = "IPM.Task.Goals";

                // Make the Step the last item in the list
                int order = goal.Order + 1;

                if (goal.Children.Count > 0)
                {
                    TaskItem lastChild = goal.Children.Last();
                    order = lastChild.Order + 1;
                }

                // Save the Step so it can be added to the goal.
                NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetIntUserProperty(newStep, MapiFields.Field_QuadeLin_Order, order);
                // The parent ID links the step to its goal. The ItemAdd handler and LoadList use
                // it to tell steps from goals.
                NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetTextUserProperty(newStep, MapiFields.Field_QuadeLin_ParentID, goal.EntryId);

                newStep.Save();
            }
            catch (System.Exception ex)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An error occured while adding a new step");
            }
            finally
            {
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(newStep);
            }
        }

        /// <summary>
        /// Decides from the added item's parent ID whether it is a goal or a step. It ignores
        /// non-task items and items whose EntryID is already in the list, so duplicate add events
        /// do not duplicate entries.
        /// </summary>
        void m_folderHelper_ItemAdd(object sender, ItemChangeOrAddEventArgs e)
        {
            // Just because a goal was added doesn't mean we should add
            // it to our list. The items might not be goals!
            Microsoft.Office.Interop.Outlook.TaskItem addedTask = e.ChangedOrAddedObject as Microsoft.Office.Interop.Outlook.TaskItem;
            if (addedTask != null)
            {
                bool foundInList = false;

                string TaskID = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetTextUserProperty(addedTask, MapiFields.Field_QuadeLin_ParentID, "");

                if(string.IsNullOrEmpty(TaskID))
                {
                    //goal
                    foreach (HierarchicalTaskItem goal in this.Items)
                    {
                        if (goal.EntryId == addedTask.EntryID)
                        {
                            foundInList = true;
                            break;
                        }
                    }
                    // A goal is appended at the end of the list without renumbering orders.
                    if (!foundInList)
                    {
                        HierarchicalTaskItem goal = new HierarchicalTaskItem(addedTask.EntryID, m_folderHelper.StoreID);
                        this.Add(goal);
                    }
                }
                else
                {
                    foreach (HierarchicalTaskItem goal in this.Items)
                    {
                        // A step is attached only to the goal whose EntryId matches its parent ID.
                        // If no loaded goal matches, the step is dropped.
                        if (goal.EntryId == TaskID)
                        {
                            foreach (TaskItem child in goal.Children)
                            {
                                if (child.EntryId == addedTask.EntryID)
                                {
                                    foundInList = true;
                                    break;
                                }
                            }

                            if (foundInList)
                            {
                                break;
                            }
                            TaskItem step = new TaskItem(addedTask.EntryID, m_folderHelper.StoreID);
                            goal.Children.Add(step);
                            break; 
                        }
                    }

                }


            }
        }

        /// <summary>
        /// Rebuilds the list from a folder query. Rows with an empty ParentId become goals and the
        /// rest become steps, and each group is sorted by stored Order. Steps whose parent is not
        /// among the loaded goals are never shown.
        /// </summary>
        private void LoadList()
        {
            this.ClearItems();

            // Setup the folder helper to retrieve all the goals that need to be displayed.
            SqlQueryWithParameters sqlGoalsQueryWithParameter;
            string initialSubstringSearchText;
            
            QueryHelper.GetGoalsQueries(out sqlGoalsQueryWithParameter, out initialSubstringSearchText);
            
            RowCollection GoalResults = m_folderHelper.GetItems(sqlGoalsQueryWithParameter, 
                                                                initialSubstringSearchText);

                List<HierarchicalTaskItem > allParents = new List<HierarchicalTaskItem >();
                List<HierarchicalTaskItem> steps = new List<HierarchicalTaskItem>();

                foreach (Garviria.Data.Row r in GoalResults)
                {
                    HierarchicalTaskItem t = new HierarchicalTaskItem(r);
                    if (t.ParentId == "")
                        allParents.Add(t);
                    else
                        steps.Add(t);
                }

                allParents.Sort(new Comparison<HierarchicalTaskItem>(CompareItems));
                steps.Sort(new Comparison<HierarchicalTaskItem >(CompareItems));


                {
                    // Renumbers everything into one consecutive sequence: each goal, then its
                    // steps. Goals stored at 5 and 9, with the first goal's steps at 6 and 7,
                    // become 0, then 1 and 2, then 3. Order is assigned only when it differs.
                    int newOrder = 0; //just force the order!
                    foreach (HierarchicalTaskItem p in allParents)
                    {
                        this.Add(p);
                        if (newOrder != p.Order)
                            p.Order = newOrder;
                        newOrder++;

                        string s = p.EntryId;
                        foreach (HierarchicalTaskItem t in steps)
                        {
                            if (t.ParentId.Equals(s))
                            {
                                p.Children.Add(t);
                                if (newOrder != t.Order)
                                    t.Order = newOrder;
                                newOrder++;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Sorts ascending by Order. List.Sort is not stable, so items with equal orders may come
        /// out in either sequence.
        /// </summary>
        private static int CompareItems(TaskItem item1, TaskItem item2)
        {
            return item1.Order.CompareTo(item2.Order);
        }

        /// <summary>
        /// The handler is unhooked before the helper closes, so no add event reaches a
        /// half-disposed list. Each step has its own try, so base.Dispose always runs.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Stop listening to future events now.
                m_folderHelper.ItemAdd -= m_folderHelper_ItemAdd;
            }
            catch { }

            try
            {
                // Stop listening to outlook for goal changes
                m_folderHelper.Close();
                m_folderHelper = null;
            }
            catch { }
            base.Dispose();
        }
    }

}
