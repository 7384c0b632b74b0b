/*
 * Example of 011: does the script host's part for the wizard pages. It creates the data layer as a
 * page's script does (by its ProgId where the system resolves one, else by its class), calls its
 * methods as the pages do, and reads each item back from the store through the Outlook object model.
 * Usage: PPOWizardDataLayerExample.exe [store folder] (default: the default MAPI profile's store).
 */
using System;
using Microsoft.Office.Interop.Outlook;

class Program
{
	static void Main(string[] args)
	{
		if (args.Length > 0)
		{
			MapiStore.Profiles.SetStorePath(MapiStore.Profiles.DefaultProfile, args[0]);
		}
		Application outlook = new ApplicationClass();
		MAPIFolder productFolder = CreateProductFolders(outlook.Session);

		// new ActiveXObject("PPOWizardDataLayer.PPOWizardDataLayer")
		Type type = null;
		try
		{
			type = Type.GetTypeFromProgID("PPOWizardDataLayer.PPOWizardDataLayer");
		}
		catch (NotImplementedException)
		{
		}
		Console.WriteLine("Created by {0}", type != null ? "ProgId" : "class (no COM registry here)");
		PPOWizardDataLayer.PPOWizardDataLayer wizard = (PPOWizardDataLayer.PPOWizardDataLayer)Activator.CreateInstance(
			type ?? typeof(PPOWizardDataLayer.PPOWizardDataLayer));

		// The pages take a week by its Sunday, as the wizard's scripts pass it: this week's.
		DateTime sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
		DateTime monday = sunday.AddDays(1);
		wizard.AddMission("Live by my values", "Family first; keep learning.", 1);
		string roleID = wizard.AddCompass("Parent", false, true, false, sunday, 1, "The role's notes", "", "", "");
		// A goal of its own (no parent): a goal with a parent is one of that goal's steps.
		string goalID = wizard.AddGoal("Run a marathon", "Train four times a week", monday.AddMonths(6), false, "");
		wizard.AddAppointment("Plan the week", "Weekly planning", monday.AddHours(9).ToUniversalTime(),
			monday.AddHours(10).ToUniversalTime(), 60, true, 15, "", "");
		// Every week on the start's weekday for ten weeks (rate 1, rate code 2 = weeks).
		wizard.AddRecurringAppointment("Training run", "Long run", monday.AddHours(7).ToUniversalTime(),
			monday.AddDays(70).AddHours(8).ToUniversalTime(), 60, false, 0, "", "", 1, 2, 0, 0, 0, 0);
		wizard.Close();
		Console.WriteLine("AddCompass returned {0}, AddGoal returned {1}", roleID, goalID);

		foreach (string name in new string[] { "Mission", "Compass", "Goals" })
		{
			foreach (object item in productFolder.Folders[name].Items)
			{
				TaskItem task = (TaskItem)item;
				Console.WriteLine("{0}: {1} \"{2}\" body \"{3}\" complete {4} due {5:d} id {6}", name, task.MessageClass, task.Subject,
					task.Body, task.Complete, task.DueDate, task.EntryID);
				foreach (UserProperty property in task.UserProperties)
				{
					Console.WriteLine("    {0} = {1}", property.Name, property.Value);
				}
			}
		}
		foreach (object item in outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Items)
		{
			AppointmentItem appointment = (AppointmentItem)item;
			Console.WriteLine("Calendar: \"{0}\" {1:g} to {2:g} ({3} min), reminder {4} ({5} min), recurring {6}", appointment.Subject,
				appointment.Start, appointment.End, appointment.Duration, appointment.ReminderSet,
				appointment.ReminderMinutesBeforeStart, appointment.IsRecurring);
			if (appointment.IsRecurring)
			{
				RecurrencePattern pattern = appointment.GetRecurrencePattern();
				Console.WriteLine("    {0} every {1}, days {2}, {3:d} to {4:d}", pattern.RecurrenceType, pattern.Interval,
					pattern.DayOfWeekMask, pattern.PatternStartDate, pattern.PatternEndDate);
			}
		}
	}

	/// <summary>
	/// The product folder and the three folders the wizard writes to, made the way the add-in's
	/// InitializeFolders makes them (its start does so when the stand-in Outlook loads it).
	/// </summary>
	static MAPIFolder CreateProductFolders(NameSpace session)
	{
		MAPIFolder root = (MAPIFolder)session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
		MAPIFolder product = FindOrAdd(root.Folders, "QuadeLin", OlDefaultFolders.olFolderInbox);
		foreach (string name in new string[] { "Goals", "Compass", "Mission" })
		{
			FindOrAdd(product.Folders, name, OlDefaultFolders.olFolderTasks);
		}
		return product;
	}

	static MAPIFolder FindOrAdd(Folders folders, string name, OlDefaultFolders type)
	{
		for (MAPIFolder folder = folders.GetFirst(); folder != null; folder = folders.GetNext())
		{
			if (folder.Name.Equals(name))
			{
				return folder;
			}
		}
		return folders.Add(name, type);
	}
}
