/*
 * Nested types of the IxdedorProject outline control that hold one task row's values, remember which
 * rows of a project are expanded, and walk its tree. ProjectTaskData keeps each field in its own
 * members and pushes changes into the bound TreeListNode cells, so a row's visible cells and its
 * Tag data stay in step. ExpandedStateTracker maps row IDs to an expanded flag, and loads and
 * saves that map as an XML file named after the project ID under the user's application data
 * folder. The TreeListOperation subclasses are run over the tree's nodes, read each node's
 * ProjectTaskData from its Tag, and gather results in their own fields for the caller to read
 * afterwards. CompareNodesInSortOrder orders nodes by their sort key.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using Garviria.OnCourse;
using Garviria.Common;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.HandledInternal;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.StyleFormatConditions;
using DevExpress.XtraTreeList.ViewInfo;
using Microsoft.Win32;
using DevExpress.Utils;
using System.Collections.Generic;

namespace NordeRixSuiteForms.Outliner
{
	#region ProjectSupport
	public partial class IxdedorProject : System.Windows.Forms.UserControl, Garviria.Common.ICommandTarget
	{
		#region Action
		/// <summary>
		/// Commands the control can act on, ranging from display modes and gestures to clipboard,
		/// editing and task actions.
		/// </summary>
		private enum Action
		{
			ShowAsGauge,
			ShowAsHeading,
			GestureNormal,
			GestureComplete,
			GestureForward,
			GestureDelete,
			GestureDelegate,
			GestureInProcess,
			DeleteItem,
			Cut,
			Copy,
			Paste,
			Open,
			Undo,
			SelectAll,
			DeleteText,
			PrintItem,
			ScheduleTime,
			InsertTask,
			AssignTask,
			RemoveFromProject,
			FieldChooser,
		};
		#endregion
		#region EntryIDWHandler & EntryIDExProps & EntryIDExPropsMBox
		/// <summary>
		/// Callback shapes for opening a task, for a change of selection and for a change made
		/// outside any project.
		/// </summary>
		public delegate void OpeningTaskDelegate(string entryID);
		public delegate void TaskSelectionChangedDelegate();
		public delegate void TaskChangedOutsideOfProjectsDelegate(string entryID);

		/// <summary>
		/// Numbers one field of a task row. ProjectTaskData.SetValue and GetValue switch on these
		/// values and throw for any value outside this list. The numbers are set explicitly, so a
		/// value cast from int keeps its meaning even if members are reordered.
		/// </summary>
		public enum TaskField
		{
			Subject = 0,
			PriorityAndRank = 1,
			Flag = 2,
			StartDate = 3,
			DueDate = 4,
			Duration = 5,
			Status = 6,
			PercentComplete = 7,
			EntryID = 8,
			MyID = 9,
			Type = 10,
			SortKey = 11,
			FullPath = 12,
			Ownership = 13,
			Expanded = 14,
			Owner = 15,
			Categories = 16,
			Nothing = -1,
		} ;

		#endregion

		#region ProjectTaskData
		public partial class ProjectTaskData
		{
			//****************************************************************************
			public void 
				SetRowData(
				TreeListNode node, 
				string subject,
				string priorityAndRank,
				TaskHelper.FlagType flag, 
				System.DateTime startDate,
				System.DateTime dueDate,
				int percentComplete,
				string entryID,
				string myID,
				string fullPath,
				OutlookHelper.OutlinerType displayType,
				Outlook.OlTaskStatus status,
				string sortKey,
				Outlook.OlTaskOwnership ownership,
				bool expanded,
				string owner,
				string categories)
			{
				// Identity and ordering values live only in this object and never in a tree cell,
				// so they are set directly whether or not a node is given.
				fEntryID = entryID;
				fMyID = myID;
				fFullPath = fullPath;
				fSortKey = sortKey;

				// If this node is associated with a project, update the data in the associated treelist
				if (node != null)
				{
					// Going through SetValue writes each changed value to both the field and the
					// node's cell, and leaves unchanged cells alone. Duration has no field of its
					// own: it is derived from the two dates and stored only in the cell.
					SetValue(node, IxdedorProject.TaskField.Subject, subject);
					SetValue(node, IxdedorProject.TaskField.PriorityAndRank, priorityAndRank);
					SetValue(node, IxdedorProject.TaskField.Flag, flag);
					SetValue(node, IxdedorProject.TaskField.StartDate, startDate);
					SetValue(node, IxdedorProject.TaskField.DueDate, dueDate);
					SetValue(node, IxdedorProject.TaskField.Duration, TaskHelper.CalculateDuration(startDate, dueDate));
					SetValue(node, IxdedorProject.TaskField.Status, status);
					SetValue(node, IxdedorProject.TaskField.Type, displayType);
					SetValue(node, IxdedorProject.TaskField.Ownership, ownership);
					// Setting Expanded also sets node.Expanded, so this call expands or collapses
					// the row.
					SetValue(node, IxdedorProject.TaskField.Expanded, expanded);
					SetValue(node, IxdedorProject.TaskField.PercentComplete, percentComplete);
					SetValue(node, IxdedorProject.TaskField.Owner, owner);
					SetValue(node, IxdedorProject.TaskField.Categories, categories);
				}
				else					
				{
					// With no node, the values go only into the fields. Duration is not stored;
					// GetValue recomputes it from the dates.
					fSubject = subject;
					fPriorityAndRank = priorityAndRank;
					fFlag = flag;
					fStartDate = startDate;
					fDueDate = dueDate;
					fPercentComplete = percentComplete;
					fStatus = status;
					fType = displayType;
					fOwnership = ownership;
					fExpanded = expanded;
					fOwner = owner;
					fCategories = categories;
				}
			}
		

			//****************************************************************************
			public void SetValue(TreeListNode node, IxdedorProject.TaskField field, object newValue)
			{
				// Fields shown as cells write the node's cell only when the value changed. Status,
				// PercentComplete, Type and Ownership instead invalidate the node so it is redrawn
				// from this data. newValue must have the field's exact type, because it is unboxed
				// by cast and a mismatch throws InvalidCastException.
				switch(field) 
				{
					case IxdedorProject.TaskField.Subject:
					{
						// string.Compare treats two nulls as equal and null as less than any
						// string, so a change from null to "" counts as a change.
						if (string.Compare(fSubject, (string)newValue) != 0)
						{
							fSubject = (string)newValue;
							node.SetValue("Outline", fSubject);
						}
						break;
					}
					case IxdedorProject.TaskField.PriorityAndRank:
					{
						if (string.Compare(fPriorityAndRank, (string)newValue) != 0)
						{
							fPriorityAndRank = (string)newValue;
							node.SetValue("PriorityAndRank", fPriorityAndRank);
						}
						break;
					}
					case IxdedorProject.TaskField.Flag:
					{
						if ((TaskHelper.FlagType)newValue != fFlag)
						{
							fFlag = (TaskHelper.FlagType)newValue;
							// The cell holds the flag as an int, not as the enum.
							node.SetValue("Flag", (int) fFlag);
						}
						break;
					}
					case IxdedorProject.TaskField.StartDate:
					{
						if (fStartDate != (System.DateTime)newValue)
						{
							fStartDate = (System.DateTime)newValue;
							// MakeEditDate turns the no-date value into null, so the cell shows
							// empty instead of a date.
							node.SetValue("StartDate", MakeEditDate(fStartDate));
						}
						break;
					}

					case IxdedorProject.TaskField.DueDate:
					{
						if (fDueDate != (System.DateTime)newValue)
						{
							fDueDate = (System.DateTime)newValue;
							node.SetValue("DueDate", MakeEditDate(fDueDate));
						}
						break;
					}
					case IxdedorProject.TaskField.Duration:
					{
						// Duration has no backing field, so the old value is read from the cell.
						// The cell must already hold a decimal, or the unbox throws.
						decimal oldDuration = (decimal)node["Duration"];
						if (oldDuration != (decimal)newValue)
						{
							node.SetValue ("Duration", (decimal)newValue);
						}
						break;
					}
					case IxdedorProject.TaskField.Status:
					{
						// Status is stored and the row repainted even when the value has not
						// changed.
						fStatus = (Outlook.OlTaskStatus)newValue;
						node.TreeList.InvalidateNode(node);
						break;
					}
					case IxdedorProject.TaskField.PercentComplete:
					{
						if (fPercentComplete != (int)newValue)
						{
							fPercentComplete = (int)newValue;
							node.TreeList.InvalidateNode(node);
						}
						break;
					}
					case IxdedorProject.TaskField.EntryID:
					{
						// EntryID, MyID, FullPath and SortKey are kept only in this object and
						// cause no redraw.
						fEntryID = (string)newValue;
						break;
					}
					case IxdedorProject.TaskField.MyID:
					{
						fMyID = (string)newValue;
						break;
					}
					case IxdedorProject.TaskField.FullPath:
					{
						fFullPath = (string)newValue;
						break;
					}
					case IxdedorProject.TaskField.Type:
					{
						fType = (NordeRixSuiteAddIn.HelperClasses.OutlookHelper.OutlinerType)newValue;
						node.TreeList.InvalidateNode(node);
						break;
					}
					case IxdedorProject.TaskField.SortKey:
					{
						fSortKey = (string)newValue;
						break;
					}
					case IxdedorProject.TaskField.Ownership:
					{
						fOwnership = (Outlook.OlTaskOwnership)newValue;
						node.TreeList.InvalidateNode(node);
						break;
					}
					case IxdedorProject.TaskField.Expanded:
					{
						fExpanded = (bool)newValue;
						// Setting node.Expanded expands or collapses the row at once, in addition
						// to recording the flag.
						node.Expanded = fExpanded;
						break;
					}
					case IxdedorProject.TaskField.Owner:
					{
						if(string.Compare(fOwner, (string)newValue) != 0)
						{
							fOwner = (string)newValue;
							node.SetValue("Owner", fOwner);
						}
						break;
					}
					case IxdedorProject.TaskField.Categories:
					{
						if(string.Compare(fCategories, (string)newValue) != 0)
						{
							fCategories = (string)newValue;
							node.SetValue("Categories", fCategories);
						}
						break;
					}
					default:
						// An unknown field throws instead of being ignored.
						throw new Exception("Invalid project column type");
				}
			}

			//****************************************************************************
			public object GetValue(IxdedorProject.TaskField field)
			{
				switch(field) 
				{
					case IxdedorProject.TaskField.Subject:
						return fSubject;

					case IxdedorProject.TaskField.PriorityAndRank:
						return fPriorityAndRank;

					case IxdedorProject.TaskField.Flag:
						return fFlag;

					case IxdedorProject.TaskField.StartDate:
						return fStartDate;

					case IxdedorProject.TaskField.DueDate:
						return fDueDate;

					case IxdedorProject.TaskField.Duration:
					{
						// Duration is recomputed on every call, so it always matches the stored
						// dates, even for data that never had a node.
						return TaskHelper.CalculateDuration(fStartDate, fDueDate);
					}

					case IxdedorProject.TaskField.Status:
						return fStatus;
				
					case IxdedorProject.TaskField.PercentComplete:
						return fPercentComplete;

					case IxdedorProject.TaskField.EntryID:
						return fEntryID;
          
					case IxdedorProject.TaskField.MyID:
						return fMyID;
				
					case IxdedorProject.TaskField.FullPath:
						return fFullPath;

					case IxdedorProject.TaskField.Type:
						return fType;

					case IxdedorProject.TaskField.SortKey:
						return fSortKey;

					case IxdedorProject.TaskField.Ownership:
						return fOwnership;
          
					case IxdedorProject.TaskField.Expanded:
						return fExpanded;

					case IxdedorProject.TaskField.Owner:
						return fOwner;

					case IxdedorProject.TaskField.Categories:
						return fCategories;
				}
				// Reached only for a field value that no case handles.
				throw new Exception("Invalid project column type");
			}

			//****************************************************************************
			private object MakeEditDate(System.DateTime date)
			{
				object rc;
				// For example, a date equal to OutlookHelper.NULL_DATE gives null, and any other
				// date is returned boxed and unchanged.
				if(date == OutlookHelper.NULL_DATE)
				{
					rc = null;
				}
				else
				{
					rc = date;
				}
				return rc;
			}

			//****************************************************************************
			public override string ToString()
			{
				// Joins seven fields with single spaces. Null strings appear as empty text, since
				// string.Format writes null arguments as empty.
				return string.Format("{0} {1} {2} {3} {4} {5} {6}", fSubject, fStatus.ToString(), fType.ToString(), 
					fPercentComplete.ToString(), fMyID, fSortKey, fFullPath);
			}
		}
		#endregion

		//*********************************************************************		
		#region ExpandedStateTracker
		public class ExpandedStateTracker
		{
			/// <summary>
			/// A path relative to the ApplicationData folder. It ends with a separator, so a file
			/// name can be appended to it by plain concatenation.
			/// </summary>
			private const string c_projectExpandedStateDirectory = @"PlannerVendor/NordeRix for Microsoft Outlook/ProjectExpandedState/";
			
			/// <summary>
			/// Maps a row ID string to a boxed bool. The constructor always replaces it with a
			/// table, even when loading fails.
			/// </summary>
			private Hashtable m_guidToState = null;
			private string m_projectID = null;

			//*********************************************************************		
			// load from file
			public ExpandedStateTracker(string projectID)
			{
				m_projectID = projectID;
				try
				{
					// The file name is the project ID with hyphens removed, upper-cased, plus
					// ".xml"; for example, "ab-12" becomes AB12.xml. Save and Delete build the
					// same name, so all three must change together.
					string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
						c_projectExpandedStateDirectory) + m_projectID.Replace("-", "").ToUpper() + ".xml";
					// If anything below throws, the catch swaps in a fresh empty table and drops
					// any rows already read. A missing or unreadable file therefore means every
					// row reads as collapsed.
					m_guidToState = new Hashtable();
					DataSet dataSetExpandedState = new DataSet();
					dataSetExpandedState.ReadXml(filename);
					foreach(DataRow row in dataSetExpandedState.Tables[0].Rows)
					{
						// The expanded value is read back as a string and parsed. bool.Parse
						// accepts only "true" or "false" in any case; any other text throws and
						// empties the whole map.
						m_guidToState[(string)row["guid"]] = bool.Parse((string)row["expanded"]);
					}
				}
				catch(Exception exception)
				{
					m_guidToState = new Hashtable();
					// The failure is swallowed here, and the tracker carries on with an empty map.
					IxdedorProjectTrace("OPENING THE EXPANDED STATE HASH TABLE FAILED: " + exception.Message);
				}
			}		

			//*********************************************************************		
			// save to file
			public void Save()
			{
				try
				{
					// make sure the destination directory exists
					string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), c_projectExpandedStateDirectory);
					// The folder is created on the first save; the constructor and Delete never
					// create it.
					if(!Directory.Exists(directory))
					{
						Directory.CreateDirectory(directory);
					}
				
					string filename = directory + m_projectID.Replace("-", "").ToUpper() + ".xml";
					DataTable dataTableExpandedState = new DataTable();
					dataTableExpandedState.Columns.Add("guid", typeof(string));
					// A typed bool column, which WriteXml writes as text that the constructor
					// parses back with bool.Parse.
					dataTableExpandedState.Columns.Add("expanded", typeof(bool));
				
					DataSet dataSetExpandedState = new DataSet();
					dataSetExpandedState.Tables.Add(dataTableExpandedState);
				
					// Each entry becomes one row, and the whole file is rewritten on every save,
					// so entries removed from the map vanish from the file too.
					foreach (System.Collections.DictionaryEntry entry in m_guidToState)
					{
						DataRow dataRowExpandedState = dataSetExpandedState.Tables[0].NewRow();
						dataRowExpandedState["guid"] = (string)entry.Key;
						dataRowExpandedState["expanded"] = (bool)entry.Value;
						dataSetExpandedState.Tables[0].Rows.Add(dataRowExpandedState);
					}
					
					dataSetExpandedState.WriteXml(filename);
				}
				catch(Exception exception)
				{
					// A failed save is swallowed, so the caller cannot tell that the file was not
					// written.
					IxdedorProjectTrace("SAVING THE EXPANDED STATE HASH TABLE FAILED: " + exception.Message);
				}
			}
			//*********************************************************************		
			// delete from file
			public void Delete()
			{
				try
				{
					string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
						c_projectExpandedStateDirectory) + m_projectID.Replace("-", "").ToUpper() + ".xml";				
					// File.Delete does not throw when the file is missing. The in-memory map is
					// left as it is.
					File.Delete(filename);
				}
				catch(Exception exception)
				{
					IxdedorProjectTrace("DELETING THE EXPANDED STATE HASH TABLE FAILED: " + exception.Message);
				}
			}

			//*********************************************************************		
			public bool this[string index]
			{
				get
				{
					// An ID that is absent, or whose value is not a bool, reads as false, so a row
					// counts as collapsed unless stored otherwise.
					bool result = false;
					if( (m_guidToState[index] != null) && (m_guidToState[index] is bool))
					{
						result = (bool) m_guidToState[index] ;
					}

					return result;
				}
				set
				{
					// Setting a value changes only memory; Save must be called to keep it in the
					// file.
					m_guidToState[index] = value;
				}
			}

			//*********************************************************************		
			// Accessors
			public string ProjectID
			{
				get { return m_projectID; }
			}

			//*********************************************************************		
			public void Remove(string myID)
			{
				// Unlike the setter, Remove saves at once, but only when the ID was present.
				if(m_guidToState.Contains(myID))
				{
					m_guidToState.Remove(myID);
					Save();
				}
			}
		}
		#endregion
 
		//*********************************************************************		
		#region TreeListOperations
		internal class TreeListOperationItemsToXML : TreeListOperation
		{
			private IxdedorProject fIxdedorProject;
			/// <summary>
			/// The accumulated text. It starts from the string given to the constructor and grows
			/// by one Item line per visited node.
			/// </summary>
			public string fItems = string.Empty;

			//*********************************************************************		
			public TreeListOperationItemsToXML(IxdedorProject ixdedorProject, string items)
			{
				fIxdedorProject = ixdedorProject;
				fItems = items;
			}

			//*********************************************************************		
			public override void Execute(TreeListNode node)
			{
				// node.Tag must be a ProjectTaskData, or this cast throws.
				IxdedorProject.ProjectTaskData rowData = (IxdedorProject.ProjectTaskData)node.Tag;
				fItems += "\t<Item ";
				// Level and HasChildren come from the node, not from the data, so the flat list
				// still carries the tree shape. PriorityAndRank, Flag, Owner and Categories are
				// not written.
				fItems += string.Format("Subject=\"{0}\" StartDate=\"{1}\" DueDate=\"{2}\" Duration=\"{3}\" Status=\"{4}\" PercentComplete=\"{5}\" EntryID=\"{6}\" MyID=\"{7}\" Type=\"{8}\" SortKey=\"{9}\" FullPath=\"{10}\" Ownership=\"{11}\" Expanded=\"{12}\" Level=\"{13}\" HasChildren=\"{14}\"  />\r\n", 
					System.Security.SecurityElement.Escape((string)rowData.GetValue(TaskField.Subject)), rowData.GetValue(TaskField.StartDate), 
					rowData.GetValue(TaskField.DueDate), rowData.GetValue(TaskField.Duration), 
					rowData.GetValue(TaskField.Status), rowData.GetValue(TaskField.PercentComplete), 
					rowData.GetValue(TaskField.EntryID), rowData.GetValue(TaskField.MyID), 
					rowData.GetValue(TaskField.Type), System.Security.SecurityElement.Escape((string)rowData.GetValue(TaskField.SortKey)), 
					System.Security.SecurityElement.Escape((string)rowData.GetValue(TaskField.FullPath)), rowData.GetValue(TaskField.Ownership),
					rowData.GetValue(TaskField.Expanded), node.Level, node.HasChildren);
			}
		}


		//*********************************************************************		
		internal class TreeListOperationFindLocation : TreeListOperation
		{
			/// <summary>
			/// Record, in visit order, the last node before the match, the match itself and the
			/// first node after it.
			/// </summary>
			private TreeListNode foundNode = null;
			private TreeListNode prevNode = null;
			private TreeListNode postNode = null;

			private IxdedorProject.TaskField fField;
			private String match;

			//*********************************************************************		
			public TreeListOperationFindLocation( IxdedorProject.TaskField field, string match)
			{
				foundNode = null;
				prevNode = null;
				postNode = null;

				fField = field;
				this.match = match;
			}

			//*********************************************************************		
			public override void Execute(TreeListNode node)
			{
				// Once the node after the match is known, further visits do nothing.
				if( (postNode != null) )
					return;					// found location

				if (foundNode == null)
				{
					// The chosen field must hold a string, or the cast throws. The == operator on
					// strings compares by value.
					string nodeMatch =  (string)((IxdedorProject.ProjectTaskData)node.Tag).GetValue(fField);

					// Each non-matching node before the match overwrites prevNode. For example,
					// with visit order A, B, C, D and C matching, prevNode is B, foundNode is C
					// and postNode is D. With no match, prevNode ends as the last node and
					// postNode stays null.
					if( nodeMatch == match )
						foundNode = node;
					else
						prevNode = node;
				}
				else
				{
					postNode = node;
				}
			}

			//*********************************************************************		
			public override bool NeedsVisitChildren(TreeListNode node)
			{
				// Stops descending into children once the node after the match has been found.
				return (postNode == null);
			}
			

			//*********************************************************************		
			public TreeListNode PrevNode
			{
				// Null when the first visited node is the match.
				get { return prevNode;}
			}
			
			//*********************************************************************		
			public TreeListNode PostNode
			{
				get { return postNode;}
			}
		}
	
		//*********************************************************************		
		internal class TreeListOperationFindNodeByText : TreeListOperation
		{
			private TreeListNode foundNode = null;
			private IxdedorProject.TaskField fField;
			private String match;

			//*********************************************************************		
			public TreeListOperationFindNodeByText( IxdedorProject.TaskField field, string match)
			{
				foundNode = null;
				fField = field;
				this.match = match;
			}

			//*********************************************************************		
			public override void Execute(TreeListNode node)
			{
				// Every node reached is compared, and a later match replaces an earlier one.
				string nodeMatch =  (string)((IxdedorProject.ProjectTaskData)node.Tag).GetValue(fField);

				if( nodeMatch == match )
					foundNode = node;
			}

			//*********************************************************************		
			public override bool NeedsVisitChildren(TreeListNode node)
			{
				// Only stops descent into children after a match. Siblings still reached are
				// compared and can replace foundNode.
				return foundNode == null;
			}

			//*********************************************************************		
			public TreeListNode Node 
			{
				get {return foundNode;}
			}

		}

		//*********************************************************************		
		internal class TreeListOperationDeleteAllNodes : TreeListOperation
		{
			private IxdedorProject fIxdedorProject;

			//*********************************************************************		
			public TreeListOperationDeleteAllNodes(IxdedorProject ixdedorProject)
			{
				fIxdedorProject = ixdedorProject;
			}

			//*********************************************************************		
			public override void Execute(TreeListNode node)
			{
				// Passes each visited node's entry ID to outlookHelper.DeleteItem. Nothing here
				// removes the node from the tree.
				fIxdedorProject.outlookHelper.DeleteItem((string) ((IxdedorProject.ProjectTaskData)node.Tag).GetValue(IxdedorProject.TaskField.EntryID));
			}
		}
		#endregion
		
		//*********************************************************************		
		#region CompareNodesInSortOrder
		public class CompareNodesInSortOrder : System.Collections.IComparer
		{
			/// <summary>
			/// An explicit interface implementation, so it can be called only through IComparer,
			/// for example by ArrayList.Sort.
			/// </summary>
			int System.Collections.IComparer.Compare(object x, object y) 
			{
				TreeListNode node1 = (TreeListNode)x;
				TreeListNode node2 = (TreeListNode)y;
			
				string sortKey1 = (string) ((IxdedorProject.ProjectTaskData) node1.Tag).GetValue(IxdedorProject.TaskField.SortKey);
				string sortKey2 = (string) ((IxdedorProject.ProjectTaskData) node2.Tag).GetValue(IxdedorProject.TaskField.SortKey);

				// sortorder should NEVER be localized... it is a fixed format to make
				//	code after this possible
				return string.CompareOrdinal(sortKey1, sortKey2);
			}
		}
		#endregion

		//*********************************************************************		
		#region TreeListOpSelectionFillInGaps
		internal class TreeListOpSelectionFillInGaps : TreeListOperation
		{
			private IxdedorProject fIxdedorProject;
			private System.Collections.ArrayList fNodeList;

			//*********************************************************************		
			public 
				TreeListOpSelectionFillInGaps(
				IxdedorProject ixdedorProject,
				System.Collections.ArrayList nodeList
				)
			{
				fIxdedorProject = ixdedorProject;
				fNodeList = nodeList;
			}
			
			//*********************************************************************		
			public override void Execute(TreeListNode node)
			{
				// Appends each visited node that IsNodeInList does not report as present. Existing
				// entries keep their order, and new nodes follow in visit order.
				if( !fIxdedorProject.IsNodeInList(fNodeList, node) )
				{
					fNodeList.Add(node);
				}
			}

			//*********************************************************************		
			public override bool NeedsVisitChildren(TreeListNode node)
			{
				// Always descends, so every node in the walked subtree is considered.
				return true;
			}			
		}
		#endregion
		
		//*********************************************************************		

		//*********************************************************************		
		#region NodeCompletionStatus
		public enum NodeCompletionStatus
		{
			/// <summary>
			/// All matches every status; the other three values pick one stage of progress.
			/// </summary>
			All, 
			NotStarted,
			InProgress,
			Completed
		};


		//*********************************************************************		
		private delegate void ItemAddDelegate(	ProjectTaskData taskData, string projectID);
		private delegate void ItemChangeDelegate( ProjectTaskData taskData	);
		private delegate void ItemRemoveDelegate(	object sender	);

		private delegate void PostEditorAction();
		#endregion

	}
	#endregion
}
