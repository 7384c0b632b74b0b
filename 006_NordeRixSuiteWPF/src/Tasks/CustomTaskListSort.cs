/*
 * Compares two TaskItems for the list's custom sort. The chosen property gives a first result,
 * which Direction may reverse. Completion status then overrides that result, so completed tasks
 * come after open ones in either direction. A zero result falls back to ascending subject order.
 * An unknown property name leaves the first result at zero, so only completion and subject decide.
 */
using System;
using System.Collections;
using System.ComponentModel;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.Projects;

namespace NordeRixSuiteWPF.Tasks
{
	/// <summary>
	/// Provides a way to sort the TaskList based upon our own criteria.
	/// 
	/// This sorter is considered the "Default" for when a "real" sorter isnt applied.
	/// </summary>
	public class CustomTaskListSort : IComparer
	{
		public CustomTaskListSort(string propertyName, ListSortDirection direction)
		{
			PropertyName = propertyName;
			Direction = direction;
		}

		public string PropertyName
		{
			get;
			private set;
		}

		public ListSortDirection Direction
		{
			get;
			private set;
		}

		int IComparer.Compare(object X, object Y)
		{
            TaskItem xTask = (TaskItem)X;
            TaskItem yTask = (TaskItem)Y;

			//Check for nulls.....
			if ( xTask == yTask )
			{
				return 0;  // x and y are the same instance (or both null).
			}

			int result = 0;

            //save the subjects for "fallback sorting" as noted below
            string xSubject = (SetToEmptyStringIfNull(xTask.Subject));
            string ySubject = (SetToEmptyStringIfNull(yTask.Subject));

			switch (PropertyName)
			{
				case "Subject":
                    result = xSubject.CompareTo(ySubject);
					break;

				default:
					break;

				case "PriorityAndRank":
					{
						string xPriority;
						int xRank;
                        
						string yPriority;
						int yRank;
						
						TaskHelper.SeparatePriorityAndRank(xTask.PriorityAndRank, out xPriority, out xRank);
						TaskHelper.SeparatePriorityAndRank(yTask.PriorityAndRank, out yPriority, out yRank);
                        
						// A rank of zero becomes 100, so it sorts after ranks 1 to 99 within the
						// same priority. Example: with the same priority, x rank 0 and y rank 3
						// gives 100 - 3 = 97, so x comes after y.
						xRank = (xRank == 0 ? 100 : xRank);
						yRank = (yRank == 0 ? 100 : yRank);

						// A task without a priority sorts after any task that has one. When both
						// priorities are empty, the result stays zero and the subject fallback
						// decides.
						if ((xPriority == "") && (yPriority != ""))
						{
							result = 1;
						}

						if ((xPriority != "") && (yPriority == ""))
						{
							result = -1;
						}

						if ((xPriority != "") && (yPriority != ""))
						{
							if (xPriority == yPriority)
							{
								//for sorting
								result = xRank - yRank;
							}
							else
							{
								// Different priorities compare as strings with culture-sensitive
								// CompareTo.
								result = xPriority.CompareTo(yPriority);
							}
						}
					}
					break;
                case "Owner":
                    {
                        string xOwner = SetToEmptyStringIfNull(xTask.Owner);
                        string yOwner = SetToEmptyStringIfNull(yTask.Owner);
                        
                        result = xOwner.CompareTo(yOwner);
                    }
                    break;
				case "DueDate":
					{
						result = xTask.DueDate.CompareTo(yTask.DueDate);
					}
					break;
                case "ProjectID":
                    {
                        string xProjectName = "";
                        string yProjectName = "";
                        // A ProjectList is opened only when at least one task has a project. It is
                        // opened once per comparison and closed afterwards. A missing project ID
                        // counts as an empty name, which sorts first in ascending order.
                        if (!String.IsNullOrEmpty(xTask.ProjectId) || 
                            !String.IsNullOrEmpty(yTask.ProjectId))
                        {
                            ProjectList m_projectList = new ProjectList();
                            if (!String.IsNullOrEmpty(xTask.ProjectId))
                            {
                                xProjectName = m_projectList.GetProjectName(xTask.ProjectId);
                            }
                            if (!String.IsNullOrEmpty(yTask.ProjectId))
                            {
                                yProjectName = m_projectList.GetProjectName(yTask.ProjectId);
                            }
                            m_projectList.Close();                            
                        }
                        result = xProjectName.CompareTo(yProjectName);
                    }
                    break;
				case "Categories":
					{
                        string xCategories = SetToEmptyStringIfNull(xTask.Categories);
                        string yCategories = SetToEmptyStringIfNull(yTask.Categories);
						
						result = xCategories.CompareTo(yCategories);
					}
					break;
			}
			
			// Negation happens before the completion and subject rules, so a descending sort does
			// not reverse those two.
			if (Direction == ListSortDirection.Descending)
    		{
    			result = -result;
    		}
			
    		// Completion overrides the property result, so completed tasks always follow open
    		// ones.
    		if ((xTask.Complete &&
    		     ! yTask.Complete))
    		{
    			result = 1;
    		}

    		if ((! xTask.Complete &&
    		     yTask.Complete))
    		{
    			result = -1;
    		}
            //This final check means we "fall back to natural order" when our normal sorts don't return anything
            //This is important for a unique sort order, because it's possible to have a priority in the subject tasks and not on
            //the linked tasks.  So the "priority sorting" above wouldn't get "non-empty" results, but when they ARE both empty, we need SOME way to order
            //them, so we use Subject alphabetic ordering, but ONLY if the results come out to be non-zero otherwise.  This means
            //the "correct" result of the prior sorts is always used when the sors return a non-zero result.
    		if (result == 0)
    		{
    			result = xSubject.CompareTo(ySubject);
    		}

			return result;
		}

        /// <summary>
        /// Treats null and empty alike, so the comparisons above never call CompareTo on null.
        /// </summary>
        private string SetToEmptyStringIfNull(string inputString)
        {
            return String.IsNullOrEmpty(inputString) ? "" : inputString;
        }

	}
}
