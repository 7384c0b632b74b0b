/*
 * Keeps a bindable list of wrapped calendar appointments for a date window and keeps that list in
 * step with the default calendar folder. The constructor subscribes to the folder's add and remove
 * notifications and loads from three months back to six months ahead. UpdateSelectedDates widens
 * that window when the view nears an edge, and each reload adds only entries whose global entry id
 * has not been recorded yet. Removing or clearing items disposes them, and Dispose clears the list
 * and closes the folder helper.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using MyOutlook = Microsoft.Office.Interop.Outlook;
using System.Collections;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF.Appointments
{
	public class AppointmentList : System.ComponentModel.BindingList<AppointmentItem>, IDisposable
	{
		DateTime m_start;
		DateTime m_end;

		OutlookFolderHelper m_folderHelper = null;
		/// <summary>
		/// Global entry ids that are already loaded, used as a set so that overlapping reloads skip
		/// items already in the list; it is cleared together with the items.
		/// </summary>
		Hashtable m_loadedEntryIds = new Hashtable();

		public AppointmentList()
		{
			m_folderHelper = new OutlookFolderHelper(OlDefaultFolders.olFolderCalendar);
			m_folderHelper.ItemAdd += new ItemAddEventHandler(m_folderHelper_ItemAdd);
			m_folderHelper.ItemChange += new ItemChangeEventHandler(m_folderHelper_ItemChange);
			m_folderHelper.ItemRemove += new ItemRemoveEventHandler(m_folderHelper_ItemRemove);

			m_start = DateTime.Today.AddMonths(-3);
			m_end = DateTime.Today.AddMonths(6);
			LoadAppointmentList();
		}

		/// <summary>
		/// The window only grows. A start within two days of the loaded start moves the loaded
		/// start to three months before that start, and an end within two days of the loaded end
		/// moves it to three months past that end. If the loaded start is day D, selecting D+1 sets
		/// it to D+1 minus three months and triggers a reload. MinValue and MaxValue are ignored.
		/// </summary>
		public void UpdateSelectedDates(DateTime start, DateTime end)
		{
			bool doRefresh = false;

			if (start != DateTime.MinValue && start != DateTime.MaxValue && start < m_start.AddDays(2))
			{
				m_start= start.AddMonths(-3);
				doRefresh = true;
			}

            if (end != DateTime.MinValue && end != DateTime.MaxValue && end > m_end.AddDays(-2))
			{
				m_end = end.AddMonths(3);
				doRefresh = true;
			}

			if (doRefresh)
			{
				LoadAppointmentList();
			}
		}

		/// <summary>
		/// Lookups by Id scan the whole list; when nothing matches, nothing happens, and
		/// GetAppointmentEntryId returns an empty string.
		/// </summary>
		public void OpenAppointment(Guid id)
		{
			foreach (AppointmentItem appointment in this.Items)
			{
				if (appointment.Id == id)
				{
					appointment.Open();
					break;
				}
			}
		}

		public string GetAppointmentEntryId(Guid id)
		{
			foreach (AppointmentItem appointment in this.Items)
			{
				if (appointment.Id == id)
				{
					return appointment.EntryId;
				}
			}

			return "";
		}

		public void DeleteAppointment(Guid id)
		{
			AppointmentItem appointmentItemToDelete = null;
			foreach (AppointmentItem appointment in this.Items)
			{
				if (appointment.Id == id)
				{
					appointmentItemToDelete = appointment;
					break;
				}
			}

			if (appointmentItemToDelete != null)
			{
				appointmentItemToDelete.Delete();
			}
		}

		public void ForwardAppointment(Guid id)
		{
			AppointmentItem appointmentItemToForward = null;
			foreach (AppointmentItem appointment in this.Items)
			{
				if (appointment.Id == id)
				{
					appointmentItemToForward = appointment;
					break;
				}
			}
			if (appointmentItemToForward != null)
			{
				appointmentItemToForward.Forward();
			}
		}

		/// <summary>
		/// Appends an item added to the folder straight away, without checking it against the date
		/// window.
		/// </summary>
		void m_folderHelper_ItemAdd(object sender, ItemChangeOrAddEventArgs e)
		{
			MyOutlook.AppointmentItem appointmentItem = e.ChangedOrAddedObject as MyOutlook.AppointmentItem;
			if (appointmentItem != null)
			{
				this.Add(new AppointmentItem(appointmentItem.EntryID, m_folderHelper.StoreID));
			}
		}

		void m_folderHelper_ItemChange(object sender, ItemChangeOrAddEventArgs e)
		{
		}

		void m_folderHelper_ItemRemove(object sender)
		{
			RemoveAnyDeletedAppointmentsFromAppointmentList();
		}

		/// <summary>
		/// The remove notification does not say which item went, so every entry is looked up by its
		/// entry id and store id, and any lookup that throws counts as deleted. The COM reference
		/// is released in finally whether or not the lookup succeeded.
		/// </summary>
		public void RemoveAnyDeletedAppointmentsFromAppointmentList()
		{
			List<AppointmentItem> deletedAppointmentList = new List<AppointmentItem>();

			foreach (AppointmentItem appointmentItem in this.Items)
			{
				MyOutlook.AppointmentItem appointment = null;
				try
				{
					appointment = (MyOutlook.AppointmentItem)(Connect.OutlookNamespace).GetItemFromID(appointmentItem.EntryId, m_folderHelper.StoreID);
				}
				catch (System.Exception)
				{
					deletedAppointmentList.Add(appointmentItem);
				}
				finally
				{
					Connect.CleanlyReleaseComObject(appointment);
				}
			}

			//This is done so we don't attempt to remove an item from a collection 
			//we are iterating over...
			foreach (AppointmentItem appointmentItem in deletedAppointmentList)
			{
				// Remove goes through RemoveItem, which disposes the wrapper.
				this.Remove(appointmentItem);
			}
		}

		/// <summary>
		/// Fetches the rows that match the current window and adds only the ones not seen before;
		/// reloads only ever append, so nothing is removed here.
		/// </summary>
		private void LoadAppointmentList()
		{
			Garviria.Data.SqlQueryWithParameters queryWithParameters;
			string filter;
			QueryHelper.GetSchedulerQueries(m_start, m_end, out queryWithParameters, out filter);
			Garviria.Data.RowCollection appointments = m_folderHelper.GetItems(queryWithParameters, filter);

			foreach (Garviria.Data.Row appointmentRow in appointments)
			{
				string globalEntryId = OutlookHelper.GetGlobalStringEntryID(appointmentRow);
				if (m_loadedEntryIds[globalEntryId] == null)
				{
					AppointmentItem newAppointment = new AppointmentItem(appointmentRow);
					if (ContainsEntryId(newAppointment.EntryId))
					{
						newAppointment.Dispose();
					}
					else
					{
						this.Add(newAppointment);
					}
					m_loadedEntryIds[globalEntryId] = true;
				}
			}
		}

		private bool ContainsEntryId(string entryId)
		{
			foreach (AppointmentItem appointment in this.Items)
			{
				if (appointment.EntryId == entryId)
				{
					return true;
				}
			}
			return false;
		}

		#region IDisposable Members
		protected override void ClearItems()
		{
			foreach (AppointmentItem appointment in this.Items)
			{
				appointment.Dispose();
			}

			base.ClearItems();
			m_loadedEntryIds.Clear();
		}

		protected override void RemoveItem(int index)
		{
			AppointmentItem appointmentItem = (AppointmentItem)this.Items[index];
			appointmentItem.Dispose();
			base.RemoveItem(index);
		}

		/// <summary>
		/// Each step has its own try block, so a failure in one step still lets the later steps
		/// close the folder helper.
		/// </summary>
		public void Dispose()
		{
			try
			{
				ClearItems();
			}
			catch
			{
			}

			try
			{
				m_folderHelper.ItemAdd -= new ItemAddEventHandler(m_folderHelper_ItemAdd);
			}
			catch
			{
			}
			
			try
			{
				m_folderHelper.Close();
				m_folderHelper = null;
			}
			catch
			{
			}
		}
		#endregion
	}
}
