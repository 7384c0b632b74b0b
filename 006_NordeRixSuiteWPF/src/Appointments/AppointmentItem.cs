/*
 * Wraps one Outlook appointment so a scheduling view can bind to it. Each property reads straight
 * from the Outlook item, and each setter writes the new value back and saves only when the value
 * differs. Recurrence data travels as an XML string. GenerateAppointmentPropertiesXml copies the
 * Outlook pattern and its exceptions into a schedule appointment and keeps its serialized
 * properties element. The AppointmentProperties setter parses the old and new XML, compares the
 * exception lists and replays the one change on an Outlook occurrence. Outlook property changes
 * are relayed as PropertyChanged, two dispatcher timers reactivate the inspector several times in
 * a row, and COM objects are released in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using C1.WPF.Schedule;
using C1.C1Schedule;
using Microsoft.Office.Interop.Outlook;
using Garviria.Data;
using Row = Garviria.Data.Row;
using RecurrencePattern = Microsoft.Office.Interop.Outlook.RecurrencePattern;
using AppointmentItem = Microsoft.Office.Interop.Outlook.AppointmentItem;
using System.Windows.Threading;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Garviria.Mapi;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteWPF.Appointments
{
    public partial class AppointmentItem : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The Outlook item that every property reads and writes; each setter saves to it directly,
        /// so every accepted change is persisted at once.
        /// </summary>
        Microsoft.Office.Interop.Outlook.AppointmentItem m_appointmentItem;
        /// <summary>
        /// Inspector that ActivateInspector brings forward; when it is null, activation is skipped.
        /// </summary>
        InspectorClass m_inspector;
        Guid m_id;
        /// <summary>
        /// Last accepted recurrence XML; the AppointmentProperties setter diffs incoming XML
        /// against it and restores it when applying the change fails.
        /// </summary>
        string m_appointmentProperties;
        /// <summary>
        /// Counts one-second timer ticks so that timer stops itself after a few activations.
        /// </summary>
        int timerOneSecondCount;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The instantaneous timer fires once, activates the inspector and then hands over to the
        /// one-second timer for repeated activation.
        /// </summary>
        DispatcherTimer timerInstantaneous = new DispatcherTimer();
        DispatcherTimer timerOneSecond = new DispatcherTimer();
        

        /// <summary>
        /// The global entry id comes from the row, and the store id is read from the
        /// PR_STORE_ENTRYID bytes, with an empty array used when that field is absent.
        /// </summary>
        public AppointmentItem(Row row)
        {
            string globalEntryId = OutlookHelper.GetGlobalStringEntryID(row);
            string storeId = OutlookHelper.GetStringEntryID((byte[])row.GetField(MapiFields.Field_PR_STORE_ENTRYID, new byte[0]));
            CommonInitialization(globalEntryId, storeId);
        }

        public AppointmentItem(string entryId, string storeId)
        {
            CommonInitialization(entryId, storeId);
        }

        /// <summary>
        /// Any exception from Activate is swallowed, so a timer tick never fails because of it.
        /// </summary>
        private void ActivateInspector()
        {
            if (m_inspector != null)
            {
                try
                {
                    m_inspector.Activate();
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Stops itself first so it acts only once per start, then activates the inspector and
        /// starts the one-second timer.
        /// </summary>
        private void timerInstantaneous_Tick(object sender, EventArgs e)
        {
            this.timerInstantaneous.Stop();
            ActivateInspector();
            this.timerOneSecond.Start();
        }

        /// <summary>
        /// The check comes before the increment, so starting from zero the timer activates on ticks
        /// with counts 0, 1, 2 and 3 and stops itself during the fourth, giving four activations
        /// from this timer.
        /// </summary>
        private void timerOneSecond_Tick(object sender, EventArgs e)
        {
            if (timerOneSecondCount > 2)
            {
                this.timerOneSecond.Stop();
            }
            timerOneSecondCount++;
            ActivateInspector();
        }


        public Guid Id
        {
            get
            {
                return m_id;
            }
            set
            {
                if (m_id != value)
                {
                    m_id = value;
                }
            }
        }


        /// <summary>
        /// Like the other writable properties, the setter compares first, so rebinding an equal
        /// value causes no Outlook save.
        /// </summary>
        public string Subject
        {
            get
            {
                return m_appointmentItem.Subject;
            }
            set
            {
                if (m_appointmentItem.Subject != value)
                {
                    m_appointmentItem.Subject = value;
                    m_appointmentItem.Save();
                }
            }
        }

        public DateTime Start
        {
            get
            {
                return m_appointmentItem.Start;
            }
            // The end is captured before Start is assigned and written back afterwards when it
            // still lies after the new start, so moving the start keeps the end fixed and changes
            // the duration; for example moving 9:00 to 8:00 with end 10:00 gives a two-hour
            // appointment. Otherwise Outlook keeps the duration.
            set
            {
                if (m_appointmentItem.Start != value)
                {
                    DateTime originalEnd = m_appointmentItem.End;
                    m_appointmentItem.Start = value;
                    if (originalEnd > value)
                    {
                        m_appointmentItem.End = originalEnd;
                    }
                    m_appointmentItem.Save();
                }
            }
        }

        public DateTime End
        {
            get
            {
                return m_appointmentItem.End;
            }
            set
            {
                // When the new end falls before the current start, the start is moved to one hour
                // before the new end so the appointment keeps a positive length; for example start
                // 14:00 with new end 11:00 gives 10:00 to 11:00.
                if (m_appointmentItem.End != value)
                {
                    if (value < m_appointmentItem.Start)
                    {
                        m_appointmentItem.Start = value.AddHours(-1);
                    }
                    m_appointmentItem.End = value;
                    m_appointmentItem.Save();
                }
            }
        }

        public string Location
        {
            get
            {
                return m_appointmentItem.Location;
            }
            set
            {
                if (m_appointmentItem.Location != value)
                {
                    m_appointmentItem.Location = value;
                    m_appointmentItem.Save();
                }
            }
        }

        /// <summary>
        /// Always returns an empty string and discards writes, so a scheduler binding on this
        /// property never reads or changes the Outlook body.
        /// </summary>
        public string BodyPropertyForC1SchedulerBinding
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public string Body
        {
            get
            {
                return m_appointmentItem.Body;
            }
            set
            {
                if (m_appointmentItem.Body != value)
                {
                    m_appointmentItem.Body = value;
                    m_appointmentItem.Save();
                }
            }
        }

        /// <summary>
        /// Reads the first element of the XML. Appointment children of RecurrencePattern/Exceptions
        /// are collected as changed occurrences, and those of RecurrencePattern/Removed are
        /// collected with Removed set. A missing Subject becomes an empty string. A missing Start
        /// or Duration node, or text that does not parse, throws, which the AppointmentProperties
        /// setter catches. With no RecurrencePattern element the list is empty.
        /// </summary>
        private List<AppointmentExceptionData> ParseAppointmentExceptionData(string appointmentPropertiesXml)
        {
            List<AppointmentExceptionData> items = new List<AppointmentExceptionData>();
            using (StringReader sr = new StringReader(appointmentPropertiesXml))
            {
                using (XmlTextReader reader = new XmlTextReader(sr))
                {
                    // With no resolver, the reader fetches no external DTDs or entities while
                    // parsing.
                    reader.XmlResolver = null;
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlNode node = xmlDoc.ReadNode(reader);
                    XmlNode recurrencePattern = node.SelectSingleNode("RecurrencePattern");
                    
                    if(recurrencePattern != null)
                    {
                        XmlNode exceptions = recurrencePattern.SelectSingleNode("Exceptions");
                        if(exceptions != null)
                        {
                            XmlNodeList exceptionNodes = exceptions.SelectNodes("Appointment");
                            foreach(XmlNode exceptionNode in exceptionNodes)
                            {
                                AppointmentExceptionData data = new AppointmentExceptionData();
                                XmlNode subject = exceptionNode.SelectSingleNode("Subject");
                                data.Subject = subject == null ? "" : subject.InnerText;
                                XmlNode start = exceptionNode.SelectSingleNode("Start");
                                data.Start = DateTime.Parse(start.InnerText);
                                XmlNode duration = exceptionNode.SelectSingleNode("Duration");
                                // Duration is stored in ticks, so 36000000000 is one hour.
                                data.Duration = TimeSpan.FromTicks(long.Parse(duration.InnerText));
                                items.Add(data);
                            }
                        }

                        XmlNode removedOccurrences = recurrencePattern.SelectSingleNode("Removed");
                        if(removedOccurrences != null)
                        {
                            XmlNodeList removedOccurrenceNodes = removedOccurrences.SelectNodes("Appointment");
                            foreach (XmlNode removedNode in removedOccurrenceNodes)
                            {
                                AppointmentExceptionData data = new AppointmentExceptionData();
                                XmlNode subject = removedNode.SelectSingleNode("Subject");
                                data.Subject = subject == null ? "" : subject.InnerText;
                                XmlNode start = removedNode.SelectSingleNode("Start");
                                data.Start = DateTime.Parse(start.InnerText);
                                XmlNode duration = removedNode.SelectSingleNode("Duration");
                                data.Duration = TimeSpan.FromTicks(long.Parse(duration.InnerText));
                                data.Removed = true;
                                items.Add(data);
                            }
                        }
                    }
                    reader.Close();
                }
                sr.Close();
            }
            return items;
        }

        /// <summary>
        /// Setting this does not rewrite the whole pattern: the old and new XML are parsed and
        /// compared entry by entry, and only one occurrence change is applied to Outlook.
        /// </summary>
        public string AppointmentProperties
        {
            get
            {
                return m_appointmentProperties;
            }
            set
            {
                if (m_appointmentProperties != value)
                {
                    string originalAppointmentProperties = m_appointmentProperties;
                    try
                    {
                        List<AppointmentExceptionData> originalData = ParseAppointmentExceptionData(m_appointmentProperties);
                        m_appointmentProperties = value;
                        List<AppointmentExceptionData> newData = ParseAppointmentExceptionData(m_appointmentProperties);
                        AppointmentExceptionData addedException = null;
                        AppointmentExceptionData removedException = null;
                        // Entries that are new in the incoming XML are split by their Removed
                        // flag; if several differ, only the last of each kind is kept.
                        foreach (AppointmentExceptionData data in newData)
                        {
                            // Contains relies on the value equality of AppointmentExceptionData,
                            // so an entry counts as unchanged only if subject, start, duration and
                            // Removed flag all match.
                            if (!originalData.Contains(data))
                            {
                                if (data.Removed)
                                {
                                    removedException = data;
                                }
                                else
                                {
                                    addedException = data;
                                }
                            }
                        }
                        AppointmentExceptionData removedData = null;
                        // An exception that was present before and is gone now, and is not a
                        // removal record, marks an already changed occurrence that was edited
                        // again; its old start is used to find that occurrence.
                        foreach (AppointmentExceptionData data in originalData)
                        {
                            if (!newData.Contains(data))
                            {
                                if (!data.Removed)
                                {
                                    removedData = data;
                                }
                            }
                        }
                        RecurrencePattern pattern = null;
                        Microsoft.Office.Interop.Outlook.AppointmentItem occurrence = null;
                        try
                        {
                            pattern = m_appointmentItem.GetRecurrencePattern();
                            // A new removal record plus a new exception means one occurrence
                            // moved, so the occurrence at the removed start gets the new subject,
                            // start and duration. For example, a removal at Monday 9:00 and an
                            // exception at Tuesday 10:00 lasting 90 minutes moves that occurrence
                            // to Tuesday 10:00 with Duration 90.
                            if (addedException != null && removedException != null)
                            {
                                occurrence = pattern.GetOccurrence(removedException.Start);
                                occurrence.Subject = addedException.Subject;
                                occurrence.Start = addedException.Start;
                                occurrence.Duration = (int)addedException.Duration.TotalMinutes;
                                occurrence.Save();
                            }
                            else if (addedException != null && removedData != null)
                            {
                                occurrence = pattern.GetOccurrence(removedData.Start);
                                occurrence.Subject = addedException.Subject;
                                occurrence.Start = addedException.Start;
                                occurrence.Duration = (int)addedException.Duration.TotalMinutes;
                                occurrence.Save();
                            }
                            else if (removedException != null)
                            {
                                // A removal record on its own means the occurrence at that start
                                // is deleted from the series.
                                occurrence = pattern.GetOccurrence(removedException.Start);
                                occurrence.Delete();
                            }
                        }
                        finally
                        {
                            // Both are released whether or not the change succeeded, with the
                            // occurrence released before the pattern it came from.
                            Connect.CleanlyReleaseComObject(occurrence);
                            Connect.CleanlyReleaseComObject(pattern);
                        }
                    }
                    catch (System.Exception)
                    {
                        // On any failure, such as unparsable XML or a start with no matching
                        // occurrence, the previous XML is restored and PropertyChanged is raised
                        // so bound views read the old value back.
                        m_appointmentProperties = originalAppointmentProperties;
                        OnPropertyChanged("AppointmentProperties");
                    }
                }
            }
        }

        public string EntryId
        {
            get
            {
                return m_appointmentItem.EntryID;
            }
        }

        public string Categories
        {
            get
            {
                return m_appointmentItem.Categories;
            }
            set
            {
                if (m_appointmentItem.Categories != value)
                {
                    m_appointmentItem.Categories = value;
                    m_appointmentItem.Save();
                }
            }
        }

        public bool IsRecurring
        {
            get
            {
                return m_appointmentItem.IsRecurring;
            }
        }

        /// <summary>
        /// Deletes the Outlook item and then disposes this wrapper, so it must not be used after
        /// this call.
        /// </summary>
        public void Delete()
        {
            m_appointmentItem.Delete();
            this.Dispose();
        }

        public void Forward()
        {
            // Display(false) shows the forwarded vCalendar mail without blocking.
            MailItem mail = m_appointmentItem.ForwardAsVcal();
            mail.Display(false);
        }

        /// <summary>
        /// Outlook passes the changed property's name, which is raised unchanged, so bindings
        /// refresh when it matches a property here such as Subject or Start.
        /// </summary>
        private void m_appointmentItem_PropertyChange(string Name)
        {
            OnPropertyChanged(Name);
        }

        private void m_appointmentItem_CustomPropertyChange(string Name)
        {
            OnPropertyChanged(Name);
        }

        protected void OnPropertyChanged(string info)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }

        }

        /// <summary>
        /// Pattern fields are copied onto a fresh schedule appointment, and each exception that was
        /// not deleted becomes an exception appointment. An exception moved to another day also
        /// adds a removed occurrence at its original date. The appointment is then serialized, and
        /// only the AppointmentProps element is returned.
        /// </summary>
        private string GenerateAppointmentPropertiesXml(Microsoft.Office.Interop.Outlook.AppointmentItem outlookAppointment)
        {
            C1.C1Schedule.Appointment item = new C1.C1Schedule.Appointment();
            RecurrencePattern pattern = null;
            Exceptions exceptions = null;
            try
            {
                pattern = outlookAppointment.GetRecurrencePattern();
                C1.C1Schedule.RecurrencePattern p = item.GetRecurrencePattern();
                p.DayOfMonth = pattern.DayOfMonth;
                p.DayOfWeekMask = ConvertDayOfWeekMask(pattern.DayOfWeekMask);
                p.Duration = new TimeSpan(0, pattern.Duration, 0);
                p.NoEndDate = pattern.NoEndDate;
                DateTime originalStartTime = pattern.StartTime;
                // The pattern's time of day is placed on today's date; for example a start of
                // 08:30:00 with a 60-minute duration gives StartTime today 08:30 and EndTime today
                // 09:30.
                DateTime refTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, originalStartTime.Hour, originalStartTime.Minute, originalStartTime.Second);
                p.StartTime = refTime;
                p.EndTime = refTime.Add(p.Duration);
                exceptions = pattern.Exceptions;
                // Deleted exceptions are skipped entirely. An error on one exception is ignored so
                // the rest are still copied, and each exception's COM objects are released in
                // finally.
                foreach(Microsoft.Office.Interop.Outlook.OccurrenceException exception in exceptions)
                {
                    Microsoft.Office.Interop.Outlook.AppointmentItem exceptionAppointmentItem = null;
                    try
                    {
                        C1.C1Schedule.Appointment exceptionAppointment = new C1.C1Schedule.Appointment();
                        if (!exception.Deleted)
                        {
                            exceptionAppointmentItem = exception.AppointmentItem;
                            exceptionAppointment.Subject = exceptionAppointmentItem.Subject;
                            exceptionAppointment.Start = exceptionAppointmentItem.Start;
                            exceptionAppointment.End = exceptionAppointmentItem.End;
                            exceptionAppointment.AllDayEvent = exceptionAppointmentItem.AllDayEvent;
                            exceptionAppointment.Body = "";
                            exceptionAppointment.Location = exceptionAppointmentItem.Location;
                            p.Exceptions.Add(exceptionAppointment);

                            // A removed occurrence is added at the original date, sized with the
                            // wrapped item's duration and subject; an exception moved within the
                            // same day gets none.
                            if (exception.OriginalDate.Date != exceptionAppointmentItem.Start.Date)
                            {
                                C1.C1Schedule.Appointment removedOccurrence = new C1.C1Schedule.Appointment(exception.OriginalDate, exception.OriginalDate.AddMinutes(m_appointmentItem.Duration), m_appointmentItem.Subject);
                                p.RemovedOccurrences.Add(removedOccurrence);
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        Connect.CleanlyReleaseComObject(exceptionAppointmentItem);
                        Connect.CleanlyReleaseComObject(exception);
                    }
                }
                p.Interval = pattern.Interval;
                p.MonthOfYear = pattern.MonthOfYear;
                p.Occurrences = pattern.Occurrences;
                p.PatternStartDate = pattern.PatternStartDate;
                // The end date is copied only for patterns that have one.
                if (!p.NoEndDate)
                {
                    p.PatternEndDate = pattern.PatternEndDate;
                }
                p.RecurrenceType = ConvertRecurrenceType(pattern.RecurrenceType);
            }
            catch (System.Exception ex)
            {
                // The error is reported, but serialization below still runs, so the result holds
                // whatever was copied before the failure.
                ErrorReporting.ReportErrorToGarviria(ex, "An error occured parsing the recurrence pattern of an appointment");
            }
            finally
            {
                Connect.CleanlyReleaseComObject(exceptions);
                Connect.CleanlyReleaseComObject(pattern);
            }
            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                XmlTextWriter xmlTextWriter = new XmlTextWriter(writer);
                item.ToXml(xmlTextWriter);
                xmlTextWriter.Flush();
                xmlTextWriter.Close();
                writer.Close();
                // Singleline lets the match span newlines, and the greedy pattern runs from the
                // first opening AppointmentProps tag to the last closing one; when there is no
                // match, Value is an empty string.
                Regex propsRegex = new Regex("<AppointmentProps[^>]*>(.*)</AppointmentProps>", RegexOptions.Singleline);
                return propsRegex.Match(sb.ToString()).Value;
            }
        }

        /// <summary>
        /// Maps each Outlook recurrence type to its scheduler equivalent; any other value throws,
        /// which GenerateAppointmentPropertiesXml catches and reports.
        /// </summary>
        private static RecurrenceTypeEnum ConvertRecurrenceType(OlRecurrenceType recurrenceType)
        {
            switch (recurrenceType)
            {
                case OlRecurrenceType.olRecursDaily:
                    return RecurrenceTypeEnum.Daily;
                case OlRecurrenceType.olRecursMonthly:
                    return RecurrenceTypeEnum.Monthly;
                case OlRecurrenceType.olRecursMonthNth:
                    return RecurrenceTypeEnum.MonthlyNth;
                case OlRecurrenceType.olRecursWeekly:
                    return RecurrenceTypeEnum.Weekly;
                case OlRecurrenceType.olRecursYearly:
                    return RecurrenceTypeEnum.Yearly;
                case OlRecurrenceType.olRecursYearNth:
                    return RecurrenceTypeEnum.YearlyNth;
                default:
                    throw new InvalidOperationException("OlRecurrenceType not recognized in ConvertRecurrenceType");
            }
        }

        /// <summary>
        /// Tests each Outlook day flag separately and sets the scheduler flag for the same day, so
        /// the result does not depend on the two enums sharing bit values; for example olMonday
        /// plus olFriday gives Monday plus Friday, and no days gives None.
        /// </summary>
        private static WeekDaysEnum ConvertDayOfWeekMask(OlDaysOfWeek daysOfWeek)
        {
            WeekDaysEnum mask = WeekDaysEnum.None;
            if ((daysOfWeek & OlDaysOfWeek.olSunday) == OlDaysOfWeek.olSunday)
            {
                mask |= WeekDaysEnum.Sunday;
            }
            if ((daysOfWeek & OlDaysOfWeek.olMonday) == OlDaysOfWeek.olMonday)
            {
                mask |= WeekDaysEnum.Monday;
            }
            if ((daysOfWeek & OlDaysOfWeek.olTuesday) == OlDaysOfWeek.olTuesday)
            {
                mask |= WeekDaysEnum.Tuesday;
            }
            if ((daysOfWeek & OlDaysOfWeek.olWednesday) == OlDaysOfWeek.olWednesday)
            {
                mask |= WeekDaysEnum.Wednesday;
            }
            if ((daysOfWeek & OlDaysOfWeek.olThursday) == OlDaysOfWeek.olThursday)
            {
                mask |= WeekDaysEnum.Thursday;
            }
            if ((daysOfWeek & OlDaysOfWeek.olFriday) == OlDaysOfWeek.olFriday)
            {
                mask |= WeekDaysEnum.Friday;
            }
            if ((daysOfWeek & OlDaysOfWeek.olSaturday) == OlDaysOfWeek.olSaturday)
            {
                mask |= WeekDaysEnum.Saturday;
            }
            return mask;
        }

        /// <summary>
        /// One exception or removal record parsed from the recurrence XML, compared by value so the
        /// setter can diff the old and new lists.
        /// </summary>
        private class AppointmentExceptionData
        {
            private DateTime m_start;
            private TimeSpan m_duration;
            private bool m_removed;
            private string m_subject = "";
            public string Subject
            {
                get { return m_subject; }
                set { m_subject = value; }
            }

            public DateTime Start
            {
                get { return m_start; }
                set { m_start = value; }
            }

            public TimeSpan Duration
            {
                get { return m_duration; }
                set { m_duration = value; }
            }

            public bool Removed
            {
                get { return m_removed; }
                set { m_removed = value; }
            }

            /// <summary>
            /// Two records are equal only when all four fields match; any object that is not a
            /// record falls back to reference equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                AppointmentExceptionData other = obj as AppointmentExceptionData;
                if (other != null)
                {
                    if (other.Subject != m_subject) return false;
                    if (other.Start != m_start) return false;
                    if (other.Duration != m_duration) return false;
                    if (other.Removed != m_removed) return false;
                    return true;
                }
                else
                {
                    return base.Equals(obj);
                }
            }

            /// <summary>
            /// Sums the hashes of the same four fields, so equal records always share a hash code.
            /// </summary>
            public override int GetHashCode()
            {
                return (m_subject.GetHashCode() + m_start.GetHashCode() + m_duration.GetHashCode() + m_removed.GetHashCode()).GetHashCode();
            }
        }
    }
}
